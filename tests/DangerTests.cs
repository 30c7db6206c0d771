using System;
using Core;
using Engine.MathEx;
using Engine.Renderer;
using Game;
using Xunit;

// Danger: near death (PreDeath), falling into the void, the life energy and the speed limits.
public class DangerTests : IDisposable
{
	TestLevel level = new TestLevel();
	LogicSystem logic = GameSystem.LogicSystem;

	public void Dispose()
	{
		while( logic.TimeWarp_temp || logic.TimeWarp_tempInverse )
			level.Tick( 1 );
		logic.DisableEffects();
		level.Player.Type.WalkForce = 6000;
		GameSystem.cheat_die = false;
		level.Dispose();
	}

	string LastMessage => GameEngineApp.Instance.ScreenMessages[ GameEngineApp.Instance.ScreenMessages.Count - 1 ];

	[Fact]
	public void PreDeathDrainsLifeAndARewindLetsItRecover()
	{
		level.Tick( 140 );
		int nearDeath = Statistics.NearDeath;
		logic.PreDeath();
		Assert.Equal( "Argh !", LastMessage );
		Assert.Equal( 0, level.Player.Type.WalkForce );
		Assert.Equal( 1, PulseShiftWindow.Blood.ColorMultiplier.Alpha );
		Assert.True( RendererWorld.Instance.DefaultViewport.IsCompositorEnabled( "RadialBlur" ) );
		logic.PreDeath();
		Assert.Equal( nearDeath + 1, Statistics.NearDeath );

		// A point of life a tick; the screen tints as it goes, the blood fades in 20 ticks.
		level.Tick( 20 );
		Assert.Equal( 40, logic.LifeEnergy );
		Assert.Equal( 0.4f, PulseShiftWindow.hudControl.BackColor.Alpha, 3 );
		Assert.Equal( 0, PulseShiftWindow.Blood.ColorMultiplier.Alpha );
		Assert.DoesNotContain( "RadialBlur", RendererWorld.Instance.DefaultViewport.Compositors );

		// The rewind saves the player: walking again, no near death while it plays, life refills.
		logic.TimeWarper();
		Assert.False( logic.LifeEnergyUse );
		Assert.Equal( 6000, level.Player.Type.WalkForce );
		logic.PreDeath();
		Assert.False( logic.LifeEnergyUse );
		level.Tick( 20 );
		Assert.Equal( 60, logic.LifeEnergy );
		Assert.Equal( 0, PulseShiftWindow.hudControl.BackColor.Alpha, 3 );
		level.Tick( 5 );
		Assert.Equal( 60, logic.LifeEnergy );
	}

	[Fact]
	public void LifeRunningOutStopsTheLevelClock()
	{
		GameSystem.cheat_die = true;
		logic.PreDeath();
		Assert.False( logic.LifeEnergyUse );
		GameSystem.cheat_die = false;
		level.Tick( 2 );
		logic.Project();
		logic.PreDeath();
		Assert.False( logic.LifeEnergyUse );
		logic.Project();

		logic.PreDeath();
		level.Tick( 59 );
		Assert.True( LogicSystem.Timer_.Enabled );
		level.Tick( 1 );
		Assert.Equal( 0, logic.LifeEnergy );
		Assert.False( LogicSystem.Timer_.Enabled );
		Assert.StartsWith( "00 : 00 : ", LogicSystem.TimeText );
	}

	[Fact]
	public void FallingTooFastIsAVoidFallAndSpeedsAreCapped()
	{
		var body = level.Player.PhysicsModel.Bodies[ 0 ];
		level.Player.Position = new Vec3( 0, 0, 500 );
		body.LinearVelocity = new Vec3( 0, 0, -20 );
		level.Tick( 1 );
		Assert.False( logic.LifeEnergyUse );

		// Under low gravity -15 is already too fast; frozen time stops the check.
		logic.LowGravity();
		logic.TimeFreezer();
		level.Tick( 1 );
		Assert.False( logic.LifeEnergyUse );
		logic.TimeFreezer();
		int voidFalls = Statistics.VoidFalls;
		level.Tick( 1 );
		Assert.True( logic.LifeEnergyUse );
		Assert.Equal( voidFalls + 1, Statistics.VoidFalls );
		Assert.Equal( 0, level.Player.Type.WalkForce );
		Assert.Contains( LastMessage, new[] { "Noooooo !", "Gerooonnniiimoooo !" } );

		// Up faster than 7 or sideways faster than 12 is cut to 0, except in frozen time.
		logic.TimeFreezer();
		body.LinearVelocity = new Vec3( 13, -13, 8 );
		level.Tick( 1 );
		Assert.True( body.LinearVelocity.X == 13 && body.LinearVelocity.Y == -13 && body.LinearVelocity.Z > 7 );
		logic.TimeFreezer();
		level.Tick( 1 );
		Assert.Equal( Vec3.Zero, body.LinearVelocity );
	}
}
