using System;
using System.Linq;
using Core;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Engine.SoundSystem;
using GameEntities;
using Xunit;

// The level objects LogicObject, RotationPlatform, InvisiblePlatform, Platform, MenuPlatform,
// DamagePlatform, RotationDamagePlatform, DisappearPlatform and DrainPlatform, each placed on the
// room as a map places it, ticked by the world and touched by the player through the physics.
public class PlatformTests : IDisposable
{
	// Sunk in the floor right under the player (who stands at (0, 0, 0.9)), top at z 0.
	static readonly Vec3 under = new Vec3( 0, 0, -0.5f );
	static readonly Vec3 on = new Vec3( 0, 0, .9f );
	static readonly Vec3 away = new Vec3( 8, 0, .9f );

	TestLevel level;

	public PlatformTests()
	{
		GameSystem.Dynamic = false;
		GameSystem.Difficulty = 0;
		GameSystem.RewindsLeft = -1;
		LogicSystem.TimeFreeze = false;
		LogicSystem.Freezed = false;
		LogicObject.soundCollisionTimeRemaining = 0;
	}

	public void Dispose()
	{
		level?.Dispose();
		GameSystem.Dynamic = false;
		Game.GameWindow.fov = 70;
	}

	// The type with a unit-box mesh whose collision is on.
	static T Define<T>( string name, Type entityClass ) where T : MapObjectType
	{
		var type = (T)TestLevel.Type( name, entityClass );
		if( type.AttachedObjects.Count == 0 )
			type.AttachedObjects.Add( new MapObjectTypeAttachedMesh { Alias = "Mesh", MeshName = "Models/Tile.mesh", Collision = true } );
		return type;
	}

	// Starts a level whose room carries an object of the type at the offset, and gives that object.
	MapObject Place( EntityType type, Vec3 offset, Action<MapObjectType> more = null )
	{
		level = new TestLevel( room =>
		{
			room.AttachedObjects.Add( new MapObjectTypeAttachedMapObject { Alias = "P1", TypeName = type.Name, PositionOffset = offset } );
			more?.Invoke( room );
		} );
		return ( (MapObjectAttachedMapObject)level.Room.GetAttachedObjectByAlias( "P1" ) ).MapObject;
	}

	static MapObjectAttachedMesh Mesh( MapObject obj )
	{
		return (MapObjectAttachedMesh)obj.AttachedObjects[ 0 ];
	}

	static string Material( MapObject obj )
	{
		return Mesh( obj ).MeshObject.SubObjects[ 0 ].MaterialName;
	}

	static void Near( Vec3 expected, Vec3 actual )
	{
		Assert.True( ( expected - actual ).Length() < .001f, actual.ToString() );
	}

	[Fact]
	public void LogicObjectMaterializesInDynamicMode()
	{
		GameSystem.Dynamic = true;
		var type = Define<LogicObjectType>( "PtLogicObject", typeof( LogicObject ) );
		type.RandomMin = type.RandomMax = 2;
		type.ActiveMaterial = "Glow";
		type.BaseMaterial = "Stone";
		var obj = (LogicObject)Place( type, new Vec3( 3, 0, .5f ) );
		Assert.False( Mesh( obj ).Visible );

		level.Tick( 2 );
		Assert.True( Mesh( obj ).Visible );
		Assert.Equal( "Glow", Material( obj ) );
		Assert.False( obj.Materialized );

		level.Tick( 2 );
		Assert.Equal( "Stone", Material( obj ) );
		Assert.True( obj.Materialized );
	}

	[Fact]
	public void LogicObjectStepSoundPlaysOncePerCooldownAndOnlyForAFastStep()
	{
		Place( Define<LogicObjectType>( "PtLogicObject", typeof( LogicObject ) ), under );
		Body body = level.Player.PhysicsModel.Bodies[ 0 ];
		Func<int> steps = () => SoundWorld.Instance.PlayedChannels.Count( c => c.CurrentSound.Name.StartsWith( "Sounds\\Fx\\Step" ) );
		int before = steps();
		Action<float> land = speed =>
		{
			body.LinearVelocity = new Vec3( 0, 0, -speed );
			level.Tick();
		};

		land( 6 );
		Assert.Equal( before + 1, steps() );
		land( 6 );
		level.Tick( 9 );
		Assert.Equal( before + 1, steps() );
		// The 0.35 s cooldown is over; a step at 3 m/s is too soft, one at 6 m/s is heard.
		land( 3 );
		Assert.Equal( before + 1, steps() );
		land( 6 );
		Assert.Equal( before + 2, steps() );
	}

