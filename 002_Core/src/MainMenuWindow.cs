using Engine.MathEx;
using Engine.Renderer;
using Engine.UISystem;

namespace Game
{
	/// <summary>
	/// The main menu: the profile in use, the level to continue, the level list and the banner of an
	/// achievement won in the last game.
	/// </summary>
	public class MainMenuWindow : Control
	{
		static MainMenuWindow instance;

		public static string usingProfile = "";

		/// <summary>
		/// The banner of an achievement; LogicSystem fades it in and out on the menu.
		/// </summary>
		public static Control Ach;

		/// <summary>
		/// The achievement to show on the menu (the name of its banner texture); null when none.
		/// </summary>
		public static string AchString;
		public static int Ach_tick;

		public static string ContinueMap;
		public static int ContinueNumber;

		/// <summary>
		/// True while the level list is open.
		/// </summary>
		public static bool LevelsActive;

		public MainMenuWindow()
		{
			instance = this;
			Ach = new Control();
			Ach.Name = "Ach";
			Ach.ColorMultiplier = new ColorValue( 1, 1, 1, 0 );
			Ach.Visible = AchString != null;
			if( AchString != null )
				Ach.BackTexture = TextureManager.Instance.Load( "Gui\\HUD\\Achievements\\" + AchString + ".png" );
			Controls.Add( Ach );
		}

		public static MainMenuWindow Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Opens the level list.
		/// </summary>
		public void Maps_Click( Button sender )
		{
			LevelsActive = true;
		}
	}
}
