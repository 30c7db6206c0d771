/*
 * Checks game rules that live in static state. These are the level clock and its HHMMSS totals,
 * the time-scale slow-down and its return to normal, the main menu's level-list transition, the
 * achievement banner and popup fades, and that each achievement fires only once. Time moves
 * forward by ticking the entity world (Tick) or the TestLevel. xUnit makes a new instance for each
 * test and disposes it afterwards, and Dispose puts every static a test touched back to its
 * starting value so the next test starts clean.
 */
using System;
using Core;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.SoundSystem;
using Engine.UISystem;
using Game;
using GameCommon;
using Xunit;

// The level clock, the time scale, the menu's transitions and banner, and the achievements. The
// main menu, opened as the app opens it, runs the menu's logic with no player; the rest runs in a
// TestLevel.
public class GameLogicTests : IDisposable
{
	/// <summary>
	/// The default viewport is shared by every test; Dispose removes the compositors the menu adds
	/// to it.
	/// </summary>
	Viewport viewport = RendererWorld.Instance.DefaultViewport;
	MainMenuWindow menu;

	void OpenMenu()
	{
		// GameEngineApp is kept in a static Instance, so the first test creates it and later tests
		// reuse it.
		if( GameEngineApp.Instance == null )
			new GameEngineApp();
		// Tests read GameSystem.LogicSystem only after this call.
		menu = new MainMenuWindow();
		GameEngineApp.Instance.ControlManager.Controls.Add( menu );
	}

	static void Tick( int count )
	{
		// Every timed step in the menu and time-scale tests is counted in these ticks.
		for( int n = 0; n < count; n++ )
			EntitySystemWorld.Instance.Tick();
	}

	public void Dispose()
	{
		// These values are static and outlive the test instance being disposed, so each is put
		// back here; otherwise the next test would begin with a running clock, a slowed game, an
		// open level list or achievements already fired.
		LogicSystem.Timer_.Stop();
		LogicSystem.Timer_Sec = LogicSystem.Timer_Min = LogicSystem.Timer_Hour = 0;
		GameSystem.LogicSystem?.SetDeleted();
		GameSystem.LogicSystem = null;
		if( menu != null )
			GameEngineApp.Instance.ControlManager.Controls.Remove( menu );
		EngineApp.Instance.TimeScale = 1;
		SoundWorld.Instance.MasterChannelGroup.Pitch = 1;
		MainMenuWindow.usingProfile = "";
		MainMenuWindow.AchString = null;
		MainMenuWindow.ContinueMap = null;
		MainMenuWindow.LevelsActive = false;
		Statistics.TotalPlayed = 0;
		foreach( string name in new[] { "Blur", "RadialBlur", "HDR" } )
			viewport.RemoveCompositor( name );
		for( int n = 1; n <= 8; n++ )
			typeof( Achievements ).GetField( "Achiev" + n ).SetValue( null, false );
	}

	[Fact]
	public void TheClockGivesTheLevelTime()
	{
		OpenMenu();
		LogicSystem logic = GameSystem.LogicSystem;
		// Timer(true) starts the clock; Timer(false) stops it and writes the counters out both as
		// text and as a number.
		logic.Timer( true );
		Assert.True( LogicSystem.Timer_.Enabled );
		LogicSystem.Timer_Hour = 1;
		LogicSystem.Timer_Min = 2;
		LogicSystem.Timer_Sec = 3;
		logic.Timer( false );
		Assert.False( LogicSystem.Timer_.Enabled );
		Assert.Equal( "01 : 02 : 03", LogicSystem.TimeText );
		// The level time packs hours, minutes and seconds as HHMMSS: 1 × 10000 + 2 × 100 + 3 =
		// 10203.
		Assert.Equal( 10203, GameSystem.ActualLevelTime );

		LogicSystem.Timer_Hour = 12;
		LogicSystem.Timer_Min = 34;
		LogicSystem.Timer_Sec = 56;
		// A second Timer(false), with the clock already stopped, still rebuilds the text and the
		// number from the counters.
		logic.Timer( false );
		Assert.Equal( "12 : 34 : 56", LogicSystem.TimeText );
		Assert.Equal( 123456, GameSystem.ActualLevelTime );

		// The level's time is added to the total played, HHMMSS, carrying seconds and minutes.
		Statistics.TotalPlayed = 10259;
		LogicSystem.Timer_Hour = LogicSystem.Timer_Min = 0;
		LogicSystem.Timer_Sec = 5;
		logic.SetTotalTime();
		// 10259 is 1:02:59, and adding 5 seconds gives 1:03:04, so seconds carry into minutes.
		Assert.Equal( 10304, Statistics.TotalPlayed );
		Statistics.TotalPlayed = 15959;
		LogicSystem.Timer_Sec = 1;
		logic.SetTotalTime();
		// 15959 is 1:59:59, and one more second carries through minutes into hours, giving
		// 2:00:00.
		Assert.Equal( 20000, Statistics.TotalPlayed );

		logic.Timer( true );
		// Starting the clock again clears the counters and the text.
		Assert.Equal( 0, LogicSystem.Timer_Hour + LogicSystem.Timer_Min + LogicSystem.Timer_Sec );
		Assert.Equal( "", LogicSystem.TimeText );
	}

