/*
 * Exercises the decorative-object manager through its underscore-prefixed calls. The tests cover
 * adding, moving and removing items per type, removing by radius, saving to a text block plus a
 * per-type data file and loading that back, and the per-cell batches the scene renders. xUnit
 * makes a new instance for each test, so the constructor builds a map and a manager every time and
 * Dispose deletes the map and the temporary data folder. Rendered batches are checked by reading
 * vertex positions and normals straight out of their buffers with Read and comparing them with
 * those of the source mesh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Engine.EntitySystem;
using Engine.FileSystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;
using Xunit;

// The manager on a map whose file is "Maps/Test/Map.map" in a temporary data folder. Each test
// defines its own decorative types (types are shared by name); every mesh is the stand-in's unit box.
public class DecorativeObjectTests : IDisposable
{
	Map map;
	DecorativeObjectManager manager;
	/// <summary>
	/// A new folder for each test instance, so a test never reads data files another test saved;
	/// Dispose deletes it.
	/// </summary>
	string dataDirectory = System.IO.Path.Combine( System.IO.Path.GetTempPath(), "decorative" + Guid.NewGuid().ToString( "N" ) );
	/// <summary>
	/// Filled by Got; the radius test checks both how many positions it holds and which ones.
	/// </summary>
	List<Vec3> got = new List<Vec3>();

	public DecorativeObjectTests()
	{
		// Points the virtual file system at the temporary folder, so the map's virtual path, and
		// the item files saved in a folder beside it, resolve inside that folder.
		VirtualFileSystem.DataDirectory = dataDirectory;
		// Frame time starts at 0 for every test; the visibility test raises it to 5 and then 10
		// between frames.
		RendererWorld.Instance.FrameRenderTime = 0;
		// The map is made from a manually created type, given its file path and post-created
		// before any manager, since NewManager passes the map as the manager's parent.
		map = (Map)Entities.Instance.Create( EntityTypes.Instance.ManualCreateType( "Map", typeof( Map ) ), null );
		map.VirtualFileName = "Maps/Test/Map.map";
		map.PostCreate();
		// Registers the manager type by name; NewManager and the reload steps create managers from
		// this name.
		EntityTypes.Instance.ManualCreateType( "DecorativeObjectManager", typeof( DecorativeObjectManager ) );
		manager = NewManager();
	}

	public void Dispose()
	{
		map.SetDeleted();
		if( Directory.Exists( dataDirectory ) )
			Directory.Delete( dataDirectory, true );
	}

	DecorativeObjectManager NewManager()
	{
		// Create then PostCreate is the plain path; the reload steps instead call Load on a
		// just-created manager, before PostCreate or without it.
		var created = (DecorativeObjectManager)Entities.Instance.Create( "DecorativeObjectManager", map );
		created.PostCreate();
		return created;
	}

	static DecorativeObjectType NewType( string name, string meshName )
	{
		// Each test passes names that no other test uses, because tests change settings on their
		// types, such as ScaleRange or VisibilityDistance.
		var type = (DecorativeObjectType)EntityTypes.Instance.ManualCreateType( name, typeof( DecorativeObject ) );
		var item = new DecorativeObjectType.Item();
		item.MeshName = meshName;
		type.Items.Add( item );
		return type;
	}

	/// <summary>
	/// Matches the item callback's shape (position, rotation, scale, mesh index) and keeps only the
	/// position.
	/// </summary>
	void Got( Vec3 position, ushort rotation, ushort scale, byte meshIndex )
	{
		got.Add( position );
	}

	List<string> Items( DecorativeObjectType type )
	{
		var list = new List<string>();
		// Bounds.Cleared as the area gives every item of the type, as the asserts rely on. Each
		// item becomes the position's "x y z" text followed by rotation, scale and mesh index, so
		// "3 1 0 30 40 0" is an item at (3, 1, 0) with rotation 30, scale 40 and mesh 0. Lists are
		// compared in order, so the order in which the manager reports items is asserted too.
		manager._GetItems( type, Bounds.Cleared, ( p, r, s, m ) => list.Add( string.Format( "{0} {1} {2} {3}", p, r, s, m ) ) );
		return list;
	}

	static unsafe Vec3[] Read( VertexData data, int offset )
	{
		// Source 0 holds the vertices, each VertexSizeInBytes apart; offset picks the element
		// inside a vertex, and the tests read positions at 0 and normals at 12, just after the
		// position's three floats.
		HardwareVertexBuffer buffer = data.VertexBufferBinding.GetBuffer( 0 );
		byte* pointer = (byte*)buffer.Lock( HardwareBuffer.LockOptions.ReadOnly );
		var result = new Vec3[ data.VertexCount ];
		for( int n = 0; n < result.Length; n++ )
			result[ n ] = *(Vec3*)( pointer + n * buffer.VertexSizeInBytes + offset );
		buffer.Unlock();
		return result;
	}

	[Fact]
	public void ItemsAreAddedUpdatedRemovedAndReadBackPerType()
	{
		var grass = NewType( "ItemsGrass", "Grass.mesh" );
		var stones = NewType( "ItemsStones", "Stone.mesh" );
		// This stones item shares a position with the first grass item but is kept under its own
		// type, so the grass edits below never touch it.
		manager._AddItem( grass, new Vec3( 1, 1, 0 ), 10, 20, 0 );
		manager._AddItem( grass, new Vec3( 2, 1, 0 ), 11, 21, 0 );
		manager._AddItem( stones, new Vec3( 1, 1, 0 ), 12, 22, 0 );

		ushort oldRotation, oldScale;
		byte oldMesh;
		// within one cell, then into a negative cell
		manager._UpdateItem( grass, new Vec3( 2, 1, 0 ), new Vec3( 3, 1, 0 ), 30, 40, 0, out oldRotation, out oldScale, out oldMesh );
		Assert.Equal( 11, oldRotation );
		Assert.Equal( 21, oldScale );
		manager._UpdateItem( grass, new Vec3( 1, 1, 0 ), new Vec3( -15, 1, 0 ), 31, 41, 0, out oldRotation, out oldScale, out oldMesh );
		Assert.Equal( 10, oldRotation );
		// The item moved to -15 is reported before the one at 3.
		Assert.Equal( new[] { "-15 1 0 31 41 0", "3 1 0 30 40 0" }, Items( grass ) );

		manager._RemoveItem( grass, new Vec3( 3, 1, 0 ) );
		// No grass item is at (9, 9, 9): removing there changes nothing and does not throw.
		manager._RemoveItem( grass, new Vec3( 9, 9, 9 ) );
		Assert.Equal( new[] { "-15 1 0 31 41 0" }, Items( grass ) );
		Assert.Equal( new[] { "1 1 0 12 22 0" }, Items( stones ) );
		Assert.Equal( 1, manager._GetItemCount( stones ) );
		// Both types still have items, so both are listed, grass first.
		Assert.Equal( new[] { grass, stones }, manager._GetUsingTypes() );
	}

	[Fact]
	public void RemovingWithinARadiusTakesEveryHeightAndNegativeCellsUpToTheEdge()
	{
		var type = NewType( "RadiusGrass", "Grass.mesh" );
		// Distances in XY from the origin: (3, 4) and (-3, -4) are exactly 5, (-0.5, 0) is 0.5,
		// (5, 1) is about 5.10 and (-20, 0) is 20. The heights 50 and -2 play no part in these
		// distances.
		foreach( var p in new[] { new Vec3( 3, 4, 50 ), new Vec3( -3, -4, -2 ), new Vec3( -0.5f, 0, 0 ), new Vec3( 5, 1, 0 ), new Vec3( -20, 0, 0 ) } )
			manager._AddItem( type, p, 0, 0, 0 );

		// The radius is measured in XY around Vec2.Zero and includes its edge: the three items at
		// distance 5 or less go to Got and are removed, and the two beyond stay.
		manager._RemoveItems( type, Vec2.Zero, 5, Got );

		Assert.Equal( 3, got.Count );
		Assert.Contains( new Vec3( 3, 4, 50 ), got );
		Assert.Contains( new Vec3( -3, -4, -2 ), got );
		Assert.Contains( new Vec3( -0.5f, 0, 0 ), got );
		Assert.Equal( 2, manager._GetItemCount( type ) );
		// A box from (-21, -1, -1) to (6, 2, 1) holds both items that are left, (5, 1, 0) and
		// (-20, 0, 0), so got grows from 3 to 5.
		manager._GetItems( type, new Bounds( -21, -1, -1, 6, 2, 1 ), Got );
		Assert.Equal( 5, got.Count );
	}

	[Fact]
	public void SaveWritesTheItemsAndANewManagerLoadsThemBack()
	{
		var used = NewType( "SaveUsed", "Grass.mesh" );
		var empty = NewType( "SaveEmpty", "Grass.mesh" );
		// SaveEmpty gets an item and loses it again, so the manager knows the type but it has no
		// items; the single typeItems child asserted below shows it is not saved.
		manager._AddItem( empty, new Vec3( 1, 1, 0 ), 0, 0, 0 );
		manager._RemoveItem( empty, new Vec3( 1, 1, 0 ) );
		manager._AddItem( used, new Vec3( 1.5f, -2, 3 ), 1000, 2000, 0 );
		manager._AddItem( used, new Vec3( 40, 2, 0 ), 65535, 7, 0 );
		var block = new TextBlock();

		manager.Save( block );

		// The block holds the data version and one typeItems child for each saved type, naming the
		// type and its count; the items themselves go to a separate file.
		Assert.Equal( "2", block.GetAttribute( "itemDataVersion" ) );
		TextBlock item = Assert.Single( block.FindChild( "typeItems" ).Children );
		Assert.Equal( "SaveUsed", item.GetAttribute( "type" ) );
		Assert.Equal( "2", item.GetAttribute( "itemCount" ) );
		// The items of the first saved type are in Item0.data, in a DecorativeObjectManager folder
		// beside the map's file.
		string file = VirtualFileSystem.GetRealPathByVirtual( "Maps/Test/DecorativeObjectManager/Item0.data" );
		// 34 bytes for two items is 17 bytes an item, the size of three floats (12), two ushorts
		// (4) and a byte (1), which are the fields each item carries.
		Assert.Equal( 34, new FileInfo( file ).Length );

		// Captured before the old manager is deleted, to compare with what the new manager loads.
		List<string> saved = Items( used );
		manager.SetDeleted();
		manager = (DecorativeObjectManager)Entities.Instance.Create( "DecorativeObjectManager", map );
		// Load runs on a just-created manager, before PostCreate, and takes the items from the
		// data file that the block's entries lead to.
		Assert.True( manager.Load( block ) );
		manager.PostCreate();
		Assert.Equal( saved, Items( used ) );
	}

	[Fact]
	public void SaveAndLoadKeepItemsOverSeveralFullBuffers()
	{
		var type = NewType( "SaveMany", "Grass.mesh" );
		// Rotation n, scale 3n and mesh index n % 7 make the fields differ between items; 3n stays
		// below 65536, since 4099 × 3 = 12297.
		for( int n = 0; n < 4100; n++ )
			manager._AddItem( type, new Vec3( n % 64, n / 64, n ), (ushort)n, (ushort)( n * 3 ), (byte)( n % 7 ) );
		var block = new TextBlock();
		manager.Save( block );
		List<string> saved = Items( type );

		manager.SetDeleted();
		manager = (DecorativeObjectManager)Entities.Instance.Create( "DecorativeObjectManager", map );
		Assert.True( manager.Load( block ) );
		// 4100 × 17 = 69700 bytes: the file length is exactly the items at 17 bytes each, with no
		// extra bytes.
		Assert.Equal( 4100 * 17, new FileInfo( VirtualFileSystem.GetRealPathByVirtual( "Maps/Test/DecorativeObjectManager/Item0.data" ) ).Length );
		// Here Load alone, with no PostCreate, is enough for the items to read back the same.
		Assert.Equal( saved, Items( type ) );
	}

	[Fact]
	public void LoadOfADataFileOfTheWrongLengthFailsAndLogsIt()
	{
		var type = NewType( "BrokenGrass", "Grass.mesh" );
		manager._AddItem( type, new Vec3( 1, 1, 0 ), 0, 0, 0 );
		var block = new TextBlock();
		manager.Save( block );
		string file = VirtualFileSystem.GetRealPathByVirtual( "Maps/Test/DecorativeObjectManager/Item0.data" );
		// 16 bytes instead of the 17 that one item takes, while the block still says itemCount 1.
		System.IO.File.WriteAllBytes( file, new byte[ 16 ] );
		manager.SetDeleted();
		manager = (DecorativeObjectManager)Entities.Instance.Create( "DecorativeObjectManager", map );
		// Console.Error is swapped for a StringWriter to catch the message, and the finally block
		// puts it back so a failed assert does not leave it redirected for later tests.
		TextWriter error = Console.Error;
		var log = new StringWriter();
		Console.SetError( log );
		try
		{
			Assert.False( manager.Load( block ) );
		}
		finally
		{
			Console.SetError( error );
		}
		Assert.Contains( "Item0.data\" is broken", log.ToString() );
	}

	[Fact]
	public void EachCellIsDrawnAsTheMeshMovedTurnedAndScaledForItsItems()
	{
		var type = NewType( "BatchGrass", "Grass.mesh" );
		// Scale values map onto this range: 65535 gives 3 and 0 gives 1, as the asserts below
		// check.
		type.ScaleRange = new Range( 1, 3 );
		// Rotation 16384 out of 65535 is just over a quarter turn, about 90.0014 degrees; the item
		// at (12, 2, 0) is neither turned nor enlarged.
		manager._AddItem( type, new Vec3( 1, 2, 3 ), 16384, 65535, 0 );
		manager._AddItem( type, new Vec3( 12, 2, 0 ), 0, 0, 0 );
		var camera = new Camera( Camera.Purposes.MainCamera );

		// The two items are 11 apart in X and fall in two cells, so two objects are drawn, one for
		// each cell.
		List<StaticMeshObject> drawn = SceneManager.Instance.RenderFrame( camera );

		Assert.Equal( 2, drawn.Count );
		SubMesh mesh = MeshManager.Instance.Load( "Grass.mesh" ).SubMeshes[ 0 ];
		// The box mesh's own positions and normals, which every drawn vertex is compared with.
		Vec3[] boxPositions = Read( mesh.VertexData, 0 );
		Vec3[] boxNormals = Read( mesh.VertexData, 12 );
		// The angle expected for rotation 16384, a full turn spread over 0 to 65535: 16384 × 2π /
		// 65535 ≈ 1.5708 radians.
		float angle = 16384 * 2 * (float)Math.PI / 65535;
		float cos = (float)Math.Cos( angle ), sin = (float)Math.Sin( angle );
		// Each batch is picked out by the bounds that contain its item's position.
		StaticMeshObject turned = drawn.Find( o => o.Bounds.IsContainsPoint( new Vec3( 1, 2, 3 ) ) );
		StaticMeshObject plain = drawn.Find( o => o.Bounds.IsContainsPoint( new Vec3( 12, 2, 0 ) ) );
		Vec3[] positions = Read( turned.VertexData, 0 );
		Vec3[] normals = Read( turned.VertexData, 12 );
		Vec3[] plainPositions = Read( plain.VertexData, 0 );
		Assert.Equal( 24, positions.Length );
		for( int n = 0; n < 24; n++ )
		{
			Vec3 b = boxPositions[ n ], m = boxNormals[ n ];
			// Positions are turned about Z (X and Y rotate, Z stays), then multiplied by the scale
			// 3, then moved to the item. A vertex at (1, 0, 0) would become about (0, 1, 0), then
			// (0, 3, 0), then (1, 5, 3).
			Assert.True( positions[ n ].Equals( new Vec3( b.X * cos - b.Y * sin, b.X * sin + b.Y * cos, b.Z ) * 3 + new Vec3( 1, 2, 3 ), 1e-3f ), positions[ n ].ToString() );
			// Normals are turned the same way but neither scaled nor moved.
			Assert.True( normals[ n ].Equals( new Vec3( m.X * cos - m.Y * sin, m.X * sin + m.Y * cos, m.Z ), 1e-3f ), normals[ n ].ToString() );
			// Rotation 0 and scale value 0, which is the range's 1, leave the box unchanged apart
			// from the move.
			Assert.True( plainPositions[ n ].Equals( b + new Vec3( 12, 2, 0 ), 1e-5f ) );
		}
		// Each batch holds a single item, so its indices equal the mesh's.
		Assert.Equal( mesh.IndexData.GetIndices(), turned.IndexData.GetIndices() );
	}

	[Fact]
	public void ABatchPastTheVisibilityDistanceIsNotDrawnAndIsFreedWhenNoCameraIsNear()
	{
		var type = NewType( "FarGrass", "Grass.mesh" );
		type.VisibilityDistance = 20;
		type.DestroyBatchOnDistance = true;
		manager._AddItem( type, new Vec3( 5, 5, 0 ), 0, 0, 0 );
		manager._AddItem( type, new Vec3( 105, 5, 0 ), 0, 0, 0 );
		var camera = new Camera( Camera.Purposes.MainCamera );

		// Only the item at (5, 5, 0) is within 20 of the camera in its starting position; the one
		// at (105, 5, 0) is not drawn.
		StaticMeshObject near = Assert.Single( SceneManager.Instance.RenderFrame( camera ) );
		Assert.True( near.Bounds.IsContainsPoint( new Vec3( 5, 5, 0 ) ) );

		// From (300, 0, 0) both items are about 195 or more away. Frame time moves to 5 before
		// this frame, and after it the near batch's vertex data is gone.
		camera.Position = new Vec3( 300, 0, 0 );
		RendererWorld.Instance.FrameRenderTime = 5;
		Assert.Empty( SceneManager.Instance.RenderFrame( camera ) );
		Assert.Null( near.VertexData );

		// a type that sees farther keeps its batch when the check of the first type runs
		var wide = NewType( "WideGrass", "Grass.mesh" );
		wide.VisibilityDistance = 500;
		wide.DestroyBatchOnDistance = true;
		// About 50 from the camera at (300, 0, 0), well within 500, so this batch is drawn while
		// the FarGrass items stay hidden.
		manager._AddItem( wide, new Vec3( 350, 5, 0 ), 0, 0, 0 );
		VertexData data = Assert.Single( SceneManager.Instance.RenderFrame( camera ) ).VertexData;
		RendererWorld.Instance.FrameRenderTime = 10;
		// The same VertexData object at time 10: the wide batch was neither freed nor rebuilt.
		Assert.Same( data, Assert.Single( SceneManager.Instance.RenderFrame( camera ) ).VertexData );
	}

	[Fact]
	public void ATransparentBatchIsSortedForTheSideTheCameraLooksFrom()
	{
		var type = NewType( "Leaves", "Leaves.mesh" );
		// The flag is set on the material named by the mesh's first submesh, which makes this
		// type's batch transparent.
		MaterialManager.Instance.GetByName( MeshManager.Instance.Load( "Leaves.mesh" ).SubMeshes[ 0 ].MaterialName ).Transparent = true;
		// Added out of X order (1, 5, 3), so a sorted batch has to reorder them.
		foreach( float x in new[] { 1f, 5f, 3f } )
			manager._AddItem( type, new Vec3( x, 1, 0 ), 0, 0, 0 );
		var camera = new Camera( Camera.Purposes.MainCamera );

		foreach( int side in new[] { 1, -1 } )
		{
			camera.Direction = new Vec3( side, 0.2f, 0 );
			// All three items share one cell, so a single batch holds them.
			StaticMeshObject obj = Assert.Single( SceneManager.Instance.RenderFrame( camera ) );
			Vec3[] positions = Read( obj.VertexData, 0 );
			int[] indices = obj.IndexData.GetIndices();
			// 108 = 3 items × 36, that is the box's 12 triangles with three indices each.
			Assert.Equal( 108, indices.Length );
			// triangle centers in X go from far to near along the view
			for( int n = 3; n < indices.Length; n += 3 )
			{
				float previous = positions[ indices[ n - 3 ] ].X + positions[ indices[ n - 2 ] ].X + positions[ indices[ n - 1 ] ].X;
				float current = positions[ indices[ n ] ].X + positions[ indices[ n + 1 ] ].X + positions[ indices[ n + 2 ] ].X;
				// A triangle's X sum is three times its center's X. With side 1 the camera looks
				// along +X and centers must not rise from one triangle to the next; with -1 the
				// order flips. The 1e-4 allows for rounding.
				Assert.True( side * ( previous - current ) >= -1e-4f );
			}
		}
	}
}
