/*
 * Takes and restores one checkpoint of the level entity named "room", kept in static fields.
 * DoRuptureSave walks the level's attached objects in order and stores each one's offsets, plus
 * the Reversed and Length of moving platforms and the used flags of ForceButtons. It then stores
 * the player's offset from the first attached object, the level position, the look direction,
 * which Holokey1 to Holokey8 and Bonus objects are visible, and the holokey count. LoadRupture
 * walks the same list in the same order to put this back, then stops and places the player, sets
 * life energy by difficulty and calls TimeWarpRecorder with false and then true. Values are
 * matched by list position, so a load must follow a save of the same level.
 */
using Engine;
using Engine.EntitySystem;
using System;
using Engine.MapSystem;
using Engine.MathEx;
using GameEntities;
using Engine.Renderer;
using Engine.PhysicsSystem;
using Game;

namespace Core
{
    /// <summary>
    /// All state is static, so there is one checkpoint for the whole process and each save
    /// overwrites the previous one.
    /// </summary>
    public class Rupture
    {
        public static MapObject Level;
        public static Vec3 Position;
        public static SphereDir LookDir;

        public static Quat LevelRotation;
        public static Vec3 LevelPosition;

        /// <summary>
        /// Indexed by attached-object position, so they hold at most 1000 attached objects.
        /// </summary>
        public static Quat[] RotationSave = new Quat[1000];
        public static Vec3[] PositionSave = new Vec3[1000];

        /// <summary>
        /// Indexed by MPsIndex, which moving platforms and ForceButtons share: slot k belongs to
        /// the k-th object of either kind. Each kind fills only its own pair of arrays, leaving the
        /// other pair's slot k as it was. At most 35 such objects fit.
        /// </summary>
        public static bool[] ReverseSave = new bool[35];
        public static int[] LengthSave = new int[35];

        public static bool[] ForceButtonAlreadyUsedSave = new bool[35];
        public static bool[] ForceButtonUsedSave = new bool[35];

        /// <summary>
        /// Reset to 0 at the start of both save and load, so both walks hand out the same slots.
        /// </summary>
        public static int MPsIndex = 0;

        public static bool Holokey1;
        public static bool Holokey5;
        public static bool Holokey2;
        public static bool Holokey6;
        public static bool Holokey3;
        public static bool Holokey7;
        public static bool Holokey4;
        public static bool Holokey8;

        public static int Holokeys;

        public static bool Bonus;

        public static void DoRuptureSave()
        {
            MPsIndex = 0;

            PlayerCharacter player = Game.PulseShiftWindow.GetPlayerUnit() as PlayerCharacter;

            LookDir = PlayerIntellect.Instance.LookDirection;

            // The level must be a MapObject named "room" with at least one attached object,
            // because slot 0 anchors the player's position.
            Level = (MapObject)Entities.Instance.GetByName("room");
            int i;

            for (i = 0; i < Level.AttachedObjects.Length; i++)
            {
                RotationSave[i] = Level.AttachedObjects[i].RotationOffset;
                PositionSave[i] = Level.AttachedObjects[i].PositionOffset;

                String str = Level.AttachedObjects[i].TypeObject.ToString();

                // The six characters from index 11 of the type's text choose the kind. Every
                // attached object's type text must be at least 17 characters long, or Substring
                // throws.
                str = str.Substring(11, 6);

                if (str == "Moving" || str == "BaseMo" || str == "moving")
                {
                    MapObjectAttachedMapObject ato = Level.AttachedObjects[i] as MapObjectAttachedMapObject;
                    MovingPlatform mp = ato.MapObject as MovingPlatform;

                    ReverseSave[MPsIndex] = mp.Reversed;
                    LengthSave[MPsIndex] = mp.Length;
                    MPsIndex++;
                }

                if (str == "preasu")
                {
                    MapObjectAttachedMapObject ato = Level.AttachedObjects[i] as MapObjectAttachedMapObject;
                    ForceButton fb = ato.MapObject as ForceButton;

                    ForceButtonAlreadyUsedSave[MPsIndex] = fb.AlreadyUsed;
                    ForceButtonUsedSave[MPsIndex] = fb.Used;
                    MPsIndex++;
                }

            }

            Vec3 point;
            Quat rotation;
            Vec3 scale;

            Level.AttachedObjects[0].GetGlobalTransform(out point, out rotation, out scale);

            // Stored relative to the first attached object's global point, so on load the player
            // is placed at the same offset from wherever that object then is.
            Position = player.Position - point;

            LevelPosition = Level.Position;

            // A flag is updated only when its alias exists; for a missing alias, the value from an
            // earlier save stays.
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
        }

