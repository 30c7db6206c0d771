/*
 * Builds a grid of walkability counters over the map's initial collision bounds and finds paths on
 * it with A*. ResetObjects sizes the grid from those bounds and the type's cell size and allocates
 * the search arrays. FillMotionMap then marks cells blocked by steep slope or by geometry above
 * the ground, and adds the physics shapes of every map object. Map add and remove events raise and
 * lower the same counters, so a cell is walkable only while its counter is zero. DoFind turns
 * world points into cells, runs AStar, can shorten the cell path by direction and by sampled line
 * of sight, and returns world-space cell centres. Several public entry points build the grid on
 * first use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.PhysicsSystem;
using Engine.Utils;

namespace Engine
{
	[ExtendedFunctionalityDescriptor( "Engine.Editor.GridPathFindSystemExtendedFunctionalityDescriptor, GridPathFindSystem.Editor" )]
	public class GridPathFindSystem : MapGeneralObject
	{
		/// <summary>
		/// Single live instance, set in the constructor and in OnPostCreate and cleared in
		/// OnDestroy; a second construction while one exists is fatal.
		/// </summary>
		static GridPathFindSystem instance;

		[TypeField]
		GridPathFindSystemType _type = null;

		//

		Stack<Stack<Recti>> tempRectanglesStack = new Stack<Stack<Recti>>();

		/// <summary>
		/// For each object added to the grid, the grid rectangles whose cells it incremented, so
		/// removal can undo exactly those increments even if the object has moved since.
		/// </summary>
		Dictionary<MapObject, Stack<Recti>> objectsRectangles = new Dictionary<MapObject, Stack<Recti>>();

		/// <summary>
		/// Debug mesh vertices, one per cell corner, built once and reused until ResetObjects
		/// clears them.
		/// </summary>
		List<Vec3> tempVertices = new List<Vec3>();
		/// <summary>
		/// Index lists for the debug mesh, two triangles per drawn cell, split by whether the cell
		/// is passable.
		/// </summary>
		List<int> freeCellIndices = new List<int>();
		List<int> busyCellIndices = new List<int>();

		[FieldSerialize( "debugDraw" )]
		[DefaultValue( false )]
		bool debugDraw;

		[FieldSerialize( "heightByTerrainOnly" )]
		bool heightByTerrainOnly = false;

		[FieldSerialize( "debugDrawDistance" )]
		float debugDrawDistance = 100;

		//

		bool isInitialized;

		/// <summary>
		/// Reciprocal of the type's FieldSize, set in OnPreCreate; multiplying by it turns world
		/// lengths into cell counts.
		/// </summary>
		float fieldSizeInv;

		/// <summary>
		/// Search generation stamp, raised by 2 on each AStar call so marks left in cellSearchMark
		/// by earlier searches never match the current one.
		/// </summary>
		int curCounter;

		/// <summary>
		/// Binary min-heap of node ids ordered by moveCost, stored from slot 1; sized cell count
		/// plus 2 because slot 0 is unused and ids start at 1.
		/// </summary>
		int[] queueCellIndices;

		/// <summary>
		/// Per-cell search state: curCounter - 1 means opened and curCounter means closed in the
		/// current search; any other value means not yet visited.
		/// </summary>
		int[,] cellSearchMark;

		/// <summary>
		/// Grid X coordinate of each opened node, indexed by node id rather than by heap position.
		/// </summary>
		int[] openedCellFieldsXCoord;

		int[] openedCellFieldsYCoord;

		/// <summary>
		/// With parentCellY, the cell each cell was reached from in the current search, followed
		/// back from the end to rebuild the path.
		/// </summary>
		int[,] parentCellX;

		int[,] parentCellY;

		/// <summary>
		/// f = g + h for each node id; the heap compares these values.
		/// </summary>
		int[] moveCost;

		int[] heuristicMoveCost;

		/// <summary>
		/// g value of each cell: the summed step cost from the start, 10 per straight step and 14
		/// per diagonal one.
		/// </summary>
		int[,] cellGValue;

		/// <summary>
		/// Result buffer of AStar and the simplifiers; slot 0 holds the start cell and slots from 1
		/// hold the cells that follow it.
		/// </summary>
		Vec2i[] path;
		int pathNodeCount;

		/// <summary>
		/// Grid size in cells, truncated from the bounds size times fieldSizeInv.
		/// </summary>
		Vec2i mapSize;

		/// <summary>
		/// Largest valid cell index on each axis, used as the clamp limit; it stays 0 on an axis
		/// whose size is 0.
		/// </summary>
		Vec2i indexSizeMinusOne;

		/// <summary>
		/// World position of the minimum corner of cell (0,0).
		/// </summary>
		Vec3 offset;

		Bounds worldBounds;

		/// <summary>
		/// Per-cell counter: each slope or volume hit and each object rectangle covering the cell
		/// adds 1, and the cell is passable only at 0.
		/// </summary>
		byte[,] cellState;

		//

		List<Rect> tempObjectRectangles = new List<Rect>();

		//

		Stack<TempClearMotionMapDataItem> tempClearMotionMapDataPool = new Stack<TempClearMotionMapDataItem>();
		/// <summary>
		/// Reusable save buffers for temporary clears; items move from here to
		/// tempClearMotionMapDataPool and come back on restore.
		/// </summary>
		Stack<TempClearMotionMapDataItem> freeTempClearMotionMapDataItems = new Stack<TempClearMotionMapDataItem>();

		/// <summary>
		/// Perpendicular side offsets sampled by LineIntersect, kept as a field so no array is
		/// allocated on each call.
		/// </summary>
		Vec2[] tempOffsets = new Vec2[ 3 ];

		///////////////////////////////////////////////////

		public GridPathFindSystem()
		{
			// Only one instance may exist at a time; Log.Fatal reports a second one before this
			// instance takes over the static reference.
			if( instance != null )
				Log.Fatal( "GridPathFindSystem: instance != null." );
			instance = this;
		}

		public GridPathFindSystemType Type
		{
			get { return _type; }
		}

		public static GridPathFindSystem Instance
		{
			get { return instance; }
		}

		void ResetObjects()
		{
			isInitialized = true;

			// A zero bounds value falls back to a 10 by 10 by 10 box at the origin, so the grid is
			// never built from empty bounds.
			Bounds bounds = Map.Instance.InitialCollisionBounds;
			if( bounds == Bounds.Zero )
				bounds = new Bounds( Vec3.Zero, new Vec3( 10, 10, 10 ) );

			// For example, a bounds size of 100 by 60 with FieldSize 2 gives fieldSizeInv 0.5 and
			// a grid of 50 by 30 cells; the fractional remainder of a cell is dropped.
			Vec2 cellCount = ( bounds.GetSize() * fieldSizeInv ).ToVec2();
			mapSize = new Vec2i( (int)cellCount.X, (int)cellCount.Y );
			offset = bounds.Minimum;
			worldBounds = bounds;
			// With 50 by 30 cells the clamp limit is (49, 29); an axis with 0 cells keeps 0 so the
			// limit never turns negative.
			indexSizeMinusOne = mapSize - new Vec2i( mapSize.X > 0 ? 1 : 0, mapSize.Y > 0 ? 1 : 0 );

			// Arrays indexed by node id hold cell count plus 2 entries, since ids start at 1 and
			// each cell is opened at most once per search.
			queueCellIndices = new int[ mapSize.X * mapSize.Y + 2 ];
			cellSearchMark = new int[ mapSize.X, mapSize.Y ];
			openedCellFieldsXCoord = new int[ mapSize.X * mapSize.Y + 2 ];
			openedCellFieldsYCoord = new int[ mapSize.X * mapSize.Y + 2 ];
			parentCellX = new int[ mapSize.X, mapSize.Y ];
			parentCellY = new int[ mapSize.X, mapSize.Y ];
			moveCost = new int[ mapSize.X * mapSize.Y + 2 ];
			cellGValue = new int[ mapSize.X, mapSize.Y ];
			heuristicMoveCost = new int[ mapSize.X * mapSize.Y + 2 ];
			path = new Vec2i[ mapSize.X * mapSize.Y ];

			// Clearing the vertices makes DebugDrawMotionMapFields rebuild its mesh for the new
			// grid size and heights.
			tempVertices.Clear();
			freeCellIndices.Clear();
			busyCellIndices.Clear();

			// The counters are rebuilt from scratch below, so the old object records no longer
			// match them and are dropped.
			objectsRectangles.Clear();

			cellState = new byte[ mapSize.X, mapSize.Y ];

			FillMotionMap();
		}

		public void Update()
		{
			ResetObjects();
		}

		protected override void OnPreCreate()
		{
			base.OnPreCreate();
			// Must run before anything converts between world and grid space, since every
			// conversion multiplies by fieldSizeInv.
			fieldSizeInv = 1.0f / Type.FieldSize;
		}

		protected override void OnPostCreate( bool loaded )
		{
			instance = this;

			base.OnPostCreate( loaded );

			// Keeps the grid in step with objects that enter or leave the map after the grid is
			// built.
			Map.Instance.AddObjectToNodesEvent += Map_AddObjectToNodesEvent;
			Map.Instance.RemoveObjectFromNodesEvent += Map_RemoveObjectFromNodesEvent;
		}

		protected override void OnPostCreate2( bool loaded )
		{
			base.OnPostCreate2( loaded );

			// In the editor the grid is rebuilt on every post-create so it reflects the current
			// scene; elsewhere it is built only if no call has built it yet.
			if( !isInitialized || EntitySystemWorld.Instance.IsEditor() )
				ResetObjects();
		}

		protected override void OnDestroy()
		{
			Map.Instance.AddObjectToNodesEvent -= Map_AddObjectToNodesEvent;
			Map.Instance.RemoveObjectFromNodesEvent -= Map_RemoveObjectFromNodesEvent;

			base.OnDestroy();

			instance = null;
		}

		/// <summary>
		/// A cell passes only when no slope, volume hit or object rectangle has marked it.
		/// </summary>
		bool CanPassCell( Vec2i cell )
		{
			var state = cellState[ cell.X, cell.Y ];
			return state == 0;
		}

		/// <summary>
		/// Tests the square of fieldsPerUnit by fieldsPerUnit cells whose minimum corner is cell,
		/// so a unit wider than one cell needs every covered cell free.
		/// </summary>
		bool CanPassCellSquare( Vec2i cell, int fieldsPerUnit )
		{
			//check borders
			if( cell.X < 0 || cell.Y < 0 )
				return false;
			// For example, with 50 columns and fieldsPerUnit 2, cell.X 49 fails here because the
			// square would reach column 50.
			if( cell.X + fieldsPerUnit - 1 >= mapSize.X )
				return false;
			if( cell.Y + fieldsPerUnit - 1 >= mapSize.Y )
				return false;

			if( fieldsPerUnit == 1 )
				return CanPassCell( cell );

			for( int y = 0; y < fieldsPerUnit; y++ )
			{
				for( int x = 0; x < fieldsPerUnit; x++ )
				{
					if( !CanPassCell( cell + new Vec2i( x, y ) ) )
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// True when every cell touched by the world rectangle, both edges included, is passable;
		/// parts of the rectangle outside the grid are clamped onto its edge cells.
		/// </summary>
		public bool IsFreeInMapMotion( Rect rect )
		{
			if( !isInitialized )
				ResetObjects();

			var mapRect = GetTileIndicesByWorldRect( rect );
			for( int y = mapRect.Top; y <= mapRect.Bottom; y++ )
			{
				for( int x = mapRect.Left; x <= mapRect.Right; x++ )
				{
					if( !CanPassCell( new Vec2i( x, y ) ) )
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Gives the long-operation callback a chance to run between slices of the build, which
		/// casts rays for every corner and volumes for every cell.
		/// </summary>
		void FillMotionMap()
		{
			LongOperationCallbackManager.CallCallback( "GridPathFindSystem: FillMotionMap" );

			//collect height map
			var heightmap = new float[ mapSize.X + 1, mapSize.Y + 1 ];
			{
				// Heights are sampled at cell corners, so the map has one more row and column than
				// the grid.
				for( int y = 0; y <= mapSize.Y; y++ )
				{
					LongOperationCallbackManager.CallCallback( "GridPathFindSystem: FillMotionMap: Fill collision" );

					for( int x = 0; x <= mapSize.X; x++ )
					{
						var pos = offset.ToVec2() + new Vec2( x, y ) * Type.FieldSize;
						heightmap[ x, y ] = GetMotionMapHeight( pos );
					}
				}
			}

			//calculate and mark cells as busy
			var addHeight = Type.FieldSize / 8;

			for( int y = 0; y < mapSize.Y; y++ )
			{
				LongOperationCallbackManager.CallCallback( "GridPathFindSystem: FillMotionMap: Fill collision" );

				for( int x = 0; x < mapSize.X; x++ )
				{
					// height1 becomes the highest and height2 the lowest of the cell's four corner
					// heights.
					var height1 = heightmap[ x, y ];
					var height2 = heightmap[ x, y ];

					height1 = Math.Max( height1, heightmap[ x + 1, y ] );
					height2 = Math.Min( height2, heightmap[ x + 1, y ] );

					height1 = Math.Max( height1, heightmap[ x, y + 1 ] );
					height2 = Math.Min( height2, heightmap[ x, y + 1 ] );

					height1 = Math.Max( height1, heightmap[ x + 1, y + 1 ] );
					height2 = Math.Min( height2, heightmap[ x + 1, y + 1 ] );

					var dif = height1 - height2;
					// The height spread is measured against the cell diagonal, FieldSize times
					// about 1.41, and the resulting angle is compared in degrees with
					// MaxMotionSlope.
					var slope = new Radian( MathFunctions.ATan16( dif, Type.FieldSize * 1.41f ) ).InDegrees();

					// A cell too steep to walk is marked and skips the volume test.
					if( slope > Type.MaxMotionSlope )
					{
						cellState[ x, y ]++;
						continue;
					}

					//check intersections above the cell

					var cellPosition = offset.ToVec2() + new Vec2( x, y ) * Type.FieldSize;
					// The test box spans from FieldSize / 8 above the highest corner up to
					// MaxMotionHeight above it, inset by 0.025 from each cell edge; any contact
					// inside it blocks the cell.
					var cellBounds = new Bounds( new Vec3( cellPosition.X + 0.025f, cellPosition.Y + 0.025f, height1 + addHeight ), new Vec3( cellPosition.X + Type.FieldSize - 0.025f, cellPosition.Y + Type.FieldSize - 0.025f, height1 + Type.MaxMotionHeight ) );

					var result = PhysicsWorld.Instance.VolumeCast( cellBounds, (int)ContactGroup.CastOnlyContact );

					if( result.Length != 0 )
						cellState[ x, y ]++;
				}
			}

			//objects
			LongOperationCallbackManager.CallCallback( "GridPathFindSystem: FillMotionMap: Add objects" );
			// Object shapes are added last, on top of the terrain marks, and are recorded so they
			// can be removed later.
			foreach( Entity entity in Map.Instance.Children )
			{
				MapObject obj = entity as MapObject;
				if( obj != null )
					AddObjectToMotionMap( obj );
			}
		}

		/// <summary>
		/// Converts a world rectangle into the inclusive range of cells it touches, clamped into
		/// the grid; casting to int truncates toward zero and the clamp then lifts negative indices
		/// to 0.
		/// </summary>
		Recti GetTileIndicesByWorldRect( Rect rect )
		{
			//world coordinates to virtual rect coordinates
			Vec2 start = ( rect.Minimum - offset.ToVec2() ) * fieldSizeInv;
			Vec2 end = ( rect.Maximum - offset.ToVec2() ) * fieldSizeInv;

			//convert to integer
			Vec2i mapInt1 = new Vec2i( (int)start.X, (int)start.Y );
			Vec2i mapInt2 = new Vec2i( (int)end.X, (int)end.Y );

			//check to borders
			mapInt1.Clamp( new Vec2i( 0, 0 ), indexSizeMinusOne );
			mapInt2.Clamp( new Vec2i( 0, 0 ), indexSizeMinusOne );

			return new Recti( mapInt1, mapInt2 );
		}

		/// <summary>
		/// For example, with offset (0,0) and FieldSize 2 the point (5.9, -3) maps to (2.95, -1.5),
		/// truncates to (2, -1) and is clamped to (2, 0).
		/// </summary>
		Vec2i GetTileIndexByWorldPoint( Vec2 point )
		{
			var pos = ( point - offset.ToVec2() ) * fieldSizeInv;
			Vec2i cell = new Vec2i( (int)pos.X, (int)pos.Y );
			cell.Clamp( new Vec2i( 0, 0 ), indexSizeMinusOne );
			return cell;
		}

		/// <summary>
		/// Zeroes the counters of a rectangle of cells after saving them, so that area counts as
		/// free until RestoreAllTempClearedMotionMap runs.
		/// </summary>
		public void DoTempClearMotionMap( Rect rectangle )
		{
			//convert world rectangle to internal rectangle
			Recti rect = GetTileIndicesByWorldRect( rectangle );
			// saveMapData holds 32 by 32 values, and the loops below include both edges of rect.
			if( rect.Size.X >= 32 || rect.Size.Y >= 32 )
				Log.Fatal( "GridPathFindSystem: DoTempClearMotionMap: Motion map rectangle size >= 32" );

			//get mapData item
			if( freeTempClearMotionMapDataItems.Count == 0 )
				freeTempClearMotionMapDataItems.Push( new TempClearMotionMapDataItem() );
			TempClearMotionMapDataItem item = freeTempClearMotionMapDataItems.Pop();
			item.mapRectangle = rect;

			//save info
			var mapData = item.saveMapData;
			for( int y = rect.Top; y <= rect.Bottom; y++ )
			{
				for( int x = rect.Left; x <= rect.Right; x++ )
				{
					mapData[ x - rect.Left, y - rect.Top ] = cellState[ x, y ];
					cellState[ x, y ] = 0;
				}
			}

			// Each clear is pushed on a stack so restores run in reverse order.
			tempClearMotionMapDataPool.Push( item );
		}

		/// <summary>
		/// Restores in last-in, first-out order, so where cleared rectangles overlap, the earliest
		/// save, which holds the original counters, is written back last.
		/// </summary>
		public void RestoreAllTempClearedMotionMap()
		{
			while( tempClearMotionMapDataPool.Count != 0 )
			{
				TempClearMotionMapDataItem item = tempClearMotionMapDataPool.Pop();

				Recti rect = item.mapRectangle;
				var mapData = item.saveMapData;

				for( int y = rect.Top; y <= rect.Bottom; y++ )
				{
					for( int x = rect.Left; x <= rect.Right; x++ )
					{
						cellState[ x, y ] = mapData[ x - rect.Left, y - rect.Top ];
					}
				}

				freeTempClearMotionMapDataItems.Push( item );
			}
		}

		/// <summary>
		/// Collects the 2D footprint of each physics shape of the object that takes part in
		/// contacts, from the shape's global bounds; an object without a physics model adds
		/// nothing.
		/// </summary>
		protected virtual void OnGetObjectBounds( MapObject obj, List<Rect> rectangles )
		{
			if( obj.PhysicsModel != null )
			{
				foreach( var body in obj.PhysicsModel.Bodies )
				{
					foreach( var shape in body.Shapes )
					{
						if( shape.ContactGroup == (int)ContactGroup.NoContact )
							continue;

						var bounds = shape.GetGlobalBounds();
						rectangles.Add( new Rect( bounds.Minimum.ToVec2(), bounds.Maximum.ToVec2() ) );
					}
				}
			}
		}

		/// <summary>
		/// Increments every cell under each footprint rectangle and records the rectangles under
		/// the object; Dictionary.Add throws if the object is already recorded.
		/// </summary>
		public void AddObjectToMotionMap( MapObject obj )
		{
			if( !isInitialized )
				ResetObjects();

			//get obj rectangles
			OnGetObjectBounds( obj, tempObjectRectangles );

			//no valid objects
			if( tempObjectRectangles.Count == 0 )
				return;

			//mark cells

			if( tempRectanglesStack.Count == 0 )
				tempRectanglesStack.Push( new Stack<Recti>() );

			// Rectangle stacks are pooled in tempRectanglesStack and returned there by
			// RemoveObjectFromMotionMap.
			var stack = tempRectanglesStack.Pop();

			foreach( var rectangle in tempObjectRectangles )
			{
				//convert world rectangle to rectangle in grid terms
				Recti mapRect = GetTileIndicesByWorldRect( rectangle );

				for( int y = mapRect.Top; y <= mapRect.Bottom; y++ )
				{
					for( int x = mapRect.Left; x <= mapRect.Right; x++ )
					{
						cellState[ x, y ]++;
					}
				}

				//remember for free that
				stack.Push( mapRect );
			}

			// The shared collection list is emptied for the next call.
			tempObjectRectangles.Clear();

			//add stack into dictionary
			objectsRectangles.Add( obj, stack );
		}

		/// <summary>
		/// Undoes AddObjectToMotionMap by decrementing the recorded rectangles; an object with no
		/// record is ignored.
		/// </summary>
		public void RemoveObjectFromMotionMap( MapObject obj )
		{
			if( !isInitialized )
				ResetObjects();

			//get stack of rectangles
			if( !objectsRectangles.TryGetValue( obj, out var stack ) )
				return;
			objectsRectangles.Remove( obj );

			//free cells
			while( stack.Count != 0 )
			{
				var mapRect = stack.Pop();
				for( int y = mapRect.Top; y <= mapRect.Bottom; y++ )
				{
					for( int x = mapRect.Left; x <= mapRect.Right; x++ )
					{
						cellState[ x, y ]--;
					}
				}
			}

			// The emptied stack goes back to the pool for the next added object.
			tempRectanglesStack.Push( stack );
		}

		/// <summary>
		/// Before the grid exists, events are ignored, because FillMotionMap adds every map child
		/// when it builds the grid.
		/// </summary>
		void Map_AddObjectToNodesEvent( MapObject obj )
		{
			if( !isInitialized )
				return;

			AddObjectToMotionMap( obj );
		}

		void Map_RemoveObjectFromNodesEvent( MapObject obj )
		{
			if( !isInitialized )
				return;

			RemoveObjectFromMotionMap( obj );
		}

		protected override void OnRender( Camera camera )
		{
			base.OnRender( camera );

			// Building the grid here makes the debug view work even when no search has run yet.
			if( !isInitialized )
				ResetObjects();

			if( DebugDraw && camera.Purpose == Camera.Purposes.MainCamera )
			{
				DebugDrawMotionMapFields( camera );
			}
		}

		/// <summary>
		/// Draws each cell as a tinted quad, green when passable and red when not, plus yellow grid
		/// lines, for cells near the camera.
		/// </summary>
		void DebugDrawMotionMapFields( Camera camera )
		{
			//fill debug mesh
			if( tempVertices.Count == 0 )
			{
				// The vertex grid is laid out row by row with mapSize.X + 1 vertices per row; each
				// cell needs up to 6 indices.
				tempVertices.Capacity = ( mapSize.X + 1 ) * ( mapSize.Y + 1 );
				if( freeCellIndices.Capacity < tempVertices.Capacity * 6 )
					freeCellIndices.Capacity = tempVertices.Capacity * 6;
				if( busyCellIndices.Capacity < tempVertices.Capacity * 6 )
					busyCellIndices.Capacity = tempVertices.Capacity * 6;

				for( int y = 0; y < mapSize.Y + 1; y++ )
				{
					for( int x = 0; x < mapSize.X + 1; x++ )
					{
						var pos = offset.ToVec2() + new Vec2( x, y ) * Type.FieldSize;
						tempVertices.Add( new Vec3( pos.X, pos.Y, GetMotionMapHeight( pos ) ) );
					}
				}
			}

			freeCellIndices.Clear();
			busyCellIndices.Clear();

			camera.DebugGeometry.Color = new ColorValue( 1, 1, 0, 0.7f );

			// Cells are culled in blocks of 10 by 10: a block is skipped if it is outside the
			// camera view or farther than debugDrawDistance.
			for( int offsetY = 0; offsetY < mapSize.Y; offsetY += 10 )
			{
				for( int offsetX = 0; offsetX < mapSize.X; offsetX += 10 )
				{
					var bound = offset + new Bounds( new Vec3( offsetX * Type.FieldSize, offsetY * Type.FieldSize, 0 ),
						new Vec3( ( offsetX + 10 ) * Type.FieldSize, ( offsetY + 10 ) * Type.FieldSize, worldBounds.GetSize().Z ) );

					if( camera.IsIntersectsFast( bound ) )
					{
						float distance = bound.GetPointDistance( camera.Position );

						if( distance > debugDrawDistance )
							continue;

						for( int y = offsetY; y < offsetY + 10 && y < mapSize.Y; y++ )
						{
							for( int x = offsetX; x < offsetX + 10 && x < mapSize.X; x++ )
							{
								// Corner vertices of cell (x, y): n1 and n2 on its row and n3 and
								// n4 on the next row; with mapSize.X 50, cell (3, 2) has n1 = 51 *
								// 2 + 3 = 105 and n3 = 156.
								int n1 = ( mapSize.X + 1 ) * y + x;
								int n2 = n1 + 1;
								int n3 = n1 + mapSize.X + 1;
								int n4 = n3 + 1;

								var offsetLines = new Vec3( 0, 0, 0.4f );

								// Only two edges are drawn per cell; the neighbouring cells draw
								// the other two.
								camera.DebugGeometry.AddLine( tempVertices[ n1 ] + offsetLines, tempVertices[ n2 ] + offsetLines );
								camera.DebugGeometry.AddLine( tempVertices[ n1 ] + offsetLines, tempVertices[ n3 ] + offsetLines );

								var tempIndices = CanPassCell( new Vec2i( x, y ) ) ? freeCellIndices : busyCellIndices;
								tempIndices.Add( n1 );
								tempIndices.Add( n2 );
								tempIndices.Add( n3 );
								tempIndices.Add( n3 );
								tempIndices.Add( n2 );
								tempIndices.Add( n4 );
							}
						}
					}
				}
			}

			//draw green, red
			camera.DebugGeometry.Color = new ColorValue( 0, 1, 0, 0.3f );
			camera.DebugGeometry.AddVertexIndexBuffer( tempVertices, freeCellIndices, Mat4.FromTranslate( new Vec3( 0, 0, 0.2f ) ), false, true );
			camera.DebugGeometry.Color = new ColorValue( 1, 0, 0, 0.3f );
			camera.DebugGeometry.AddVertexIndexBuffer( tempVertices, busyCellIndices, Mat4.FromTranslate( new Vec3( 0, 0, 0.2f ) ), false, true );
		}

		[DefaultValue( false )]
		public bool DebugDraw
		{
			get { return debugDraw; }
			set { debugDraw = value; }
		}

		[DefaultValue( false )]
		public bool HeightByTerrainOnly
		{
			get { return heightByTerrainOnly; }
			set
			{
				// Changing the setting rebuilds the whole grid, because every height sample
				// depends on it.
				if( heightByTerrainOnly == value )
					return;
				heightByTerrainOnly = value;
				Update();
			}
		}

		[EditorLimitsRange( 10, 500 )]
		[DefaultValue( 100.0f )]
		[Editor( typeof( SingleValueEditor ), typeof( UITypeEditor ) )]
		public float DebugDrawDistance
		{
			get { return debugDrawDistance; }
			set { debugDrawDistance = value; }
		}

		///////////////////////////////////////////////////

		//Find shortest path
		int AStar( Vec2i start, Vec2i end, int neededCells, int maxFieldsDistance, int maxChecked, bool linesDrawing )
		{
			int parent;
			int smallest;
			int currentX;
			int currentY;
			int neighbourX;
			int neighbourY;
			int openedCount;
			int newGValue;
			int costMove;
			int queueIndex;
			int openedCounter;
			int checkedCount = 0;
			int nodeCounter = 0;

			// A start equal to the end returns 0, the same value as a failed search, so DoFind
			// reports no path when both points lie in one cell.
			if( start == end )
				return 0;

			// An end cell that cannot hold the unit's square fails at once instead of searching
			// the whole area.
			if( !CanPassCellSquare( end, neededCells ) )
				return 0;

			//cleaning
			if( curCounter > 1000000 )
			{
				for( int y = 0; y < mapSize.Y; y++ )
					for( int x = 0; x < mapSize.X; x++ )
						cellSearchMark[ x, y ] = 0;
				curCounter = 10;
			}
			curCounter += 2;

			//opened cells are marked by curCounter - 1, closed cells by curCounter
			openedCounter = curCounter - 1;
			pathNodeCount = 0;

			cellGValue[ start.X, start.Y ] = 0;
			openedCount = 1;
			// queueCellIndices is a binary min-heap on moveCost (f = g + h), stored from index 1
			// so the children of i are 2i and 2i+1. openedCount is its size and slot 0 is never used.
			queueCellIndices[ 1 ] = 1;

			openedCellFieldsXCoord[ 1 ] = start.X;
			openedCellFieldsYCoord[ 1 ] = start.Y;

			// Each pass pops the cheapest open node, closes it and opens or improves its
			// neighbours.
			do
			{
				//no path
				if( openedCount == 0 )
					return 0;

				//Get number of the cell which has minimal summ of h and g
				currentX = openedCellFieldsXCoord[ queueCellIndices[ 1 ] ];
				currentY = openedCellFieldsYCoord[ queueCellIndices[ 1 ] ];

				//Put this cell into closed cells' list
				cellSearchMark[ currentX, currentY ] = curCounter;

				// The heap root is removed by moving the last element into slot 1 and sifting it
				// down, swapping it with its smaller child while that child's cost is not greater.
				openedCount--;

				queueCellIndices[ 1 ] = queueCellIndices[ openedCount + 1 ];
				smallest = 1;
				while( true )
				{
					parent = smallest;
					if( ( 2 * parent + 1 ) <= openedCount )
					{
						if( moveCost[ queueCellIndices[ parent ] ] >= moveCost[ queueCellIndices[ 2 * parent ] ] )
							smallest = 2 * parent;
						if( moveCost[ queueCellIndices[ smallest ] ] >= moveCost[ queueCellIndices[ 2 * parent + 1 ] ] )
							smallest = 2 * parent + 1;
					}
					else if( ( 2 * parent ) <= openedCount )
						if( moveCost[ queueCellIndices[ parent ] ] >= moveCost[ queueCellIndices[ 2 * parent ] ] )
							smallest = 2 * parent;
					if( parent == smallest )
						break;
					else
					{
						int swap = queueCellIndices[ parent ];
						queueCellIndices[ parent ] = queueCellIndices[ smallest ];
						queueCellIndices[ smallest ] = swap;
					}
				}

				// Scans the 3 by 3 block around the current cell; the current cell itself is
				// closed and so fails the check below.
				neighbourY = currentY - 1;
				while( neighbourY <= currentY + 1 )
				{
					neighbourX = currentX - 1;
					while( neighbourX <= currentX + 1 )
					{
						// Neighbours are one step away, so only the -1 and mapSize edges can be
						// out of range.
						if( !( neighbourX == -1 || neighbourY == -1 || neighbourX == mapSize.X || neighbourY == mapSize.Y ) )
						{
							// maxFieldsDistance limits the search to a square of that radius, in cells,
							// around the start. Cells outside it are never opened.
							if( cellSearchMark[ neighbourX, neighbourY ] != curCounter &&
								Math.Abs( neighbourX - start.X ) <= maxFieldsDistance &&
								Math.Abs( neighbourY - start.Y ) <= maxFieldsDistance &&
								CanPassCellSquare( new Vec2i( neighbourX, neighbourY ), neededCells ) )
							{
								// A diagonal step is allowed only when both straight cells beside
								// it are passable, so paths never cut a blocked corner.
								bool cornerBlocked = false;
								if( neighbourX == currentX - 1 )
								{
									if( neighbourY == currentY - 1 )
									{
										if( !CanPassCellSquare( new Vec2i( currentX - 1, currentY ), neededCells ) ||
											!CanPassCellSquare( new Vec2i( currentX, currentY - 1 ), neededCells ) )
											cornerBlocked = true;
									}
									else if( neighbourY == currentY + 1 )
									{
										if( !CanPassCellSquare( new Vec2i( currentX, currentY + 1 ), neededCells ) ||
											!CanPassCellSquare( new Vec2i( currentX - 1, currentY ), neededCells ) )
											cornerBlocked = true;
									}
								}
								else if( neighbourX == currentX + 1 )
								{
									if( neighbourY == currentY - 1 )
									{
										if( !CanPassCellSquare( new Vec2i( currentX, currentY - 1 ), neededCells ) ||
											!CanPassCellSquare( new Vec2i( currentX + 1, currentY ), neededCells ) )
											cornerBlocked = true;
									}
									else if( neighbourY == currentY + 1 )
									{
										if( !CanPassCellSquare( new Vec2i( currentX + 1, currentY ), neededCells ) ||
											!CanPassCellSquare( new Vec2i( currentX, currentY + 1 ), neededCells ) )
											cornerBlocked = true;
									}
								}

								if( !cornerBlocked )
								{
									// A cell not yet opened in this search becomes a new heap
									// node; an opened one may instead get a shorter route below.
									if( cellSearchMark[ neighbourX, neighbourY ] != openedCounter )
									{
										//limit of checked cells
										checkedCount++;
										// The first opened cell makes checkedCount 1, so a
										// maxChecked of 0 or less never stops the search here.
										if( checkedCount == maxChecked )
											return 0;

										if( linesDrawing )
										{
											const float addHeight = 0.1f;

											var start2 = offset.ToVec2() + new Vec2( neighbourX + 0.5f, neighbourY + 0.5f ) * Type.FieldSize;
											var start3 = new Vec3( start2.X, start2.Y, GetMotionMapHeight( start2 ) );

											var end2 = offset.ToVec2() + new Vec2( currentX + 0.5f, currentY + 0.5f ) * Type.FieldSize;
											var end3 = new Vec3( end2.X, end2.Y, GetMotionMapHeight( end2 ) );

											var camera = RendererWorld.Instance.DefaultCamera;

											camera.DebugGeometry.Color = new ColorValue( 1, 1, 1, 0.3f );
											camera.DebugGeometry.AddArrow( start3 + new Vec3( 0, 0, addHeight ), end3 + new Vec3( 0, 0, addHeight ) );
										}

										// Each opened cell gets a fresh node id, which indexes the
										// coordinate, cost and heuristic arrays.
										nodeCounter++;
										queueIndex = openedCount + 1;
										queueCellIndices[ queueIndex ] = nodeCounter;
										openedCellFieldsXCoord[ nodeCounter ] = neighbourX;
										openedCellFieldsYCoord[ nodeCounter ] = neighbourY;

										//length of the path to the current cell
										if( Math.Abs( neighbourX - currentX ) == 1 && Math.Abs( neighbourY - currentY ) == 1 )
											costMove = 14;//for diagonal steps
										else
											costMove = 10;

										cellGValue[ neighbourX, neighbourY ] = cellGValue[ currentX, currentY ] + costMove;

										//distance to the target cell
										heuristicMoveCost[ queueCellIndices[ queueIndex ] ] = 10 * ( Math.Abs( neighbourX - end.X ) + Math.Abs( neighbourY - end.Y ) );

										//main function
										moveCost[ queueCellIndices[ queueIndex ] ] = cellGValue[ neighbourX, neighbourY ] + heuristicMoveCost[ queueCellIndices[ queueIndex ] ];

										//parent
										parentCellX[ neighbourX, neighbourY ] = currentX;
										parentCellY[ neighbourX, neighbourY ] = currentY;

										//insert the item into the queue
										while( queueIndex != 1 )
										{
											if( moveCost[ queueCellIndices[ queueIndex ] ] > moveCost[ queueCellIndices[ queueIndex / 2 ] ] )
												break;

											int swap = queueCellIndices[ queueIndex / 2 ];
											queueCellIndices[ queueIndex / 2 ] = queueCellIndices[ queueIndex ];
											queueCellIndices[ queueIndex ] = swap;
											queueIndex /= 2;
										}

										openedCount++;
										cellSearchMark[ neighbourX, neighbourY ] = openedCounter;
									}
									else
									{
										// The cell is already open; its g value and parent change
										// only if this route costs less.
										if( Math.Abs( neighbourX - currentX ) == 1 && Math.Abs( neighbourY - currentY ) == 1 )
											costMove = 14;//for diagonal steps
										else
											costMove = 10;

										newGValue = cellGValue[ currentX, currentY ] + costMove;

										//if crossed link found better path, then update the parent
										if( newGValue < cellGValue[ neighbourX, neighbourY ] )
										{
											parentCellX[ neighbourX, neighbourY ] = currentX;
											parentCellY[ neighbourX, neighbourY ] = currentY;

											cellGValue[ neighbourX, neighbourY ] = newGValue;

											//update the item in the queue
											for( int index = 1; index <= openedCount; index++ )
											{
												if( openedCellFieldsXCoord[ queueCellIndices[ index ] ] == neighbourX && openedCellFieldsYCoord[ queueCellIndices[ index ] ] == neighbourY )
												{
													moveCost[ queueCellIndices[ index ] ] = cellGValue[ neighbourX, neighbourY ] + heuristicMoveCost[ queueCellIndices[ index ] ];

													queueIndex = index;
													while( queueIndex != 1 )
													{
														if( moveCost[ queueCellIndices[ queueIndex ] ] >= moveCost[ queueCellIndices[ queueIndex / 2 ] ] )
															break;
														int swap = queueCellIndices[ queueIndex / 2 ];
														queueCellIndices[ queueIndex / 2 ] = queueCellIndices[ queueIndex ];
														queueCellIndices[ queueIndex ] = swap;
														queueIndex /= 2;
													}
													break;
												}
											}
										}
									}
								}
							}
						}

						neighbourX++;
					}

					neighbourY++;
				}

			} while( cellSearchMark[ end.X, end.Y ] != openedCounter );

			//path restore

			//now return as number of path cells
			currentX = end.X;
			currentY = end.Y;
			do
			{
				int parentX = parentCellX[ currentX, currentY ];
				currentY = parentCellY[ currentX, currentY ];
				currentX = parentX;
				pathNodeCount++;

			} while( currentX != start.X || currentY != start.Y );

			int counter = pathNodeCount - 1;

			currentX = end.X;
			currentY = end.Y;
			// Second walk fills path from slot pathNodeCount down to slot 1, so path[1] is the
			// cell after the start and path[pathNodeCount] is the end; in the example, path[1] =
			// (1,0) and path[2] = (2,0).
			do
			{
				//path
				path[ counter + 1 ] = new Vec2i( currentX, currentY );
				counter--;

				//parent
				int parentX = parentCellX[ currentX, currentY ];
				currentY = parentCellY[ currentX, currentY ];
				currentX = parentX;

			} while( currentX != start.X || currentY != start.Y );

			return pathNodeCount;
		}

		//simplify constructed path. removes cells at one line.
		int SimplifyByAStar( Vec2i start, int count )
		{
			// Keeps only the cells where the step direction changes, plus the last cell, compacted
			// into path from slot 1. For start (0,0) and path (1,0), (2,0), (3,1) the direction
			// changes at (3,1), so (2,0) is kept and then (3,1), and 2 is returned.
			int keptCount = 0;
			Vec2i last = start;
			Vec2i lastDir = path[ 1 ] - start;
			for( int n = 0; n < count; n++ )
			{
				var cur = path[ n + 1 ];
				Vec2i dir = cur - last;

				if( dir != lastDir )
				{
					path[ keptCount++ + 1 ] = last;
					lastDir = dir;
				}
				last = cur;
			}
			path[ keptCount++ + 1 ] = path[ count ];

			return keptCount;
		}

		//simplify constructed path. removes cells in direct line of sight.
		int SimplifyByCollision( Vec2 start, int count, float neededCells )
		{
			// Walks path[0..count-1] from the exact start position; a cell is kept only when the
			// line from the last kept point to the next cell's centre is blocked, so each kept
			// cell still sees its successor.
			var last = start;
			var lastIndex = path[ 0 ];
			var lastPos = new Vec2( lastIndex.X + 0.5f, lastIndex.Y + 0.5f );

			int keptCount = 0;

			for( int n = 1; n < count; n++ )
			{
				var cur = path[ n ];
				var curPos = new Vec2( cur.X + 0.5f, cur.Y + 0.5f );

				if( LineIntersect( last, curPos, neededCells ) )
				{
					// Results are written to the front of path, at or behind the slot being read.
					path[ keptCount++ ] = lastIndex;
					last = lastPos;
				}

				lastIndex = cur;
				lastPos = curPos;
			}

			// The final cell is always kept.
			path[ keptCount++ ] = lastIndex;

			return keptCount;
		}

		bool LineIntersect( Vec2 start, Vec2 end, float neededCells )
		{
			// Works in cell units: the segment is sampled every 0.1 cells, and each sample checks
			// its centre and two points to its sides.
			const float step = 0.1f;

			var diff = end - start;
			float length = diff.NormalizeFast();
			var stepOffset = diff * step;

			int pointCount;
			var half = neededCells * 0.5f;

			//side points to check depending on the unit size
			if( neededCells <= 1 )
			{
				pointCount = 3;
				// Side points sit 1.1 times half the unit width out from the line, across it; a
				// unit of 1 cell gives offsets of 0.55 cells on each side.
				tempOffsets[ 0 ] = new Vec2( -diff.Y, diff.X ) * ( half * 1.1f );
				tempOffsets[ 1 ] = new Vec2( -diff.Y, diff.X ) * ( -half * 1.1f );
				tempOffsets[ 2 ] = new Vec2( 0, 0 );
			}
			else if( neededCells <= 2 )
			{
				pointCount = 3;
				tempOffsets[ 0 ] = new Vec2( -diff.Y, diff.X ) * ( half * 1.1f );
				tempOffsets[ 1 ] = new Vec2( -diff.Y, diff.X ) * ( -half * 1.1f );
				tempOffsets[ 2 ] = new Vec2( 0, 0 );
			}
			else
			{
				// Units wider than 2 cells are reported through Log.Fatal.
				Log.Fatal( "GridPathFindSystem: LineIntersect: not implemented: internal unit size > 2" );
				return true;
			}

			float n = 0;
			var position = start;
			while( n < length )
			{
				//multiple points intersct test
				for( int j = 0; j < pointCount; j++ )
				{
					var cell = new Vec2i( (int)( position.X + tempOffsets[ j ].X ), (int)( position.Y + tempOffsets[ j ].Y ) );
					// Samples off the grid count as blocked, so lines never leave the map.
					if( cell.X < 0 || cell.Y < 0 || cell.X >= mapSize.X || cell.Y >= mapSize.Y )
					{
						return true;
					}
					if( !CanPassCell( cell ) )
					{
						return true;
					}
				}

				position += stepOffset;
				n += step;
			}

			return false;
		}

		//full find that try simplify/smooth found path.
		public bool DoFind( float unitSize, Vec2 start, Vec2 end, int maxFieldsDistance, int maxFieldsToCheck, bool smooth, bool visualizeForDebugging, List<Vec2> path )
		{
			if( !isInitialized )
				ResetObjects();

			path.Clear();

			float neededCellsF = unitSize * fieldSizeInv;
			// Unit width in cells, rounded up unless the excess is tiny: with FieldSize 1, a
			// unitSize of 1.5 gives 2 cells and 1.0 gives 1 cell.
			int neededCells = (int)( neededCellsF + 0.99999f );
			if( neededCells == 0 )
				Log.Fatal( "nInternalUnitSize = 0" );

			//world coordinates to virtual rect coordinates
			var startInGrid = ( start - offset.ToVec2() ) * fieldSizeInv;
			var endInGrid = ( end - offset.ToVec2() ) * fieldSizeInv;

			//convert to integer
			var startCell = new Vec2i( (int)startInGrid.X, (int)startInGrid.Y );
			var endCell = new Vec2i( (int)endInGrid.X, (int)endInGrid.Y );

			//check to border
			if( startCell.X < 0 || startCell.X >= mapSize.X || startCell.Y < 0 || startCell.Y >= mapSize.Y )
				return false;
			if( endCell.X < 0 || endCell.X >= mapSize.X || endCell.Y < 0 || endCell.Y >= mapSize.Y )
				return false;

			//find path
			int result = AStar( startCell, endCell, neededCells, maxFieldsDistance, maxFieldsToCheck, visualizeForDebugging );
			if( result == 0 )
				return false;

			if( smooth )
			{
				//by direction
				result = SimplifyByAStar( startCell, result );
				if( result == 0 )
					return false;
			}

			// AStar fills path from slot 1, so slot 0 takes the start cell; SimplifyByCollision
			// and the output loop read from slot 0.
			this.path[ 0 ] = startCell;

			if( smooth )
			{
				//by collision
				result = SimplifyByCollision( startInGrid, result + 1, neededCellsF );
				if( result == 0 )
					return false;
			}

			// Each kept cell becomes its world-space centre.
			for( int n = 0; n < result; n++ )
			{
				var pos = ( new Vec2( this.path[ n ].X, this.path[ n ].Y ) + new Vec2( 0.5f, 0.5f ) ) * Type.FieldSize + offset.ToVec2();
				path.Add( pos );
			}

			// Without smoothing the list ends at the start of the end cell's predecessor chain
			// plus the exact end point, because slot result, the end cell, is not output; with
			// smoothing it ends at the end cell's centre.
			if( !smooth )
				path.Add( end );

			return true;
		}

		/// <summary>
		/// Finds the walkable ground height at a point by casting a piercing ray from Z -1000 with
		/// a direction 2000 long, mostly upward, against shapes in the cast-only contact group.
		/// </summary>
		public float GetMotionMapHeight( Vec2 pos )
		{
			RayCastResult[] result = null;

			// If the first ray hits nothing it is retried shifted 0.1 along X, then 0.1 along Y;
			// after three misses the height is 0.
			for( int n = 0; n < 3; n++ )
			{
				Vec2 offset = Vec2.Zero;
				switch( n )
				{
				case 1:
					offset = new Vec2( 0.1f, 0 );
					break;
				case 2:
					offset = new Vec2( 0, 0.1f );
					break;
				}

				result = PhysicsWorld.Instance.RayCastPiercing( new Ray( new Vec3( pos.X + offset.X, pos.Y + offset.Y, -1000 ), new Vec3( 0.001f + offset.X, 0.001f + offset.Y, 2000 ) ), (int)ContactGroup.CastOnlyContact );
				if( result.Length != 0 )
					break;
			}

			if( result.Length == 0 )
				return 0;

			{
				bool found = false;
				float foundValue = -1000;

				// Walks the hits in the order returned and keeps the latest one as the surface,
				// until the next hit is more than MaxMotionHeight above it, leaving room to stand.
				// With MaxMotionHeight 2 and hits at 0, 0.5 and 5, 0.5 is returned.
				foreach( var item in result )
				{
					// When heightByTerrainOnly is set, hits on bodies that are not a heightmap
					// terrain are skipped.
					if( heightByTerrainOnly && HeightmapTerrain.GetTerrainByBody( item.Shape.Body ) == null )
						continue;

					if( found )
					{
						if( item.Position.Z - foundValue > Type.MaxMotionHeight )
							return foundValue;
						found = false;
					}

					if( !found )
					{
						found = true;
						foundValue = item.Position.Z;
					}
				}

				if( found )
					return foundValue;

				// Reached only when every hit was skipped; the first hit is then used anyway.
				if( result.Length != 0 )
					return result[ 0 ].Position.Z;
			}

			return 0;
		}

		/// <summary>
		/// Draws three stacked lines, 0.2, 0.4 and 0.6 above the ground at each end, so the line
		/// stays visible on sloped ground.
		/// </summary>
		void DebugLines( Camera camera, Vec2 start, Vec2 end )
		{
			var startZ = GetMotionMapHeight( start );
			var endZ = GetMotionMapHeight( end );
			for( int n = 1; n <= 3; n++ )
				camera.DebugGeometry.AddLine( new Vec3( start.X, start.Y, startZ + 0.2f * n ), new Vec3( end.X, end.Y, endZ + 0.2f * n ) );
		}

		/// <summary>
		/// Splits the segment into pieces 1 world unit long, each drawn at its own end heights, so
		/// the lines follow the terrain; the last piece is cut to end exactly at end.
		/// </summary>
		void DebugDrawLines( Camera camera, Vec2 start, Vec2 end )
		{
			var direction = end - start;
			float length = direction.NormalizeFast();

			var step = direction;
			float counter = 0;
			var position = start;
			while( counter < length )
			{
				counter++;
				var end2 = position + step;
				if( counter > length )
					end2 = end;

				DebugLines( camera, position, end2 );

				position += step;
			}
		}

		/// <summary>
		/// For each waypoint draws a green arrow pointing down from 1.5 above it to 0.2 above it,
		/// and links the waypoints with linesColor lines that follow the ground, starting at
		/// startPosition.
		/// </summary>
		public void DebugDrawPath( Camera camera, Vec2 startPosition, List<Vec2> path, ColorValue linesColor )
		{
			var offsetArrow = new Vec3( 0, 0, 0.2f );

			var start = new Vec3( startPosition.X, startPosition.Y, GetMotionMapHeight( startPosition ) );
			foreach( var pos in path )
			{
				var end = new Vec3( pos.X, pos.Y, GetMotionMapHeight( pos ) );

				const float heightAdd = 1.5f;
				camera.DebugGeometry.Color = new ColorValue( 0, 1, 0 );
				camera.DebugGeometry.AddArrow( end + new Vec3( 0, 0, heightAdd ), end + offsetArrow );
				camera.DebugGeometry.Color = linesColor;

				DebugDrawLines( camera, start.ToVec2(), end.ToVec2() );

				start = end;
			}
		}

		/// <summary>
		/// Searches square rings of growing radius around start for a cell whose unit square is
		/// free; each pass over c checks eight points mirrored across both axes. If no ring up to
		/// the larger grid size has one, start itself is returned even though it is blocked.
		/// </summary>
		Vec2i GetNearestFreeCell( Vec2i start, int neededCells )
		{
			if( CanPassCellSquare( start, neededCells ) )
				return start;

			int counter = 1;

			// Ring cells outside the grid fail inside CanPassCellSquare, so no separate bounds
			// check is needed.
			while( counter <= Math.Max( mapSize.X, mapSize.Y ) )
			{
				for( int c = 0; c <= counter; c++ )
				{
					var position = start + new Vec2i( c, -counter );
					if( CanPassCellSquare( position, neededCells ) )
						return position;
					position = start + new Vec2i( c, counter );
					if( CanPassCellSquare( position, neededCells ) )
						return position;
					position = start + new Vec2i( -c, -counter );
					if( CanPassCellSquare( position, neededCells ) )
						return position;
					position = start + new Vec2i( -c, counter );
					if( CanPassCellSquare( position, neededCells ) )
						return position;

					position = start + new Vec2i( -counter, c );
					if( CanPassCellSquare( position, neededCells ) )
						return position;
					position = start + new Vec2i( counter, c );
					if( CanPassCellSquare( position, neededCells ) )
						return position;
					position = start + new Vec2i( -counter, -c );
					if( CanPassCellSquare( position, neededCells ) )
						return position;
					position = start + new Vec2i( counter, -c );
					if( CanPassCellSquare( position, neededCells ) )
						return position;
				}
				counter++;
			}

			return start;
		}

		/// <summary>
		/// Returns the world centre of the free cell found, which for units wider than one cell is
		/// the minimum-corner cell of the free square, not the square's centre.
		/// </summary>
		public Vec2 GetNearestFreePosition( Vec2 pos, float unitSize )
		{
			//convert radius and position to grid space
			int neededCells = (int)( unitSize * fieldSizeInv + 0.99999f );
			var cell = GetNearestFreeCell( GetTileIndexByWorldPoint( pos ), neededCells );
			var cellPosition = cell.ToVec2() * Type.FieldSize + offset.ToVec2();
			cellPosition.X += Type.FieldSize * 0.5f;
			cellPosition.Y += Type.FieldSize * 0.5f;
			return cellPosition;
		}

		///////////////////////////////////////////////////

		class TempClearMotionMapDataItem
		{
			/// <summary>
			/// The cleared cell range, both edges included.
			/// </summary>
			public Recti mapRectangle;
			/// <summary>
			/// Saved counters, indexed relative to the rectangle's minimum corner.
			/// </summary>
			public byte[,] saveMapData = new byte[ 32, 32 ];
		}
	}
}
