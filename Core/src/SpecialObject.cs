/*
 * Implements a trigger object that, on contact, passes its configured map path to the game window
 * as the crack level. It then calls CrackIn or CrackOut on the logic system, depending on that
 * path. The collision handler fires only when the object is not already used and no crack-out is
 * active. It marks the object deleted, and for each crack-out path it records a flag in the
 * achievement counter. OnTick later counts Type.Delay ticks, clears Used and, depending on the
 * type's flags, re-arms the handler and schedules deletion.
 */
using System;

using Engine;
using Engine.Utils;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.EntitySystem;
using Engine.SoundSystem;
using Engine.Renderer;
using Engine.PhysicsSystem;
using GameEntities;

namespace Core
{
	public class SpecialObject : LogicObject
	{
		private SpecialObjectType _type;

		private bool Used;
		/// <summary>
		/// Counts the ticks spent in the Used state; reset when it reaches Type.Delay.
		/// </summary>
		private int delayTicks;


		public SpecialObjectType Type
		{
			get { return _type; }
		}

		protected override void OnPostCreate2( bool loaded )
		{
			base.OnPostCreate2( loaded );

			if( AttachedObjects.Length > 0 )
			{
				MapObjectAttachedMesh attachedMesh = AttachedObjects[ 0 ] as MapObjectAttachedMesh;
				attachedMesh.Collision = true;
				attachedMesh.CollisionBody.Collision += new Body.CollisionDelegate( CollisionBody_Collision );
			}
		}