        public static void LoadRupture()
        {
            MPsIndex = 0;

            MapObject level = (MapObject)Entities.Instance.GetByName("room");

            level.Position = LevelPosition;

            int i;

            // Relies on the attached list having the same count and order as when it was saved.
            for (i = 0; i < level.AttachedObjects.Length; i++)
            {
                level.AttachedObjects[i].RotationOffset = RotationSave[i];
                level.AttachedObjects[i].PositionOffset = PositionSave[i];

                String str = level.AttachedObjects[i].TypeObject.ToString();

                str = str.Substring(11, 6);

                if (str == "Moving" || str == "BaseMo" || str == "moving")
                {
                    MapObjectAttachedMapObject ato = level.AttachedObjects[i] as MapObjectAttachedMapObject;
                    MovingPlatform mp = ato.MapObject as MovingPlatform;

                    mp.Reversed = ReverseSave[MPsIndex];
                    mp.Length = LengthSave[MPsIndex];
                    MPsIndex++;
                }

                if (str == "preasu")
                {
                    MapObjectAttachedMapObject ato = level.AttachedObjects[i] as MapObjectAttachedMapObject;
                    ForceButton fb = ato.MapObject as ForceButton;

                    fb.AlreadyUsed = ForceButtonAlreadyUsedSave[MPsIndex];
                    fb.Used = ForceButtonUsedSave[MPsIndex];

                    // The button's first attached mesh is made visible again. A button not yet
                    // used also gets that mesh's offset zeroed and its Ticker cleared.
                    MapObjectAttachedMesh mesh = fb.AttachedObjects[0] as MapObjectAttachedMesh;
                    mesh.Visible = true;

                    if (!fb.AlreadyUsed)
                    {
                        fb.AttachedObjects[0].PositionOffset = Vec3.Zero;
                        fb.Ticker = 0;
                    }

                    MPsIndex++;
                }
            }

            GameSystem.LogicSystem.RotationFix();

            // Multiplying by Vec3.Zero zeroes each component, so the player starts from rest.
            Game.PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity *= Vec3.Zero;            

            Vec3 point;
            Quat rotation;
            Vec3 scale;

            // Read after the offsets are restored, so the player lands at the saved offset from
            // the first object's restored place.
            level.AttachedObjects[0].GetGlobalTransform(out point, out rotation, out scale);

            Game.PulseShiftWindow.GetPlayerUnit().Position = Position + point;
            // The old transform is set to the same point, with identity rotation and unit scale,
            // so the stored previous and current positions match.
            Game.PulseShiftWindow.GetPlayerUnit().SetOldTransform(Position + point, Quat.Identity, new Vec3(1, 1, 1));

            GameSystem.LogicSystem.RotationFix();

            PlayerIntellect.Instance.LookDirection = LookDir;

            // Life energy by difficulty: -1 or 0 gives 60, 45 gives 90 and 90 gives 120. Any other
            // value leaves LifeEnergy unchanged.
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

            GameSystem.LogicSystem.TimeWarpRecorder(false);
            GameSystem.LogicSystem.TimeWarpRecorder(true);

            PlayerCharacter player = Game.PulseShiftWindow.GetPlayerUnit() as PlayerCharacter;
            // 6000 is also the value DrainPlatform restores when a drain ends, so a load undoes a
            // WalkForce of 4000 left over from draining.
            player.Type.WalkForce = 6000;

            level = (MapObject)Entities.Instance.GetByName("room");

            // Same rule as in the save: an absent alias is skipped, and its flag is not used.
            if (level.GetAttachedObjectByAlias("Holokey1") != null)
            {
                if (Holokey1)
                {
                    level.GetAttachedObjectByAlias("Holokey1").Visible = true;
                }

                else
                {
                    level.GetAttachedObjectByAlias("Holokey1").Visible = false;
                }
            }

            if (level.GetAttachedObjectByAlias("Holokey2") != null)
            {
                if (Holokey2)
                {
                    level.GetAttachedObjectByAlias("Holokey2").Visible = true;
                }

                else
                {
                    level.GetAttachedObjectByAlias("Holokey2").Visible = false;
                }
            }

            if (level.GetAttachedObjectByAlias("Holokey3") != null)
            {
                if (Holokey3)
                {
                    level.GetAttachedObjectByAlias("Holokey3").Visible = true;
                }

                else
                {
                    level.GetAttachedObjectByAlias("Holokey3").Visible = false;
                }
            }

            if (level.GetAttachedObjectByAlias("Holokey4") != null)
            {
                if (Holokey4)
                {
                    level.GetAttachedObjectByAlias("Holokey4").Visible = true;
                }

                else
                {
                    level.GetAttachedObjectByAlias("Holokey4").Visible = false;
                }
            }

            if (level.GetAttachedObjectByAlias("Holokey5") != null)
            {
                if (Holokey5)
                {
                    level.GetAttachedObjectByAlias("Holokey5").Visible = true;
                }

                else
                {
                    level.GetAttachedObjectByAlias("Holokey5").Visible = false;
                }
            }

            if (level.GetAttachedObjectByAlias("Holokey6") != null)
            {
                if (Holokey6)
                {
                    level.GetAttachedObjectByAlias("Holokey6").Visible = true;
                }

                else
                {
                    level.GetAttachedObjectByAlias("Holokey6").Visible = false;
                }
            }

            if (level.GetAttachedObjectByAlias("Holokey7") != null)
            {
                if (Holokey7)
                {
                    level.GetAttachedObjectByAlias("Holokey7").Visible = true;
                }

                else
                {
                    level.GetAttachedObjectByAlias("Holokey7").Visible = false;
                }
            }

            if (level.GetAttachedObjectByAlias("Holokey8") != null)
            {
                if (Holokey8)
                {
                    level.GetAttachedObjectByAlias("Holokey8").Visible = true;
                }

                else
                {
                    level.GetAttachedObjectByAlias("Holokey8").Visible = false;
                }
            }

            // Restored with the key objects, so the count agrees with which keys are visible
            // again.
            GameSystem.LogicSystem.HoloKeys = Holokeys;

            // BonusTaken is set to the opposite of the restored visibility, so the flag agrees
            // with the bonus object.
            if (level.GetAttachedObjectByAlias("Bonus") != null)
            {
                if (Bonus)
                {
                    level.GetAttachedObjectByAlias("Bonus").Visible = true;
                    GameSystem.BonusTaken = false;
                }

                else
                {
                    level.GetAttachedObjectByAlias("Bonus").Visible = false;
                    GameSystem.BonusTaken = true;
                }
            }

            GameSystem.LogicSystem.RotateReset();
        }
    }
}
