using System;
using System.Linq;
using System.Reflection;
using Core;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Game;
using GameEntities;

// A small level as a map would give it, shared by the game's tests: the types a level defines
// (HoloMap, Recharger, AxisHelper), a map, a "room" with a 20x20 m floor (top at z 0) and whatever
// attached objects a test adds to its type, the player's character on the floor controlled by the
// player's intellect, and the in-game window. The level is started by opening the window (adding it
// to the app's ControlManager), which calls GameSystem.InitSystem().
public sealed class TestLevel : IDisposable
{
	static int roomCount;

	public Map Map;
	public MapObject Room;
	public PlayerCharacter Player;
	public PlayerIntellect Intellect;
	public PulseShiftWindow Window;

	public static EntityType Type( string name, System.Type entityClass )
	{
		return EntityTypes.Instance.GetByName( name ) ?? EntityTypes.Instance.ManualCreateType( name, entityClass );
	}

	static void DefineLevelTypes()
	{
		if( EntityTypes.Instance.GetByName( "HoloMap" ) != null )
			return;
		var holoMap = (WeaponType)Type( "HoloMap", typeof( Weapon ) );
		holoMap.AttachedObjects.Add( new MapObjectTypeAttachedMesh { Alias = "HoloMap", MeshName = "Models/HoloMap.mesh" } );
		Type( "Recharger", typeof( Gun ) );
		var axisHelper = (MapObjectType)Type( "AxisHelper", typeof( Dynamic ) );
		string[] aliases = { "Xplus", "Yplus", "Zplus", "Xminus", "Yminus", "Zminus" };
		Vec3[] offsets = { new Vec3( 1, 0, 0 ), new Vec3( 0, 1, 0 ), new Vec3( 0, 0, 1 ), new Vec3( -1, 0, 0 ), new Vec3( 0, -1, 0 ), new Vec3( 0, 0, -1 ) };
		for( int n = 0; n < aliases.Length; n++ )
			axisHelper.AttachedObjects.Add( new MapObjectTypeAttachedMesh { Alias = aliases[ n ], MeshName = "Models/AxisHelper.mesh", PositionOffset = offsets[ n ] } );
	}

	/// <summary>
	/// Builds the level; <paramref name="roomSetup"/> adds attached objects to the room's type (a
	/// new type each level), <paramref name="start"/> opens the window, which runs GameSystem.InitSystem().
	/// </summary>
	public TestLevel( Action<MapObjectType> roomSetup = null, bool start = true )
	{
		DefineLevelTypes();
		if( GameEngineApp.Instance == null )
			new GameEngineApp();
		GameSystem.CrackIn = false;
		GameSystem.CrackOut = false;
		GameSystem.LogicSystem = null;
		GameSystem.Achievements = null;
		PhysicsWorld.Instance.Gravity = Vec3.Zero;

		Map = (Map)Entities.Instance.Create( Type( "Map", typeof( Map ) ), null );
		Map.VirtualFileName = "Maps\\Chapter 1 - Test\\Map.map";
		Map.PostCreate();

		var roomType = (MapObjectType)EntityTypes.Instance.ManualCreateType( "TestRoom" + roomCount++, typeof( MapObject ) );
		roomType.AttachedObjects.Add( new MapObjectTypeAttachedMesh { Alias = "Floor", MeshName = "Models/Floor.mesh", Collision = true,
			PositionOffset = new Vec3( 0, 0, -0.5f ), ScaleOffset = new Vec3( 20, 20, 1 ) } );
		roomSetup?.Invoke( roomType );
		Room = (MapObject)Entities.Instance.Create( roomType, Map );
		Room.Name = "room";
		Room.PostCreate();

		Player = (PlayerCharacter)Entities.Instance.Create( Type( "Player", typeof( PlayerCharacter ) ), Map );
		Player.Position = new Vec3( 0, 0, 0.9f );
		Player.PostCreate();
		Intellect = (PlayerIntellect)Entities.Instance.Create( Type( "PlayerIntellect", typeof( PlayerIntellect ) ), null );
		Intellect.ControlledObject = Player;
		Intellect.PostCreate();
		Window = new PulseShiftWindow();

		if( start )
			GameEngineApp.Instance.ControlManager.Controls.Add( Window );
	}

	/// <summary>
	/// How often the object's own collision handler is on the body of its first mesh.
	/// </summary>
	public static int Handlers( MapObject obj )
	{
		Body body = ( (MapObjectAttachedMesh)obj.AttachedObjects[ 0 ] ).CollisionBody;
		var handlers = (Delegate)typeof( Body ).GetField( "Collision", BindingFlags.Instance | BindingFlags.NonPublic ).GetValue( body );
		return handlers == null ? 0 : handlers.GetInvocationList().Count( d => d.Method.Name == "CollisionBody_Collision" );
	}

	/// <summary>
	/// Runs world ticks (1/30 s each).
	/// </summary>
	public void Tick( int count = 1 )
	{
		for( int n = 0; n < count; n++ )
			EntitySystemWorld.Instance.Tick();
	}

	public void Dispose()
	{
		LogicSystem.Timer_.Stop();
		if( GameSystem.LogicSystem != null )
			GameSystem.LogicSystem.SetDeleted();
		if( GameSystem.Achievements != null )
			GameSystem.Achievements.SetDeleted();
		GameEngineApp.Instance.ControlManager.Controls.Remove( Window );
		Intellect.SetDeleted();
		Map.SetDeleted();
	}
}