	[Fact]
	public void TimeScaleSlowsTimeAndWindsBack()
	{
		OpenMenu();
		LogicSystem logic = GameSystem.LogicSystem;
		MainMenuWindow.usingProfile = "Player";
		// With this profile, Test() leaves the time scale at 1.
		logic.Test();
		Assert.Equal( 1, EngineApp.Instance.TimeScale );

		// Test() slows time for the testers' profile only.
		MainMenuWindow.usingProfile = "DrabeVio";
		logic.Test();
		Assert.Equal( 0.4f, EngineApp.Instance.TimeScale );
		// The sound pitch follows the time scale.
		Assert.Equal( 0.4f, SoundWorld.Instance.MasterChannelGroup.Pitch );
		// Ignored while the game is already slowed, so the scale stays 0.4.
		logic.TimeScale( 0.1f, 3 );
		Assert.Equal( 0.4f, EngineApp.Instance.TimeScale );

		// The slow-down holds for 38 ticks; the 39th lifts the scale by 0.1 to 0.5.
		Tick( 38 );
		Assert.Equal( 0.4f, EngineApp.Instance.TimeScale );
		Tick( 1 );
		Assert.Equal( 0.5f, EngineApp.Instance.TimeScale, 3 );
		Tick( 50 );
		// 50 ticks later, scale and pitch are both back to 1.
		Assert.Equal( 1, EngineApp.Instance.TimeScale );
		Assert.Equal( 1, SoundWorld.Instance.MasterChannelGroup.Pitch );

		// Wound back, a new slow-down is taken.
		logic.TimeScale( 0.5f, 2 );
		Assert.Equal( 0.5f, EngineApp.Instance.TimeScale );
	}

	[Fact]
	public void MapsOpensTheLevelListAndBackClosesIt()
	{
		OpenMenu();
		( (Button)menu.Controls[ "Maps" ] ).PerformClick();
		// The click turns the radial blur on at once; the level list opens only after 29 ticks.
		Assert.True( viewport.IsCompositorEnabled( "RadialBlur" ) );
		Tick( 28 );
		Assert.False( MainMenuWindow.LevelsActive );
		Tick( 1 );
		Assert.True( MainMenuWindow.LevelsActive );
		// When the list opens, the plain blur is on and the radial blur factor has reached 1.
		Assert.True( viewport.IsCompositorEnabled( "Blur" ) );
		Assert.Equal( 1, RadialBlurCompositorInstance.BlurFactor );

		( (Button)menu.Controls[ "Back" ] ).PerformClick();
		// Back removes the plain blur at once; the list closes after another 29 ticks, taking the
		// radial blur with it and setting its factor back to 0.
		Assert.DoesNotContain( "Blur", viewport.Compositors );
		Tick( 28 );
		Assert.True( MainMenuWindow.LevelsActive );
		Tick( 1 );
		Assert.False( MainMenuWindow.LevelsActive );
		Assert.DoesNotContain( "RadialBlur", viewport.Compositors );
		Assert.Equal( 0, RadialBlurCompositorInstance.BlurFactor );
	}

