using System;
using Core;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Game;
using GameEntities;
using Xunit;

// A level as the map would give it: a "room", the player's character controlled by the player's
// intellect, the HoloMap weapon type with its mesh, and the in-game window with its HUD.
public class LevelStartTests : IDisposable
{
	Map map;
	PlayerIntellect intellect;
	PlayerCharacter player;

	static EntityType Type( string name, System.Type entityClass )
	{
		return EntityTypes.Instance.GetByName( name ) ?? EntityTypes.Instance.ManualCreateType( name, entityClass );
	}

	public LevelStartTests()
	{
		var holoMap = (WeaponType)EntityTypes.Instance.GetByName( "HoloMap" );
		if( holoMap == null )
		{
			holoMap = (WeaponType)EntityTypes.Instance.ManualCreateType( "HoloMap", typeof( Weapon ) );
			holoMap.AttachedObjects.Add( new MapObjectTypeAttachedMesh { Alias = "HoloMap", MeshName = "Models/HoloMap.mesh" } );
		}
		map = (Map)Entities.Instance.Create( Type( "Map", typeof( Map ) ), null );
		map.PostCreate();
		var room = (MapObject)Entities.Instance.Create( Type( "Room", typeof( MapObject ) ), map );
		room.Name = "room";
		room.PostCreate();
		player = (PlayerCharacter)Entities.Instance.Create( Type( "Player", typeof( PlayerCharacter ) ), map );
		player.Position = new Vec3( 0, 0, 5 );
		player.PostCreate();
		intellect = (PlayerIntellect)Entities.Instance.Create( Type( "PlayerIntellect", typeof( PlayerIntellect ) ), null );
		intellect.ControlledObject = player;
		intellect.PostCreate();
		new PulseShiftWindow();

		GameSystem.CrackIn = false;
		GameSystem.CrackOut = false;
		GameSystem.LogicSystem = null;
		GameSystem.Achievements = null;
		PhysicsWorld.Instance.Gravity = Vec3.Zero;
	}

	public void Dispose()
	{
		LogicSystem.Timer_.Stop();
		if( GameSystem.LogicSystem != null )
			GameSystem.LogicSystem.SetDeleted();
		intellect.SetDeleted();
		map.SetDeleted();
	}

	[Fact]
	public void InitSystemStartsTheLevel()
	{
		GameSystem.InitSystem();

		Assert.NotNull( GameSystem.LogicSystem );
		Assert.NotNull( GameSystem.Achievements );
		Assert.Equal( "HoloMap", player.ActiveWeapon.Type.Name );
		Assert.Same( player.ActiveWeapon.GetAttachedObjectByAlias( "HoloMap" ), GameSystem.HoloMap );
		Assert.False( GameSystem.HoloMap.Visible );
		Assert.True( LogicSystem.Timer_.Enabled );
		Assert.Equal( 1, GameSystem.LogicSystem.TimeWarpNextUse );
		Assert.Equal( new Vec3( 0, 0, -10 ), PhysicsWorld.Instance.Gravity );

		// Each world tick runs LogicSystem.OnTick, whose recorder counts the frames it holds.
		for( int n = 0; n < 3; n++ )
			EntitySystemWorld.Instance.Tick();
		Assert.Equal( 4, GameSystem.LogicSystem.TimeWarpNextUse );
	}
}
