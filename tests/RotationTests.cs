using System;
using Core;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Game;
using GameEntities;
using Xunit;

// Room rotation: LogicSystem.RotateX/Y/Z turn the "room" a quarter turn about the player over 90
// ticks and relabel its axes (Xplus.. name the world axis each room axis points along); the
// RotationFix window after a turn; IdentifyAxis; SpawnObject.
public class RotationTests
{
	static LogicSystem Logic
	{
		get { return GameSystem.LogicSystem; }
	}

	static TestLevel NewLevel( Action<MapObjectType> roomSetup = null )
	{
		LogicSystem.TimeFreeze = false;
		return new TestLevel( roomSetup );
	}

	static Vec3 Global( MapObjectAttachedObject obj )
	{
		obj.GetGlobalTransform( out Vec3 position, out Quat rotation, out Vec3 scale );
		return position;
	}

	static void Near( Vec3 expected, Vec3 actual )
	{
		Assert.True( ( expected - actual ).Length() < .01f, "expected " + expected + ", got " + actual );
	}

	// Each label names where its room axis points now.
	static void AssertLabels( Quat roomRotation )
	{
		string[] labels = { Logic.Xplus, Logic.Yplus, Logic.Zplus, Logic.Xminus, Logic.Yminus, Logic.Zminus };
		for( int n = 0; n < 6; n++ )
		{
			Vec3 axis = Vec3.Zero;
			axis[ n % 3 ] = n < 3 ? 1 : -1;
			Vec3 named = Vec3.Zero;
			named[ labels[ n ][ labels[ n ].Length - 1 ] - 'x' ] = labels[ n ][ 0 ] == '-' ? -1 : 1;
			Near( named, roomRotation * axis );
		}
	}

	[Fact]
	public void RotateXTurnsTheRoomAQuarterAboutThePlayerOver90Ticks()
	{
		using var level = NewLevel( room => room.AttachedObjects.Add( new MapObjectTypeAttachedMesh { Alias = "Block",
			MeshName = "Models/Block.mesh", PositionOffset = new Vec3( 2, 3, .9f ) } ) );
		level.Player.Position = new Vec3( 2, 0, .9f );

		Logic.RotateX( "+" );
		// The room is moved so that the player stands at the pivot, the room's origin.
		Assert.Equal( Vec3.Zero, level.Player.Position );
		level.Tick( 45 );
		Assert.True( level.Room.Rotation.Equals( new Angles( -45, 0, 0 ).ToQuat(), .001f ) );
		level.Tick( 45 );
		Assert.True( Logic.isRotating );
		level.Tick();
		Assert.False( Logic.isRotating );
		// The block 3 m ahead of the player (+Y) is now 3 m under him.
		Near( new Vec3( 0, 0, -3 ), Global( level.Room.GetAttachedObjectByAlias( "Block" ) ) );
		Assert.Equal( new[] { "x", "-z", "y", "-x", "z", "-y" }, new[] { Logic.Xplus, Logic.Yplus, Logic.Zplus, Logic.Xminus, Logic.Yminus, Logic.Zminus } );
	}

	// Walls 0.9 m from the player's centre on each side besides the floor: after any turn he
	// stands on one of them. Without gravity he stays at the pivot while they swing round him.
	static void Box( MapObjectType room )
	{
		for( int n = 0; n < 5; n++ )
		{
			Vec3 centre = new Vec3( 0, 0, .9f ), scale = new Vec3( 20, 20, 20 );
			centre[ n % 3 ] += n < 3 ? 1.4f : -1.4f;
			scale[ n % 3 ] = 1;
			room.AttachedObjects.Add( new MapObjectTypeAttachedMesh { Alias = "Wall" + n, MeshName = "Models/Wall.mesh",
				Collision = true, PositionOffset = centre, ScaleOffset = scale } );
		}
	}

	[Fact]
	public void EachTurnRelabelsTheAxesAsTheRoomTurns()
	{
		using var level = NewLevel( Box );
		PhysicsWorld.Instance.Gravity = Vec3.Zero;
		Action[] turns = { () => Logic.RotateY( "+" ), () => Logic.RotateZ( "-" ), () => Logic.RotateX( "-" ),
			() => Logic.RotateY( "-" ), () => Logic.RotateZ( "+" ), () => Logic.RotateX( "+" ) };
		Quat before = level.Room.Rotation;
		foreach( Action turn in turns )
		{
			turn();
			Assert.True( Logic.isRotating );
			level.Tick( 94 );
			Assert.False( level.Room.Rotation.Equals( before, .01f ) );
			before = level.Room.Rotation;
			AssertLabels( before );
		}
	}

	[Fact]
	public void TurnsAreRefusedWhileTurningJustAfterATurnAndInTheAir()
	{
		using var level = NewLevel();
		Logic.RotateZ( "+" );
		Logic.RotateX( "+" );
		Assert.Equal( "z", Logic.Zplus );

		// The turn ends after 91 ticks; the RotationFix window then blocks turns for 3 more.
		level.Tick( 91 );
		Assert.False( Logic.isRotating );
		Logic.RotateZ( "-" );
		level.Tick( 2 );
		Logic.RotateZ( "-" );
		Assert.False( Logic.isRotating );
		level.Tick();
		Logic.RotateZ( "-" );
		Assert.True( Logic.isRotating );
		level.Tick( 94 );
		AssertLabels( Quat.Identity );

		level.Player.Position += new Vec3( 0, 0, 2 );
		Logic.RotateZ( "+" );
		Assert.False( Logic.isRotating );
		Assert.Equal( "x", Logic.Xplus );
	}

	// After a turn about Z the player looks along world -X, where the room's +Y points back at
	// him. IdentifyAxis turns its helper as the room is turned.
	static TestLevel TurnedLevel()
	{
		TestLevel level = NewLevel();
		Logic.RotateZ( "+" );
		level.Tick( 94 );
		PlayerIntellect.Instance.LookDirection = new SphereDir( MathFunctions.PI, 0 );
		return level;
	}

	[Fact]
	public void IdentifyAxisNamesTheRoomAxisFacingThePlayer()
	{
		using( NewLevel() )
		{
			// Unturned, looking along world +Y (a yaw of -90: the yaw grows clockwise).
			PlayerIntellect.Instance.LookDirection = new SphereDir( MathFunctions.PI / 2, 0 );
			Assert.Equal( "-Y", Logic.IdentifyAxis() );
		}
		using var level = TurnedLevel();
		Assert.Equal( "Y", Logic.IdentifyAxis() );
		Assert.Null( Entities.Instance.GetByName( "AxisHelper" ) );

		// While turning, only the look's band is given; between the bands nothing.
		Logic.RotateZ( "+" );
		Assert.Equal( "X", Logic.IdentifyAxis() );
		PlayerIntellect.Instance.LookDirection = new SphereDir( MathFunctions.PI / 4, 0 );
		Assert.Equal( "", Logic.IdentifyAxis() );
	}

	[Fact]
	public void SpawnObjectPlacesTheObjectInRoomAxes()
	{
		using var level = TurnedLevel();
		TestLevel.Type( "SpawnedCrate", typeof( Dynamic ) );
		Logic.SpawnObject( "SpawnedCrate", new Vec3( 1.5f, 2, 1 ) );

		MapObjectAttachedMapObject spawned = (MapObjectAttachedMapObject)level.Room.GetAttachedObjectByAlias( "Spawner" );
		Near( level.Player.Position + new Vec3( 1.5f, 2, 1 ), spawned.MapObject.Position );
	}
}
