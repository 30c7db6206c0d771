/*
 * Checks the powers LogicSystem offers and the time energy they share. Each test builds a
 * TestLevel through Start, switches powers through LogicSystem calls or the window's keys, and
 * ticks the world. It then reads energy, gravity, sound pitch, bloom, compositors and HUD buttons.
 * A power switches off when called again, when energy reaches 0 or on the Disabler key, and must
 * then put back what it changed. Dispose turns every effect off before the level goes, and resets
 * the dynamic mode and the difficulty that sets the energy limit.
 */
using System;
using Core;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Engine.Renderer;
using Engine.SoundSystem;
using Engine.UISystem;
using Game;
using GameCommon;
using GameEntities;
using Xunit;

// The powers (time freeze, low gravity, visualize, recharge, projection) and the energy they use.
public class PowerTests : IDisposable
{
	TestLevel level;
	LogicSystem logic;
	static readonly ColorValue green = new ColorValue( 0.35f, 1f, 0.5f, 1f );

	void Start( Action<MapObjectType> roomSetup = null )
	{
		// Difficulty 0 is set before the level is built, so energy starts at the easy limit of
		// 300.
		GameSystem.Difficulty = 0;
		level = new TestLevel( roomSetup );
		logic = GameSystem.LogicSystem;
	}

	public void Dispose()
	{
		// Effects are turned off first, while the level still exists.
		logic.DisableEffects();
		level.Dispose();
		GameSystem.Dynamic = false;
		GameSystem.Difficulty = 0;
	}

	static Viewport View => RendererWorld.Instance.DefaultViewport;

	[Fact]
	public void FreezeGravityAndVisualizeDrainEnergyUntilTheySwitchOff()
	{
		Start();
		// The bloom values are kept so the restored ones can be compared.
		float threshold = LDRBloomCompositorInstance.BloomBrightThreshold, scale = LDRBloomCompositorInstance.BloomScale;
		// The room starts turning, so frozen time shows as a rotation that stops changing.
		logic.RotateZ( "+" );
		level.Tick( 10 );
		Quat turned = level.Room.Rotation;

		logic.TimeFreezer();
		logic.LowGravity();
		logic.Visualize();
		Assert.True( LogicSystem.TimeFreeze );
		// Time freeze drops the master pitch to 0.1. Visualize lowers the bloom threshold, raises
		// the scale and adds Blur. Low gravity halves −10 to −5.
		Assert.Equal( 0.1f, SoundWorld.Instance.MasterChannelGroup.Pitch );
		Assert.True( LDRBloomCompositorInstance.BloomBrightThreshold < threshold && LDRBloomCompositorInstance.BloomScale > scale );
		Assert.Equal( new Vec3( 0, 0, -5 ), PhysicsWorld.Instance.Gravity );
		Assert.True( View.IsCompositorEnabled( "Blur" ) );
		foreach( var button in new[] { PulseShiftWindow.FreezeTime, PulseShiftWindow.LowGravity, PulseShiftWindow.Visualize } )
			Assert.Equal( green, button.BackColor );

		// Frozen time holds the room's turn; three powers drain 3 a tick.
		level.Tick( 10 );
		Assert.Equal( turned, level.Room.Rotation );
		// 300 − 3 × 10 = 270.
		Assert.Equal( 270, logic.TimeEnergy );

		// At 0 they switch off, and everything they changed is put back.
		level.Tick( 92 );
		// 270 left at 3 a tick runs out after 90 ticks, within these 92.
		Assert.False( LogicSystem.TimeFreeze );
		Assert.Equal( 1f, SoundWorld.Instance.MasterChannelGroup.Pitch );
		Assert.Equal( threshold, LDRBloomCompositorInstance.BloomBrightThreshold, 4 );
		Assert.Equal( scale, LDRBloomCompositorInstance.BloomScale, 4 );
		Assert.Equal( new Vec3( 0, 0, -10 ), PhysicsWorld.Instance.Gravity );
		Assert.DoesNotContain( "Blur", View.Compositors );
		foreach( var button in new[] { PulseShiftWindow.FreezeTime, PulseShiftWindow.LowGravity, PulseShiftWindow.Visualize } )
			Assert.Equal( PulseShiftWindow.TempCf, button.BackColor );
		Assert.NotEqual( turned, level.Room.Rotation );

		// Then energy fills again, a point a tick, up to 300 on the easy difficulty.
		level.Tick( 350 );
		// From near 0, 350 ticks at a point a tick would pass 300, so the limit holds it there.
		Assert.Equal( 300, logic.TimeEnergy );
	}

