// Stand-in for the engine's sound system (namespace Engine.SoundSystem): no audio is made. Sounds and
// channels only remember what was played, so a run can read it back; pitch, pause and stop are plain values.
using System.Collections.Generic;

namespace Engine.SoundSystem
{
	public enum SoundMode
	{
		Play = 0,
		Mode3D = 1,
		Loop = 2,
	}

	public class Sound
	{
		string name;

		public Sound( string name, SoundMode mode )
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}
	}

	public class ChannelGroup
	{
		public ChannelGroup( string name )
		{
		}

		public float Pitch { get; set; } = 1;
	}

	public class VirtualChannel
	{
		Sound currentSound;

		public VirtualChannel( Sound sound, ChannelGroup group, float priority, bool pause )
		{
			currentSound = sound;
			Pause = pause;
		}

		public Sound CurrentSound
		{
			get { return currentSound; }
		}

		public bool Pause { get; set; }

		public bool Stopped { get; private set; }

		public void Stop()
		{
			Stopped = true;
		}
	}

	public class SoundWorld
	{
		static SoundWorld instance = new SoundWorld();

		ChannelGroup masterChannelGroup = new ChannelGroup( "Master" );
		List<VirtualChannel> playedChannels = new List<VirtualChannel>();

		public static SoundWorld Instance
		{
			get { return instance; }
		}

		public ChannelGroup MasterChannelGroup
		{
			get { return masterChannelGroup; }
		}

		//every channel started by SoundPlay, oldest first
		public IList<VirtualChannel> PlayedChannels
		{
			get { return playedChannels.AsReadOnly(); }
		}

		public Sound SoundCreate( string name, SoundMode mode )
		{
			return new Sound( name, mode );
		}

		public VirtualChannel SoundPlay( Sound sound, ChannelGroup group, float priority, bool paused )
		{
			VirtualChannel channel = new VirtualChannel( sound, group, priority, paused );
			playedChannels.Add( channel );
			return channel;
		}
	}
}
