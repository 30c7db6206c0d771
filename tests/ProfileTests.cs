/*
 * Checks how GameSystem saves and loads a profile's progress, and how key names and bindings
 * become controls. Each test gets its own temporary data folder with three empty profile folders,
 * and runs with that folder as the working directory. A profile is chosen through
 * MainMenuWindow.usingProfile before SaveDefault, SaveLevelStats or LoadLevelStats. SetAll
 * overwrites every stored value, so any value a load leaves untouched shows up. Dispose restores
 * both directories, deletes the folder and zeroes the values again.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Core;
using Engine.FileSystem;
using Engine.UISystem;
using GameCommon;
using Xunit;

// Profiles and key bindings. The game runs in its data folder, so a profile's files
// ("./UserSettings/Profiles/<name>/SaveFile.dat" and "Stats.dat") lie under it: the tests take a
// temporary data folder as the working directory and put both settings back afterwards.
public class ProfileTests : IDisposable
{
	/// <summary>
	/// The key passed to both Encrypt and Decrypt.
	/// </summary>
	const string Pass = "SAVE_KEY";
	string oldDataDirectory = VirtualFileSystem.DataDirectory;
	string oldCurrentDirectory = Environment.CurrentDirectory;
	/// <summary>
	/// A new folder name for each test object, so runs never share files.
	/// </summary>
	string dataDirectory = System.IO.Path.Combine( System.IO.Path.GetTempPath(), "profiles" + Guid.NewGuid().ToString( "N" ) );

	static bool[][] Chapters
	{
		// The live chapter arrays: writing into them changes GameSystem's flags.
		get { return new[] { GameSystem.Chapter0, GameSystem.Chapter1, GameSystem.Chapter2, GameSystem.Chapter3, GameSystem.Chapter4, GameSystem.Chapter5, GameSystem.Chapter6 }; }
	}

	static int[] Unlocks
	{
		// A fresh copy of the unlock numbers on each read, so it shows their values at that
		// moment.
		get { return new[] { GameSystem.UnlockedLevel, GameSystem.UnlockedLevelDlc1, GameSystem.UnlockedLevelDlc2, GameSystem.UnlockedLevelDlc3, GameSystem.UnlockedLevelDlc4, GameSystem.UnlockedLevelDlc5 }; }
	}

	static FieldInfo[] Achievs
	{
		// The public static fields Achiev1 to Achiev8, read and written by reflection.
		get { return Enumerable.Range( 1, 8 ).Select( n => typeof( Achievements ).GetField( "Achiev" + n ) ).ToArray(); }
	}

	static FieldInfo[] Counters
	{
		// Every public field of Statistics; SetAll and the tests treat each as a static int.
		get { return typeof( Statistics ).GetFields(); }
	}

	// Sets every value a profile holds: the numbers to n, the flags to flag.
	static void SetAll( int n, bool flag )
	{
		GameSystem.UnlockedLevel = GameSystem.UnlockedLevelDlc1 = GameSystem.UnlockedLevelDlc2 = n;
		GameSystem.UnlockedLevelDlc3 = GameSystem.UnlockedLevelDlc4 = GameSystem.UnlockedLevelDlc5 = n;
		// One time for each of the 203 levels.
		GameSystem.LevelTime = Enumerable.Repeat( n, 203 ).ToList();
		foreach( bool[] chapter in Chapters )
			for( int lv = 0; lv < chapter.Length; lv++ )
				chapter[ lv ] = flag;
		foreach( FieldInfo field in Achievs )
			field.SetValue( null, flag );
		foreach( FieldInfo field in Counters )
			field.SetValue( null, n );
		GameSystem.Difficulty = GameSystem.SkipLevel = GameSystem.Bg3d = n;
		Achievements.TimeTravelerCounter = n.ToString();
	}

	public ProfileTests()
	{
		VirtualFileSystem.DataDirectory = dataDirectory;
		foreach( string profile in new[] { "Newcomer", "ProfileAlpha", "ProfileBeta" } )
			Directory.CreateDirectory( VirtualFileSystem.GetRealPathByVirtual( "UserSettings\\Profiles\\" + profile ) );
		// The folders are made through the virtual path first. The working directory then moves
		// into the data folder, so the relative file paths used later resolve inside it.
		Environment.CurrentDirectory = VirtualFileSystem.DataDirectory;
	}

	public void Dispose()
	{
		Environment.CurrentDirectory = oldCurrentDirectory;
		VirtualFileSystem.DataDirectory = oldDataDirectory;
		// Recursive, so the profile folders and every file the tests wrote go too.
		Directory.Delete( dataDirectory, true );
		Game.MainMenuWindow.usingProfile = "";
		SetAll( 0, false );
		// SetAll leaves 203 zeros, which are cleared to an empty list.
		GameSystem.LevelTime.Clear();
	}

	[Fact]
	public void SaveDefaultStartsANewProfileFromZeroAndThePresetOnesUnlocked()
	{
		Game.MainMenuWindow.usingProfile = "Newcomer";
		// SaveDefault writes the profile's defaults. SetAll then changes every value, so whatever
		// LoadLevelStats gives back came from the files.
		GameSystem.SaveDefault();
		SetAll( 7, true );
		GameSystem.LoadLevelStats();
		Assert.Equal( new[] { 0, 0, 0, 0, 0, 0 }, Unlocks );
		Assert.Equal( Enumerable.Repeat( 0, 203 ), GameSystem.LevelTime );
		Assert.DoesNotContain( true, Chapters.SelectMany( c => c ).Concat( Achievs.Select( f => (bool)f.GetValue( null ) ) ) );
		Assert.All( Counters, f => Assert.Equal( 0, f.GetValue( null ) ) );
		Assert.Equal( new[] { 0, 0, 0 }, new[] { GameSystem.Difficulty, GameSystem.SkipLevel, GameSystem.Bg3d } );
		Assert.Equal( "0", Achievements.TimeTravelerCounter );

		foreach( string profile in new[] { "ProfileAlpha", "ProfileBeta" } )
		{
			Game.MainMenuWindow.usingProfile = profile;
			GameSystem.SaveDefault();
			SetAll( 7, false );
			GameSystem.LoadLevelStats();
			// Preset profiles come back unlocked: 52 for the main game, 20 for each DLC, every
			// level time 1 and every flag true. Difficulty is back to 0 though SetAll set 7.
			Assert.Equal( new[] { 52, 20, 20, 20, 20, 20 }, Unlocks );
			Assert.Equal( Enumerable.Repeat( 1, 203 ), GameSystem.LevelTime );
			Assert.DoesNotContain( false, Chapters.SelectMany( c => c ).Concat( Achievs.Select( f => (bool)f.GetValue( null ) ) ) );
			Assert.Equal( 0, GameSystem.Difficulty );
		}
	}

	[Fact]
	public void LoadLevelStatsReadsBackWhatSaveLevelStatsWrote()
	{
		Game.MainMenuWindow.usingProfile = "Newcomer";
		SetAll( 0, false );
		// Each place gets a distinct value, so a swapped or skipped field fails.
		GameSystem.UnlockedLevel = 11;
		GameSystem.UnlockedLevelDlc5 = 16;
		GameSystem.LevelTime = Enumerable.Range( 1000, 203 ).ToList();
		bool[][] chapters = Chapters;
		// Chapter c has only its flag at index c set, which needs at least seven flags per
		// chapter.
		for( int c = 0; c < chapters.Length; c++ )
			chapters[ c ][ c ] = true;
		Achievements.Achiev3 = Achievements.Achiev8 = true;
		for( int n = 0; n < Counters.Length; n++ )
			Counters[ n ].SetValue( null, 100 + n );
		GameSystem.Difficulty = 45;
		GameSystem.SkipLevel = 3;
		GameSystem.Bg3d = 2;
		// The counter string is stored and read back as is.
		Achievements.TimeTravelerCounter = "0100000001";
		GameSystem.SaveLevelStats();

		SetAll( 0, false );
		GameSystem.LoadLevelStats();
		Assert.Equal( new[] { 11, 0, 0, 0, 0, 16 }, Unlocks );
		Assert.Equal( Enumerable.Range( 1000, 203 ), GameSystem.LevelTime );
		for( int c = 0; c < chapters.Length; c++ )
			Assert.Equal( Enumerable.Range( 0, chapters[ c ].Length ).Select( lv => lv == c ), chapters[ c ] );
		Assert.Equal( new[] { false, false, true, false, false, false, false, true }, Achievs.Select( f => (bool)f.GetValue( null ) ) );
		Assert.Equal( Enumerable.Range( 100, Counters.Length ).Cast<object>(), Counters.Select( f => f.GetValue( null ) ) );
		Assert.Equal( new[] { 45, 3, 2 }, new[] { GameSystem.Difficulty, GameSystem.SkipLevel, GameSystem.Bg3d } );
		Assert.Equal( "0100000001", Achievements.TimeTravelerCounter );
	}

	[Fact]
	public void EncryptedLinesDecryptBack()
	{
		string line = GameSystem.Encrypt( "Level 12: 10203", Pass );
		Assert.DoesNotContain( "10203", line );
		Assert.Equal( "Level 12: 10203", GameSystem.Decrypt( line, Pass ) );
		Assert.ThrowsAny<Exception>( () => GameSystem.Decrypt( "not a line", Pass ) );
	}

	[Fact]
	public void ABadLineStopsTheLoadingThere()
	{
		Game.MainMenuWindow.usingProfile = "Newcomer";
		SetAll( 5, true );
		GameSystem.SaveLevelStats();
		string stats = "UserSettings/Profiles/Newcomer/Stats.dat";
		string[] lines = File.ReadAllLines( stats );
		// Replaces the line by the flag count plus 2: after the chapter flags come Achiev1, then
		// Achiev2, then Achiev3.
		lines[ Chapters.Sum( c => c.Length ) + 2 ] = "#";	// Achiev3, after the chapter flags
		File.WriteAllLines( stats, lines );

		SetAll( 8, false );
		GameSystem.LoadLevelStats();
		// Values before the bad line load: level times 5, the chapter flags and Achiev2 true.
		Assert.Equal( Enumerable.Repeat( 5, 203 ), GameSystem.LevelTime );
		Assert.True( GameSystem.Chapter6[ 6 ] && Achievements.Achiev2 );
		// From the bad line on nothing loads: Achiev3 keeps SetAll's false and Difficulty its 8.
		Assert.False( Achievements.Achiev3 );
		Assert.Equal( 8, GameSystem.Difficulty );

		// SaveFile.dat has no such guard: a bad line there throws.
		string save = "UserSettings/Profiles/Newcomer/SaveFile.dat";
		// The save file is cut to its first 100 lines.
		lines = File.ReadAllLines( save );
		File.WriteAllLines( save, lines.Take( 100 ) );
		Assert.ThrowsAny<Exception>( () => GameSystem.LoadLevelStats() );
	}

	[Fact]
	public void KeyNamesMapToKeys()
	{
		// An empty or null name gives LShift.
		Assert.Equal( EKeys.LShift, GameSystem.StringToEKey( "" ) );
		Assert.Equal( EKeys.LShift, GameSystem.StringToEKey( null ) );
		Assert.Equal( EKeys.NumPad9, GameSystem.StringToEKey( "NumPad9" ) );
		// The lowercase "q" gives NumPad0, not Q.
		Assert.Equal( EKeys.NumPad0, GameSystem.StringToEKey( "q" ) );
		// Digits map to the Num keys, "[" to LeftBracket and "Backspace" to Back.
		Assert.Equal( new[] { EKeys.Q, EKeys.Num7, EKeys.NumPad8, EKeys.LeftBracket, EKeys.Back, EKeys.RControl },
			new[] { "Q", "7", "NumPad8", "[", "Backspace", "RControl" }.Select( GameSystem.StringToEKey ).ToArray() );
	}

	[Fact]
	public void RemapKeysWritesTheControls()
	{
		// The live item array: RemapKeys changes these items, and the assertions read them.
		GameControlsManager.GameControlItem[] items = GameControlsManager.Instance.Items;
		try
		{
			GameSystem.Use = EKeys.F;
			GameSystem.Jump = EKeys.Tab;
			GameSystem.Up = EKeys.I;
			GameSystem.Down = EKeys.K;
			GameSystem.Left = EKeys.J;
			GameSystem.Right = EKeys.L;
			// The second bindings of the first four items are set to NumPad1, so the test shows
			// RemapKeys overwrites them.
			foreach( var it in items.Take( 4 ) )
				it.DefaultKeyboardMouseValues[ 1 ].Key = EKeys.NumPad1;
			GameSystem.RemapKeys();
			// Slots 0 to 3 hold movement, 10 holds jump and 12 holds use.
			int[] slots = { 0, 1, 2, 3, 10, 12 };
			Assert.Equal( new[] { GameControlKeys.Forward, GameControlKeys.Backward, GameControlKeys.Left, GameControlKeys.Right, GameControlKeys.Jump, GameControlKeys.Use },
				slots.Select( i => items[ i ].ControlKey ).ToArray() );
			Assert.Equal( new[] { EKeys.I, EKeys.K, EKeys.J, EKeys.L, EKeys.Tab, EKeys.F }, slots.Select( i => items[ i ].DefaultKeyboardMouseValues[ 0 ].Key ).ToArray() );
			// The second bindings of the movement items become the arrow keys.
			Assert.Equal( new[] { EKeys.Up, EKeys.Down, EKeys.Left, EKeys.Right }, items.Take( 4 ).Select( it => it.DefaultKeyboardMouseValues[ 1 ].Key ).ToArray() );
		}
		finally
		{
			// The defaults go back and are remapped, so later tests find E, Space and WASD even if
			// an assertion failed.
			GameSystem.Use = EKeys.E;
			GameSystem.Jump = EKeys.Space;
			GameSystem.Up = EKeys.W;
			GameSystem.Down = EKeys.S;
			GameSystem.Left = EKeys.A;
			GameSystem.Right = EKeys.D;
			GameSystem.RemapKeys();
		}
	}
}
