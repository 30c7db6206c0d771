using System.Collections.Generic;
using Engine;
using Engine.UISystem;

namespace Game
{
	/// <summary>
	/// The game's application: the root control of the screen, the messages shown on screen and the
	/// map asked to be loaded next.
	/// </summary>
	public class GameEngineApp : EngineApp
	{
		static GameEngineApp instance;

		ScreenControlManager controlManager = new ScreenControlManager();
		List<string> screenMessages = new List<string>();

		public GameEngineApp()
		{
			instance = this;
		}

		public static new GameEngineApp Instance
		{
			get { return instance; }
		}

		public ScreenControlManager ControlManager
		{
			get { return controlManager; }
		}

		/// <summary>
		/// The messages shown on screen, the newest last.
		/// </summary>
		public IList<string> ScreenMessages
		{
			get { return screenMessages; }
		}

		/// <summary>
		/// The map to load next; null when none is asked for. The program that runs the game loads
		/// it and sets this back to null.
		/// </summary>
		public string NeedMapLoadName { get; set; }

		public void AddScreenMessage( string text )
		{
			screenMessages.Add( text );
		}

		public void SetNeedMapLoad( string fileName )
		{
			NeedMapLoadName = fileName;
		}
	}
}
