/*
 * Turns contact with its first attached mesh into a call to LogicSystem.PreDeath, then ignores
 * contact for 30 ticks. The handler is unsubscribed on a hit and subscribed again from OnTick when
 * Cooldown reaches 30. AddTimer on the hit and RemoveTimer at the end bracket that countdown.
 */
using System;
using Engine;
using Engine.FileSystem;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.PhysicsSystem;
using GameEntities;
using GameCommon;
using Game;

namespace Core
{
	public class DamagePlatform : LogicObject
	{
		private DamagePlatformType _type;
		public DamagePlatformType Type { get { return _type; } }

		private bool Used;
		private int Cooldown;

		protected override void OnPostCreate2(bool loaded)
		{
			base.OnPostCreate2(loaded);

			if (AttachedObjects.Length > 0)
			{
				MapObjectAttachedMesh attached = AttachedObjects[0] as MapObjectAttachedMesh;

				attached.Collision = true;
				attached.CollisionBody.Collision += CollisionBody_Collision;
			}
		}

		void CollisionBody_Collision(ref CollisionEvent collisionEvent)
		{
			if (!Used)
			{
				GameSystem.LogicSystem.PreDeath();

				MapObjectAttachedMesh attached = AttachedObjects[0] as MapObjectAttachedMesh;

				// Stops listening until the cooldown ends.
				attached.CollisionBody.Collision -= CollisionBody_Collision;

				Used = true;

				AddTimer();
			}
		}

		protected override void OnTick()
		{
			if (!Used)
				base.OnTick();

			if (Used)
			{
				Cooldown++;

				// Cooldown goes 1, 2, ... 30 over the ticks after a hit; resetting it to 0 lets
				// the next hit count from the start.
				if (Cooldown == 30)
				{
					Cooldown = 0;
					Used = false;
					(AttachedObjects[0] as MapObjectAttachedMesh).CollisionBody.Collision += CollisionBody_Collision;

					RemoveTimer();
				}
			}
		}
	}
}
