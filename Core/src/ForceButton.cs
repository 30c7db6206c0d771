/*
 * A button that, on contact while level, acts on up to three objects attached to the entity named
 * "room" and then sinks. ObjectAction picks the effect: "flip" turns each configured object half a
 * turn about Z, and "flippuzzle" also slides it by its offset, one way on a press and back on the
 * next. OnTick runs the sinking between AddTimer on the press and RemoveTimer five ticks later.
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
	public class ForceButton : LogicObject
	{
		private ForceButtonType _type;
		public ForceButtonType Type { get { return _type; } }

		/// <summary>
		/// Set by an accepted press; while set, contacts do nothing and OnTick sinks the button
		/// instead of running the base tick.
		/// </summary>
		public bool Used;
		public int Ticker;
		/// <summary>
		/// Records which way the flippuzzle slide last went: false means the next press subtracts
		/// the offsets, true means it adds them back.
		/// </summary>
		public bool AlreadyUsed;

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

		/// <summary>
		/// Turns collision on and adds the collision handler, in place of one already subscribed.
		/// </summary>
		public void AddCollision()
		{
			if (AttachedObjects.Length > 0)
			{
				MapObjectAttachedMesh attached = AttachedObjects[0] as MapObjectAttachedMesh;

				attached.Collision = true;
				attached.CollisionBody.Collision -= CollisionBody_Collision;
				attached.CollisionBody.Collision += CollisionBody_Collision;
			}
		}

		void CollisionBody_Collision(ref CollisionEvent collisionEvent)
		{
			MapObjectAttachedMesh attached = AttachedObjects[0] as MapObjectAttachedMesh;

			// The roll of the mesh's box axis must lie strictly between -10 and 10, so a contact
			// while the button is tilted past that does nothing.
			Angles rot = attached.GetBox().Axis.ToAngles();

			if (rot.Roll < 10)
			{
				if (attached.GetBox().Axis.ToAngles().Roll > -10f)
				{
					if (!Used)
					{
						AddTimer();

						// An entity named "room" must exist; the aliases below are looked up among
						// its attached objects.
						MapObject room = (MapObject)Entities.Instance.GetByName("room");

						if (Type.ObjectAction == "flip")
						{
							// An alias is skipped when it is null, empty or not attached to the
							// room.
							if (Type.ObjectAlias != "" && Type.ObjectAlias != null && room.GetAttachedObjectByAlias(Type.ObjectAlias) != null)
							{
								// The half-angle is 90 degrees, so the quaternion is (0, 0, sin
								// 90°, cos 90°) = (0, 0, 1, 0), a 180-degree turn about Z; two
								// such turns cancel.
								room.GetAttachedObjectByAlias(Type.ObjectAlias).RotationOffset *= new Quat(new Vec3(0.0f, 0.0f, MathFunctions.Sin(new Degree(180).InRadians() / 2)), MathFunctions.Cos(new Degree(180).InRadians() / 2));
							}

							if (Type.ObjectAlias2 != "" && Type.ObjectAlias2 != null && room.GetAttachedObjectByAlias(Type.ObjectAlias2) != null)
							{
								room.GetAttachedObjectByAlias(Type.ObjectAlias2).RotationOffset *= new Quat(new Vec3(0.0f, 0.0f, MathFunctions.Sin(new Degree(180).InRadians() / 2)), MathFunctions.Cos(new Degree(180).InRadians() / 2));
							}

							if (Type.ObjectAlias3 != "" && Type.ObjectAlias3 != null && room.GetAttachedObjectByAlias(Type.ObjectAlias3) != null)
							{
								room.GetAttachedObjectByAlias(Type.ObjectAlias3).RotationOffset *= new Quat(new Vec3(0.0f, 0.0f, MathFunctions.Sin(new Degree(180).InRadians() / 2)), MathFunctions.Cos(new Degree(180).InRadians() / 2));
							}
						}

						if (Type.ObjectAction == "flippuzzle")
						{
							// Every slot reads the flag as it was before the press, so all of them
							// shift the same way.
							bool alreadyUsed = AlreadyUsed;
							if (Type.ObjectAlias != "" && Type.ObjectAlias != null && room.GetAttachedObjectByAlias(Type.ObjectAlias) != null)
							{
								room.GetAttachedObjectByAlias(Type.ObjectAlias).RotationOffset *= new Quat(new Vec3(0.0f, 0.0f, MathFunctions.Sin(new Degree(180).InRadians() / 2)), MathFunctions.Cos(new Degree(180).InRadians() / 2));

								// With the default offset (-0.6823, 0, 0), the first press
								// subtracts it and raises X by 0.6823, and the next press adds it
								// back; if no alias is configured, AlreadyUsed does not change.
								if (!alreadyUsed)
								{
									room.GetAttachedObjectByAlias(Type.ObjectAlias).PositionOffset -= Type.ObjectOffset;

									AlreadyUsed = true;
								}
								else
								{
									room.GetAttachedObjectByAlias(Type.ObjectAlias).PositionOffset += Type.ObjectOffset;
									AlreadyUsed = false;
								}
							}

							if (Type.ObjectAlias2 != "" && Type.ObjectAlias2 != null && room.GetAttachedObjectByAlias(Type.ObjectAlias2) != null)
							{
								room.GetAttachedObjectByAlias(Type.ObjectAlias2).RotationOffset *= new Quat(new Vec3(0.0f, 0.0f, MathFunctions.Sin(new Degree(180).InRadians() / 2)), MathFunctions.Cos(new Degree(180).InRadians() / 2));

								if (!alreadyUsed)
								{
									room.GetAttachedObjectByAlias(Type.ObjectAlias2).PositionOffset -= Type.ObjectOffset2;

									AlreadyUsed = true;
								}
								else
								{
									room.GetAttachedObjectByAlias(Type.ObjectAlias2).PositionOffset += Type.ObjectOffset2;
									AlreadyUsed = false;
								}
							}

							if (Type.ObjectAlias3 != "" && Type.ObjectAlias3 != null && room.GetAttachedObjectByAlias(Type.ObjectAlias3) != null)
							{
								room.GetAttachedObjectByAlias(Type.ObjectAlias3).RotationOffset *= new Quat(new Vec3(0.0f, 0.0f, MathFunctions.Sin(new Degree(180).InRadians() / 2)), MathFunctions.Cos(new Degree(180).InRadians() / 2));

								if (!alreadyUsed)
								{
									room.GetAttachedObjectByAlias(Type.ObjectAlias3).PositionOffset -= Type.ObjectOffset3;

									AlreadyUsed = true;
								}
								else
								{
									room.GetAttachedObjectByAlias(Type.ObjectAlias3).PositionOffset += Type.ObjectOffset3;
									AlreadyUsed = false;
								}
							}
						}

						Used = true;
					}
				}
			}
		}

		protected override void OnTick()
		{
			if (!Used)
				base.OnTick();

			if (Used)
			{
				// Each tick lowers the button by 0.04 on Z; over the five ticks counted before
				// RemoveTimer that is 0.2 in total.
				AttachedObjects[0].PositionOffset += new Vec3(0.0f, 0.0f, -0.04f);

				Ticker++;

				if (Ticker == 5)
				{
					RemoveTimer();
				}
			}
		}
	}
}
