/*
 * Reacts to contact with its first attached mesh by comparing LogicSystem.HoloKeys with the
 * required count. A match stops LogicSystem's timer and deletes the object; a mismatch shows a
 * message and sets Used, and OnTick clears it 30 ticks later. A contact counts only when no
 * projection or time warp flag is set and the "Obj1" attachment is low enough against "Obj2".
 */
using System;
using Engine;
using Engine.FileSystem;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.PhysicsSystem;

namespace Core
{
	public class FinishObject : LogicObject
	{
		private FinishObjectType _type;
		public FinishObjectType Type { get { return _type; } }

		public static int HoloKeysNeed;

		private bool Used;
		private int cooldown;

		protected override void OnPostCreate2(bool loaded)
		{
			base.OnPostCreate2(loaded);

			// HoloKeysNeed is static, so all FinishObjects share it and the last one created sets
			// its value.
			HoloKeysNeed = Type.HoloKeysNeed;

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
				if (!GameSystem.LogicSystem.Projection & !GameSystem.LogicSystem.TimeWarp_temp & !GameSystem.LogicSystem.TimeWarp_tempInverse)
				{
					Vec3 pos;
					Vec3 pos2;
					Vec3 posScale;
					Quat posRot;

					GetAttachedObjectByAlias("Obj1").GetGlobalTransform(out pos, out posRot, out posScale);
					GetAttachedObjectByAlias("Obj2").GetGlobalTransform(out pos2, out posRot, out posScale);

					// Obj1's Z must be below Obj2's Z minus 2: with Obj2 at 5, Obj1 at 2.9 passes
					// and Obj1 at 3 does not.
					if (pos.Z < (pos2.Z - 2))
					{
						if (Type.HoloKeysNeed == GameSystem.LogicSystem.HoloKeys)
						{
							GameSystem.LogicSystem.Timer(false);

							Used = true;
							SetDeleted();
						}
						else
						{
							GameSystem.GameMessager("Need all Holokeys !");

							Used = true;
							AddTimer();
						}
					}
				}
			}
		}

		protected override void OnTick()
		{
			if (Used)
			{
				cooldown++;
				if (cooldown == 30)
				{
					cooldown = 0;

					Used = false;

					MapObjectAttachedMesh attached = AttachedObjects[0] as MapObjectAttachedMesh;

					attached.Collision = true;
					// Each unlock adds the handler again in place of the one already there.
					attached.CollisionBody.Collision -= CollisionBody_Collision;
					attached.CollisionBody.Collision += CollisionBody_Collision;

					RemoveTimer();
				}
			}
		}
	}
}
