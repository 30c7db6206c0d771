using System;
using Core;
using Engine.MapSystem;
using Engine.MathEx;
using Game;
using GameEntities;
using Xunit;

// The imprint: three LogicSystem.TryImprint calls within 20 ticks record a checkpoint
// (Imprint.DoImprint); when the life energy runs out Imprint.Use puts the room, the player and the
// counts back.
public class ImprintTests
{
	static LogicSystem Logic
	{
		get { return GameSystem.LogicSystem; }
	}

	static TestLevel NewLevel()
	{
		LogicSystem.TimeFreeze = false;
		GameSystem.Difficulty = 0;
		Imprint.Uses = 2;
		return new TestLevel( RuptureTests.Room );
	}

	static string LastMessage
	{
		get { return GameEngineApp.Instance.ScreenMessages[ GameEngineApp.Instance.ScreenMessages.Count - 1 ]; }
	}

	[Fact]
	public void ImprintThenUsePutsBackTheRoomThePlayerAndTheCounts()
	{
		using var level = NewLevel();
		level.Player.Position = new Vec3( 3, -2, .9f );
		PlayerIntellect.Instance.LookDirection = new SphereDir( 1.2f, 0 );
		Logic.TryImprint();
		level.Tick( 9 );
		Logic.TryImprint();
		level.Tick( 9 );
		Logic.TryImprint();
		Assert.True( Imprint.Imprinted );
		Assert.Equal( 1, Imprint.Uses );
		Assert.Equal( "1 imprint left", LastMessage );

		// The level goes on: a key is taken, the lift moves, the room turns and the player falls
		// off; his life energy runs out in 60 ticks and the imprint is used, which also stops the turn.
		level.Room.GetAttachedObjectByAlias( "Holokey1" ).Visible = false;
		Logic.HoloKeys = 1;
		RuptureTests.Carried<MovingPlatform>( level, "Lift" ).Length = 4;
		Logic.RotateX( "+" );
		level.Tick( 10 );
		Logic.VoidFall();
		level.Tick( 80 );

		Assert.Equal( Quat.Identity, level.Room.Rotation );
		Assert.False( Logic.isRotating );
		Assert.Equal( new Vec3( -6, 0, 1 ), level.Room.GetAttachedObjectByAlias( "Holokey1" ).PositionOffset );
		Assert.Equal( "z", Logic.Zplus );
		Assert.Equal( new Vec3( 3, -2, .9f ), level.Player.Position );
		Assert.Equal( new SphereDir( 1.2f, 0 ), PlayerIntellect.Instance.LookDirection );
		Assert.True( level.Room.GetAttachedObjectByAlias( "Holokey1" ).Visible );
		Assert.Equal( 0, Logic.HoloKeys );
		Assert.Equal( 0, RuptureTests.Carried<MovingPlatform>( level, "Lift" ).Length );
		Assert.False( Logic.LifeEnergyUse );
		Assert.Equal( 60, Logic.LifeEnergy );
		Assert.Equal( 6000, level.Player.Type.WalkForce );

		// The first use is free; each further one costs an imprint, and the last one ends it.
		Assert.Equal( 1, Imprint.Uses );
		Assert.True( Imprint.Imprinted );
		Imprint.Use();
		Assert.Equal( 0, Imprint.Uses );
		Assert.False( Imprint.Imprinted );
	}

	[Fact]
	public void TryImprintNeedsThreeCallsWithin20TicksOnTheGroundWithUsesLeft()
	{
		using var level = NewLevel();
		Logic.TryImprint();
		level.Tick( 10 );
		Logic.TryImprint();
		level.Tick( 9 );
		Logic.TryImprint();
		Assert.False( Imprint.Imprinted );

		Action calls = () => { for( int n = 0; n < 3; n++ ) Logic.TryImprint(); };
		level.Tick( 20 );
		level.Player.Position += new Vec3( 0, 0, 2 );
		calls();
		Assert.False( Imprint.Imprinted );

		level.Tick( 30 );
		Logic.RotateZ( "+" );
		calls();
		Assert.False( Imprint.Imprinted );

		level.Tick( 94 );
		Logic.TimeWarp_temp = true;
		calls();
		Logic.TimeWarp_temp = false;
		Assert.False( Imprint.Imprinted );

		Imprint.Uses = 0;
		calls();
		Assert.False( Imprint.Imprinted );
		Assert.Equal( "No imprints left !", LastMessage );
		Imprint.Uses = 1;
		level.Tick( 20 );
		calls();
		Assert.True( Imprint.Imprinted );
	}
}
