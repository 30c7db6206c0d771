using Engine.UISystem;

namespace Game
{
	/// <summary>
	/// The window that shows the game world. Its BackColor covers the screen: the crack fades it to
	/// white.
	/// </summary>
	public class GameWindow : Control
	{
		static GameWindow instance;

		/// <summary>
		/// The camera's field of view in degrees: 70 normally, raised by the rewind.
		/// </summary>
		public static float fov = 70;

		public GameWindow()
		{
			instance = this;
		}

		public static GameWindow Instance
		{
			get { return instance; }
		}
	}
}