	[Fact]
	public void RotationPlatformTurnsItsAttachmentWhileChargedAndARewindUndoesIt()
	{
		GameSystem.Dynamic = true;
		var type = Define<RotationPlatformType>( "PtRotation", typeof( RotationPlatform ) );
		type.RandomMin = type.RandomMax = 1;
		type.AdvancedTimerUse = true;
		type.RotationZ = 10;
		type.UsedAlias = "Gear";
		type.SwitchMaterial = "Spin";
		type.BaseMaterial = "Still";
		TestLevel.Type( "PtGearWheel", typeof( Dynamic ) );
		// In the player's line of fire (+X).
		var platform = Place( type, new Vec3( 3, 0, .5f ), room =>
			room.AttachedObjects.Add( new MapObjectTypeAttachedMapObject { Alias = "Gear", TypeName = "PtGearWheel" } ) );
		MapObject gear = ( (MapObjectAttachedMapObject)level.Room.GetAttachedObjectByAlias( "Gear" ) ).MapObject;
		LogicSystem logic = GameSystem.LogicSystem;

		// Without energy it does not turn (and the rewind gets ready meanwhile).
		level.Tick( 155 );
		Near( new Vec3( 1, 0, 0 ), gear.Rotation.GetForward() );

		// The Recharger charges for 3 ticks (6 energy), and its shot gives the charge to the platform.
		logic.Recharge();
		level.Tick( 3 );
		logic.Recharge();
		level.Tick();
		Assert.Equal( "Spin", Material( platform ) );
		// Six turns of -10 degrees about Z, then the charge is spent.
		level.Tick( 10 );
		Near( new Vec3( .5f, -.866f, 0 ), gear.Rotation.GetForward() );
		Assert.Equal( "Still", Material( platform ) );

		logic.TimeWarper();
		level.Tick( 155 );
		Assert.False( logic.TimeWarp_temp || logic.TimeWarp_tempInverse );
		Near( new Vec3( 1, 0, 0 ), gear.Rotation.GetForward() );
	}

	[Fact]
	public void InvisiblePlatformShowsOnlyWhileVisualizing()
	{
		GameSystem.Dynamic = true;
		var platform = Place( Define<InvisiblePlatformType>( "PtInvisible", typeof( InvisiblePlatform ) ), new Vec3( 3, 0, .5f ) );
		Assert.False( Mesh( platform ).Visible );
		GameSystem.LogicSystem.Visualize();
		level.Tick();
		Assert.True( Mesh( platform ).Visible );
		GameSystem.LogicSystem.Visualize();
		level.Tick();
		Assert.False( Mesh( platform ).Visible );
	}

	[Fact]
	public void PlatformBlinksAndStaysNonSolidWhileABodyIsOnIt()
	{
		var type = Define<PlatformType>( "PtBlinking", typeof( Platform ) );
		type.RandomMin = type.RandomMax = 2;
		type.ActiveMaterial = "Ghost";
		type.BaseMaterial = "Solid";
		var platform = Place( type, under );

		// Each touch leaves the handler on the body once.
		level.Tick();
		Assert.Equal( 1, TestLevel.Handlers( platform ) );
		level.Tick();
		Assert.False( Mesh( platform ).Collision );
		Assert.Equal( "Ghost", Material( platform ) );
		// The player stands over it (on the floor): it waits for a new delay.
		level.Tick( 2 );
		Assert.False( Mesh( platform ).Collision );
		level.Player.Position = away;
		level.Tick( 2 );
		Assert.True( Mesh( platform ).Collision );
		Assert.Equal( "Solid", Material( platform ) );
		// A time warp keeps the touched platform solid with one handler on it.
		level.Tick( 155 );
		GameSystem.LogicSystem.TimeWarper();
		level.Tick( 10 );
		Assert.Equal( 1, TestLevel.Handlers( platform ) );
	}

	[Fact]
	public void MenuPlatformAlternatesItsMaterials()
	{
		var type = Define<MenuPlatformType>( "PtMenuTile", typeof( MenuPlatform ) );
		type.RandomMin = type.RandomMax = 1;
		type.Activated = false;
		type.ActiveMaterial = "Lit";
		type.BaseMaterial = "Dim";
		var tile = Place( type, new Vec3( 3, 0, .5f ) );
		level.Tick();
		Assert.Equal( "Lit", Material( tile ) );
		level.Tick();
		Assert.Equal( "Dim", Material( tile ) );
	}

