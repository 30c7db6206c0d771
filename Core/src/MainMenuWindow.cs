using Core;
using Engine.MathEx;
using Engine.Renderer;
using Engine.UISystem;

namespace Game
{
	/// <summary>
	/// The main menu: the profile in use, the level to continue, the level list (opened with Maps,
	/// closed with Back) and the banner of an achievement won in the last game.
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
			AddButton( "Maps", MapsButton_Click );
			AddButton( "Back", BackButton_Click );
		}

		void AddButton( string name, Button.ClickDelegate handler )
		{
			Button button = new Button();
			button.Name = name;
			button.Text = name;
			button.Click += handler;
			Controls.Add( button );
		}

		// The app opens the menu (adds it to its ControlManager): the menu's logic starts.
		protected override void OnAttach()
		{
			base.OnAttach();
			GameSystem.MenuLogicSystem();
		}

		// The level list opens once the blur has built up (LogicSystem calls Maps_Click).
		void MapsButton_Click( Button sender )
		{
			GameSystem.LogicSystem.MenuButton = sender;
			GameSystem.LogicSystem.MapsSelect();
		}

		void BackButton_Click( Button sender )
		{
			GameSystem.LogicSystem.MenuSelect();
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
