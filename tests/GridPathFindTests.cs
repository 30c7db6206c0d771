/*
 * Checks the map's grid path finder on one fixed scene: the motion map's heights and blocked
 * cells, paths found with and without smoothing, obstacles added, moved and deleted as map
 * objects, temporary clearing and restoring, and the debug drawing. The constructor gives each
 * test a fresh map, floor, wall and system, and Dispose removes them. The helpers query the system
 * through its single Instance. Two private members are reached by reflection, so line of sight and
 * path simplification can be checked on their own.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Engine.Renderer;
using Xunit;

// The engine's worlds are single instances: the tests take them one at a time.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

// A 10x10 m floor (top at z 0) with a 2 m high wall over x 4..5, y 0..7, both static bodies of
// the physics scene. The wall's steep sides block the cells x 3 and 4 for y 0 to 6.
public class GridPathFindTests : IDisposable
{
	Map map;
	Body floor, wall;
	GridPathFindSystem system;

	/// <summary>
	/// The body is made straight on the physics world and no map object owns it, so Dispose frees
	/// the floor and wall itself.
	/// </summary>
	static Body Box( Vec3 center, Vec3 size )
	{
		Body body = PhysicsWorld.Instance.CreateBody();
		body.Static = true;
		body.Position = center;
		body.CreateBoxShape().Dimensions = size;
		return body;
	}

	public GridPathFindTests()
	{
		map = (Map)Entities.Instance.Create( EntityTypes.Instance.ManualCreateType( "Map", typeof( Map ) ), null );
		map.PostCreate();
		// The floor and wall exist before the system is created, and the first test reads their
		// heights with no update in between.
		floor = Box( new Vec3( 5, 5, -0.5f ), new Vec3( 10, 10, 1 ) );
		wall = Box( new Vec3( 4.5f, 3.5f, 1 ), new Vec3( 1, 7, 2 ) );
		var type = (GridPathFindSystemType)EntityTypes.Instance.ManualCreateType( "GridPathFindSystem", typeof( GridPathFindSystem ) );
		// Cells are 1 m, so cell (i, j) spans i..i+1 by j..j+1 and every .5 point in the tests is
		// a cell centre. The 10 m floor gives the 100 cells counted in the debug view.
		type.FieldSize = 1;
		// Registered here so AddCrate can create crates by type name.
		EntityTypes.Instance.ManualCreateType( "Crate", typeof( MapObject ) );
		system = (GridPathFindSystem)Entities.Instance.Create( "GridPathFindSystem", map );
		system.PostCreate();
	}

	public void Dispose()
	{
		map.SetDeleted();
		floor.Dispose();
		wall.Dispose();
	}

	static bool Free( Vec2 p )
	{
		// A 0.2 m square around the point stays inside one cell when the point is a cell centre.
		return GridPathFindSystem.Instance.IsFreeInMapMotion( new Rect( p.X - 0.1f, p.Y - 0.1f, p.X + 0.1f, p.Y + 0.1f ) );
	}

	MapObject AddCrate( Vec3 position, float size )
	{
		var crate = (MapObject)Entities.Instance.Create( "Crate", map );
		// The box sits at the body's origin and moves with the crate's position. PostCreate comes
		// last, after the model and position are in place.
		Body body = Box( Vec3.Zero, new Vec3( size, size, size ) );
		crate.PhysicsModel = new PhysicsModel( body );
		crate.Position = position;
		crate.PostCreate();
		return crate;
	}

	[Fact]
	public void FindsPathsRoundTheWallAndFollowsTheMap()
	{
		Assert.Same( system, GridPathFindSystem.Instance );
		// The wall's top is at z 2 (centre 1, height 2), and the floor's top is at 0.
		Assert.Equal( 2, system.GetMotionMapHeight( new Vec2( 4.5f, 3.5f ) ), 3 );
		Assert.Equal( 0, system.GetMotionMapHeight( new Vec2( 1.5f, 1.5f ) ), 3 );
		Assert.False( Free( new Vec2( 3.5f, 6.5f ) ) );
		Assert.True( Free( new Vec2( 3.5f, 7.5f ) ) );
		// The wall's own cell (4, 3) is blocked. The nearest free centre is (5.5, 3.5), just past
		// the wall, because its steep sides block only columns 3 and 4.
		Assert.Equal( new Vec2( 5.5f, 3.5f ), system.GetNearestFreePosition( new Vec2( 4.5f, 3.5f ), 1 ) );

		var start = new Vec2( 1.5f, 1.5f );
		var end = new Vec2( 8.5f, 1.5f );
		var plain = new List<Vec2>();
		Assert.True( system.DoFind( 1, start, end, 100, 10000, false, false, plain ) );
		Assert.Equal( end, plain[ plain.Count - 1 ] );
		Assert.All( plain, p => Assert.True( Free( p ) ) );
		// Columns 3 and 4 are blocked for rows 0 to 6, and the floor ends at y 0, so the only way
		// round is through row 7 or above.
		Assert.Contains( plain, p => p.Y > 7 );

		var smooth = new List<Vec2>();
		Assert.True( system.DoFind( 1, start, end, 100, 10000, true, false, smooth ) );
		Assert.True( smooth.Count < plain.Count );
		Assert.Equal( end, smooth[ smooth.Count - 1 ] );
		var from = start;
		foreach( var to in smooth )
		{
			// Each straight leg, starting from start, is sampled in steps of 0.02 (about 51 points
			// per leg). Every sample must be free, so a smoothed leg never cuts through a wall
			// cell.
			for( float t = 0; t <= 1; t += 0.02f )
				Assert.True( Free( from + ( to - from ) * t ) );
			from = to;
		}

		// Obstacles come and go through the map's events, also when they move.
		var crate = AddCrate( new Vec3( 7.5f, 7.5f, 0.5f ), 0.5f );
		// The 0.5 m crate blocks its cell (7, 7).
		Assert.False( Free( new Vec2( 7.5f, 7.5f ) ) );
		crate.Position = new Vec3( 1.5f, 8.5f, 0.5f );
		Assert.True( Free( new Vec2( 7.5f, 7.5f ) ) );
		Assert.False( Free( new Vec2( 1.5f, 8.5f ) ) );
		crate.SetDeleted();
		Assert.True( Free( new Vec2( 1.5f, 8.5f ) ) );

		// Cleared cells let the straight way through until they are restored.
		system.DoTempClearMotionMap( new Rect( 3.2f, 0.2f, 4.8f, 6.8f ) );
		// The cleared rectangle lies inside columns 3 and 4, rows 0 to 6, so exactly the 14 wall
		// cells are opened.
		Assert.True( system.DoFind( 1, start, end, 100, 10000, false, false, plain ) );
		// Every point has y 1.5, so the path runs straight along the start's row.
		Assert.All( plain, p => Assert.Equal( 1.5f, p.Y ) );
		system.RestoreAllTempClearedMotionMap();
		Assert.False( Free( new Vec2( 4.5f, 1.5f ) ) );

		// The debug view: a red pair of triangles for each of the 14 blocked cells, green for the rest.
		system.DebugDraw = true;
		// The camera sits above the floor's centre, looking straight down.
		var camera = RendererWorld.Instance.DefaultCamera;
		camera.Position = new Vec3( 5, 5, 20 );
		camera.Direction = new Vec3( 0, 0, -1 );
		camera.DebugGeometry.Primitives.Clear();
		map.Render( camera );
		var red = camera.DebugGeometry.Primitives.Find( p => p.Kind == "Triangles" && p.Color.Red == 1 );
		var green = camera.DebugGeometry.Primitives.Find( p => p.Kind == "Triangles" && p.Color.Green == 1 );
		// Each cell is 2 triangles of 3 points: 14 × 6 = 84 red points, and 100 − 14 = 86 green
		// cells.
		Assert.Equal( 14 * 6, red.Points.Length );
		Assert.Equal( 86 * 6, green.Points.Length );
		// A shadow-map camera gets no debug geometry.
		var shadow = new Camera( Camera.Purposes.ShadowMap );
		map.Render( shadow );
		Assert.Empty( shadow.DebugGeometry.Primitives );
	}

	[Fact]
	public void EndBlockedOrOffTheGridGivesNoPath()
	{
		// The list starts with one point, so the empty checks show DoFind clears the list when it
		// fails.
		var path = new List<Vec2> { Vec2.Zero };
		// The end lies in the blocked wall cell (4, 3).
		Assert.False( system.DoFind( 1, new Vec2( 1.5f, 1.5f ), new Vec2( 4.5f, 3.5f ), 100, 10000, false, false, path ) );
		Assert.Empty( path );
		// x 12 lies beyond the 10 m floor. The search fails here with smoothing on as well.
		Assert.False( system.DoFind( 1, new Vec2( 1.5f, 1.5f ), new Vec2( 12, 1.5f ), 100, 10000, true, false, path ) );
		Assert.Empty( path );
	}

	[Fact]
	public void NoDiagonalStepPastABlockedCorner()
	{
		// The crate blocks cell (7, 4).
		AddCrate( new Vec3( 7.5f, 4.5f, 0.5f ), 0.5f );
		var path = new List<Vec2>();
		Assert.True( system.DoFind( 1, new Vec2( 6.5f, 4.5f ), new Vec2( 7.5f, 5.5f ), 100, 10000, false, false, path ) );
		// A diagonal step from (6, 4) to (7, 5) would pass the corner of blocked (7, 4), so the
		// path goes up to (6, 5) first and then across. The list starts with the start's centre.
		Assert.Equal( new[] { new Vec2( 6.5f, 4.5f ), new Vec2( 6.5f, 5.5f ), new Vec2( 7.5f, 5.5f ) }, path );

		// A line of sight along the row's cell centres is blocked by the crate's cell on it.
		var lineIntersect = typeof( GridPathFindSystem ).GetMethod( "LineIntersect", BindingFlags.Instance | BindingFlags.NonPublic );
		Assert.Equal( true, lineIntersect.Invoke( system, new object[] { new Vec2( 6.5f, 4.5f ), new Vec2( 8.5f, 4.5f ), 1f } ) );
	}

	[Fact]
	public void SimplifyByAStarKeepsTheTurnsAndTheEnd()
	{
		// The method's own example: start (0,0), path (1,0),(2,0),(2,1) keeps (2,0),(2,1).
		var cells = (Vec2i[])typeof( GridPathFindSystem ).GetField( "path", BindingFlags.Instance | BindingFlags.NonPublic ).GetValue( system );
		// Index 0 holds a cell off the path. The three steps sit at indexes 1 to 3, and the start
		// is passed as an argument.
		cells[ 0 ] = new Vec2i( 5, 5 );
		cells[ 1 ] = new Vec2i( 1, 0 );
		cells[ 2 ] = new Vec2i( 2, 0 );
		cells[ 3 ] = new Vec2i( 2, 1 );
		var simplify = typeof( GridPathFindSystem ).GetMethod( "SimplifyByAStar", BindingFlags.Instance | BindingFlags.NonPublic );
		// (1, 0) lies on the straight run from (0, 0) to (2, 0), so it is dropped. The count 2
		// comes back, and the kept cells move down to indexes 1 and 2.
		Assert.Equal( 2, simplify.Invoke( system, new object[] { new Vec2i( 0, 0 ), 3 } ) );
		Assert.Equal( new Vec2i( 2, 0 ), cells[ 1 ] );
		Assert.Equal( new Vec2i( 2, 1 ), cells[ 2 ] );
	}
}