	[Theory]
	[InlineData( typeof( DamagePlatform ) )]
	[InlineData( typeof( RotationDamagePlatform ) )]
	public void DamagePlatformsStartNearDeathAtMostOncePer30Ticks( Type entityClass )
	{
		var type = Define<LogicObjectType>( "Pt" + entityClass.Name, entityClass );
		// The base object's materializing waits (counted while the cooldown's timer runs) end
		// past the test: when they end, the base removes that timer.
		type.RandomMin = type.RandomMax = 100;
		Place( type, under );
		LogicSystem logic = GameSystem.LogicSystem;
		int count = Statistics.NearDeath;
		var hits = new System.Collections.Generic.List<int>();
		for( int tick = 1; tick <= 40; tick++ )
		{
			// Each near death would otherwise block the next one.
			logic.LifeEnergyUse = false;
			level.Tick();
			if( Statistics.NearDeath != count )
				hits.Add( tick );
			count = Statistics.NearDeath;
		}
		Assert.Equal( new[] { 1, 31 }, hits );
	}

	DisappearPlatformType DefineDisappear()
	{
		GameSystem.Dynamic = true;
		var type = Define<DisappearPlatformType>( "PtDisappear", typeof( DisappearPlatform ) );
		type.RandomMin = type.RandomMax = 1;
		type.BeginIn = 0;
		type.DisappearIn = 5;
		type.ReturnIn = 10;
		type.ActiveMaterial = "Warn";
		type.BaseMaterial = "Tile";
		return type;
	}

	[Fact]
	public void DisappearPlatformChangesColourVanishesReturnsWhenClearAndResets()
	{
		var platform = Place( DefineDisappear(), under );
		level.Player.Position = away;
		level.Tick( 2 );
		level.Player.Position = on;
		level.Tick();
		Assert.Equal( "Warn", Material( platform ) );
		level.Tick( 5 );
		Assert.False( Mesh( platform ).Visible );
		Assert.False( Mesh( platform ).Collision );
		// The player stands in its column: it returns only once the column is clear.
		level.Tick( 5 );
		Assert.False( Mesh( platform ).Visible );
		level.Player.Position = away;
		level.Tick();
		Assert.True( Mesh( platform ).Visible );
		Assert.True( Mesh( platform ).Collision );
		Assert.Equal( "Warn", Material( platform ) );
		level.Tick( 30 );
		Assert.Equal( "Tile", Material( platform ) );
		// Reset: the next step starts a new cycle.
		level.Player.Position = on;
		level.Tick();
		Assert.Equal( "Warn", Material( platform ) );
	}

	[Fact]
	public void DisappearPlatformIsRewound()
	{
		var platform = Place( DefineDisappear(), under );
		level.Player.Position = away;
		level.Tick( 155 );
		level.Player.Position = on;
		level.Tick();
		level.Player.Position = away;
		level.Tick( 6 );
		Assert.False( Mesh( platform ).Visible );

		GameSystem.LogicSystem.TimeWarper();
		level.Tick( 155 );
		Assert.True( Mesh( platform ).Visible );
		Assert.True( Mesh( platform ).Collision );
		Assert.Equal( 1, TestLevel.Handlers( platform ) );
		Assert.Equal( "Tile", Material( platform ) );
		level.Player.Position = on;
		level.Tick();
		Assert.Equal( "Warn", Material( platform ) );
	}

	[Fact]
	public void DrainPlatformDrainsTheEnergyByItsStrength()
	{
		var type = Define<DrainPlatformType>( "PtDrainer", typeof( DrainPlatform ) );
		type.Strength = 200;
		type.BaseMaterial = "Calm";
		type.SwitchMaterial = "Drain";
		var platform = Place( type, under );
		LogicSystem logic = GameSystem.LogicSystem;
		CharacterType player = level.Player.Type;
		Assert.Equal( 300, logic.TimeEnergy );

		level.Tick();
		Assert.Equal( 100, logic.TimeEnergy );
		Assert.Equal( "Drain", Material( platform ) );
		Assert.Equal( 4000, player.WalkForce );
		// Too little left for another drain: it is emptied (the system's refill had given 101).
		level.Tick();
		Assert.Equal( 0, logic.TimeEnergy );
		Assert.Equal( "Calm", Material( platform ) );

		level.Player.Position = away;
		level.Tick();
		Assert.Equal( 6000, player.WalkForce );
		Assert.Equal( 1, TestLevel.Handlers( platform ) );
	}
}
