using System;
using System.Collections.Generic;
using System.IO;
using Engine;
using Engine.EntitySystem;
using Engine.FileSystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Engine.Renderer;
using Engine.Utils;

// One short example for each engine add-on, on the stand-in world (stubs/). Each does the engine's
// part (a map with the add-on in it; saving, loading and drawing a frame; the physics scene) and its
// caller's part (the map editor placing decorative items; a unit asking for a path), and no more.
// The map's data is saved under a scratch folder in the system's temp folder, deleted at the end.
static class Program
{
	static void Main()
	{
		string scratch = Path.Combine( Path.GetTempPath(), "addons-example-" + Guid.NewGuid().ToString( "N" ) );
		VirtualFileSystem.DataDirectory = scratch;
		Map map = (Map)Entities.Instance.Create( EntityTypes.Instance.ManualCreateType( "Map", typeof( Map ) ), null );
		map.VirtualFileName = "Maps/Example/Map.map";
		map.PostCreate();
		try
		{
			DecorativeObjects( map );
			PathFinding( map );
		}
		finally
		{
			if( Directory.Exists( scratch ) )
				Directory.Delete( scratch, true );
		}
	}

	static DecorativeObjectManager NewManager( Map map, TextBlock block )
	{
		var manager = (DecorativeObjectManager)Entities.Instance.Create( "DecorativeObjectManager", map );
		if( block != null && !manager.Load( block ) )
			throw new Exception( "The decorative objects' data did not load." );
		manager.PostCreate();
		return manager;
	}

	static void PrintItems( string title, DecorativeObjectManager manager, DecorativeObjectType type )
	{
		Console.WriteLine( "  {0}: {1} of {2}", title, manager._GetItemCount( type ), type.Name );
		manager._GetItems( type, Bounds.Cleared, delegate( Vec3 position, ushort rotation, ushort scale, byte meshIndex )
		{
			Console.WriteLine( "    at {0} rotation {1} scale {2} mesh {3}", position, rotation, scale, type.Items[ meshIndex ].MeshName );
		} );
	}

	static void DecorativeObjects( Map map )
	{
		Console.WriteLine( "Decorative objects" );
		// The engine's part: the types the map uses, and the manager in the map.
		EntityTypes.Instance.ManualCreateType( "DecorativeObjectManager", typeof( DecorativeObjectManager ) );
		var grass = (DecorativeObjectType)EntityTypes.Instance.ManualCreateType( "Grass", typeof( DecorativeObject ) );
		foreach( string meshName in new[] { "Grass.mesh", "Flower.mesh" } )
			grass.Items.Add( new DecorativeObjectType.Item { MeshName = meshName } );
		DecorativeObjectManager manager = NewManager( map, null );

		// The map editor's part: it places items in two batch cells (10 m each), moves one, deletes one.
		manager._AddItem( grass, new Vec3( 1, 1, 0 ), 0, 0, 0 );
		manager._AddItem( grass, new Vec3( 3, 2, 0 ), 16384, 0, 0 );
		manager._AddItem( grass, new Vec3( 5, 8, 0 ), 0, 0, 1 );
		manager._AddItem( grass, new Vec3( 12, 4, 0 ), 0, 0, 1 );
		manager._AddItem( grass, new Vec3( 16, 3, 0 ), 49152, 0, 0 );
		ushort oldRotation, oldScale;
		byte oldMeshIndex;
		manager._UpdateItem( grass, new Vec3( 12, 4, 0 ), new Vec3( 14, 6, 0 ), 32768, 0, 1, out oldRotation, out oldScale, out oldMeshIndex );
		manager._RemoveItem( grass, new Vec3( 5, 8, 0 ) );
		PrintItems( "placed", manager, grass );

		// The engine saves the map's data and loads it into a new manager.
		var block = new TextBlock();
		manager.Save( block );
		string file = "Maps/Example/DecorativeObjectManager/Item0.data";
		Console.WriteLine( "  saved: {0} ({1} bytes) in the scratch folder", file, new FileInfo( VirtualFileSystem.GetRealPathByVirtual( file ) ).Length );
		manager.SetDeleted();
		manager = NewManager( map, block );
		PrintItems( "read back", manager, grass );

		// One frame from a camera west of the items, looking east.
		var camera = new Camera( Camera.Purposes.MainCamera );
		camera.Position = new Vec3( -5, 4, 2 );
		foreach( StaticMeshObject batch in SceneManager.Instance.RenderFrame( camera ) )
			Console.WriteLine( "  batch drawn over ({0}) - ({1}): {2} vertices", batch.Bounds.Minimum, batch.Bounds.Maximum, batch.VertexData.VertexCount );
		manager.SetDeleted();
	}

	static void Box( Vec3 center, Vec3 size )
	{
		Body body = PhysicsWorld.Instance.CreateBody();
		body.Static = true;
		body.Position = center;
		body.CreateBoxShape().Dimensions = size;
	}

	static void FindPath( Vec2 start, Vec2 end )
	{
		var path = new List<Vec2>();
		if( GridPathFindSystem.Instance.DoFind( 1, start, end, 100, 10000, true, false, path ) )
			Console.WriteLine( "  path from {0} to {1}: ({2})", start, end, string.Join( ") (", path ) );
		else
			Console.WriteLine( "  path from {0} to {1}: no path found", start, end );
	}

	static void PathFinding( Map map )
	{
		Console.WriteLine( "Path finding" );
		// The engine's part: the physics scene (a 10x10 m floor, a 2 m high wall over x 4..5, y 0..7)
		// and the system in the map, which makes its grid of 1 m cells from the scene.
		Box( new Vec3( 5, 5, -0.5f ), new Vec3( 10, 10, 1 ) );
		Box( new Vec3( 4.5f, 3.5f, 1 ), new Vec3( 1, 7, 2 ) );
		var type = (GridPathFindSystemType)EntityTypes.Instance.ManualCreateType( "GridPathFindSystem", typeof( GridPathFindSystem ) );
		type.FieldSize = 1;
		Entities.Instance.Create( type, map ).PostCreate();

		// A unit's part: a way from one side of the wall to the other, then one to the top of the wall.
		FindPath( new Vec2( 1.5f, 1.5f ), new Vec2( 8.5f, 1.5f ) );
		FindPath( new Vec2( 1.5f, 1.5f ), new Vec2( 4.5f, 3.5f ) );
	}
}
