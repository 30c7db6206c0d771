// Stand-in for the SDK library GameEntities: Dynamic, the base of the game's objects that can be
// animated, play sounds and take damage. No models are animated and no audio is made; the animation
// asked for and the sounds played are kept.
using Engine;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Engine.SoundSystem;

namespace GameEntities
{
	public class DynamicType : MapObjectType
	{
	}

	public class Dynamic : MapObject
	{
		/// <summary>
		/// The animation last asked for by UpdateBaseAnimation; null before.
		/// </summary>
		public string BaseAnimationName { get; private set; }

		protected void UpdateBaseAnimation( string animationBaseName, bool allowRandomAnimationNumber, bool loop, float velocity )
		{
			BaseAnimationName = animationBaseName;
		}

		/// <summary>
		/// Plays the sound at the object through the default sound channel group.
		/// </summary>
		protected VirtualChannel SoundPlay3D( string name, float priority, bool needUpdate )
		{
			Sound sound = SoundWorld.Instance.SoundCreate( name, SoundMode.Mode3D );
			return SoundWorld.Instance.SoundPlay( sound, EngineApp.Instance.DefaultSoundChannelGroup, priority, false );
		}

		/// <summary>
		/// Hits the object: OnDamage gets the hit.
		/// </summary>
		public void DoDamage( MapObject prejudicial, Vec3 pos, Shape shape, float damage, bool allowMoveDamageToParent )
		{
			OnDamage( prejudicial, pos, shape, damage, allowMoveDamageToParent );
		}

		protected virtual void OnDamage( MapObject prejudicial, Vec3 pos, Shape shape, float damage, bool allowMoveDamageToParent )
		{
		}
	}
}
