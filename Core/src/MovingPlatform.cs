/*
 * Moves an object attached to the entity named "room" back and forth by a fixed step per tick, and
 * nudges the player unit once after each contact. Length counts steps and Reversed gives the
 * direction. Each normal step marks RewindEnergy at LogicSystem.RewindIndex, and during a time
 * warp a marked slot lets the platform step back. With a switch material set, steps spend
 * RechargeEnergy, which OnDamage refills.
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
using Engine.Utils;

namespace Core
{
	public class MovingPlatform : LogicObject
	{
		private MovingPlatformType _type;
		public MovingPlatformType Type { get { return _type; } }

		/// <summary>
		/// Pos, Sca and Rot are scratch outputs of GetGlobalTransform in PlayerOffset; only Rot is
		/// read.
		/// </summary>
		private Vec3 Pos = Vec3.Zero;
		private Vec3 Sca = Vec3.Zero;
		private Quat Rot;
		private int RechargeEnergy;

		private bool allow = true;

		public bool Used;
		public bool Reversed;
		public int Length;

		/// <summary>
		/// One flag per RewindIndex slot: set by a normal step, cleared by a rewound step or by a
		/// tick without energy, so a warp undoes the ticks whose slots were marked.
		/// </summary>
		bool[] RewindEnergy = new bool[150];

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
				MapObjectAttachedMesh attached = AttachedObjects[0] as MapObjectAttachedMesh;

				attached.CollisionBody.Collision -= CollisionBody_Collision;

				Used = true;
			}
		}

		/// <summary>
		/// Returns the mesh's forward direction scaled by each nonzero direction component in turn:
		/// with X 0.1 and Z 0.05 it is forward × 0.005, and with all three zero it is the bare
		/// forward vector.
		/// </summary>
		private Vec3 PlayerOffset()
		{
			MapObjectAttachedMesh attached = AttachedObjects[0] as MapObjectAttachedMesh;

			attached.GetGlobalTransform(out Pos, out Rot, out Sca);

			Vec3 forward;

			Rot.GetForward(out forward);

			if (Type.XDirection != 0)
			{
				forward *= Type.XDirection;
			}

			if (Type.YDirection != 0)
			{
				forward *= Type.YDirection;
			}

			if (Type.ZDirection != 0)
			{
				forward *= Type.ZDirection;
			}

			return forward;
		}

		protected override void OnTick()
		{
			base.OnTick();

			allow = true;

			// With a switch material set, a tick is allowed only while RechargeEnergy is nonzero;
			// without one, every tick is allowed.
			if (Type.SwitchMaterial != "" && RechargeEnergy == 0)
			{
				allow = false;
			}

			if (!LogicSystem.TimeFreeze)
			{
				if (allow || RewindEnergy[GameSystem.LogicSystem.RewindIndex])
				{
					if (!LogicSystem.Freezed)
					{
						MapObject room = (MapObject)Entities.Instance.GetByName("room");
						MapObjectAttachedMesh attached = AttachedObjects[0] as MapObjectAttachedMesh;

						if (attached.MeshObject.SubObjects[0].MaterialName != Type.SwitchMaterial && Type.SwitchMaterial != "")
						{
							attached.MeshObject.SubObjects[0].MaterialName = Type.SwitchMaterial;
						}

						MapObjectAttachedMapObject moved = room.GetAttachedObjectByAlias(Type.UsedAlias) as MapObjectAttachedMapObject;

						if (!GameSystem.LogicSystem.TimeWarp_temp & !GameSystem.LogicSystem.TimeWarp_tempInverse && allow)
						{
							// Trace with HowManyTicks 3 from Length 0: Length climbs to 3; the
							// tick that finds 3 steps out, sets Reversed and steps back in the
							// block below, so the object holds still; Length then falls to -1, the
							// tick at 0 clearing Reversed.
							if ((Type.HowManyTicks >= Length) & !Reversed)
							{
								if (Type.HowManyTicks != 0)
								{
									moved.PositionOffset += new Vec3(Type.XDirection, Type.YDirection, Type.ZDirection);
								}

								if (Type.HowManyTicks == Length)
								{
									Reversed = true;
								}

								Length++;

								if (Used)
								{
									// The player unit is pushed by PlayerOffset and gains a tenth
									// of it as velocity, once per contact; resubscribing lets the
									// next contact set Used again.
									PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].Position += PlayerOffset();
									PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity += PlayerOffset() / 10;
									Used = false;
									attached.CollisionBody.Collision += CollisionBody_Collision;
								}
							}

							if ((Length >= 0) & Reversed)
							{
								if (Type.HowManyTicks != 0)
								{
									moved.PositionOffset -= new Vec3(Type.XDirection, Type.YDirection, Type.ZDirection);
								}

								if (Length == 0)
								{
									Reversed = false;
								}

								Length--;

								if (Used)
								{
									PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].Position -= PlayerOffset();
									PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity -= PlayerOffset() / 10;
									Used = false;
									attached.CollisionBody.Collision += CollisionBody_Collision;
								}
							}
							RewindEnergy[GameSystem.LogicSystem.RewindIndex] = true;
						}

						// A warp step runs only on a slot marked by a normal step, undoes one step
						// toward the other end, clears the mark and adds 2 energy, a net gain of 1
						// after the decrement below when allowed.
						if ((GameSystem.LogicSystem.TimeWarp_temp | GameSystem.LogicSystem.TimeWarp_tempInverse) && RewindEnergy[GameSystem.LogicSystem.RewindIndex])
						{
							if ((Length > 0) & !Reversed)
							{
								if (Type.HowManyTicks != 0)
								{
									moved.PositionOffset -= new Vec3(Type.XDirection, Type.YDirection, Type.ZDirection);
								}

								Length--;

								if (Length == 0)
								{
									Reversed = true;
								}
							}

							if ((Length < Type.HowManyTicks) & Reversed)
							{
								if (Type.HowManyTicks != 0)
								{
									moved.PositionOffset += new Vec3(Type.XDirection, Type.YDirection, Type.ZDirection);
								}

								Length++;

								if (Length == Type.HowManyTicks)
								{
									Reversed = false;
								}
							}
							RewindEnergy[GameSystem.LogicSystem.RewindIndex] = false;
							RechargeEnergy = RechargeEnergy + 2;
						}

						if (Type.SwitchMaterial != "" && allow)
						{
							RechargeEnergy--;

							if (RechargeEnergy == 0)
							{
								attached.MeshObject.SubObjects[0].MaterialName = Type.BaseMaterial;
							}
						}
					}
				}
			}

			// Out of energy, the current slot is cleared and the switch material is put back to
			// the base material.
			if (!allow)
			{
				RewindEnergy[GameSystem.LogicSystem.RewindIndex] = false;
				MapObjectAttachedMesh attached = AttachedObjects[0] as MapObjectAttachedMesh;

				if (attached.MeshObject.SubObjects[0].MaterialName == Type.SwitchMaterial)
				{
					attached.MeshObject.SubObjects[0].MaterialName = Type.BaseMaterial;
				}
			}
		}

		/// <summary>
		/// Damage adds LogicSystem.RechargeEnergy to this platform's count and sets
		/// LogicSystem.RechargeTick to 85; each allowed tick with a switch material then spends 1.
		/// </summary>
		protected override void OnDamage(MapObject prejudicial, Vec3 pos, Shape shape, float damage, bool allowMoveDamageToParent)
		{
			RechargeEnergy += GameSystem.LogicSystem.RechargeEnergy;
			GameSystem.LogicSystem.RechargeTick = 85;
		}
	}
}
