using Core;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using GameEntities;

// The small level that the engine would read from a map file, built in code here: the types it
// defines with their settings, the map, a "room" holding the floor, the platforms, a holo key and a
// helper, and the player on the floor controlled by the player's intellect. The menu's map is built
// here too.
static class Level
{
	static EntityType Type( string name, System.Type entityClass )
	{
		return EntityTypes.Instance.ManualCreateType( name, entityClass );
	}

	static MapObjectTypeAttachedMesh Mesh( string name, bool collision )
	{
		return new MapObjectTypeAttachedMesh { Alias = name, MeshName = "Models/" + name + ".mesh", Collision = collision };
	}

	public static void DefineTypes()
	{
		Type( "Map", typeof( Map ) );
		Type( "Player", typeof( PlayerCharacter ) );
		Type( "PlayerIntellect", typeof( PlayerIntellect ) );
		( (WeaponType)Type( "HoloMap", typeof( Weapon ) ) ).AttachedObjects.Add( Mesh( "HoloMap", false ) );
		Type( "Recharger", typeof( Gun ) );
		var axisHelper = (MapObjectType)Type( "AxisHelper", typeof( Dynamic ) );
		string[] aliases = { "Xplus", "Yplus", "Zplus", "Xminus", "Yminus", "Zminus" };
		Vec3[] offsets = { new Vec3( 1, 0, 0 ), new Vec3( 0, 1, 0 ), new Vec3( 0, 0, 1 ), new Vec3( -1, 0, 0 ), new Vec3( 0, -1, 0 ), new Vec3( 0, 0, -1 ) };
		for( int n = 0; n < aliases.Length; n++ )
			axisHelper.AttachedObjects.Add( new MapObjectTypeAttachedMesh { Alias = aliases[ n ], MeshName = "Models/AxisHelper.mesh", PositionOffset = offsets[ n ] } );

		// A platform that turns non-solid now and then.
		var platform = (PlatformType)Type( "BlinkPlatform", typeof( Platform ) );
		platform.BaseMaterial = "Platform";
		platform.ActiveMaterial = "PlatformActive";
		platform.AttachedObjects.Add( Mesh( "Platform", true ) );

		// A platform that turns itself while it has energy from the recharger's shot.
		var rotation = (RotationPlatformType)Type( "RotationPlatform", typeof( RotationPlatform ) );
		rotation.RotationZ = 2;
		rotation.UsedAlias = "Turner";
		rotation.BaseMaterial = "Platform";
		rotation.ActiveMaterial = "PlatformActive";
		rotation.SwitchMaterial = "PlatformCharged";
		rotation.AdvancedTimerUse = true;
		rotation.AttachedObjects.Add( Mesh( "Platform", true ) );

		// A platform that travels 3 m along X and back.
		var moving = (MovingPlatformType)Type( "MovingPlatform", typeof( MovingPlatform ) );
		moving.XDirection = .05f;
		moving.HowManyTicks = 60;
		moving.UsedAlias = "Mover";
		moving.BaseMaterial = "Platform";
		moving.ActiveMaterial = "PlatformActive";
		moving.AdvancedTimerUse = true;
		moving.AttachedObjects.Add( Mesh( "Platform", true ) );

		// The menu's room: two tiles that switch their material now and then.
		var tile = (MenuPlatformType)Type( "MenuTile", typeof( MenuPlatform ) );
		tile.BaseMaterial = "Tile";
		tile.ActiveMaterial = "TileActive";
		tile.AttachedObjects.Add( Mesh( "Tile", false ) );
		var menuRoom = (MapObjectType)Type( "MenuRoom", typeof( MapObject ) );
		menuRoom.AttachedObjects.Add( new MapObjectTypeAttachedMapObject { Alias = "Tile1", TypeName = "MenuTile", PositionOffset = new Vec3( -1, 3, 0 ) } );
		menuRoom.AttachedObjects.Add( new MapObjectTypeAttachedMapObject { Alias = "Tile2", TypeName = "MenuTile", PositionOffset = new Vec3( 1, 3, 0 ) } );

		// A holo key to take, and a helper that shows its text, each used with E.
		var holoKey = (InteractivityType)Type( "HoloKey", typeof( Interactivity ) );
		holoKey.Interaction = "holokey";
		holoKey.ObjectAlias = "Key";
		holoKey.AttachedObjects.Add( Mesh( "HoloKey", true ) );
		var helper = (InteractivityType)Type( "Helper", typeof( Interactivity ) );
		helper.Interaction = "helper";
		helper.HelperText = "Take the holo key, then find the way out.";
		helper.AttachedObjects.Add( Mesh( "Helper", true ) );

		var room = (MapObjectType)Type( "ExampleRoom", typeof( MapObject ) );
		var floor = Mesh( "Floor", true );
		floor.PositionOffset = new Vec3( 0, 0, -.5f );
		floor.ScaleOffset = new Vec3( 20, 20, 1 );
		room.AttachedObjects.Add( floor );
		room.AttachedObjects.Add( new MapObjectTypeAttachedMapObject { Alias = "Blinker", TypeName = "BlinkPlatform", PositionOffset = new Vec3( -4, 0, .5f ) } );
		room.AttachedObjects.Add( new MapObjectTypeAttachedMapObject { Alias = "Turner", TypeName = "RotationPlatform", PositionOffset = new Vec3( 4, 0, .5f ) } );
		room.AttachedObjects.Add( new MapObjectTypeAttachedMapObject { Alias = "Mover", TypeName = "MovingPlatform", PositionOffset = new Vec3( 0, 5, .5f ) } );
		room.AttachedObjects.Add( new MapObjectTypeAttachedMapObject { Alias = "Key", TypeName = "HoloKey", PositionOffset = new Vec3( 0, -1.5f, .5f ) } );
		room.AttachedObjects.Add( new MapObjectTypeAttachedMapObject { Alias = "Helper", TypeName = "Helper", PositionOffset = new Vec3( -1.5f, 0, .5f ) } );
	}

	/// <summary>
	/// Loads the menu's map: a room with two menu tiles, and no player.
	/// </summary>
	public static void LoadMenu()
	{
		LoadRoom( @"Maps\Menu\Map.map", "MenuRoom" );
	}

	// Creates the map under the name with a "room" of the type in it.
	static Map LoadRoom( string mapName, string roomType )
	{
		Map map = (Map)Entities.Instance.Create( "Map", null );
		map.VirtualFileName = mapName;
		map.PostCreate();
		MapObject room = (MapObject)Entities.Instance.Create( roomType, map );
		room.Name = "room";
		room.PostCreate();
		return map;
	}

	/// <summary>
	/// Loads the level as the map <paramref name="mapName"/>.
	/// </summary>
	public static void Load( string mapName )
	{
		// The level's settings: the imprints it gives, the holo keys that its finish needs, and its
		// objects appear one by one.
		Imprint.Uses = 2;
		FinishObject.HoloKeysNeed = 1;
		GameSystem.Dynamic = true;

		Map map = LoadRoom( mapName, "ExampleRoom" );

		PlayerCharacter player = (PlayerCharacter)Entities.Instance.Create( "Player", map );
		player.Position = new Vec3( 0, 0, .9f );
		player.PostCreate();
		PlayerIntellect intellect = (PlayerIntellect)Entities.Instance.Create( "PlayerIntellect", null );
		intellect.ControlledObject = player;
		intellect.PostCreate();
	}
}
