/*
 * Holds one rewind snapshot: position, velocity and look direction, plus an offset, a rotation
 * stored as text and a frozen flag; the constructor copies each argument into the field of the
 * same name.
 */
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.UISystem;
using Engine.PhysicsSystem;
using Engine.Renderer;
using Engine.MapSystem;
using Engine.SoundSystem;
using GameCommon;
using GameEntities;

namespace Core
{
	public class Rewind
	{
		public Vec3 Position;
		public Vec3 Velocity;
		public SphereDir LookDir;

		public Vec3 UseOldOffset;
		public string OldRotation;

		public bool Freezed;

		public Rewind( Vec3 Position, Vec3 Velocity, SphereDir LookDir, Vec3 UseOldOffset, string OldRotation, bool Freezed )
		{
			this.Position = Position;
			this.Velocity = Velocity;
			this.LookDir = LookDir;

			this.UseOldOffset = UseOldOffset;
			this.OldRotation = OldRotation;

			this.Freezed = Freezed;
		}
	}
}
