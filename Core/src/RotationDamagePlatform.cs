/*
 * Extends the rotating platform so that touching it calls LogicSystem.PreDeath. The first contact
 * removes the collision handler and starts a timer. After 30 ticks OnTick adds the handler back
 * and stops the timer, so the platform can fire again.
 */
using System;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.Renderer;
using Engine.FileSystem;
using Engine.SoundSystem;
using Engine.PhysicsSystem;
using Engine.UISystem;
using GameEntities;

namespace Core
{
		public class RotationDamagePlatformType : RotationPlatformType
	{
	}
	// ==========================================================================================================
	public class RotationDamagePlatform : RotationPlatform
	{
		
		
		private RotationDamagePlatformType _type;

		public RotationDamagePlatformType Type
		{
			get
			{
				return _type;
			}
		}

		

		protected override void OnPostCreate2( bool loaded )
		{
			base.OnPostCreate2(loaded);

			if( AttachedObjects.Length > 0 )
			{
				MapObjectAttachedMesh attachedMesh = AttachedObjects[ 0 ] as MapObjectAttachedMesh;
				attachedMesh.Collision = true;
				attachedMesh.CollisionBody.Collision += new Body.CollisionDelegate( CollisionBody_Collision );
			}
		}


		bool Used;
		/// <summary>
		/// Counts the ticks since the last accepted contact.
		/// </summary>
		int Cooldown;
		void CollisionBody_Collision( ref CollisionEvent collisionEvent )
		{
			if (!Used)
			{
				GameSystem.LogicSystem.PreDeath();
				MapObjectAttachedMesh attachedMesh = AttachedObjects[0] as MapObjectAttachedMesh;
				// With the handler removed here, contacts during the cooldown cannot call PreDeath
				// again.
				attachedMesh.CollisionBody.Collision -= new Body.CollisionDelegate(CollisionBody_Collision);
				Used = true;
				AddTimer();
			}
		}

		override protected void OnTick()
		{
			base.OnTick();
			if (!Used)
			{
				base.OnTick();
			}

			if (Used)
			{
				Cooldown++;
				// The cooldown is fixed: the handler returns on the 30th tick after contact, and
				// Cooldown is reset so the next contact starts again from zero.
				if (Cooldown == 30)
				{
					Cooldown = 0;
					Used = false;
					(AttachedObjects[0] as MapObjectAttachedMesh).CollisionBody.Collision += new Body.CollisionDelegate(CollisionBody_Collision);
					RemoveTimer();

				}
			}
		}

	}

}
