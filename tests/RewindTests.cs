using System;
using Core;
using Engine;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.UISystem;
using Game;
using Xunit;

// The rewind: the recorder keeps the last 150 ticks, TimeWarper plays them back.
public class RewindTests : IDisposable
{
	TestLevel level = new TestLevel();
	LogicSystem logic = GameSystem.LogicSystem;

	public void Dispose()
	{
		while( logic.TimeWarp_temp || logic.TimeWarp_tempInverse )
			level.Tick( 1 );
		level.Dispose();
		GameSystem.RewindsLeft = -1;
		GameWindow.fov = 70;
	}

	static Control Pip( int n ) => PulseShiftWindow.hudControl.Controls[ "Rewind" + n + "/Green" ];

	[Fact]
	public void RewindPutsThePlayerAndTheRoomBack()
	{
		GameSystem.RewindsLeft = 3;
		MapObjectAttachedObject floor = level.Room.GetAttachedObjectByAlias( "Floor" );
		level.Tick( 19 );
		logic.RotateZ( "+" );
		level.Tick( 100 );
		level.Player.Position = new Vec3( 3, 1, 0 );
		level.Tick( 32 );
		Quat turned = level.Room.Rotation;
		Vec3 offset = floor.PositionOffset;
		Assert.Equal( "-y", logic.Xplus );
		// A second turn at tick 152 moves the room so that the player stands at its centre.
		logic.RotateZ( "+" );
		level.Tick( 4 );

		logic.TimeWarper();
		Assert.True( logic.TimeWarp_temp );
		Assert.Equal( 2, GameSystem.RewindsLeft );
		Assert.False( Pip( 3 ).Visible );
		Assert.True( Pip( 2 ).Visible && Pip( 1 ).Visible );
		Assert.Equal( 2, EngineApp.Instance.TimeScale );

		// The replay goes back a tick a tick: the 5 newest first (back before the second turn),
		level.Tick( 5 );
		Assert.Equal( new Vec3( 3, 1, 0 ), level.Player.Position );
		Assert.Equal( turned, level.Room.Rotation );
		Assert.Equal( offset, floor.PositionOffset );
		Assert.Equal( "-y", logic.Xplus );
		// then the older ones, down to the 6th tick, before the first turn.
		level.Tick( 146 );
		Assert.False( logic.TimeWarp_temp || logic.TimeWarp_tempInverse );
		Assert.Equal( new Vec3( 0, 0, 0.9f ), level.Player.Position );
		Assert.Equal( Quat.Identity, level.Room.Rotation );
		Assert.Equal( new Vec3( 0, 0, -0.5f ), floor.PositionOffset );
		Assert.Equal( "x", logic.Xplus );
		Assert.Equal( "y", logic.Yplus );
		Assert.Equal( 1, EngineApp.Instance.TimeScale );
		Assert.Equal( 1, logic.TimeWarpNextUse );
		// The view widened during the replay (by 5 or 2 a tick, up to 100) and narrows again by 5 a
		// tick from the last replayed one, to 70 or just under it.
		Assert.True( GameWindow.fov > 90 );
		level.Tick( 10 );
		Assert.InRange( GameWindow.fov, 65, 70 );
	}

	[Fact]
	public void TimeWarperWaitsFor155TicksAFullRecordEnergyAndRewindsLeft()
	{
		level.Tick( 154 );
		logic.TimeWarper();
		Assert.False( logic.TimeWarp_temp );
		level.Tick( 1 );
		logic.TimeEnergy = 149;
		logic.TimeWarper();
		Assert.False( logic.TimeWarp_temp );
		logic.TimeEnergy = 150;
		GameSystem.RewindsLeft = 0;
		logic.TimeWarper();
		Assert.False( logic.TimeWarp_temp );
		Assert.Equal( "No Rewind left !", GameEngineApp.Instance.ScreenMessages[ GameEngineApp.Instance.ScreenMessages.Count - 1 ] );
		GameSystem.RewindsLeft = 1;
		logic.TimeWarper();
		Assert.True( logic.TimeWarp_temp );
		Assert.Equal( 0, GameSystem.RewindsLeft );
		Assert.False( Pip( 1 ).Visible );

		// After a rewind the record starts again and must fill before the next one.
		GameSystem.RewindsLeft = -1;
		level.Tick( 151 );
		logic.TimeEnergy = 300;
		logic.TimeWarper();
		Assert.False( logic.TimeWarp_temp );
		level.Tick( 149 );
		logic.TimeWarper();
		Assert.True( logic.TimeWarp_temp );
		Assert.Equal( -1, GameSystem.RewindsLeft );
	}

	// The window's Disabler key (Tab) cuts the rewind short; the powers' part does nothing then.
	[Fact]
	public void DisablerCutsTheReplayShortAfter31Ticks()
	{
		var disabler = new KeyEvent( GameSystem.Disabler );
		for( int n = 1; n <= 155; n++ )
		{
			level.Player.Position = new Vec3( n * 0.01f, 0, 0.9f );
			level.Tick( 1 );
		}
		logic.TimeWarper();
		level.Tick( 30 );
		level.Window.DoKeyDown( disabler );
		level.Tick( 1 );
		Assert.True( logic.TimeWarp_tempInverse );
		level.Window.DoKeyDown( disabler );
		level.Tick( 1 );
		Assert.False( logic.TimeWarp_temp || logic.TimeWarp_tempInverse );
		// The replay stopped 31 ticks back: at tick 125.
		Assert.Equal( 1.25f, level.Player.Position.X, 3 );
	}
}
