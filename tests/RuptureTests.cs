using System;
using Core;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Game;
using GameEntities;
using Xunit;

// The rupture: LogicSystem.CrackIn saves the room (Rupture.DoRuptureSave), fades the window to white
// and asks for the crack's map; CrackOut there fades and asks for the way back; on the level built
// again Rupture.LoadRupture puts the room and the player back.
public class RuptureTests
{
	// A room with things whose state a checkpoint keeps: a key, the bonus, a door, a moving
	// platform and a pressure button (their type names select them from index 11).
	internal static void Room( MapObjectType room )
	{
		var lift = (MapObjectType)TestLevel.Type( "MovingLiftTest", typeof( MovingPlatform ) );
		var button = (MapObjectType)TestLevel.Type( "preasureButtonTest", typeof( ForceButton ) );
		foreach( MapObjectType type in new[] { lift, button } )
		{
			if( type.AttachedObjects.Count == 0 )
				type.AttachedObjects.Add( new MapObjectTypeAttachedMesh { MeshName = "Models/Part.mesh", ScaleOffset = new Vec3( 1, 1, .2f ) } );
		}
		string[] meshes = { "Holokey1", "Bonus", "Door" };
		for( int n = 0; n < meshes.Length; n++ )
			room.AttachedObjects.Add( new MapObjectTypeAttachedMesh { Alias = meshes[ n ], MeshName = "Models/" + meshes[ n ] + ".mesh", PositionOffset = new Vec3( -6, 2 * n, 1 ) } );
		room.AttachedObjects.Add( new MapObjectTypeAttachedMapObject { Alias = "Lift", TypeName = lift.Name, PositionOffset = new Vec3( 6, 0, .1f ) } );
		room.AttachedObjects.Add( new MapObjectTypeAttachedMapObject { Alias = "Button", TypeName = button.Name, PositionOffset = new Vec3( 6, 4, .1f ) } );
	}

	internal static T Carried<T>( TestLevel level, string alias ) where T : MapObject
	{
		return (T)( (MapObjectAttachedMapObject)level.Room.GetAttachedObjectByAlias( alias ) ).MapObject;
	}

	static void Fade( TestLevel level, string mapAsked )
	{
		level.Tick( 50 );
		ColorValue colour = GameWindow.Instance.BackColor;
		Assert.True( colour.Red == 1 && colour.Green == 1 && colour.Blue == 1 && Math.Abs( colour.Alpha - .5f ) < .005f );
		Assert.Null( GameEngineApp.Instance.NeedMapLoadName );
		level.Tick( 52 );
		Assert.Equal( mapAsked, GameEngineApp.Instance.NeedMapLoadName );
		Assert.False( LogicSystem.Timer_.Enabled );
	}

	[Fact]
	public void CrackInSavesAndLoadRuptureRestoresOnTheLevelBuiltAgain()
	{
		LogicSystem.TimeFreeze = false;
		GameSystem.Difficulty = 0;
		using( var level = new TestLevel( Room ) )
		{
			GameEngineApp.Instance.NeedMapLoadName = null;
			level.Player.Position = new Vec3( 3, -2, .9f );
			PlayerIntellect.Instance.LookDirection = new SphereDir( 1.2f, .1f );
			level.Room.GetAttachedObjectByAlias( "Holokey1" ).Visible = false;
			level.Room.GetAttachedObjectByAlias( "Bonus" ).Visible = false;
			GameSystem.LogicSystem.HoloKeys = 1;
			level.Room.GetAttachedObjectByAlias( "Door" ).PositionOffset = new Vec3( -6, 4, 3 );
			MovingPlatform lift = Carried<MovingPlatform>( level, "Lift" );
			lift.Length = 4;
			lift.Reversed = true;
			ForceButton button = Carried<ForceButton>( level, "Button" );
			button.Used = true;
			button.AlreadyUsed = true;

			// The special object of the crack names the map and calls CrackIn.
			PulseShiftWindow.CrackLevel = "Maps\\Crack\\Map.map";
			GameSystem.LogicSystem.CrackIn();
			Assert.True( GameSystem.CrackIn );
			Assert.Equal( 0, level.Player.Type.WalkForce );
			Assert.Equal( "Rupture Of Time", GameEngineApp.Instance.ScreenMessages[ GameEngineApp.Instance.ScreenMessages.Count - 1 ] );
			Fade( level, "Maps\\Crack\\Map.map" );
		}

		// In the crack, CrackOut fades and asks for the way back.
		GameEngineApp.Instance.NeedMapLoadName = null;
		using( var crack = new TestLevel() )
		{
			PulseShiftWindow.CrackLevel = "Maps\\Chapter 1 - Test\\Map.map";
			GameSystem.LogicSystem.CrackOut();
			Assert.True( GameSystem.CrackOut );
			Fade( crack, "Maps\\Chapter 1 - Test\\Map.map" );
		}

		using( var level = new TestLevel( Room ) )
		{
			Rupture.LoadRupture();
			Assert.Equal( new Vec3( 3, -2, .9f ), level.Player.Position );
			Assert.Equal( new SphereDir( 1.2f, .1f ), PlayerIntellect.Instance.LookDirection );
			Assert.False( level.Room.GetAttachedObjectByAlias( "Holokey1" ).Visible );
			Assert.False( level.Room.GetAttachedObjectByAlias( "Bonus" ).Visible );
			Assert.True( GameSystem.BonusTaken );
			Assert.Equal( 1, GameSystem.LogicSystem.HoloKeys );
			Assert.Equal( new Vec3( -6, 4, 3 ), level.Room.GetAttachedObjectByAlias( "Door" ).PositionOffset );
			MovingPlatform lift = Carried<MovingPlatform>( level, "Lift" );
			Assert.Equal( 4, lift.Length );
			Assert.True( lift.Reversed );
			ForceButton button = Carried<ForceButton>( level, "Button" );
			Assert.True( button.Used && button.AlreadyUsed );
			Assert.Equal( 6000, level.Player.Type.WalkForce );
			Assert.Equal( 60, GameSystem.LogicSystem.LifeEnergy );
		}
		GameSystem.BonusTaken = false;
	}
}
