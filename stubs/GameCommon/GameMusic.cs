// Stand-in for the SDK library GameCommon: the game's music. No audio is made; the music channel is
// a sound channel that always exists, so pausing and resuming it are plain values a run can read.
using Engine.SoundSystem;

namespace GameCommon
{
	public static class GameMusic
	{
		static VirtualChannel musicChannel = new VirtualChannel( new Sound( "", SoundMode.Loop ),
			new ChannelGroup( "Music" ), 1, false );

		/// <summary>
		/// The channel of the music being played; never null.
		/// </summary>
		public static VirtualChannel MusicChannel
		{
			get { return musicChannel; }
		}
	}
}
