/*
 * Saves a checkpoint and restores it for the level object named "room", using static fields only.
 * DoImprint spends one use and copies the level transform, every attached object's offsets, moving
 * platform and button state, the six axis strings from LogicSystem, key and bonus visibility, and
 * the player's position and look direction. Use writes the same data back in the same order,
 * resets player speed, life energy and the time warp recorder, and charges a use on every restore
 * after the first. Both methods reset MPsIndex and walk AttachedObjects in the same order, so
 * saved slots line up with the objects they came from.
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
		/// <summary>
		/// Static checkpoint storage. One imprint at a time holds the level rotation, each attached
		/// object's offsets, moving platform and button state, keys, bonus and player position.
		/// </summary>
		public class Imprint
		{
			/// <summary>
			/// Number of imprints left. DoImprint lowers it when it records, and Use lowers it on
			/// repeat restores. For example, with 3, DoImprint leaves 2, the first Use costs
			/// nothing, and two more Use calls bring it to 0.
			/// </summary>
			public static int Uses = 0;
			/// <summary>
			/// Sized for at most 1000 attached objects on the "room" object; the per-platform
			/// arrays hold at most 35 moving platforms and buttons combined.
			/// </summary>
			public static Quat[] RotationSave = new Quat[1000];
			public static Vec3[] PositionSave = new Vec3[1000];
			public static bool[] ReverseSave = new bool[35];
			public static int[] LengthSave = new int[35];
			public static bool[] ForceButtonAlreadyUsedSave = new bool[35];
			public static bool[] ForceButtonUsedSave = new bool[35];
			/// <summary>
			/// Next free slot in the per-platform arrays during one pass. It is reset to 0 at the
			/// start of each pass.
			/// </summary>
			public static int MPsIndex = 0;
			/// <summary>
			/// Use does nothing unless this is set. DoImprint sets it after a successful record,
			/// and Use clears it once Uses reaches 0.
			/// </summary>
			public static bool Imprinted = false;
			/// <summary>
			/// When set, the next Use costs one imprint and shows the count instead of a random
			/// message.
			/// </summary>
			public static bool Repeat = false;
			/// <summary>
			/// The level captured at imprint time. Use restores transforms onto this object.
			/// </summary>
			public static MapObject Level;
			public static Vec3 Position;
			public static SphereDir LookDir;
			public static Quat LevelRotation;
			public static Vec3 LevelPosition;

			/// <summary>
			/// Copied from and back to the LogicSystem fields of the same names.
			/// </summary>
			public static string Xplus;
			public static string Xminus;
			public static string Yplus;
			public static string Yminus;
			public static string Zplus;
			public static string Zminus;

			public static bool Holokey1;
			public static bool Holokey5;
			public static bool Holokey2;
			public static bool Holokey6;
			public static bool Holokey3;
			public static bool Holokey7;
			public static bool Holokey4;
			public static bool Holokey8;
			/// <summary>
			/// Key counter copied from LogicSystem.HoloKeys alongside the per-key visibility flags.
			/// </summary>
			public static int Holokeys;

			/// <summary>
			/// Bonus visibility at imprint time. Use also derives GameSystem.BonusTaken from it.
			/// </summary>
			public static bool Bonus;


			/// <summary>
			/// Only records while imprints remain, the player is on the ground, the level is not
			/// rotating and life energy is not in use.
			/// </summary>
			public static void DoImprint()
			{

				MPsIndex = 0;
				// Repeat is cleared before the checks, so even a refused imprint makes the next
				// Use free.
				Repeat = false;
				PlayerCharacter pc = Game.PulseShiftWindow.GetPlayerUnit() as PlayerCharacter;
				if (Uses > 0 && pc.IsOnGround() && !GameSystem.LogicSystem.isRotating && !GameSystem.LogicSystem.LifeEnergyUse)
				{
					LookDir = PlayerIntellect.Instance.LookDirection;

					// The use is spent before any data is recorded, so the messages below report
					// the count after this imprint.
					Uses--;
					Level = Entities.Instance.GetByName("room") as MapObject;
					// Slot i holds the offsets of attached object i, so Use must see the same
					// attached object list.
					for (int i = 0; i < Level.AttachedObjects.Length; i++)
					{
						RotationSave[i] = Level.AttachedObjects[i].RotationOffset;
                        PositionSave[i] = Level.AttachedObjects[i].PositionOffset;

						string SubTypeName = Level.AttachedObjects[i].TypeObject.ToString();
						try
						{
							// Characters 11 to 16 of the type name select the kind of object.
							// Names shorter than 17 characters throw, are caught, and keep the
							// full name, so they match no kind.
							SubTypeName = SubTypeName.Substring(11, 6);
						}
						catch
						{ }
						// Three spellings mark a moving platform. Only these and "preasu" get
						// extra state saved.
						if (SubTypeName == "Moving" || SubTypeName == "BaseMo" || SubTypeName == "moving")
						{
							Engine.MapSystem.MapObjectAttachedMapObject AMO = Level.AttachedObjects[i] as Engine.MapSystem.MapObjectAttachedMapObject;
							MovingPlatform MP = AMO.MapObject as MovingPlatform;
							// Moving platforms and buttons share MPsIndex, so Use must walk the
							// attached objects in the same order to read the same slots back.
							ReverseSave[MPsIndex] = MP.Reversed;
							LengthSave[MPsIndex] = MP.Length;
							MPsIndex++;

						}
						if (SubTypeName == "preasu")
						{
							Engine.MapSystem.MapObjectAttachedMapObject AM = Level.AttachedObjects[i] as Engine.MapSystem.MapObjectAttachedMapObject;
							ForceButton FB = AM.MapObject as ForceButton;
							ForceButtonAlreadyUsedSave[MPsIndex] = FB.AlreadyUsed;
							ForceButtonUsedSave[MPsIndex] = FB.Used;
							MPsIndex++;
						}
					}

					Vec3 levelGlobalPos;
					Vec3 levelGlobalScale;
					Quat levelGlobalRotate;
					// Only the global position of attached object 0 is used. Rotation and scale
					// are discarded.
					Level.AttachedObjects[0].GetGlobalTransform(out levelGlobalPos, out levelGlobalRotate, out levelGlobalScale);
					// The player position is stored relative to the first attached object, so it
					// still lines up when the level is restored at the saved transform.
					Position = pc.Position - levelGlobalPos;
					// Unlike the player, the level transform is saved in absolute terms.
					LevelRotation = Level.Rotation;
					LevelPosition = Level.Position;

					Xplus = GameSystem.LogicSystem.Xplus;
					Yplus = GameSystem.LogicSystem.Yplus;
					Zplus = GameSystem.LogicSystem.Zplus;
					Xminus = GameSystem.LogicSystem.Xminus;
					Yminus = GameSystem.LogicSystem.Yminus;
					Zminus = GameSystem.LogicSystem.Zminus;

					// A key whose alias is missing keeps the flag from an earlier imprint.
					if (Level.GetAttachedObjectByAlias("Holokey1") != null)
					{
						if (Level.GetAttachedObjectByAlias("Holokey1").Visible)
						{
							Holokey1 = true;
						}
						else
						{
							Holokey1 = false;
						}
					}

					if (Level.GetAttachedObjectByAlias("Holokey2") != null)
					{
						if (Level.GetAttachedObjectByAlias("Holokey2").Visible)
						{
							Holokey2 = true;
						}
						else
						{
							Holokey2 = false;
						}
					}

					if (Level.GetAttachedObjectByAlias("Holokey3") != null)
					{
						if (Level.GetAttachedObjectByAlias("Holokey3").Visible)
						{
							Holokey3 = true;
						}
						else
						{
							Holokey3 = false;
						}
					}

					if (Level.GetAttachedObjectByAlias("Holokey4") != null)
					{
						if (Level.GetAttachedObjectByAlias("Holokey4").Visible)
						{
							Holokey4 = true;
						}
						else
						{

							Holokey4 = false;
						}
					}

					if (Level.GetAttachedObjectByAlias("Holokey5") != null)
					{
						if (Level.GetAttachedObjectByAlias("Holokey5").Visible)
						{
							Holokey5 = true;
						}
						else
						{
							Holokey5 = false;
						}
					}

					if (Level.GetAttachedObjectByAlias("Holokey6") != null)
					{
						if (Level.GetAttachedObjectByAlias("Holokey6").Visible)
						{
							Holokey6 = true;
						}
						else
						{
							Holokey6 = false;
						}
					}

					if (Level.GetAttachedObjectByAlias("Holokey7") != null)
					{
						if (Level.GetAttachedObjectByAlias("Holokey7").Visible)
						{
							Holokey7 = true;
						}
						else
						{
							Holokey7 = false;
						}
					}

					if (Level.GetAttachedObjectByAlias("Holokey8") != null)
					{
						if (Level.GetAttachedObjectByAlias("Holokey8").Visible)
						{
							Holokey8 = true;
						}
						else
						{
							Holokey8 = false;
						}
					}

					Holokeys = GameSystem.LogicSystem.HoloKeys;

					if (Level.GetAttachedObjectByAlias("Bonus") != null)
					{
						if (Level.GetAttachedObjectByAlias("Bonus").Visible)
						{
							Bonus = true;
						}
						else
						{

							Bonus = false;
						}
					}

					// Set only after every field is written, so Use never sees a half-filled
					// imprint.
					Imprinted = true;
					GameSystem.LogicSystem.ImprintEffect();
					// Counts are after the decrement. For example, Uses 3 becomes 2 and shows "2
					// imprints left", and Uses 1 becomes 0 and shows "Last imprint".
					if (Uses > 1)
					{
						GameSystem.GameMessager(Uses + " imprints left");
					}
					if (Uses == 1)
					{
						GameSystem.GameMessager(Uses + " imprint left");
					}
					if (Uses < 1)
					{
						GameSystem.GameMessager("Last imprint");
					}
				}
				else
				{
					// A refusal for other reasons, such as being in the air or rotating, shows no
					// message.
					if (Uses == 0)
					{
						GameSystem.GameMessager("No imprints left !");
					}
				}
			}

			/// <summary>
			/// Restores the last imprint. After the first restore, each further restore costs one
			/// use, and Imprinted is cleared once Uses reaches zero.
			/// </summary>
			public static void Use()
			{
				if (Imprinted)
				{
					MPsIndex = 0;
					// The first restore after an imprint is free, and later restores of the same
					// imprint each cost one use.
					if (Repeat)
					{
						Uses--;
					}
					// This lookup is replaced at once by the saved Imprint.Level, so the restore
					// acts on the object captured at imprint time.
					MapObject Level = (MapObject)Entities.Instance.GetByName("room");
					GameSystem.LogicSystem.Xplus = Xplus;
					GameSystem.LogicSystem.Yplus = Yplus;
					GameSystem.LogicSystem.Zplus = Zplus;
					GameSystem.LogicSystem.Xminus = Xminus;
					GameSystem.LogicSystem.Yminus = Yminus;
					GameSystem.LogicSystem.Zminus = Zminus;

					Level = Imprint.Level;
					Level.Rotation = LevelRotation;
					Level.Position = LevelPosition;
					// Same walk order as DoImprint, so index i and MPsIndex read back the slots
					// written for each object.
					for (int i = 0; i < Level.AttachedObjects.Length; i++)
					{
						Level.AttachedObjects[i].RotationOffset = RotationSave[i];
                        Level.AttachedObjects[i].PositionOffset = PositionSave[i];

						string SubTypeName = Imprint.Level.AttachedObjects[i].TypeObject.ToString();
						try
						{
							SubTypeName = SubTypeName.Substring(11, 6);
						}
						catch
						{ }
						if (SubTypeName == "Moving" || SubTypeName == "BaseMo" || SubTypeName == "moving")
						{
							Engine.MapSystem.MapObjectAttachedMapObject AMO = Imprint.Level.AttachedObjects[i] as Engine.MapSystem.MapObjectAttachedMapObject;
							MovingPlatform MP = AMO.MapObject as MovingPlatform;
							MP.Reversed = ReverseSave[MPsIndex];
							MP.Length = LengthSave[MPsIndex];
							MPsIndex++;
						}
						if (SubTypeName == "preasu")
						{
							Engine.MapSystem.MapObjectAttachedMapObject AM = Imprint.Level.AttachedObjects[i] as Engine.MapSystem.MapObjectAttachedMapObject;
							ForceButton FB = AM.MapObject as ForceButton;
							FB.AlreadyUsed = ForceButtonAlreadyUsedSave[MPsIndex];
							FB.Used = ForceButtonUsedSave[MPsIndex];
							// A button not yet fully used also has its first attachment moved back
							// to zero offset and its Ticker cleared.
							if (!FB.AlreadyUsed)
							{
								FB.AttachedObjects[0].PositionOffset = Vec3.Zero;
								FB.Ticker = 0;
							}
							MPsIndex++;
						}
					}
					// RotationFix is called both before and after the player is moved.
					GameSystem.LogicSystem.RotationFix();
                    // Multiplying by the zero vector stops the player.
                    Game.PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity *= Vec3.Zero;

					Vec3 levelGlobalPos;
					Vec3 levelGlobalScale;
					Quat levelGlobalRotate;
					// Read after the offsets are restored, so the player is placed relative to
					// where object 0 now sits.
					Level.AttachedObjects[0].GetGlobalTransform(out levelGlobalPos, out levelGlobalRotate, out levelGlobalScale);

                    Game.PulseShiftWindow.GetPlayerUnit().Position = Position + levelGlobalPos;
                    Game.PulseShiftWindow.GetPlayerUnit().SetOldTransform(Position + levelGlobalPos, Quat.Identity, new Vec3(1, 1, 1));
					
					GameSystem.LogicSystem.RotationFix();

					// Restores the view direction saved at imprint time.
					PlayerIntellect.Instance.LookDirection = LookDir;
					ColorValue bc = Game.PulseShiftWindow.hudControl.BackColor;
					// Only the alpha of the HUD back color changes; red, green and blue are kept.
					Game.PulseShiftWindow.hudControl.BackColor = new ColorValue(bc.Red, bc.Green, bc.Blue, 0);
					// Life energy is reset from difficulty: 0 or -1 gives 60, 45 gives 90, 90
					// gives 120. Any other value leaves it unchanged.
					if (GameSystem.Difficulty == 0 || GameSystem.Difficulty == -1)
					{
						GameSystem.LogicSystem.LifeEnergy = 60;
					}
					if (GameSystem.Difficulty == 45)
					{
						GameSystem.LogicSystem.LifeEnergy = 90;
					}
					if (GameSystem.Difficulty == 90)
					{
						GameSystem.LogicSystem.LifeEnergy = 120;
					}

					

					GameSystem.LogicSystem.LifeEnergyUse = false;

					// The time warp recorder is stopped and started again, so recording begins
					// from the restored state.
					GameSystem.LogicSystem.TimeWarpRecorder(false);
					GameSystem.LogicSystem.TimeWarpRecorder(true);

					PlayerCharacter playerCharacter = Game.PulseShiftWindow.GetPlayerUnit() as PlayerCharacter;
					// Sets the walk force on the player's type, not on the single unit.
					playerCharacter.Type.WalkForce = 6000;

					// Keys and bonus are looked up again by name on the current "room" object.
					Level = (MapObject)Entities.Instance.GetByName("room");
					if (Level.GetAttachedObjectByAlias("Holokey1") != null)
					{
						if (Holokey1)
						{
							Level.GetAttachedObjectByAlias("Holokey1").Visible = true;
						}
						else
						{
							Level.GetAttachedObjectByAlias("Holokey1").Visible = false;
						}
					}

					if (Level.GetAttachedObjectByAlias("Holokey2") != null)
					{
						if (Holokey2)
						{
							Level.GetAttachedObjectByAlias("Holokey2").Visible = true;
						}
						else
						{
							Level.GetAttachedObjectByAlias("Holokey2").Visible = false;
						}
					}

					if (Level.GetAttachedObjectByAlias("Holokey3") != null)
					{
						if (Holokey3)
						{
							Level.GetAttachedObjectByAlias("Holokey3").Visible = true;
						}
						else
						{
							Level.GetAttachedObjectByAlias("Holokey3").Visible = false;
						}
					}

					if (Level.GetAttachedObjectByAlias("Holokey4") != null)
					{
						if (Holokey4)
						{
							Level.GetAttachedObjectByAlias("Holokey4").Visible = true;
						}
						else
						{

							Level.GetAttachedObjectByAlias("Holokey4").Visible = false;
						}
					}

					if (Level.GetAttachedObjectByAlias("Holokey5") != null)
					{
						if (Holokey5)
						{
							Level.GetAttachedObjectByAlias("Holokey5").Visible = true;
						}
						else
						{
							Level.GetAttachedObjectByAlias("Holokey5").Visible = false;
						}
					}

					if (Level.GetAttachedObjectByAlias("Holokey6") != null)
					{
						if (Holokey6)
						{
							Level.GetAttachedObjectByAlias("Holokey6").Visible = true;
						}
						else
						{
							Level.GetAttachedObjectByAlias("Holokey6").Visible = false;
						}
					}

					if (Level.GetAttachedObjectByAlias("Holokey7") != null)
					{
						if (Holokey7)
						{
							Level.GetAttachedObjectByAlias("Holokey7").Visible = true;
						}
						else
						{
							Level.GetAttachedObjectByAlias("Holokey7").Visible = false;
						}
					}

					if (Level.GetAttachedObjectByAlias("Holokey8") != null)
					{
						if (Holokey8)
						{
							Level.GetAttachedObjectByAlias("Holokey8").Visible = true;
						}
						else
						{
							Level.GetAttachedObjectByAlias("Holokey8").Visible = false;
						}
					}

					GameSystem.LogicSystem.HoloKeys = Holokeys;

					if (Level.GetAttachedObjectByAlias("Bonus") != null)
					{
						if (Bonus)
						{
							Level.GetAttachedObjectByAlias("Bonus").Visible = true;
							// The bonus counts as taken exactly when it was hidden at imprint
							// time.
							GameSystem.BonusTaken = false;
						}
						else
						{
							Level.GetAttachedObjectByAlias("Bonus").Visible = false;
							GameSystem.BonusTaken = true;
						}
					}

					GameSystem.LogicSystem.ImprintEffect();
					GameSystem.LogicSystem.RotateReset();
					// Chooses one of four retry messages at random.
					int num = GameSystem.RandomNumber(1, 4);
					// The first restore of an imprint gets a random line, and later ones report
					// the remaining count.
					if (Repeat == false)
					{
						if (num == 1)
						{
							GameSystem.GameMessager("Let's try it again");
						}
						if (num == 2)
						{
							GameSystem.GameMessager("Here we are again");
						}
						if (num == 3)
						{
							GameSystem.GameMessager("Now something else right ?");
						}
						if (num == 4)
						{
							GameSystem.GameMessager("Bad turn");
						}
					}
					else
					{
						if (Uses > 1)
						{
							GameSystem.GameMessager(Uses + " imprints left");
						}
						if (Uses == 1)
						{
							GameSystem.GameMessager(Uses + " imprint left");
						}
						if (Uses < 1)
						{
							GameSystem.GameMessager("Last imprint");
						}
					}
					// With uses left the imprint stays available and the next restore is charged;
					// at 0 the imprint is dropped.
					if (Uses > 0)
					{
						Imprinted = true;
						Repeat = true;
					}
					else
					{
						Imprinted = false;
						Repeat = false;
					}
				}
			}

			
		


		
	}

}
