/*
 * Handles the player using an in-world object: Interact reads the interaction string from the
 * object's type and runs the matching branch, which collects a holo key, shows a helper box,
 * collects a bonus, flips a button and its linked objects, or teleports. Every branch except
 * helper first checks the roll of the first attached mesh and acts only when it lies between -10
 * and 10. Every branch except helper and button gets past that check only when the player
 * character is on the ground. The button branch swaps the mesh material and starts a timer, and
 * OnTick counts ObjectTick until it puts the base material back.
 */
namespace Core
{
	public class Interactivity : LogicObject
	{
		Engine.UISystem.Button.ClickDelegate clickHandler;
		/// <summary>
		/// Set to this on every Interact call, so it holds the object used last; being static, it
		/// is shared by all instances.
		/// </summary>
		public static Interactivity actuallInteraction;

		InteractivityType _type;

		public InteractivityType Type
		{
			get { return _type; }
		}

		string interType;

		/// <summary>
		/// Zero means idle; the button branch sets it to 1 and OnTick counts it up. While it is
		/// nonzero, button and teleport use is ignored.
		/// </summary>
		int ObjectTick = 0;

		//on using object
		public void Interact()
		{
			// Read again on each call; the branches are separate ifs, but at most one string can
			// match.
			interType = Type.Interaction;
			actuallInteraction = this;

			//holo keys
			if (interType == "holokey" && GameSystem.LogicSystem.Projection == false)
			{
				Engine.MapSystem.MapObjectAttachedMesh obj = AttachedObjects[0] as Engine.MapSystem.MapObjectAttachedMesh;

				//preventing taking object (for projection) if it is spawned upside down

				Engine.MathEx.Angles angle = obj.GetBox().Axis.ToAngles();

				// Together with the inner check this needs -10 < Roll < 10: a key flipped to roll
				// 180 fails, roll 5 passes.
				if (angle.Roll < 10)
				{
					if (angle.Roll > -10)
					{
						GameEntities.Character character = Game.PulseShiftWindow.GetPlayerUnit() as GameEntities.Character;

						if (character.IsOnGround())
						{
							// HoloKeys serves as the next free slot before it is incremented, so
							// the first key goes to index 0 and the count becomes 1.
							GameSystem.HolokeysAlias[GameSystem.LogicSystem.HoloKeys] = Type.ObjectAlias;
							GameSystem.LogicSystem.HoloKeys++;
							GameSystem.GameMessager("Total holo keys  " + GameSystem.LogicSystem.HoloKeys.ToString() + " of " + FinishObject.HoloKeysNeed);
							GameSystem.PlayFX("Collect");

							//make such a holo key invisible
							Engine.MapSystem.MapObject room = (Engine.MapSystem.MapObject)Engine.EntitySystem.Entities.Instance.GetByName("room");
							// The key is hidden through the entity named room, by the alias from
							// the type, not through this object.
							room.GetAttachedObjectByAlias(Type.ObjectAlias).Visible = false;
						}
						else
							GameSystem.GameMessager("You need to be on the ground!");
					}
				}
			}

			//helper
			if (interType == "helper")
			{
				// Opens a message box with the type's helper text and passes it the clickHandler
				// field.
				Game.GameEngineApp.Instance.ControlManager.Controls.Add(new Game.MessageBoxWindow(Type.HelperText, "Helper", clickHandler));
			}

			//bonus
			if (interType == "bonus")
			{
				Engine.MapSystem.MapObjectAttachedMesh obj = AttachedObjects[0] as Engine.MapSystem.MapObjectAttachedMesh;

				//portect of taking bonuses upside down (teleported by the altar ray)
				Engine.MathEx.Angles angle = obj.GetBox().Axis.ToAngles();

				if (angle.Roll < 10)
				{
					if (angle.Roll > -10)
					{
						GameEntities.Character character = Game.PulseShiftWindow.GetPlayerUnit() as GameEntities.Character;

						if (character.IsOnGround())
						{
							GameSystem.BonusTaken = true;
							GameSystem.GameMessager("Bonus Collected");

							//making rewinds full
							if (GameSystem.Difficulty == -1)
							{
								// Only at difficulty -1: refills rewinds to 3 and shows all three
								// green rewind marks on the HUD.
								GameSystem.RewindsLeft = 3;
								Game.PulseShiftWindow.hudControl.Controls["Rewind1/Green"].Visible = true;
								Game.PulseShiftWindow.hudControl.Controls["Rewind2/Green"].Visible = true;
								Game.PulseShiftWindow.hudControl.Controls["Rewind3/Green"].Visible = true;
							}

							GameSystem.PlayFX("Collect");

							//make such a bonus invisible
							Engine.MapSystem.MapObject room = (Engine.MapSystem.MapObject)Engine.EntitySystem.Entities.Instance.GetByName("room");
							room.GetAttachedObjectByAlias(Type.ObjectAlias).Visible = false;
						}
						else
							GameSystem.GameMessager("You need to be on the ground!");
					}
				}
			}

			//buttons
			if (interType == "button" && ObjectTick == 0 && GameSystem.LogicSystem.isRotating == false)
			{
				GameEntities.Character character = Game.PulseShiftWindow.GetPlayerUnit() as GameEntities.Character;

				//only from the ground
				if (character.IsOnGround())
				{
					// Reached only when no tick count is running, the room isn't rotating and the
					// player is on the ground.
					Engine.MapSystem.MapObject room = (Engine.MapSystem.MapObject)Engine.EntitySystem.Entities.Instance.GetByName("room");

					Engine.MapSystem.MapObjectAttachedMesh obj = AttachedObjects[0] as Engine.MapSystem.MapObjectAttachedMesh;

					//activate only if on top of it
					Engine.MathEx.Angles angle = obj.GetBox().Axis.ToAngles();

					if (angle.Roll < 10)
					{
						// The roll bound and the "flip" action are checked together; any other
						// action does nothing here.
						if (angle.Roll > -10 && Type.ObjectAction == "flip")
						{
							// Only a non-empty switch material starts the tick count; without one
							// the button has no cooldown.
							if (Type.SwitchMaterial != "")
							{
								obj.MeshObject.SubObjects[0].MaterialName = Type.SwitchMaterial;

								ObjectTick++;
								AddTimer();
							}

							//rotate objects
							if (Type.ObjectAlias != "" && Type.ObjectAlias != null && room.GetAttachedObjectByAlias(Type.ObjectAlias) != null)
							{
								Engine.MapSystem.MapObjectAttachedObject target = room.GetAttachedObjectByAlias(Type.ObjectAlias);
								// The quaternion is (0, 0, sin 90°, cos 90°) = (0, 0, 1, 0), a
								// half turn about Z. It is multiplied onto the current offset, so
								// each press turns the target again and two presses bring it back.
								target.RotationOffset = target.RotationOffset * new Engine.MathEx.Quat(new Engine.MathEx.Vec3(0, 0, Engine.MathEx.MathFunctions.Sin(new Engine.MathEx.Degree(180).InRadians() / 2)), Engine.MathEx.MathFunctions.Cos(new Engine.MathEx.Degree(180).InRadians() / 2));
							}
							// Same half turn for the second and third aliases; each is skipped
							// when its alias is empty, null or not found in room.
							if (Type.ObjectAlias2 != "" && Type.ObjectAlias2 != null && room.GetAttachedObjectByAlias(Type.ObjectAlias2) != null)
							{
								Engine.MapSystem.MapObjectAttachedObject target = room.GetAttachedObjectByAlias(Type.ObjectAlias2);
								target.RotationOffset = target.RotationOffset * new Engine.MathEx.Quat(new Engine.MathEx.Vec3(0, 0, Engine.MathEx.MathFunctions.Sin(new Engine.MathEx.Degree(180).InRadians() / 2)), Engine.MathEx.MathFunctions.Cos(new Engine.MathEx.Degree(180).InRadians() / 2));
							}
							if (Type.ObjectAlias3 != "" && Type.ObjectAlias3 != null && room.GetAttachedObjectByAlias(Type.ObjectAlias3) != null)
							{
								Engine.MapSystem.MapObjectAttachedObject target = room.GetAttachedObjectByAlias(Type.ObjectAlias3);
								target.RotationOffset = target.RotationOffset * new Engine.MathEx.Quat(new Engine.MathEx.Vec3(0, 0, Engine.MathEx.MathFunctions.Sin(new Engine.MathEx.Degree(180).InRadians() / 2)), Engine.MathEx.MathFunctions.Cos(new Engine.MathEx.Degree(180).InRadians() / 2));
							}

						}
					}
				}
			}

			//teleports
			if (interType == "teleport" && ObjectTick == 0 && GameSystem.LogicSystem.isRotating == false && GameSystem.LogicSystem.Projection == true)
			{
				// Needs projection on, while holo keys need it off.
				GameEntities.Character character = Game.PulseShiftWindow.GetPlayerUnit() as GameEntities.Character;

				Engine.MapSystem.MapObjectAttachedMesh obj = AttachedObjects[0] as Engine.MapSystem.MapObjectAttachedMesh;

				//check may teleport be upside down
				Engine.MathEx.Angles angle = obj.GetBox().Axis.ToAngles();

				if (angle.Roll < 10)
				{
					if (obj.GetBox().Axis.ToAngles().Roll > -10)
					{
						if (character.IsOnGround() == true)
						{
							//remember pos
							Engine.MathEx.Vec3 position = Game.PulseShiftWindow.GetPlayerUnit().Position;
							// Position and look direction are saved before Project so they can be
							// restored after it.
							Engine.MathEx.SphereDir dir = GameEntities.PlayerIntellect.Instance.LookDirection;

							//teleport
							GameSystem.LogicSystem.Project();

							//set pos back changings coords by Y
							GameEntities.PlayerIntellect.Instance.LookDirection = dir;
							Game.PulseShiftWindow.GetPlayerUnit().Position = position;
							// Sets the old transform to the restored position as well, with
							// identity rotation and unit scale.
							Game.PulseShiftWindow.GetPlayerUnit().SetOldTransform(position, Engine.MathEx.Quat.Identity, new Engine.MathEx.Vec3(1, 1, 1));
						}
					}
				}
			}
		}

		/// <summary>
		/// Counts ObjectTick up by one each tick; starting from 1 it reaches 5 on the fourth tick,
		/// then restores BaseMaterial, resets to 0 and removes the timer that AddTimer started.
		/// </summary>
		protected override void OnTick()
		{
			base.OnTick();

			if (ObjectTick > 0)
			{
				ObjectTick++;

				if (ObjectTick == 5)
				{
					Engine.MapSystem.MapObjectAttachedMesh obj = AttachedObjects[0] as Engine.MapSystem.MapObjectAttachedMesh;
					obj.MeshObject.SubObjects[0].MaterialName = Type.BaseMaterial;

					ObjectTick = 0;
					RemoveTimer();
				}
			}
		}
	}
}