	[Fact]
	public void RechargerGivesTheShotPlatformEnergy()
	{
		// Dynamic mode is set before Start, so the level is built with it.
		GameSystem.Dynamic = true;
		Start( roomType =>
		{
			var rotator = (RotationPlatformType)TestLevel.Type( "PowRotator", typeof( RotationPlatform ) );
			rotator.RotationZ = 1;
			rotator.UsedAlias = "R1";
			rotator.SwitchMaterial = "On";
			rotator.BaseMaterial = "Off";
			rotator.AdvancedTimerUse = true;
			if( rotator.AttachedObjects.Count == 0 )
				rotator.AttachedObjects.Add( new MapObjectTypeAttachedMesh { Alias = "Mesh", MeshName = "Models/Box.mesh", Collision = true } );
			roomType.AttachedObjects.Add( new MapObjectTypeAttachedMapObject { Alias = "R1", TypeName = "PowRotator", PositionOffset = new Vec3( 4, 0, 1 ) } );
		} );
		var platform = (MapObjectAttachedMapObject)level.Room.GetAttachedObjectByAlias( "R1" );
		PlayerCharacter player = level.Player;
		level.Tick( 5 );
		// With no energy given yet, the rotator has not turned.
		Assert.Equal( Quat.Identity, platform.RotationOffset );

		logic.Recharge();
		Assert.Equal( "Recharger", player.ActiveWeapon.Type.Name );
		Assert.True( PulseShiftWindow.Cross.Visible );
		level.Tick( 10 );
		// Gathering takes 2 a tick: 10 ticks give 20 recharge energy and take 20 time energy, so
		// 300 becomes 280.
		Assert.Equal( 20, logic.RechargeEnergy );
		Assert.Equal( 280, logic.TimeEnergy );

		// The shot hands the platform the 20 gathered: it turns 1 degree a tick for 20 ticks.
		logic.Recharge();
		Assert.Equal( "HoloMap", player.ActiveWeapon.Type.Name );
		Assert.False( PulseShiftWindow.Cross.Visible );
		level.Tick( 30 );
		// 20 energy at 1 degree a tick gives yaw 20 within the 30 ticks. Afterwards RechargeEnergy
		// reads −1.
		Assert.Equal( 20, platform.RotationOffset.ToAngles().Yaw, 1 );
		Assert.Equal( -1, logic.RechargeEnergy );
	}