	[Fact]
	public void TheMenuBannerFadesInAndOut()
	{
		MainMenuWindow.AchString = "completionist_big";
		// Set before the menu opens, so the new menu shows the banner at once, with its tick count
		// at 0.
		MainMenuWindow.Ach_tick = 0;
		OpenMenu();
		Assert.True( MainMenuWindow.Ach.Visible );

		// It waits for the menu to fade in, and is not shown over a game to continue.
		menu.ColorMultiplier = new ColorValue( 1, 1, 1, 0.4f );
		// At alpha 0.4 the menu is still fading in, so the banner waits.
		Tick( 10 );
		menu.ColorMultiplier = new ColorValue( 1, 1, 1, 1 );
		// A game to continue keeps the banner hidden: after 20 ticks in all, its alpha is still 0.
		MainMenuWindow.ContinueMap = "Maps\\Chapter 1 - Test\\Map.map";
		Tick( 10 );
		Assert.Equal( 0, MainMenuWindow.Ach.ColorMultiplier.Alpha );

		MainMenuWindow.ContinueMap = null;
		// Within 6 ticks of the game to continue being cleared, the banner is fully shown.
		Tick( 6 );
		Assert.True( MainMenuWindow.Ach.ColorMultiplier.Alpha >= 1 );
		// It stays for at least 250 more ticks; within the next 100 it is hidden and its name is
		// cleared.
		Tick( 250 );
		Assert.True( MainMenuWindow.Ach.ColorMultiplier.Alpha >= 1 );
		Tick( 100 );
		Assert.False( MainMenuWindow.Ach.Visible );
		Assert.Null( MainMenuWindow.AchString );
	}

	[Fact]
	public void EachAchievementFiresOnce()
	{
		// GameSystem.Achievements is used inside a TestLevel, which is disposed at the end of the
		// block.
		using( var level = new TestLevel() )
		{
			Achievements a = GameSystem.Achievements;
			// Four leave their banner to the menu, four show the popup at once.
			var fire = new Action[] { a.BonusCollector, a.Completionist, a.DiedInTuturial, a.PathFinder, a.FullyArmed, a.SomethingGoesWrong, a.TimeTraveler, a.TimeWarper };
			// The first four names are looked for in the menu's AchString, the last four, each
			// with a leading backslash, in the popup texture's path; for example
			// Gui\HUD\Achievements\time_warper_big.png contains \time_warper_big.
			var names = new[] { "bonus_collector", "completionist", "died_in_tutorial", "path_finder", "\\fully_armed", "\\something_goes_wrong", "\\time_traveler", "\\time_warper" };
			// AchString wins when it is set; otherwise the popup's texture name is used, or null
			// when the popup has no texture.
			Func<string> shown = () => MainMenuWindow.AchString ?? PulseShiftWindow.Ach.BackTexture?.Name;
			for( int k = 0; k < fire.Length; k++ )
			{
				for( int n = 0; n < 2; n++ )
				{
					// Both are cleared before each call, so anything shown can only come from this
					// call.
					MainMenuWindow.AchString = null;
					PulseShiftWindow.Ach.BackTexture = null;
					fire[ k ]();
					// The first call shows the achievement's big image; the second call shows
					// nothing.
					if( n == 0 )
						Assert.Contains( names[ k ] + "_big", shown() );
					else
						Assert.Null( shown() );
				}
			}
		}
	}

	[Fact]
	public void ThePopupFadesInAndOut()
	{
		using( var level = new TestLevel() )
		{
			GameSystem.Achievements.TimeWarper();
			Assert.True( PulseShiftWindow.Ach.Visible );
			Assert.Equal( "Gui\\HUD\\Achievements\\time_warper_big.png", PulseShiftWindow.Ach.BackTexture.Name );
			// The popup starts at alpha 0 and rises; the values fit a step of 0.2 a tick, since 6
			// ticks from 0 give 1.2.
			Assert.Equal( 0, PulseShiftWindow.Ach.ColorMultiplier.Alpha );
			level.Tick( 6 );
			Assert.Equal( 1.2f, PulseShiftWindow.Ach.ColorMultiplier.Alpha, 3 );
			// It holds at 1.2 for 130 ticks, and within the next 60 it is hidden.
			level.Tick( 130 );
			Assert.Equal( 1.2f, PulseShiftWindow.Ach.ColorMultiplier.Alpha, 3 );
			level.Tick( 60 );
			Assert.False( PulseShiftWindow.Ach.Visible );

			// The next popup starts its fade afresh.
			GameSystem.Achievements.FullyArmed();
			// One tick after the next achievement fires, alpha is 0.2: the fade started again from
			// 0, not from the last popup's value.
			level.Tick( 1 );
			Assert.Equal( 0.2f, PulseShiftWindow.Ach.ColorMultiplier.Alpha, 3 );
			// So does one that comes while a popup is still shown.
			level.Tick( 20 );
			GameSystem.Achievements.SomethingGoesWrong();
			level.Tick( 6 );
			Assert.Equal( 1.2f, PulseShiftWindow.Ach.ColorMultiplier.Alpha, 3 );
		}
	}
}
