// Stand-in for the engine's EngineApp (namespace Engine): the running application with its time
// scale and default sound channel group. The game's application class derives from it; until one is
// made, a plain one stands as the instance.
using Engine.SoundSystem;

namespace Engine
{
	public class EngineApp
	{
		static EngineApp instance = new EngineApp();

		ChannelGroup defaultSoundChannelGroup = new ChannelGroup( "Default" );

		/// <summary>
		/// The last application made becomes the instance.
		/// </summary>
		protected EngineApp()
		{
			instance = this;
		}

		public static EngineApp Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// How fast game time runs against real time: 1 is normal.
		/// </summary>
		public float TimeScale { get; set; } = 1;

		public ChannelGroup DefaultSoundChannelGroup
		{
			get { return defaultSoundChannelGroup; }
		}
	}
}