		private void CollisionBody_Collision( ref CollisionEvent collisionEvent )
		{
			if( !Used && !GameSystem.CrackOut )
			{
				Game.PulseShiftWindow.CrackLevel = Type.Script;
				Used = true;
				// The player's velocity is saved before the level switch and written back at the
				// end. The player keeps the speed it had at contact, whatever the calls in between
				// do to it.
				Vec3 velocity = Game.PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity;
				SetDeleted();
				// The counter holds ten '0'/'1' characters, one per crack-out map, and a bare "0"
				// is widened to ten zeros before any splice.
				if (Achievements.TimeTravelerCounter == "0")
					Achievements.TimeTravelerCounter = "0000000000";
				#region Alternatives
				if (Type.Script == @"Maps\Chapter 2 - Red Chains Alternative\Map.map")
				{
					GameSystem.LogicSystem.CrackIn();
				}
				if (Type.Script == @"Maps\Chapter 2 - Hypergate\Map.map")
				{
					GameSystem.LogicSystem.CrackOut();
					// Each crack-out branch overwrites one position with '1' and keeps the length
					// at ten. Example: "0000000000" becomes "1000000000" after Hypergate, or
					// "0100000000" after Red Chains. The splices need exactly ten characters,
					// because Substring throws on a shorter string.
					Achievements.TimeTravelerCounter = "1" + Achievements.TimeTravelerCounter.Substring(1, 9);
				}
				if (Type.Script == @"Maps\Chapter 3 - Hypergate Alternative\Map.map")
				{
					GameSystem.LogicSystem.CrackIn();
				}
				if (Type.Script == @"Maps\Chapter 3 - Red Chains\Map.map")
				{
					GameSystem.LogicSystem.CrackOut();
					Achievements.TimeTravelerCounter = Achievements.TimeTravelerCounter.Substring(0, 1) + "1" + Achievements.TimeTravelerCounter.Substring(2, 8);
				}
				if (Type.Script == @"Maps\Chapter 3 - Easy Way I Alternative\Map.map")
				{
					GameSystem.LogicSystem.CrackIn();
				}
				if (Type.Script == @"Maps\Chapter 3 - Three Pistons\Map.map")
				{
					GameSystem.LogicSystem.CrackOut();
					Achievements.TimeTravelerCounter = Achievements.TimeTravelerCounter.Substring(0, 2) + "1" + Achievements.TimeTravelerCounter.Substring(3, 7);
				}
				if (Type.Script == @"Maps\Chapter 3 - Crossroad Alternative\Map.map")
				{
					GameSystem.LogicSystem.CrackIn();
				}
				if (Type.Script == @"Maps\Chapter 3 - Seven Ribs\Map.map")
				{
					GameSystem.LogicSystem.CrackOut();
					Achievements.TimeTravelerCounter = Achievements.TimeTravelerCounter.Substring(0, 3) + "1" + Achievements.TimeTravelerCounter.Substring(4, 6);
				}

				if (Type.Script == @"Maps\Chapter 4 - Turbo Ride Alternative\Map.map")
				{
					GameSystem.LogicSystem.CrackIn();
				}
				if (Type.Script == @"Maps\Chapter 4 - Sequence\Map.map")
				{
					GameSystem.LogicSystem.CrackOut();
					Achievements.TimeTravelerCounter = Achievements.TimeTravelerCounter.Substring(0, 4) + "1" + Achievements.TimeTravelerCounter.Substring(5, 5);
				}
				if (Type.Script == @"Maps\Chapter 4 - Tetra Frames Alternative\Map.map")
				{
					GameSystem.LogicSystem.CrackIn();
				}
				if (Type.Script == @"Maps\Chapter 4 - Floors\Map.map")
				{
					GameSystem.LogicSystem.CrackOut();
					Achievements.TimeTravelerCounter = Achievements.TimeTravelerCounter.Substring(0, 5) + "1" + Achievements.TimeTravelerCounter.Substring(6, 4);
				}

				if (Type.Script == @"Maps\Chapter 5 - Aimed Alternative\Map.map")
				{
					GameSystem.LogicSystem.CrackIn();
				}
				if (Type.Script == @"Maps\Chapter 5 - Tram Ride\Map.map")
				{
					GameSystem.LogicSystem.CrackOut();
					Achievements.TimeTravelerCounter = Achievements.TimeTravelerCounter.Substring(0, 6) + "1" + Achievements.TimeTravelerCounter.Substring(7, 3);
				}
				if (Type.Script == @"Maps\Chapter 5 - Squares Alternative\Map.map")
				{
					GameSystem.LogicSystem.CrackIn();
				}
				if (Type.Script == @"Maps\Chapter 5 - Watches\Map.map")
				{
					GameSystem.LogicSystem.CrackOut();
					Achievements.TimeTravelerCounter = Achievements.TimeTravelerCounter.Substring(0, 7) + "1" + Achievements.TimeTravelerCounter.Substring(8, 2);
				}

				if (Type.Script == @"Maps\Chapter 6 - Laser Sentinels Alternative\Map.map")
				{
					GameSystem.LogicSystem.CrackIn();
				}
				if (Type.Script == @"Maps\Chapter 6 - Fractals\Map.map")
				{
					GameSystem.LogicSystem.CrackOut();
					Achievements.TimeTravelerCounter = Achievements.TimeTravelerCounter.Substring(0, 8) + "1" + Achievements.TimeTravelerCounter.Substring(9, 1);
				}
				if (Type.Script == @"Maps\Chapter 6 - Sharp Blades Alternative\Map.map")
				{
					GameSystem.LogicSystem.CrackIn();
				}
				if (Type.Script == @"Maps\Chapter 6 - Tetra Frames\Map.map")
				{
					GameSystem.LogicSystem.CrackOut();
					Achievements.TimeTravelerCounter = Achievements.TimeTravelerCounter.Substring(0, 9) + "1";
				}
				#endregion

				Game.PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity = velocity;
			}
			// If a crack-out is already active, the contact only sets Used, so later contacts are
			// ignored until OnTick's delay clears it.
			if( GameSystem.CrackOut )
			{
				Used = true;
			}
		}

		protected override void OnTick()
		{
			if (Used)
			{

				delayTicks++;
				// Example: Delay 30 clears Used on the 30th tick in the Used state. A Delay of
				// zero or less never matches, so Used stays set.
				if (delayTicks == Type.Delay)
				{
					delayTicks = 0;
					Used = false;
					if (Type.Repeat)
					{
						// Assumes the first attached object is a mesh; the handler is added again
						// on every repeat, in place of the one added in OnPostCreate2.
						MapObjectAttachedMesh attachedMesh = AttachedObjects[0] as MapObjectAttachedMesh;
						attachedMesh.Collision = true;
						attachedMesh.CollisionBody.Collision -= new Body.CollisionDelegate(CollisionBody_Collision);
						attachedMesh.CollisionBody.Collision += new Body.CollisionDelegate(CollisionBody_Collision);
					}
					RemoveTimer();
					// With Delete set, the object is scheduled for deletion once the delay ends,
					// whether or not Repeat re-armed it.
					if (Type.Delete)
						SetShouldDelete();



			
				}
			}
		}




	}
}
