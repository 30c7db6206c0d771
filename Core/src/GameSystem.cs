/*
 * Holds game-wide state in static fields and offers the helpers around it: starting a level's
 * logic, turning key names into engine keys and putting them into control slots, random numbers,
 * one-at-a-time sound effects, and saving and loading a profile's progress. InitSystem builds a
 * fresh LogicSystem and Achievements, equips the hidden HoloMap on the player and starts the
 * timer. It then either restores the stored timer values or clears HolokeysAlias, depending on
 * CrackIn and CrackOut. Progress is kept in two per-profile files, SaveFile.dat and Stats.dat,
 * with one encrypted value per line. SaveLevelStats and SaveDefault write those files and
 * LoadLevelStats reads them back in the same fixed order, so a line's position is the only thing
 * that marks which field it holds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using Engine; using Engine.MapSystem; using Engine.UISystem; using Engine.EntitySystem; using Engine.PhysicsSystem;
using Engine.Renderer; using Engine.SoundSystem; using Engine.MathEx; using Engine.FileSystem;

namespace Core
{
    /// <summary>
    /// Static hub for game state shared across menus and levels; every field is process-wide, so a
    /// new game or profile load has to reset or overwrite each one explicitly.
    /// </summary>
    public class GameSystem
    {
        /// <summary>
        /// Both InitSystem and MenuLogicSystem replace this with a new instance each time they run.
        /// </summary>
        public static LogicSystem LogicSystem;
        /// <summary>
        /// Created once when the type is initialised; RandomNumber draws every value from this one
        /// instance.
        /// </summary>
        public static Random Randomizer = new Random();
        public static int Level = 0;
        public static int UnlockedLevel = 0;
        /// <summary>
        /// UnlockedLevel and the five Dlc counters after it are always written and read as the
        /// first six lines of SaveFile.dat, in declaration order.
        /// </summary>
        public static int UnlockedLevelDlc1 = 0;
        public static int UnlockedLevelDlc2 = 0;
        public static int UnlockedLevelDlc3 = 0;
        public static int UnlockedLevelDlc4 = 0;
        public static int UnlockedLevelDlc5 = 0;
        public static int UnlockedBonusLevels = 0;
        public static int ActiveDlc = 0;//active chapter
        public static int LevelShiftCoef =0;
        /// <summary>
        /// Starts empty. LoadLevelStats clears it and refills it with 203 entries, and
        /// SaveLevelStats indexes entries 0 to 202 from it.
        /// </summary>
        public static List<int> LevelTime = new List<int>();
        public static int ActualLevelTime = 0;
        public static bool Dynamic = false;
        public static int Difficulty = 0;
        /// <summary>
        /// -1 is the initial value before a level sets a count.
        /// </summary>
        public static int RewindsLeft = -1;
        public static bool InGame = false;
        public static int SkipLevel = 0;
        /// <summary>
        /// The seven chapter arrays hold 7+7+8+7+7+7+7 = 50 flags. Every save and load loop is
        /// driven by Length, so changing any size moves every later line in Stats.dat.
        /// </summary>
        public static bool[] Chapter0 = new bool[7];
        public static bool[] Chapter1 = new bool[7];
        public static bool[] Chapter2 = new bool[8];
        public static bool[] Chapter3 = new bool[7];
        public static bool[] Chapter4 = new bool[7];
        public static bool[] Chapter5 = new bool[7];
        public static bool[] Chapter6 = new bool[7];
        public static bool BonusTaken = false;
        public static int BonusItem = 0;
        public static bool cheat_energy = false;
        public static bool cheat_falldamage = false;
        public static bool cheat_die = false;
        /// <summary>
        /// InitSystem reads these two flags: if either is set it restores the stored timer values,
        /// otherwise it clears HolokeysAlias.
        /// </summary>
        public static bool CrackIn = false;
        public static bool CrackOut = false;
        public static string CrackStatus = "";
        public static string CrackScript = "";
        /// <summary>
        /// Copied into LogicSystem's Timer_Sec, Timer_Min and Timer_Hour by InitSystem, but only
        /// when CrackIn or CrackOut is set.
        /// </summary>
        public static int CrackSec = 0, CrackMin = 0, CrackHour = 0;
        /// <summary>
        /// Eight slots that start as null. InitSystem sets each one to "" when neither CrackIn nor
        /// CrackOut is set.
        /// </summary>
        public static string[] HolokeysAlias = new string[8];
        public static bool inMenu = false;
        /// <summary>
        /// Written and read as the last named line of Stats.dat.
        /// </summary>
        public static int Bg3d = 0;
        /// <summary>
        /// Default bindings. Of these, RemapKeys copies only Use, Jump, Up, Down, Left and Right
        /// into GameControlsManager.
        /// </summary>
        public static EKeys Use = EKeys.E;
        public static EKeys Jump = EKeys.Space;
        public static EKeys Rewind = EKeys.R;
        public static EKeys LowGravity = EKeys.C;
        public static EKeys FreezeTime = EKeys.Z;
        public static EKeys Visualize = EKeys.Q;
        public static EKeys Recharge = EKeys.F;
        public static EKeys Projection = EKeys.X;
        public static EKeys Background = EKeys.B;
        public static EKeys Disabler = EKeys.Tab;
        public static EKeys Up = EKeys.W;
        public static EKeys Down = EKeys.S;
        public static EKeys Left = EKeys.A;
        public static EKeys Right = EKeys.D;
        public static EKeys Show = EKeys.LShift;

        /// <summary>
        /// Fixed-size buffers: up to 1000 transforms and 35 per-object entries. Callers indexing
        /// past these limits throw.
        /// </summary>
        public static Quat[] RotationSave = new Quat[1000];
        public static Vec3[] PositionSave = new Vec3[1000];
        public static bool[] ReverseSave = new bool[35];
        public static int[] LengthSave = new int[35];
        public static bool[] ForceButtonAlreadyUsedSave = new bool[35];
        public static bool[] ForceButtonUsedSave = new bool[35];

        public static int MPsIndex = 0;
		
		/// <summary>
		/// Set by InitHoloMap to the mesh attached to the equipped HoloMap weapon.
		/// </summary>
		public static MapObjectAttachedMesh HoloMap;
		
		public static Achievements Achievements;

        /// <summary>
        /// The last effect started by PlayFX. channel is null until the first call, so that first
        /// call has nothing to stop.
        /// </summary>
        public static Sound sound;
        public static VirtualChannel channel;

        public static SphereDir PlayerDir;

        /// <summary>
        /// Must run after the player unit exists, because InitHoloMap looks it up and dereferences
        /// it without a null check.
        /// </summary>
        public static void InitSystem()
        {
            // Cleared on every call, before the new logic system is built.
            Game.MainMenuWindow.ContinueMap = null;
            Game.MainMenuWindow.ContinueNumber = 0;

            
            //Create the main world logic
            LogicSystem = new LogicSystem();
            // A new Achievements object replaces the previous one on every call.
            Achievements=new Achievements();

            // Runs before the timer is set up. If it throws, none of the later steps run, so the
            // timer never starts and InGame keeps its previous value.
            InitHoloMap();

            // Timer(true) is called before the stored values are copied in below, so those
            // assignments replace any time values it set.
            LogicSystem.AddTimer();
            LogicSystem.TimeWarpRecorder(true);
            LogicSystem.Timer(true);
            // When CrackIn or CrackOut is set, the timer resumes from the stored values and
            // HolokeysAlias is kept; otherwise the aliases are cleared.
            if (CrackIn || CrackOut)
            {
                // For example, with CrackSec 30, CrackMin 2 and CrackHour 0, the level timer
                // resumes at 0:02:30.
                LogicSystem.Timer_Sec = CrackSec;
                LogicSystem.Timer_Min = CrackMin;
                LogicSystem.Timer_Hour = CrackHour;
            }

            // This test is the exact complement of the one above, so each call takes one branch
            // and never both.
            if (!CrackIn && !CrackOut)
            {
                for (int cnt = 0; cnt < HolokeysAlias.Length; cnt++)
                {
                    HolokeysAlias[cnt] = "";
                }
            }

            // Resets gravity to 10 units per second squared straight down the Z axis at each
            // start, overwriting any value left from before.
            PhysicsWorld.Instance.Gravity = new Vec3(0, 0, -10);

            // Both flags are set last, only after every step above has finished without throwing.
            InGame = true;
            Imprint.Imprinted = false;
        }

        /// <summary>
        /// A lighter start than InitSystem: it only makes a LogicSystem and adds its timer. It
        /// equips no HoloMap, starts no recorder and sets no gravity, and it leaves InGame
        /// unchanged.
        /// </summary>
        public static void MenuLogicSystem()
        {
            LogicSystem = new LogicSystem();
            LogicSystem.AddTimer();
        }

        /// <summary>
        /// Maps a key name to EKeys by exact, case-sensitive match. Null or empty gives LShift; any
        /// unknown name falls back to NumPad0.
        /// </summary>
        public static EKeys StringToEKey(string input)
        {
            // Each test is a plain if, not else-if, and the names are distinct, so at most one
            // name test matches. A null input gets through every later test because string ==
            // treats null and a literal as unequal. "Backspace" gives EKeys.Back, while
            // "backspace" matches nothing and stays NumPad0.
            EKeys key = EKeys.NumPad0;
            if (input == "" || input == null)
                key = EKeys.LShift;
            if (input == "Q")
                key = EKeys.Q;
            if (input == "W")
                key = EKeys.W;
            if (input == "E")
                key = EKeys.E;
            if (input == "R")
                key = EKeys.R;
            if (input == "T")
                key = EKeys.T;
            if (input == "Y")
                key = EKeys.Y;
            if (input == "U")
                key = EKeys.U;
            if (input == "I")
                key = EKeys.I;
            if (input == "O")
                key = EKeys.O;
            if (input == "P")
                key = EKeys.P;
            if (input == "A")
                key = EKeys.A;
            if (input == "S")
                key = EKeys.S;
            if (input == "D")
                key = EKeys.D;
            if (input == "F")
                key = EKeys.F;
            if (input == "G")
                key = EKeys.G;
            if (input == "H")
                key = EKeys.H;
            if (input == "J")
                key = EKeys.J;
            if (input == "K")
                key = EKeys.K;
            if (input == "L")
                key = EKeys.L;
            if (input == "Z")
                key = EKeys.Z;
            if (input == "X")
                key = EKeys.X;
            if (input == "C")
                key = EKeys.C;
            if (input == "V")
                key = EKeys.V;
            if (input == "B")
                key = EKeys.B;
            if (input == "N")
                key = EKeys.N;
            if (input == "M")
                key = EKeys.M;


            // Names match the EKeys member names, with three exceptions: digits use the bare
            // character ("1" gives Num1), "Backspace" gives Back, and some punctuation uses its
            // character.
            if (input == "Tab")
                key = EKeys.Tab;
            if (input == "Space")
                key = EKeys.Space;
            if (input == "1")
                key = EKeys.Num1;
            if (input == "2")
                key = EKeys.Num2;
            if (input == "3")
                key = EKeys.Num3;
            if (input == "4")
                key = EKeys.Num4;
            if (input == "5")
                key = EKeys.Num5;
            if (input == "6")
                key = EKeys.Num6;
            if (input == "7")
                key = EKeys.Num7;
            if (input == "8")
                key = EKeys.Num8;
            if (input == "9")
                key = EKeys.Num9;
            if (input == "0")
                key = EKeys.Num0;
            if (input == "NumPad0")
                key = EKeys.NumPad0;
            if (input == "NumPad1")
                key = EKeys.NumPad1;
            if (input == "NumPad2")
                key = EKeys.NumPad2;
            if (input == "NumPad3")
                key = EKeys.NumPad3;
            if (input == "NumPad4")
                key = EKeys.NumPad4;
            if (input == "NumPad5")
                key = EKeys.NumPad5;
            if (input == "NumPad6")
                key = EKeys.NumPad6;
            if (input == "NumPad7")
                key = EKeys.NumPad7;
            if (input == "NumPad8")
                key = EKeys.NumPad8;
            if (input == "NumPad9")
                key = EKeys.NumPad9;
            if (input == "Insert")
                key = EKeys.Insert;
            if (input == "Delete")
                key = EKeys.Delete;
            if (input == "Home")
                key = EKeys.Home;
            if (input == "End")
                key = EKeys.End;
            if (input == "PageUp")
                key = EKeys.PageUp;
            if (input == "PageDown")
                key = EKeys.PageDown;
            if (input == "LAlt")
                key = EKeys.LAlt;
            if (input == "RAlt")
                key = EKeys.RAlt;
            if (input == "LShift")
                key = EKeys.LShift;
            if (input == "RShift")
                key = EKeys.RShift;
            if (input == "LControl")
                key = EKeys.LControl;
            if (input == "RControl")
                key = EKeys.RControl;
            if (input == "Menu")
                key = EKeys.Menu;
            if (input == "LWin")
                key = EKeys.LWin;
            if (input == "RWin")
                key = EKeys.RWin;
            if (input == "RMenu")
                key = EKeys.RMenu;
            if (input == "LMenu")
                key = EKeys.LMenu;
            if (input == "Enter")
                key = EKeys.Enter;
            if (input == "Multiply")
                key = EKeys.Multiply;
            if (input == "Divide")
                key = EKeys.Divide;
            if (input == "Add")
                key = EKeys.Add;
            if (input == "Subtract")
                key = EKeys.Subtract;
            if (input == "OemMinus")
                key = EKeys.OemMinus;
            if (input == "OemPlus")
                key = EKeys.OemPlus;
            if (input == "OemPipe")
                key = EKeys.OemPipe;
            // "[", "]", ";", ",", "." and "/" are matched by their character, while Quotes and
            // OemPipe are matched by name.
            if (input == "[")
                key = EKeys.LeftBracket;
            if (input == "]")
                key = EKeys.RightBracket;
            if (input == ";")
                key = EKeys.Semicolon;
            if (input == "Quotes")
                key = EKeys.Quotes;
            if (input == ",")
                key = EKeys.Comma;
            if (input == ".")
                key = EKeys.Period;
            if (input == "/")
                key = EKeys.Slash;
            if (input == "NumDel")
                key = EKeys.NumDel;
            if (input == "CapsLock")
                key = EKeys.CapsLock;
            if (input == "Backspace")
                key = EKeys.Back;

            return key;
        }

        /// <summary>
        /// Writes into fixed control slots by index (12 Use, 10 Jump, 0 to 3 movement). Those
        /// indices must match the order of GameControlsManager's items. Movement also keeps the
        /// arrow keys as a second binding.
        /// </summary>
        public static void RemapKeys()
        {
            // Accessing Items[12] needs at least 13 items. For Use and Jump only binding 0 is
            // overwritten, and any second binding in those slots is left as it was.
            GameCommon.GameControlsManager.GameControlItem it;

            it = GameCommon.GameControlsManager.Instance.Items[12];
            it.DefaultKeyboardMouseValues[0].Key = Use;

            it = GameCommon.GameControlsManager.Instance.Items[10];
            it.DefaultKeyboardMouseValues[0].Key = Jump;

            it = GameCommon.GameControlsManager.Instance.Items[0];
            it.DefaultKeyboardMouseValues[0].Key = Up;
            // Each movement slot needs at least two DefaultKeyboardMouseValues entries. Binding 1
            // is always set to the matching arrow key, whatever the user chose for binding 0.
            it.DefaultKeyboardMouseValues[1].Key = EKeys.Up;

            it = GameCommon.GameControlsManager.Instance.Items[1];
            it.DefaultKeyboardMouseValues[0].Key = Down;
            it.DefaultKeyboardMouseValues[1].Key = EKeys.Down;

            it = GameCommon.GameControlsManager.Instance.Items[2];
            it.DefaultKeyboardMouseValues[0].Key = Left;
            it.DefaultKeyboardMouseValues[1].Key = EKeys.Left;

            it = GameCommon.GameControlsManager.Instance.Items[3];
            it.DefaultKeyboardMouseValues[0].Key = Right;
            it.DefaultKeyboardMouseValues[1].Key = EKeys.Right;
        }

        /// <summary>
        /// Creates a HoloMap weapon, equips it and grabs its attached mesh. A zero scale together
        /// with Visible set to false keeps it hidden until something else changes it.
        /// </summary>
        public static void InitHoloMap(){
            GameEntities.PlayerCharacter unit = Game.PulseShiftWindow.GetPlayerUnit() as GameEntities.PlayerCharacter;
            // Of the created entity, only its Type is used below, to give and select the weapon.
            GameEntities.Weapon weapon = (GameEntities.Weapon)Entities.Instance.Create("HoloMap", Map.Instance);
            unit.TakeWeapon(weapon.Type);
            // Looks up the index of the type just taken so that this weapon, and not any other
            // weapon the unit carries, becomes the active one.
            unit.SetActiveWeapon(unit.GetWeaponIndex(weapon.Type));
            // The as cast gives null if the active weapon has no object with alias "HoloMap" or if
            // that object is not an attached mesh. In that case the next line throws.
            HoloMap = unit.ActiveWeapon.GetAttachedObjectByAlias("HoloMap") as MapObjectAttachedMesh;
            HoloMap.PositionOffset=new Vec3(1.00f,0,2);
            HoloMap.ScaleOffset=new Vec3(0,0,0);
            HoloMap.Visible=false;
		}
		
        public static void GameMessager(string Message)
        {
           // Appends to GameEngineApp's message list, which keeps the newest message last.
           Game.GameEngineApp.Instance.AddScreenMessage(Message);
        }

        /// <summary>
        /// Both bounds are inclusive: max is raised by one because Random.Next excludes its upper
        /// bound. All calls draw from the one shared Randomizer, not from one seeded per call.
        /// </summary>
        public static int RandomNumber(int min, int max)
        {
            // For example, RandomNumber(1, 6) calls Next(1, 7) and returns a value from 1 to 6. If
            // max is int.MaxValue, max + 1 overflows to int.MinValue and Next throws because its
            // lower bound is then above its upper bound.
            return Randomizer.Next(min, max + 1);
        }

        /// <summary>
        /// Only one effect plays at a time: the previous channel is stopped before the new one
        /// starts. The argument is a file name under Sounds/Fx without its .ogg extension.
        /// </summary>
        public static void PlayFX(string Fx)
        {
            // For example, PlayFX("Door") loads "Sounds/Fx/Door.ogg".
            Fx = "Sounds/Fx/" + Fx + ".ogg";
          
            if (channel != null)
                    channel.Stop();

            // A new Sound object is created on every call; nothing is cached between calls.
            sound = SoundWorld.Instance.SoundCreate(Fx, SoundMode.Play);
            channel = SoundWorld.Instance.SoundPlay(sound, EngineApp.Instance.DefaultSoundChannelGroup, 1, false);
        }
    

        /// <summary>
        /// Overwrites both of the current profile's files with the values held in the static
        /// fields. Its write order is the one LoadLevelStats reads back.
        /// </summary>
        public static void  SaveLevelStats()
        {
            // The path depends on MainMenuWindow.usingProfile, and that profile's folder must
            // already exist. StreamWriter replaces any existing SaveFile.dat.
            System.IO.StreamWriter streamWriter = new System.IO.StreamWriter("./UserSettings/Profiles/" + Game.MainMenuWindow.usingProfile + "/SaveFile.dat");
            // Encrypt and Decrypt throughout this class use the same literal, so changing it in
            // one place makes files written with the old value fail to load.
            string pass = "SAVE_KEY";
            // Each int is turned into text with ToString and then encrypted, one line per value.
            // LoadLevelStats undoes this with Decrypt followed by int.Parse.
            streamWriter.WriteLine(Encrypt(UnlockedLevel.ToString(), pass));
            streamWriter.WriteLine(Encrypt(UnlockedLevelDlc1.ToString(), pass));
            streamWriter.WriteLine(Encrypt(UnlockedLevelDlc2.ToString(), pass));
            streamWriter.WriteLine(Encrypt(UnlockedLevelDlc3.ToString(), pass));
            streamWriter.WriteLine(Encrypt(UnlockedLevelDlc4.ToString(), pass));
            streamWriter.WriteLine(Encrypt(UnlockedLevelDlc5.ToString(), pass));
            // Writes exactly 203 times, so LevelTime must hold at least 203 entries or this
            // throws; LoadLevelStats reads back the same count.
            for (int Lvl = 0; Lvl < 203; Lvl++)
            {
                streamWriter.WriteLine(Encrypt(LevelTime[Lvl].ToString(), pass));
            }
            // Closed before the variable is reused for Stats.dat.
            streamWriter.Close();


            // Stats.dat holds 50 chapter flags, 8 achievements, Difficulty, 10 Statistics
            // counters, SkipLevel, ProjectionUsed, TimeTravelerCounter and Bg3d, 73 named lines in
            // all, followed by padding.
            streamWriter = new System.IO.StreamWriter("./UserSettings/Profiles/" + Game.MainMenuWindow.usingProfile + "/Stats.dat");
            for (int lv = 0; lv < Chapter0.Length; lv++)
            {
                // bool.ToString writes "True" or "False", and bool.Parse on load accepts either.
                streamWriter.WriteLine(Encrypt(Chapter0[lv].ToString(), pass));
            }
            for (int lv = 0; lv < Chapter1.Length; lv++)
            {
                streamWriter.WriteLine(Encrypt(Chapter1[lv].ToString(), pass));
            }
            for (int lv = 0; lv < Chapter2.Length; lv++)
            {
                streamWriter.WriteLine(Encrypt(Chapter2[lv].ToString(), pass));
            }
            for (int lv = 0; lv < Chapter3.Length; lv++)
            {
                streamWriter.WriteLine(Encrypt(Chapter3[lv].ToString(), pass));
            }
            for (int lv = 0; lv < Chapter4.Length; lv++)
            {
                streamWriter.WriteLine(Encrypt(Chapter4[lv].ToString(), pass));
            }
            for (int lv = 0; lv < Chapter5.Length; lv++)
            {
                streamWriter.WriteLine(Encrypt(Chapter5[lv].ToString(), pass));
            }
            for (int lv = 0; lv < Chapter6.Length; lv++)
            {
                streamWriter.WriteLine(Encrypt(Chapter6[lv].ToString(), pass));
            }

            // Achiev1 to Achiev8 come right after the last Chapter6 flag, the position
            // LoadLevelStats expects.
            streamWriter.WriteLine(Encrypt(Achievements.Achiev1.ToString(), pass));
            streamWriter.WriteLine(Encrypt(Achievements.Achiev2.ToString(), pass));
            streamWriter.WriteLine(Encrypt(Achievements.Achiev3.ToString(), pass));
            streamWriter.WriteLine(Encrypt(Achievements.Achiev4.ToString(), pass));
            streamWriter.WriteLine(Encrypt(Achievements.Achiev5.ToString(), pass));
            streamWriter.WriteLine(Encrypt(Achievements.Achiev6.ToString(), pass));
            streamWriter.WriteLine(Encrypt(Achievements.Achiev7.ToString(), pass));
            streamWriter.WriteLine(Encrypt(Achievements.Achiev8.ToString(), pass));

            streamWriter.WriteLine(Encrypt(Difficulty.ToString(), pass));
            streamWriter.WriteLine(Encrypt(Statistics.TotalPlayed.ToString(), pass));
            streamWriter.WriteLine(Encrypt(Statistics.NearDeath.ToString(), pass));
            streamWriter.WriteLine(Encrypt(Statistics.RewindUsed.ToString(), pass));
            streamWriter.WriteLine(Encrypt(Statistics.LowGravityUsed.ToString(), pass));
            streamWriter.WriteLine(Encrypt(Statistics.FreezeTimeUsed.ToString(), pass));
            streamWriter.WriteLine(Encrypt(Statistics.RechargeUsed.ToString(), pass));
            streamWriter.WriteLine(Encrypt(Statistics.VisualizeUsed.ToString(), pass));
            streamWriter.WriteLine(Encrypt(Statistics.Death.ToString(), pass));
            streamWriter.WriteLine(Encrypt(Statistics.VoidFalls.ToString(), pass));
            streamWriter.WriteLine(Encrypt(Statistics.Jumps.ToString(), pass));

            streamWriter.WriteLine(Encrypt(SkipLevel.ToString(), pass));

            streamWriter.WriteLine(Encrypt(Statistics.ProjectionUsed.ToString(), pass));

            // This value is written with no ToString because it is passed to Encrypt as a string.
            // Load assigns the decrypted text back to it without parsing.
            streamWriter.WriteLine(Encrypt(Achievements.TimeTravelerCounter, pass));

            // The last line the loader reads. The padding after it is never read.
            streamWriter.WriteLine(Encrypt(Bg3d.ToString(), pass));

            // Pads the stats file with 26 "0" lines after Bg3d. The loader never reads them, so
            // new fields can be added here while older files still load.
            for (int line = 0; line < 26; line++)
            {
                streamWriter.WriteLine(Encrypt("0", pass));
            }

            streamWriter.Close();
        }

        /// <summary>
        /// Overwrites both files of the current profile with starting values. Two special profile
        /// names get everything unlocked, and every other profile gets zeros and false.
        /// </summary>
        public static void SaveDefault()
        {

            System.IO.StreamWriter streamWriter = new System.IO.StreamWriter("./UserSettings/Profiles/" + Game.MainMenuWindow.usingProfile + "/SaveFile.dat");
            string pass = "SAVE_KEY";
			// For these two profile names every unlock counter starts high and every level,
			// chapter flag and achievement is pre-set. Any other profile starts from zeros.
			if(Game.MainMenuWindow.usingProfile == "ProfileAlpha" || Game.MainMenuWindow.usingProfile == "ProfileBeta")
			{
            // The six unlock counters for the special profiles: 52 for UnlockedLevel and 20 for
            // each of the five Dlc counters.
            streamWriter.WriteLine(Encrypt("52", pass));
            for (int lin = 0; lin < 5; lin++)
            {
                streamWriter.WriteLine(Encrypt("20", pass));
            }
			}else{
				// 11 lines here against 6 for the profile branch. The loader reads only 6 unlock
				// counters and then 203 times, so the extra five zeros shift the first five level
				// times and the last five "0" time lines go unread.
				for (int lin = 0; lin < 11; lin++)
            {
                streamWriter.WriteLine(Encrypt("0", pass));
            }
			}
            // Writes 203 time lines: "1" each for the special profiles and "0" each otherwise.
            for (int Lvl = 0; Lvl < 203; Lvl++)
            {
				if(Game.MainMenuWindow.usingProfile == "ProfileAlpha" || Game.MainMenuWindow.usingProfile == "ProfileBeta")
				{
					streamWriter.WriteLine(Encrypt("1", pass));
				}else{
                streamWriter.WriteLine(Encrypt("0", pass));
				}
            }

            streamWriter.Close();

            streamWriter = new System.IO.StreamWriter("./UserSettings/Profiles/" + Game.MainMenuWindow.usingProfile + "/Stats.dat");
			// LevelsUnlocked.ToString gives "True" or "False", so all 50 chapter lines share one
			// value.
			bool LevelsUnlocked = false;
			if(Game.MainMenuWindow.usingProfile == "ProfileAlpha" || Game.MainMenuWindow.usingProfile == "ProfileBeta")
			{
				LevelsUnlocked = true;
			}
            for (int lv = 0; lv < Chapter0.Length; lv++)
            {
                streamWriter.WriteLine(Encrypt(LevelsUnlocked.ToString(), pass));
            }
            for (int lv = 0; lv < Chapter1.Length; lv++)
            {
                streamWriter.WriteLine(Encrypt(LevelsUnlocked.ToString(), pass));
            }
            for (int lv = 0; lv < Chapter2.Length; lv++)
            {
                streamWriter.WriteLine(Encrypt(LevelsUnlocked.ToString(), pass));
            }
            for (int lv = 0; lv < Chapter3.Length; lv++)
            {
                streamWriter.WriteLine(Encrypt(LevelsUnlocked.ToString(), pass));
            }
            for (int lv = 0; lv < Chapter4.Length; lv++)
            {
                streamWriter.WriteLine(Encrypt(LevelsUnlocked.ToString(), pass));
            }
            for (int lv = 0; lv < Chapter5.Length; lv++)
            {
                streamWriter.WriteLine(Encrypt(LevelsUnlocked.ToString(), pass));
            }
            for (int lv = 0; lv < Chapter6.Length; lv++)
            {
                streamWriter.WriteLine(Encrypt(LevelsUnlocked.ToString(), pass));
            }
            // Eight achievement lines. The lowercase "true" and "false" still parse, because
            // bool.Parse ignores case.
            for (int achiev = 0; achiev < 8 ; achiev++)
            {
				if(Game.MainMenuWindow.usingProfile == "ProfileAlpha" || Game.MainMenuWindow.usingProfile == "ProfileBeta")
				{
					streamWriter.WriteLine(Encrypt("true", pass));
				}else{
                streamWriter.WriteLine(Encrypt("false", pass));}
            }
            // Nine zeros fill, in order, Difficulty, TotalPlayed, NearDeath, RewindUsed,
            // LowGravityUsed, FreezeTimeUsed, RechargeUsed, VisualizeUsed and Death. The loader
            // reads the lines after that (VoidFalls through Bg3d) from the padding block below.
            streamWriter.WriteLine(Encrypt("0", pass));
            // With these nine lines, the file has 50 + 8 + 9 = 67 lines so far. The loader then
            // takes its next six values (VoidFalls, Jumps, SkipLevel, ProjectionUsed,
            // TimeTravelerCounter and Bg3d) from the "0" lines below, so TimeTravelerCounter ends
            // up as the string "0".
            streamWriter.WriteLine(Encrypt("0", pass));
            streamWriter.WriteLine(Encrypt("0", pass));
            streamWriter.WriteLine(Encrypt("0", pass));
            streamWriter.WriteLine(Encrypt("0", pass));
            streamWriter.WriteLine(Encrypt("0", pass));
            streamWriter.WriteLine(Encrypt("0", pass));
            streamWriter.WriteLine(Encrypt("0", pass));
            streamWriter.WriteLine(Encrypt("0", pass));


            // SaveDefault writes 30 trailing zeros here and SaveLevelStats writes 26 after its
            // named fields. Both files reach the same total line count.
            for (int line = 0; line < 30; line++)
            {
                streamWriter.WriteLine(Encrypt("0", pass));
            }

            streamWriter.Close();
        }

        /// <summary>
        /// Fills the static fields from the current profile's two files. It replaces LevelTime
        /// completely and overwrites the other fields only as far as reading gets.
        /// </summary>
        public static void LoadLevelStats()
        {
            // Clearing first means a reload replaces the list rather than adding to it. If the
            // reader constructor below throws because SaveFile.dat is missing, LevelTime is left
            // empty.
            LevelTime.Clear();
            string pass = "SAVE_KEY";
            System.IO.StreamReader streamReader = new System.IO.StreamReader("./UserSettings/Profiles/" + Game.MainMenuWindow.usingProfile + "/SaveFile.dat");
            // Read order must match SaveLevelStats exactly: six unlock counters, then 203 level
            // times. A missing or bad line throws here, outside the try below, and leaves
            // LevelTime only partly filled; the file is closed all the same.
            try
            {
                // ReadLine returns null at the end of the file, and Decrypt then fails in
                // Convert.FromBase64String, so a short file throws at its first missing line.
                UnlockedLevel = int.Parse(Decrypt(streamReader.ReadLine(), pass));
                UnlockedLevelDlc1 = int.Parse(Decrypt(streamReader.ReadLine(), pass));
                UnlockedLevelDlc2 = int.Parse(Decrypt(streamReader.ReadLine(), pass));
                UnlockedLevelDlc3 = int.Parse(Decrypt(streamReader.ReadLine(), pass));
                UnlockedLevelDlc4 = int.Parse(Decrypt(streamReader.ReadLine(), pass));
                UnlockedLevelDlc5 = int.Parse(Decrypt(streamReader.ReadLine(), pass));
                // Reads 203 lines to match the 203 that SaveLevelStats writes, one LevelTime entry
                // per line.
                for (int Lvl = 0; Lvl < 203; Lvl++)
                {
                    LevelTime.Add(int.Parse(Decrypt(streamReader.ReadLine(), pass)));
                }
            }
            finally
            {
                streamReader.Close();
            }


            // Stats.dat is read inside a try so an older or shorter file just stops loading;
            // fields read before the failure keep their new values and the rest keep whatever they
            // held before.
            try
            {
                // If this constructor throws, streamReader still refers to the SaveFile.dat reader
                // that was closed above. The second Close on it in the catch does nothing.
                streamReader = new System.IO.StreamReader("./UserSettings/Profiles/" + Game.MainMenuWindow.usingProfile + "/Stats.dat");
                for (int lv = 0; lv < Chapter0.Length; lv++)
                {
                    Chapter0[lv] = bool.Parse(Decrypt(streamReader.ReadLine(), pass));
                }
                for (int lv = 0; lv < Chapter1.Length; lv++)
                {
                    Chapter1[lv] = bool.Parse(Decrypt(streamReader.ReadLine(), pass));
                }
                for (int lv = 0; lv < Chapter2.Length; lv++)
                {
                    Chapter2[lv] = bool.Parse(Decrypt(streamReader.ReadLine(), pass));
                }
                for (int lv = 0; lv < Chapter3.Length; lv++)
                {
                    Chapter3[lv] = bool.Parse(Decrypt(streamReader.ReadLine(), pass));
                }
                for (int lv = 0; lv < Chapter4.Length; lv++)
                {
                    Chapter4[lv] = bool.Parse(Decrypt(streamReader.ReadLine(), pass));
                }
                for (int lv = 0; lv < Chapter5.Length; lv++)
                {
                    Chapter5[lv] = bool.Parse(Decrypt(streamReader.ReadLine(), pass));
                }
                for (int lv = 0; lv < Chapter6.Length; lv++)
                {
                    Chapter6[lv] = bool.Parse(Decrypt(streamReader.ReadLine(), pass));
                }
                // Achievements is assigned only when the file reaches this point. A failure in a
                // chapter line leaves every achievement unchanged.
                Achievements.Achiev1 = bool.Parse(Decrypt(streamReader.ReadLine(), pass));
                Achievements.Achiev2 = bool.Parse(Decrypt(streamReader.ReadLine(), pass));
                Achievements.Achiev3 = bool.Parse(Decrypt(streamReader.ReadLine(), pass));
                Achievements.Achiev4 = bool.Parse(Decrypt(streamReader.ReadLine(), pass));
                Achievements.Achiev5 = bool.Parse(Decrypt(streamReader.ReadLine(), pass));
                Achievements.Achiev6 = bool.Parse(Decrypt(streamReader.ReadLine(), pass));
                Achievements.Achiev7 = bool.Parse(Decrypt(streamReader.ReadLine(), pass));
                Achievements.Achiev8 = bool.Parse(Decrypt(streamReader.ReadLine(), pass));
                Difficulty = int.Parse(Decrypt(streamReader.ReadLine(), pass));
                Statistics.TotalPlayed = int.Parse(Decrypt(streamReader.ReadLine(), pass));
                Statistics.NearDeath = int.Parse(Decrypt(streamReader.ReadLine(), pass));
                Statistics.RewindUsed = int.Parse(Decrypt(streamReader.ReadLine(), pass));
                Statistics.LowGravityUsed = int.Parse(Decrypt(streamReader.ReadLine(), pass));
                Statistics.FreezeTimeUsed = int.Parse(Decrypt(streamReader.ReadLine(), pass));
                Statistics.RechargeUsed = int.Parse(Decrypt(streamReader.ReadLine(), pass));
                Statistics.VisualizeUsed = int.Parse(Decrypt(streamReader.ReadLine(), pass));
                Statistics.Death = int.Parse(Decrypt(streamReader.ReadLine(), pass));
                Statistics.VoidFalls = int.Parse(Decrypt(streamReader.ReadLine(), pass));
                Statistics.Jumps = int.Parse(Decrypt(streamReader.ReadLine(), pass));

                SkipLevel = int.Parse(Decrypt(streamReader.ReadLine(), pass));
                Statistics.ProjectionUsed = int.Parse(Decrypt(streamReader.ReadLine(), pass));

                // Stored as the decrypted text itself, with no parse, to match how it was written.
                Achievements.TimeTravelerCounter = Decrypt(streamReader.ReadLine(), pass);

                Bg3d = int.Parse(Decrypt(streamReader.ReadLine(), pass));
                // Closes right after Bg3d, leaving the padding lines unread.
                streamReader.Close();
            }
            catch
            {
                // Every exception is swallowed with no message, so a caller cannot tell whether
                // Stats.dat loaded fully, partly or not at all.
                streamReader.Close();
                return;
            }
        }

        /// <summary>
        /// Uses the password's UTF-16 bytes as both key and IV. "SAVE_KEY" is 8 chars, giving 16
        /// bytes, which is a valid Rijndael key and IV length. A password of another length must
        /// still come to 16, 24 or 32 bytes.
        /// </summary>
        public static string Encrypt(string originalString, string pass)
        {
            // UnicodeEncoding.Unicode gives little-endian UTF-16, two bytes per character, so the
            // byte count is twice the password's length. The same array serves as both key and IV.
            byte[] keyArray = UnicodeEncoding.Unicode.GetBytes(pass);

            // Uses the algorithm's default mode and padding. Decrypt relies on RijndaelManaged
            // having the same defaults.
            SymmetricAlgorithm s = SymmetricAlgorithm.Create("RijnDael");
            System.IO.MemoryStream memStream = new System.IO.MemoryStream();
            CryptoStream crptStream = new CryptoStream(memStream, s.CreateEncryptor(keyArray, keyArray), CryptoStreamMode.Write);
            // The writer uses its default UTF-8 encoding, which is what the StreamReader in
            // Decrypt also defaults to.
            System.IO.StreamWriter strmWriter = new System.IO.StreamWriter(crptStream);
            strmWriter.Write(originalString);
            // Flushing the writer first pushes all buffered characters into the crypto stream.
            // FlushFinalBlock then pads and encrypts the last block; run in the other order, text
            // still buffered would never be encrypted. For example, "0" is one byte, padded to one
            // 16-byte block, which base64 turns into a 24-character line. Because the key and IV
            // are fixed, equal inputs always give equal lines.
            strmWriter.Flush();
            crptStream.FlushFinalBlock();
            strmWriter.Flush();
            // GetBuffer can be longer than the data written, so only Length bytes are encoded.
            return Convert.ToBase64String(memStream.GetBuffer(), 0, (int)memStream.Length);
        }

        /// <summary>
        /// Must use the same key and IV derivation as Encrypt. Input that is not base64 or was
        /// encrypted with another key throws instead of returning text.
        /// </summary>
        public static string Decrypt(string cryptedString, string pass)
        {
            // Must yield the same bytes as in Encrypt, so the password has to be the same.
            byte[] keyArray = UnicodeEncoding.Unicode.GetBytes(pass);

            RijndaelManaged RMCrypto = new RijndaelManaged();
            // The whole base64 line is decoded up front. The crypto stream then decrypts it as it
            // is read and strips the padding at the end.
            System.IO.MemoryStream memStream = new System.IO.MemoryStream(Convert.FromBase64String(cryptedString));
            CryptoStream crptStream = new CryptoStream(memStream, RMCrypto.CreateDecryptor(keyArray, keyArray), CryptoStreamMode.Read);

            System.IO.StreamReader strmReader = new System.IO.StreamReader(crptStream);

            return strmReader.ReadToEnd();
        }
    }
}