	[Fact]
	public void ProjectionReturnsThePlayerWhereItStarted()
	{
		Start();
		level.Tick( 2 );
		Vec3 start = level.Player.Position;
		logic.Project();
		Assert.True( logic.Projection );
		Assert.True( GameMusic.MusicChannel.Pause );

		// The projected body walks off; ending the projection brings the player back, at rest.
		level.Player.Position = new Vec3( 5, 2, 3 );
		level.Player.PhysicsModel.Bodies[ 0 ].LinearVelocity = new Vec3( 1, 1, 0 );
		level.Intellect.LookDirection = new SphereDir( 1, 0 );
		level.Tick( 10 );
		// The projection drains 1 a tick: 300 − 10.
		Assert.Equal( 290, logic.TimeEnergy );
		logic.Project();
		Assert.False( logic.Projection );
		Assert.Equal( start, level.Player.Position );
		Assert.Equal( Vec3.Zero, level.Player.PhysicsModel.Bodies[ 0 ].LinearVelocity );
		// The look is reset to straight ahead.
		Assert.Equal( new SphereDir( 0, 0 ), level.Intellect.LookDirection );
		Assert.False( GameMusic.MusicChannel.Pause );

		// The toggle waits for the end blur to fade (10 ticks); at 0 energy the projection ends.
		logic.Project();
		Assert.False( logic.Projection );
		level.Tick( 10 );
		// 2 energy at 1 a tick lasts two ticks, so 3 ticks end the projection and the player is
		// back at the start.
		logic.TimeEnergy = 2;
		logic.Project();
		Assert.True( logic.Projection );
		level.Player.Position = new Vec3( 5, 2, 3 );
		level.Tick( 3 );
		Assert.False( logic.Projection );
		Assert.Equal( start, level.Player.Position );
	}

	// The window's Disabler key (Tab) ends every power.
	[Fact]
	public void DisablerDropsEveryPowerAndStopsTheDrain()
	{
		Start();
		level.Tick( 2 );
		logic.Project();
		logic.Recharge();
		logic.TimeFreezer();
		logic.LowGravity();
		logic.Visualize();
		level.Tick( 5 );
		// 5 ticks at 6 a tick: freeze, gravity, visualize and projection take 1 each and recharge
		// takes 2, so 300 − 30 = 270.
		Assert.Equal( 270, logic.TimeEnergy );

		level.Window.DoKeyDown( new KeyEvent( GameSystem.Disabler ) );
		Assert.False( LogicSystem.TimeFreeze || logic.Visualizer || logic.Recharger || logic.Projection );
		Assert.Equal( new Vec3( 0, 0, -10 ), PhysicsWorld.Instance.Gravity );
		Assert.False( PulseShiftWindow.Cross.Visible );
		// Ending the projection puts the player back where it started.
		Assert.Equal( new Vec3( 0, 0, 0.9f ), level.Player.Position );
		level.Tick( 1 );
		// The drain has stopped, and one tick refills a point.
		Assert.Equal( 271, logic.TimeEnergy );
		// The powers can be used again at once: none is left half on.
		logic.Recharge();
		Assert.True( logic.Recharger );
	}

	[Fact]
	public void PowersNeedEnergyAndEnergyFillsToTheDifficultysLimit()
	{
		Start();
		level.Tick( 2 );
		logic.TimeEnergy = 0;
		logic.TimeFreezer();
		logic.LowGravity();
		logic.Visualize();
		logic.Recharge();
		logic.Project();
		// At 0 energy no power switches on, and gravity stays at −10.
		Assert.False( LogicSystem.TimeFreeze || logic.Visualizer || logic.Recharger || logic.Projection );
		Assert.Equal( new Vec3( 0, 0, -10 ), PhysicsWorld.Instance.Gravity );

		// A shot that hits nothing leaves the recharger cooling down for 90 ticks.
		logic.TimeEnergy = 100;
		// The first call turns the recharger on; the second shoots at nothing.
		logic.Recharge();
		logic.Recharge();
		level.Tick( 88 );
		// The recharger is still refused after 88 ticks and turns on one tick later. The last call
		// turns it off again.
		logic.Recharge();
		Assert.False( logic.Recharger );
		level.Tick( 1 );
		logic.Recharge();
		Assert.True( logic.Recharger );
		logic.Recharge();

		// The limit grows with difficulty, 300 + difficulty × 10 / 3: 445 + 10 is capped at 450
		// for 45, and 450 + 160 is capped at 600 for 90.
		GameSystem.Difficulty = 45;
		logic.TimeEnergy = 445;
		level.Tick( 10 );
		Assert.Equal( 450, logic.TimeEnergy );
		GameSystem.Difficulty = 90;
		level.Tick( 160 );
		Assert.Equal( 600, logic.TimeEnergy );
	}
}
