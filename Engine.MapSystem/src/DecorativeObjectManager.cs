/*
 * Keeps large numbers of small decorative meshes for a map, grouped first by DecorativeObjectType
 * and then by grid cell, and draws each cell as merged static mesh objects whose vertices are
 * already placed in world space. Edits arrive through the underscore methods at a TypeItem, which
 * finds the cell's BatchGroup, changes its item list and calls SetNeedUpdate; queued groups are
 * rebuilt by UpdateBatchGroups from OnPostCreate and OnRender. Geometry is built at once, or, for
 * types that destroy batches on distance, lazily in the render-queue callback and released again
 * by CheckCachedStates when no recently seen camera is near. Transparent batches choose a sorted
 * index buffer per viewing direction. Items persist as one binary file per non-empty type next to
 * the map, with type names and counts stored in the text block.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Engine;
using Engine.EntitySystem;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;

#endregion

namespace Engine.MapSystem
{
	[ExtendedFunctionalityDescriptorAttribute(
		"Engine.MapSystem.Editor.DecorativeObjectManagerExtendedFunctionalityDescriptor, DecorativeObjectManager.Editor" )]
	public partial class DecorativeObjectManager : MapGeneralObject
	{
		/// <summary>
		/// Set by the constructor and by OnPostCreate when empty, and cleared by OnDestroy only
		/// when it still points at the destroyed object; the nested classes reach the manager's
		/// lists and events through it.
		/// </summary>
		static DecorativeObjectManager instance;

		///////////////////////////////////////////////

		[EditorBrowsable( EditorBrowsableState.Never )]
		public delegate void _GetItemsDelegate( Vec3 itemPosition, ushort itemRotation, ushort itemScale, byte itemMeshIndex );

		///////////////////////////////////////////////

		struct Item
		{
			public Vec3 position;
			/// <summary>
			/// A full turn is spread over 0..65535 and turned into radians when the batch is built.
			/// </summary>
			public ushort rotation;
			/// <summary>
			/// Position within the type's ScaleRange, 0 meaning Minimum and 65535 meaning Minimum
			/// plus the range size.
			/// </summary>
			public ushort scale;
			/// <summary>
			/// Index into the type's mesh list; values past the end are clamped to the last mesh
			/// wherever geometry is built.
			/// </summary>
			public byte meshIndex;

			public Item( Vec3 position, ushort rotation, ushort scale, byte meshIndex )
			{
				this.position = position;
				this.rotation = rotation;
				this.scale = scale;
				this.meshIndex = meshIndex;
			}
		}

		///////////////////////////////////////////////

		sealed class WriteTypeItem
		{
			/// <summary>
			/// Bytes per item in the saved file; OnSave uses 17, which matches what OnLoad reads
			/// for data version 2.
			/// </summary>
			public int itemSize;
			public int bufferItemCount;
			public byte[] buffer;
		}

		///////////////////////////////////////////////

		sealed class FileWriter
		{
			public FileStream stream;
		}

		///////////////////////////////////////////////

		sealed partial class WriteTypeItemClass
		{
			public FileWriter writer;
			public WriteTypeItem itemToWrite;
			/// <summary>
			/// Count of items currently held in the buffer; OnSave writes out whatever is left here
			/// once GetItems has finished.
			/// </summary>
			public int itemsInBuffer;
		}

		///////////////////////////////////////////////

		//Batch of decorative objects static meshes.
		class BatchGroup
		{
			public TypeItem typeItem;
			
			/// <summary>
			/// Items whose position falls in this group's cell; callers change the list directly
			/// through Items and then call SetNeedUpdate.
			/// </summary>
			List<Item> items = new List<Item>( 32 );
			/// <summary>
			/// True while the group sits in the manager's batchGroupsToUpdate list, so it is not
			/// queued twice.
			/// </summary>
			bool needUpdate;
			/// <summary>
			/// One entry per BufferItem that produced any indices in the last rebuild.
			/// </summary>
			List<StaticMeshObjectItem> staticMeshObjects = new List<StaticMeshObjectItem>();

			//

			/// <summary>
			/// Defines an item of StaticMeshObject.
			/// </summary>
			public class StaticMeshObjectItem
			{
				/// <summary>
				/// Totals summed in CreateStaticMeshObjects; InitializeStaticMeshObject sizes its
				/// buffers from them and checks its own counts against them.
				/// </summary>
				public int vertexCount;
				public int indexCount;

				public StaticMeshObject staticMeshObject;
				public BatchGroup batchGroup;
				public TypeItem.BufferItem bufferItem;

				//for transparent materials
				public bool transparentMaterial;

				/// <summary>
				/// XY center of each triangle, indexed by triangleIndex, so the center still
				/// matches a triangle after sorting moves it.
				/// </summary>
				public Vec2[] transparentTriangleCenters;
				public Triangle[] transparentTriangles;
				/// <summary>
				/// One cached index buffer for each of the four sides, created the first time the
				/// camera looks from that side.
				/// </summary>
				public IndexData[] transparentIndexDatas;

				/// <summary>
				/// Side the transparentTriangles array is currently sorted for; Invalid means it
				/// has not been sorted since it was last built.
				/// </summary>
				public TransparentSide transparentTrianglesSortedSide = TransparentSide.Invalid;

				public enum TransparentSide
				{
					/// <summary>
					/// The four real values run 0 to 3 and index transparentIndexDatas directly.
					/// </summary>
					Invalid = -1,
					MinusX,
					MinusY,
					PlusX,
					PlusY,
				}

				public struct Triangle
				{
					public int triangleIndex;
					public int index0, index1, index2;

					public Triangle( int triangleIndex, int index0, int index1, int index2 )
					{
						this.triangleIndex = triangleIndex;
						this.index0 = index0;
						this.index1 = index1;
						this.index2 = index2;
					}
				}

				public delegate int TriangleCompareDelegate( Triangle x, Triangle y );

				/// <summary>
				/// Orders triangles by ascending center X; the Plus variants below use the reverse
				/// order, so a camera looking toward +X gets the largest X first.
				/// </summary>
				public int TriangleCompareMinusX( Triangle x, Triangle y )
				{
					float x1 = transparentTriangleCenters[ x.triangleIndex ].X;
					float x2 = transparentTriangleCenters[ y.triangleIndex ].X;
					if( x1 < x2 )
						return -1;
					if( x1 > x2 )
						return 1;
					return 0;
				}

				public int TriangleCompareMinusY( Triangle x, Triangle y )
				{
					float x1 = transparentTriangleCenters[ x.triangleIndex ].Y;
					float x2 = transparentTriangleCenters[ y.triangleIndex ].Y;
					if( x1 < x2 )
						return -1;
					if( x1 > x2 )
						return 1;
					return 0;
				}

				public int TriangleComparePlusX( Triangle x, Triangle y )
				{
					float x1 = transparentTriangleCenters[ x.triangleIndex ].X;
					float x2 = transparentTriangleCenters[ y.triangleIndex ].X;
					if( x1 > x2 )
						return -1;
					if( x1 < x2 )
						return 1;
					return 0;
				}

				public int TriangleComparePlusY( Triangle x, Triangle y )
				{
					float x1 = transparentTriangleCenters[ x.triangleIndex ].Y;
					float x2 = transparentTriangleCenters[ y.triangleIndex ].Y;
					if( x1 > x2 )
						return -1;
					if( x1 < x2 )
						return 1;
					return 0;
				}

				public void SortTransparentTriangles( TransparentSide side )
				{
					// Sorts the array in place; Invalid matches no case and leaves the order
					// unchanged.
					switch( side )
					{
					case TransparentSide.MinusX:
						Utils.ArrayUtils.SelectionSort<Triangle>( transparentTriangles, TriangleCompareMinusX );
						break;
					case TransparentSide.MinusY:
						Utils.ArrayUtils.SelectionSort<Triangle>( transparentTriangles, TriangleCompareMinusY );
						break;
					case TransparentSide.PlusX:
						Utils.ArrayUtils.SelectionSort<Triangle>( transparentTriangles, TriangleComparePlusX );
						break;
					case TransparentSide.PlusY:
						Utils.ArrayUtils.SelectionSort<Triangle>( transparentTriangles, TriangleComparePlusY );
						break;
					}
				}
			}

			//

			public BatchGroup( TypeItem typeItem )
			{
				this.typeItem = typeItem;
			}

			public List<Item> Items
			{
				get { return items; }
			}

			public void CreateStaticMeshObjects()
			{
				// Any previous static mesh objects are released first, so a rebuild replaces the
				// geometry of the group.
				DestroyStaticMeshObjects();

				// With no meshes on the type there is nothing to draw and the group is left
				// without objects.
				if( typeItem.Type.Items.Count == 0 )
					return;

				// Progress notification only; the callback does not change the data.
				LongOperationCallbackManager.CallCallback( "DecorativeObjectManager: CreateStaticMeshObjects" );

				//create StaticMeshObjects
				foreach( TypeItem.BufferItem bufferItem in typeItem.bufferItems )
				{
					// One static mesh object is made for each BufferItem, that is each pairing of
					// vertex layout and material, and it holds every item's sub-meshes that use
					// that pairing.
					int vertexCount = 0;
					int indexCount = 0;
					Bounds bounds = Bounds.Cleared;

					foreach( Item item in items )
					{
						byte meshIndex = item.meshIndex;
						if( meshIndex >= typeItem.meshItems.Count )
							meshIndex = (byte)( typeItem.meshItems.Count - 1 );

						List<TypeItem.SubMeshItem> subMeshItems = typeItem.meshItems[ meshIndex ];

						foreach( TypeItem.SubMeshItem subMeshItem in subMeshItems )
						{
							if( subMeshItem.bufferItem == bufferItem )
							{
								SubMesh subMesh = subMeshItem.subMesh;
								VertexData vertexData = subMesh.UseSharedVertices ? subMesh.Parent.SharedVertexData : subMesh.VertexData;
								IndexData indexData = subMesh.IndexData;

								vertexCount += vertexData.VertexCount;
								indexCount += indexData.IndexCount;

								// The whole parent mesh's bounds are widened on X and Y only and
								// moved by the item position; rotation and scale are not applied
								// to these bounds.
								Bounds itemBounds = subMesh.Parent.Bounds;
								Vec3 itemBoundsSize = itemBounds.GetSize();
								itemBounds.Expand( new Vec3( itemBoundsSize.X * .41f, itemBoundsSize.Y * .41f, 0 ) );

								bounds.Add( item.position + itemBounds );
							}
						}
					}

					// Layouts no item uses give no indices and no bounds, and get no object.
					if( indexCount != 0 && !bounds.IsCleared() )
					{
						//create SMO
						StaticMeshObjectItem item = new StaticMeshObjectItem();
						item.batchGroup = this;
						item.bufferItem = bufferItem;
						// Transparent batches are drawn with per-side sorted index buffers chosen
						// in the render callback instead of one fixed buffer.
						item.transparentMaterial = bufferItem.material != null && bufferItem.material.IsTransparent();
						item.vertexCount = vertexCount;
						item.indexCount = indexCount;
						{
							// Placed at the origin with identity rotation and unit scale because
							// InitializeStaticMeshObject writes vertices already in world space.
							StaticMeshObject smo = SceneManager.Instance.CreateStaticMeshObject( bounds, Vec3.Zero, Quat.Identity, new Vec3( 1, 1, 1 ), bufferItem.material, null, null, false );
							smo.UserData = item;
							smo.CastShadows = typeItem.Type.CastShadows;
							item.staticMeshObject = smo;

							// The callback does the distance culling, the lazy build and the
							// transparent sorting each time the object is about to be queued.
							smo.AddToRenderQueue += staticMeshObject_AddToRenderQueue;

							staticMeshObjects.Add( item );

							// For distance-destroyed types the object starts empty, and the render
							// callback builds it on the first frame it passes the culling checks.
							if( !typeItem.Type.DestroyBatchOnDistance )
								InitializeStaticMeshObject( item );
						}
					}
				}

				// Lets SetNeedUpdate queue this group again after later edits.
				needUpdate = false;
			}

			unsafe void InitializeStaticMeshObject( StaticMeshObjectItem item )
			{
				TypeItem.BufferItem bufferItem = item.bufferItem;
				// Size of a vertex in the repacked single-source layout built by
				// TypeItem.Initialize, which is also the stride of SubMeshItem.vertices.
				int vertexSize = bufferItem.vertexDeclaration.GetVertexSizeInBytes( 0 );

				int objectPositionOffset = -1;
				int newVertexSize = vertexSize;
				// Adds 12 bytes to each vertex for the object's position as three floats; the
				// vertex declaration gets the matching element further down.
				if( typeItem.Type.StoreObjectsPositionsInVertices )
				{
					objectPositionOffset = newVertexSize;
					newVertexSize += 12;
				}

				//create new vertex declaration
				int positionOffset = -1;
				int normalOffset = -1;
				int tangentOffset = -1;
				int binormalOffset = -1;
				// Only Float3 elements are transformed; elements missing from the layout keep
				// offset -1 and are skipped during the copy.
				foreach( VertexElement element in bufferItem.vertexDeclaration.Elements )
				{
					if( element.Type == VertexElementType.Float3 )
					{
						switch( element.Semantic )
						{
						case VertexElementSemantic.Position:
							positionOffset = element.Offset;
							break;
						case VertexElementSemantic.Normal:
							normalOffset = element.Offset;
							break;
						case VertexElementSemantic.Tangent:
							tangentOffset = element.Offset;
							break;
						case VertexElementSemantic.Binormal:
							binormalOffset = element.Offset;
							break;
						}
					}
				}

				//create memory
				int newVertexCount = item.vertexCount;
				int newIndexCount = item.indexCount;
				// The scratch buffers are static and shared by all groups; they only grow.
				// Example: 1000 vertices of 32 bytes plus the 12-byte position need 44000 bytes.
				if( newVerticesSpaceNeedSize < newVertexCount * newVertexSize )
				{
					if( newVerticesSpace != IntPtr.Zero )
						NativeUtils.Free( newVerticesSpace );
					newVerticesSpaceNeedSize = newVertexCount * newVertexSize;
					newVerticesSpace = NativeUtils.Alloc( newVerticesSpaceNeedSize );
				}
				// Indices are held as 32-bit ints here, four bytes each, whatever size the final
				// index buffer uses.
				if( newIndicesSpaceNeedSize < newIndexCount * 4 )
				{
					if( newIndicesSpace != IntPtr.Zero )
						NativeUtils.Free( newIndicesSpace );
					newIndicesSpaceNeedSize = newIndexCount * 4;
					newIndicesSpace = NativeUtils.Alloc( newIndicesSpaceNeedSize );
				}
				unsafe
				{
					byte* newVerticesPointer = (byte*)newVerticesSpace.ToPointer();
					int* newIndicesPointer = (int*)newIndicesSpace.ToPointer();

					int generatedVertexCount = 0;
					int generatedIndexCount = 0;

					// One entry per triangle, filled in generation order during the copy.
					if( item.transparentMaterial )
						item.transparentTriangles = new StaticMeshObjectItem.Triangle[ newIndexCount / 3 ];

					//copying
					foreach( Item decorativeObject in items )
					{
						byte meshIndex = decorativeObject.meshIndex;
						if( meshIndex >= typeItem.meshItems.Count )
							meshIndex = (byte)( typeItem.meshItems.Count - 1 );

						Vec3 position = decorativeObject.position;
						// Turns the quantized rotation into radians around Z, e.g. 16384 * 2π /
						// 65535 ≈ 1.571, about a quarter turn.
						Mat3 rotationMatrix = Mat3.FromRotateByZ( decorativeObject.rotation * MathFunctions.PI * 2.0f / ushort.MaxValue );
						// Example: ScaleRange 0.8 to 1.2 and scale 32768 give 0.8 + 0.4 * 0.50001
						// ≈ 1.0.
						float scaleValue = typeItem.Type.ScaleRange.Minimum +
							typeItem.Type.ScaleRange.Size() * ( (float)decorativeObject.scale / ushort.MaxValue );
						// Uniform scale, so normals and tangents below need only the rotation to
						// keep their direction.
						Mat3 rotationScaleMatrix = rotationMatrix * Mat3.FromScale( new Vec3( scaleValue, scaleValue, scaleValue ) );

						List<TypeItem.SubMeshItem> subMeshItems = typeItem.meshItems[ meshIndex ];
						foreach( TypeItem.SubMeshItem subMeshItem in subMeshItems )
						{
							if( subMeshItem.bufferItem == bufferItem )
							{
								//vertices data
								byte[] vertices = subMeshItem.vertices;
								int[] indices = subMeshItem.indices;

								//add vertices
								{
									int firstVertexIndex = generatedVertexCount;

									// SubMeshItem.vertices is packed with the same stride as
									// vertexSize, so this is the sub-mesh's vertex count.
									int vertexCount = vertices.Length / vertexSize;
									byte* dstData = newVerticesPointer + generatedVertexCount * newVertexSize;
									for( int n = 0; n < vertexCount; n++ )
									{
										// Copies the original vertex into the wider destination
										// slot; the appended position bytes, if any, are written
										// at the end of this iteration.
										Marshal.Copy( vertices, n * vertexSize, new IntPtr( dstData ), vertexSize );

										if( positionOffset != -1 )
										{
											byte* pointer = dstData + positionOffset;
											Vec3 value = *(Vec3*)pointer;
											// Positions are rotated and scaled about the mesh
											// origin, then moved to the item's place.
											value = rotationScaleMatrix * value;
											value += position;
											*(Vec3*)pointer = value;
										}

										if( normalOffset != -1 )
										{
											byte* pointer = dstData + normalOffset;
											Vec3 value = *(Vec3*)pointer;
											// Normals, tangents and binormals only turn with the
											// item; they are not scaled or moved.
											value = rotationMatrix * value;
											*(Vec3*)pointer = value;
										}

										if( tangentOffset != -1 )
										{
											byte* pointer = dstData + tangentOffset;
											Vec3 value = *(Vec3*)pointer;
											value = rotationMatrix * value;
											*(Vec3*)pointer = value;
										}

										if( binormalOffset != -1 )
										{
											byte* pointer = dstData + binormalOffset;
											Vec3 value = *(Vec3*)pointer;
											value = rotationMatrix * value;
											*(Vec3*)pointer = value;
										}

										// Every vertex of one item carries the same item position.
										if( objectPositionOffset != -1 )
										{
											byte* value = dstData + objectPositionOffset;
											*(Vec3*)value = decorativeObject.position;
										}

										dstData += newVertexSize;
										generatedVertexCount++;
									}

									//add indices
									int triangleCount = indices.Length / 3;
									for( int n = 0; n < triangleCount; n++ )
									{
										// Local indices are moved past the vertices already
										// generated, e.g. a sub-mesh copied after 24 vertices maps
										// local index 5 to 29.
										int index0 = firstVertexIndex + indices[ n * 3 + 0 ];
										int index1 = firstVertexIndex + indices[ n * 3 + 1 ];
										int index2 = firstVertexIndex + indices[ n * 3 + 2 ];

										if( item.transparentMaterial )
											item.transparentTriangles[ generatedIndexCount / 3 ] = new StaticMeshObjectItem.Triangle( generatedIndexCount / 3, index0, index1, index2 );

										newIndicesPointer[ generatedIndexCount ] = index0;
										generatedIndexCount++;
										newIndicesPointer[ generatedIndexCount ] = index1;
										generatedIndexCount++;
										newIndicesPointer[ generatedIndexCount ] = index2;
										generatedIndexCount++;
									}
								}
							}
						}
					}

					// The counts from CreateStaticMeshObjects and the counts generated here come
					// from the same sub-meshes and items; any difference means the scratch data is
					// inconsistent.
					if( generatedVertexCount != newVertexCount )
						Log.Fatal( "DecorativeObjectManager: BatchGroup: InitializeStaticMeshObject: generatedVertexCount != vertexCount." );

					if( generatedIndexCount != newIndexCount )
						Log.Fatal( "DecorativeObjectManager: BatchGroup: InitializeStaticMeshObject: generatedIndexCount != indexCount." );
				}

				//create VertexData
				VertexData vertexData = new VertexData();
				// The new declaration copies the packed layout and, when positions are stored,
				// adds one element at the end.
				foreach( VertexElement element in bufferItem.vertexDeclaration.Elements )
					vertexData.VertexDeclaration.AddElement( element.Source, element.Offset, element.Type, element.Semantic, element.Index );
				if( typeItem.Type.StoreObjectsPositionsInVertices )
				{
					// The offset taken here is the size of the copied layout, which equals
					// objectPositionOffset, so the element points at the 12 bytes appended to each
					// vertex.
					vertexData.VertexDeclaration.AddElement( 0, vertexData.VertexDeclaration.GetVertexSizeInBytes( 0 ),
						VertexElementType.Float3, VertexElementSemantic.TextureCoordinates, 4 );
				}

				// The data is uploaded once from the scratch buffer; the buffer is static and
				// write-only.
				HardwareVertexBuffer newVertexBuffer = HardwareBufferManager.Instance.CreateVertexBuffer( newVertexSize, newVertexCount,
					HardwareBuffer.Usage.StaticWriteOnly );
				vertexData.VertexBufferBinding.SetBinding( 0, newVertexBuffer, true );
				IntPtr lockPointer = newVertexBuffer.Lock( HardwareBuffer.LockOptions.Normal );
				NativeUtils.CopyMemory( lockPointer, newVerticesSpace, newVertexCount * newVertexSize );
				newVertexBuffer.Unlock();
				vertexData.VertexCount = newVertexCount;

				//create IndexData
				IndexData indexData = null;
				// Opaque batches get one index buffer built from the scratch indices; transparent
				// ones get none here and take one from the render callback each frame.
				if( !item.transparentMaterial )
					indexData = IndexData.CreateFromArray( (int*)newIndicesSpace.ToPointer(), newIndexCount, false );

				//create triangle centers for transparent
				if( item.transparentMaterial )
				{
					item.transparentIndexDatas = new IndexData[ 4 ];
					// One center per triangle, indexed by triangleIndex.
					item.transparentTriangleCenters = new Vec2[ newIndexCount / 3 ];

					unsafe
					{
						foreach( var triangle in item.transparentTriangles )
						{
							// Reads the scratch vertex buffer, which still holds the vertices
							// written earlier in this same call.
							byte* dstData = (byte*)newVerticesSpace.ToPointer();

							int offset0 = triangle.index0 * newVertexSize + positionOffset;
							// Takes only the first two floats at the position offset, the world X
							// and Y, since sorting looks only at the horizontal view direction.
							Vec2 position0 = *(Vec2*)( dstData + offset0 );

							int offset1 = triangle.index1 * newVertexSize + positionOffset;
							Vec2 position1 = *(Vec2*)( dstData + offset1 );

							int offset2 = triangle.index2 * newVertexSize + positionOffset;
							Vec2 position2 = *(Vec2*)( dstData + offset2 );

							// Mean of the three corners, e.g. (0,0), (3,0), (0,3) gives (1,1).
							Vec2 center = ( position0 + position1 + position2 ) * ( 1.0f / 3.0f );
							item.transparentTriangleCenters[ triangle.triangleIndex ] = center;
						}
					}
				}

				//set vertex and index data to the StaticMeshObject
				item.staticMeshObject.SetVertexIndexData( vertexData, indexData );

				// Distance-destroyed objects are tracked so CheckCachedStates can release them
				// when no camera is near.
				if( typeItem.Type.DestroyBatchOnDistance )
					Instance.initializedStaticMeshObjects.Add( item );
			}

			/// <summary>
			/// Releases the geometry but keeps the static mesh object, so the render callback
			/// rebuilds it while VertexData is null.
			/// </summary>
			public void ClearStaticMeshObject( StaticMeshObjectItem staticMeshObjectItem )
			{
				if( staticMeshObjectItem.batchGroup.typeItem.Type.DestroyBatchOnDistance )
					Instance.initializedStaticMeshObjects.Remove( staticMeshObjectItem );

				StaticMeshObject staticMeshObject = staticMeshObjectItem.staticMeshObject;

				if( staticMeshObject.VertexData != null)
					staticMeshObject.VertexData.Dispose();
				if( staticMeshObject.IndexData != null)
					staticMeshObject.IndexData.Dispose();

				// Clearing the data is what marks the object as not built for the render callback.
				staticMeshObject.SetVertexIndexData( null, null );

				staticMeshObjectItem.transparentTriangles = null;
				// Resetting the side forces a fresh sort after the triangles are rebuilt.
				staticMeshObjectItem.transparentTrianglesSortedSide = StaticMeshObjectItem.TransparentSide.Invalid;
				staticMeshObjectItem.transparentTriangleCenters = null;

				if( staticMeshObjectItem.transparentIndexDatas != null )
				{
					foreach( IndexData indexData in staticMeshObjectItem.transparentIndexDatas )
						if( indexData != null )
							indexData.Dispose();
					staticMeshObjectItem.transparentIndexDatas = null;
				}
			}

			public void DestroyStaticMeshObjects()
			{
				foreach( StaticMeshObjectItem item in staticMeshObjects )
				{
					// The handler is detached before the object is disposed, so the callback never
					// runs on a disposed object.
					item.staticMeshObject.AddToRenderQueue -= staticMeshObject_AddToRenderQueue;

					ClearStaticMeshObject( item );

					item.staticMeshObject.Dispose();
				}
				staticMeshObjects.Clear();
			}

			static IndexData CreateStaticIndexData( StaticMeshObjectItem.Triangle[] triangles )
			{
				// Example: 30000 triangles give 90000 indices, which takes the 32-bit branch
				// below.
				int numIndices = triangles.Length * 3;

				IndexData vi = new IndexData();
				vi.IndexStart = 0;
				vi.IndexCount = numIndices;
				// The index size is chosen by the number of indices; fewer than 65535 indices are
				// written as 16-bit values.
				HardwareIndexBuffer.IndexType it = ( numIndices >= 65535 ) ? HardwareIndexBuffer.IndexType._32Bit : HardwareIndexBuffer.IndexType._16Bit;
				HardwareIndexBuffer ibuf = HardwareBufferManager.Instance.CreateIndexBuffer( it, numIndices,
					HardwareBuffer.Usage.StaticWriteOnly );

				vi.SetIndexBuffer( ibuf, true );

				ibuf.Lock( HardwareBuffer.LockOptions.Normal );
				if( it == HardwareIndexBuffer.IndexType._32Bit )
				{
					unsafe
					{
						int* idx = (int*)ibuf.GetUnmanagedLockPointer().ToPointer();

						foreach( var triangle in triangles )
						{
							*idx++ = triangle.index0;
							*idx++ = triangle.index1;
							*idx++ = triangle.index2;
						}
					}
				}
				else
				{
					unsafe
					{
						ushort* idx = (ushort*)ibuf.GetUnmanagedLockPointer().ToPointer();

						foreach( var triangle in triangles )
						{
							*idx++ = (ushort)triangle.index0;
							*idx++ = (ushort)triangle.index1;
							*idx++ = (ushort)triangle.index2;
						}
					}
				}
				ibuf.Unlock();

				return vi;
			}

			/// <summary>
			/// Runs for every camera that may queue the object, in this order: global visibility,
			/// distance culling, lazy build, then picking the transparent index buffer.
			/// </summary>
			void staticMeshObject_AddToRenderQueue( StaticMeshObject obj, Camera camera, ref bool addToRenderQueue )
			{
				//global visibility
				if( !Instance.Visible )
				{
					addToRenderQueue = false;
					return;
				}

				//destroy on distance
				if( camera.Purpose != Camera.Purposes.ShadowMap )
				{
					// Zero means no distance limit. Shadow-map cameras skip this check, so shadows
					// are drawn whatever the distance.
					float visibilityDistance = typeItem.Type.VisibilityDistance;
					if( visibilityDistance != 0 )
					{
						// The distance is measured from the camera currently being updated, not
						// from the camera argument.
						var cam = SceneManager.Instance.CurrentUpdatingCamera;
						float distanceSqr = visibilityDistance * visibilityDistance;
						// Both sides are squared, e.g. a distance of 50 compares against 2500.
						if( GetDistanceQuadToBounds( obj.Bounds, cam.Position ) > distanceSqr )
						{
							addToRenderQueue = false;
							return;
						}
					}
				}

				var item = (StaticMeshObjectItem)obj.UserData;

				//InitializeStaticMeshObject
				if( obj.VertexData == null )
					InitializeStaticMeshObject( item );

				//sort transparent and set new IndexDatas
				if( item.transparentMaterial )
				{
					StaticMeshObjectItem.TransparentSide side;

					// The view direction is flattened to XY and the larger component picks the
					// side, e.g. (-0.8, 0.3) gives MinusX and (0.2, 0.9) gives PlusY.
					Vec2 dir = camera.Direction.ToVec2();
					float dirX = Math.Abs( dir.X );
					float dirY = Math.Abs( dir.Y );

					if( dirX > dirY )
						side = dir.X < 0 ? StaticMeshObjectItem.TransparentSide.MinusX : StaticMeshObjectItem.TransparentSide.PlusX;
					else
						side = dir.Y < 0 ? StaticMeshObjectItem.TransparentSide.MinusY : StaticMeshObjectItem.TransparentSide.PlusY;

					//sort triangles
					IndexData indexData = item.transparentIndexDatas[ (int)side ];
					// Each side's sorted index buffer is made once and reused until
					// ClearStaticMeshObject or DestroyStaticMeshObjects disposes it.
					if( indexData == null )
					{
						// Sorting is skipped when the array is already ordered for this side.
						if( side != item.transparentTrianglesSortedSide )
						{
							item.transparentTrianglesSortedSide = side;
							item.SortTransparentTriangles( side );
						}

						indexData = CreateStaticIndexData( item.transparentTriangles );
						item.transparentIndexDatas[ (int)side ] = indexData;
					}

					//set Index data 
					obj.SetVertexIndexData( obj.VertexData, indexData );
				}
			}

			public void SetNeedUpdate()
			{
				// The needUpdate flag keeps a group from being queued twice in
				// batchGroupsToUpdate. CreateStaticMeshObjects clears the flag when the
				// rebuild actually runs, which happens in UpdateBatchGroups.
				if( !needUpdate )
				{
					Instance.batchGroupsToUpdate.Add( this );
					needUpdate = true;

					// The event fires only when the group is newly queued, so several edits before
					// the next rebuild raise it once.
					if( instance._ItemsChange != null )
						instance._ItemsChange( typeItem.Type );
				}
			}
		}

		///////////////////////////////////////////////

		class TypeItem
		{
			/// <summary>
			/// Shared by all batch groups of the type; the settings read from it decide culling,
			/// scaling and shadow casting.
			/// </summary>
			DecorativeObjectType type;
			//length = DecorativeObjectType.Items.Count
			public List<List<SubMeshItem>> meshItems = new List<List<SubMeshItem>>();
			/// <summary>
			/// Distinct pairings of packed vertex layout and material across all meshes of the
			/// type; each one becomes a separate static mesh object per batch group.
			/// </summary>
			public List<BufferItem> bufferItems = new List<BufferItem>();
			bool initialized;

			/// <summary>
			/// Batch groups keyed by cell coordinates from CalculateBatchGroupPosition.
			/// </summary>
			Dictionary<Vec3i, BatchGroup> batchGroups = new Dictionary<Vec3i, BatchGroup>( 64 );

			/// <summary>
			/// Successive edits often hit the same cell, so the last lookup is kept to skip the
			/// dictionary.
			/// </summary>
			BatchGroup lastAccessedBatchGroup;
			Vec3i lastAccessedBatchGroupPosition;

			/// <summary>
			/// Grows with each new cell and never shrinks; GetItems, RemoveItems and GetItemCount
			/// only scan cells inside it.
			/// </summary>
			Boundsi allBatchGroupsBounds = Boundsi.Cleared;

			//

			public class BufferItem
			{
				public VertexDeclaration vertexDeclaration;
				public Material material;
			}

			public class SubMeshItem
			{
				public SubMesh subMesh;
				public BufferItem bufferItem;

				/// <summary>
				/// The sub-mesh vertices repacked into the BufferItem layout: one contiguous record
				/// per vertex from a single source.
				/// </summary>
				public byte[] vertices;
				/// <summary>
				/// Indices local to the sub-mesh, shifted when the sub-mesh is copied into a batch.
				/// </summary>
				public int[] indices;
			}

			//

			public TypeItem( DecorativeObjectType type )
			{
				this.type = type;
			}

			/// <summary>
			/// Runs three passes: load each mesh, assign every sub-mesh a BufferItem, then copy its
			/// vertex and index data into managed arrays. Repeated calls return at once until
			/// Shutdown resets the flag.
			/// </summary>
			public void Initialize()
			{
				if( initialized )
					return;

				LongOperationCallbackManager.CallCallback( "DecorativeObjectManager: TypeItem: Initialize: " + type.ToString() );

				//load meshes. create TypeItem.SubMeshItem in meshItems
				foreach( DecorativeObjectType.Item item in type.Items )
				{
					List<SubMeshItem> subMeshItems = new List<SubMeshItem>();
					Mesh mesh = MeshManager.Instance.Load( item.MeshName );
					// A mesh that fails to load still adds an empty list, so meshItems keeps one
					// entry per type item and mesh indices stay aligned.
					if( mesh != null )
					{
						foreach( SubMesh subMesh in mesh.SubMeshes )
						{
							SubMeshItem subMeshItem = new SubMeshItem();
							subMeshItem.subMesh = subMesh;
							subMeshItems.Add( subMeshItem );
						}
					}
					meshItems.Add( subMeshItems );
				}

				//create buffer items
				foreach( List<SubMeshItem> subMeshItems in meshItems )
				{
					foreach( SubMeshItem subMeshItem in subMeshItems )
					{
						SubMesh subMesh = subMeshItem.subMesh;

						VertexData vertexData = subMesh.UseSharedVertices ? subMesh.Parent.SharedVertexData : subMesh.VertexData;
						IndexData indexData = subMesh.IndexData;
						Material material = MaterialManager.Instance.GetByName( subMesh.MaterialName );

						//find compatible buffer item
						BufferItem bufferItem = bufferItems.Find( delegate ( BufferItem i )
						{
							if( CompareVertexDeclaration( i.vertexDeclaration, vertexData.VertexDeclaration ) )
								if( i.material == material )
									return true;
							return false;
						} );

						//create buffer item
						if( bufferItem == null )
						{
							bufferItem = new BufferItem();

							//vertex declaration
							var newVertexDeclaration = HardwareBufferManager.Instance.CreateVertexDeclaration();
							// Repacks all elements into source 0 in declaration order, e.g. Float3
							// position, Float3 normal and Float2 texture coordinates land at
							// offsets 0, 12 and 24 for a 32-byte vertex.
							var offset = 0;
							foreach( var element in vertexData.VertexDeclaration.Elements )
							{
								newVertexDeclaration.AddElement( 0, offset, element.Type, element.Semantic, element.Index );
								offset += element.GetSizeInBytes();
							}
							bufferItem.vertexDeclaration = newVertexDeclaration;

							//material
							bufferItem.material = material;

							bufferItems.Add( bufferItem );
						}

						subMeshItem.bufferItem = bufferItem;
					}
				}

				//fill subMesh vertex/index data
				foreach( List<SubMeshItem> subMeshItems in meshItems )
				{
					foreach( SubMeshItem subMeshItem in subMeshItems )
					{
						SubMesh subMesh = subMeshItem.subMesh;
						VertexData vertexData = subMesh.UseSharedVertices ? subMesh.Parent.SharedVertexData : subMesh.VertexData;
						IndexData indexData = subMesh.IndexData;
						VertexDeclaration readVertexDeclaration = vertexData.VertexDeclaration;
						int newVertexSize = subMeshItem.bufferItem.vertexDeclaration.GetVertexSizeInBytes( 0 );

						// Sized with the packed stride, which may differ from the source buffers'
						// strides.
						subMeshItem.vertices = new byte[ vertexData.VertexCount * newVertexSize ];

						//vertices
						HardwareVertexBuffer curBuffer = null;
						int offset = 0;
						foreach( VertexElement element in readVertexDeclaration.Elements )
						{
							HardwareVertexBuffer vertexBuffer = vertexData.VertexBufferBinding.GetBuffer( element.Source );
							// Elements are read in declaration order and a buffer is locked only
							// when the source changes, so the previous lock is released first.
							if( vertexBuffer != curBuffer )
							{
								if( curBuffer != null )
									curBuffer.Unlock();
								curBuffer = vertexBuffer;
								curBuffer.Lock( HardwareBuffer.LockOptions.ReadOnly );
							}

							int newElementSizeInBytes = element.GetSizeInBytes();

							unsafe
							{
								byte* data = (byte*)( curBuffer.GetUnmanagedLockPointer().ToPointer() );
								byte* src = data + element.Offset;

								for( int n = 0; n < vertexData.VertexCount; n++ )
								{
									// Copies one element per vertex from the source buffer,
									// stepping by that buffer's stride, into its packed offset in
									// the destination record.
									Marshal.Copy( new IntPtr( src ), subMeshItem.vertices, n * newVertexSize + offset, newElementSizeInBytes );
									src += vertexBuffer.VertexSizeInBytes;
								}
							}

							offset += element.GetSizeInBytes();
						}
						// The bytes written per vertex must add up to the packed vertex size.
						System.Diagnostics.Trace.Assert( newVertexSize == offset, "newVertexSize == offset" );
						if( curBuffer != null )
							curBuffer.Unlock();

						//indices
						subMeshItem.indices = indexData.GetIndices();
					}
				}

				initialized = true;
			}

			/// <summary>
			/// Batch groups and their items are kept; only the geometry, mesh data and vertex
			/// declarations go, and clearing the flag lets Initialize run again.
			/// </summary>
			public void Shutdown()
			{
				//destroy and clear mesh items structures
				foreach( BatchGroup batchGroup in BatchGroups )
					batchGroup.DestroyStaticMeshObjects();
				meshItems.Clear();

				//destroy vertex declarations
				foreach( BufferItem bufferItem in bufferItems )
				{
					HardwareBufferManager.Instance.DestroyVertexDeclaration( bufferItem.vertexDeclaration );
					bufferItem.vertexDeclaration = null;
				}
				bufferItems.Clear();

				initialized = false;
			}

			public DecorativeObjectType Type
			{
				get { return type; }
			}

			Vec3i CalculateBatchGroupPosition( Vec3 position )
			{
				// Example with a factor of 0.1: x = 15 gives cell 1, and x = -5 gives -0.5,
				// truncated to 0, then moved to -1 because the coordinate is negative.
				Vec3 scaled = position * type.GetBatchCellFactor();
				Vec3i ret = new Vec3i( (int)scaled.X, (int)scaled.Y, (int)scaled.Z );
				if( position.X < 0 )
					ret.X -= 1;
				if( position.Y < 0 )
					ret.Y -= 1;
				if( position.Z < 0 )
					ret.Z -= 1;
				return ret;
			}

			BatchGroup FindOrCreateBatchGroup( Vec3 position )
			{
				Vec3i cellPosition = CalculateBatchGroupPosition( position );

				//use last accessed batch group
				if( lastAccessedBatchGroup != null && lastAccessedBatchGroupPosition == cellPosition )
					return lastAccessedBatchGroup;

				BatchGroup batchGroup;
				if( !batchGroups.TryGetValue( cellPosition, out batchGroup ) )
				{
					batchGroup = new BatchGroup( this );
					batchGroups.Add( cellPosition, batchGroup );
					allBatchGroupsBounds.Add( cellPosition );
				}

				//set last accessed batch group
				lastAccessedBatchGroupPosition = cellPosition;
				lastAccessedBatchGroup = batchGroup;
				return batchGroup;
			}

			public void AddItem( Vec3 position, ushort rotation, ushort scale, byte meshIndex )
			{
				// The group is queued for a rebuild; geometry changes only at the next
				// UpdateBatchGroups.
				BatchGroup batchGroup = FindOrCreateBatchGroup( position );
				batchGroup.Items.Add( new Item( position, rotation, scale, meshIndex ) );
				batchGroup.SetNeedUpdate();
			}

			//include !
			public void RemoveItems( Vec2 center, float radius, _GetItemsDelegate callBackMethodRemovedItems )
			{
				// Squared radius, so item distances are compared without square roots.
				float rr = radius * radius;

				// The Z range of ±100000 covers every cell height, and the rectangle is clipped to
				// the cells that exist.
				Boundsi ibounds = allBatchGroupsBounds.Intersect( new Boundsi(
					CalculateBatchGroupPosition( new Vec3( center.X - radius, center.Y - radius, -100000 ) ),
					CalculateBatchGroupPosition( new Vec3( center.X + radius, center.Y + radius, 100000 ) ) ) );

				Vec3i min = ibounds.Minimum;
				Vec3i max = ibounds.Maximum;

				for( int z = min.Z; z <= max.Z; z++ )
				{
					for( int y = min.Y; y <= max.Y; y++ )
					{
						for( int x = min.X; x <= max.X; x++ )
						{
							Vec3i pos = new Vec3i( x, y, z );
							BatchGroup batchGroup;
							if( batchGroups.TryGetValue( pos, out batchGroup ) )
							{
								List<Item> items = batchGroup.Items;
								// Walks backwards so RemoveAt does not shift items that have not
								// been checked yet.
								for( int n = items.Count - 1; n >= 0; n-- )
								{
									Item item = items[ n ];

									// Distance on X and Y only; items exactly on the circle are
									// removed too.
									float itemDistance = ( item.position.ToVec2() - center ).LengthSqr();

									if( itemDistance <= rr )
									{
										// The callback sees each item before it is removed.
										callBackMethodRemovedItems( item.position, item.rotation, item.scale, item.meshIndex );
										items.RemoveAt( n );
										batchGroup.SetNeedUpdate();
									}
								}
							}
						}
					}
				}
			}

			public void UpdateItem( Vec3 oldPosition, Vec3 position, ushort rotation, ushort scale, byte meshIndex, out ushort oldRotation, out ushort oldScale, out byte oldMeshIndex )
			{
				oldRotation = 0;
				oldScale = 0;
				oldMeshIndex = 0;

				// Items are found by exact position equality, and only the first match is used.
				BatchGroup oldBatchGroup = FindOrCreateBatchGroup( oldPosition );
				BatchGroup batchGroup = FindOrCreateBatchGroup( position );

				// When the cell changes, the item moves to the new group's list; otherwise it is
				// replaced where it stands.
				if( oldBatchGroup != batchGroup )
				{
					List<Item> oldItems = oldBatchGroup.Items;
					for( int n = 0; n < oldItems.Count; n++ )
					{
						// If no item matches, the outputs stay zero; across cells the new item is
						// still added, while within one cell nothing is replaced.
						if( oldItems[ n ].position == oldPosition )
						{
							oldRotation = oldItems[ n ].rotation;
							oldScale = oldItems[ n ].scale;
							oldMeshIndex = oldItems[ n ].meshIndex;

							oldItems.RemoveAt( n );
							break;
						}
					}

					batchGroup.Items.Add( new Item( position, rotation, scale, meshIndex ) );
				}
				else
				{
					List<Item> items = oldBatchGroup.Items;
					for( int n = 0; n < items.Count; n++ )
					{
						if( items[ n ].position == oldPosition )
						{
							oldRotation = items[ n ].rotation;
							oldScale = items[ n ].scale;
							oldMeshIndex = items[ n ].meshIndex;

							items[ n ] = new Item( position, rotation, scale, meshIndex );
							break;
						}
					}
				}

				// Both groups are queued; when they are the same group the second call returns at
				// once because the flag is already set.
				oldBatchGroup.SetNeedUpdate();
				batchGroup.SetNeedUpdate();
			}

			public void RemoveItem( Vec3 position )
			{
				// Only the first item at exactly this position is removed; a missing position
				// leaves the group unchanged and not queued.
				BatchGroup batchGroup = FindOrCreateBatchGroup( position );

				List<Item> items = batchGroup.Items;
				int index;
				for( index = 0; index < items.Count; index++ )
					if( items[ index ].position == position )
						break;
				if( index == items.Count )
					return;

				items.RemoveAt( index );
				batchGroup.SetNeedUpdate();
			}

			public IEnumerable<BatchGroup> BatchGroups
			{
				get { return batchGroups.Values; }
			}

			public void GetItems( Bounds bounds, _GetItemsDelegate callBackMethod )
			{
				// Without any cells there is nothing to report, and the cleared bounds would give
				// no range to scan.
				if( allBatchGroupsBounds.IsCleared() )
					return;

				// Cleared bounds mean every item of the type is reported, which is how OnSave
				// collects all items.
				bool boundsCleared = bounds.IsCleared();

				Vec3i bgMin;
				Vec3i bgMax;

				if( !boundsCleared )
				{
					// The cell range is clipped to existing cells, and each item is still tested
					// against the exact bounds.
					Boundsi ibounds = allBatchGroupsBounds.Intersect( new Boundsi(
						CalculateBatchGroupPosition( bounds.Minimum ),
						CalculateBatchGroupPosition( bounds.Maximum ) ) );

					bgMin = ibounds.Minimum;
					bgMax = ibounds.Maximum;
				}
				else
				{
					bgMin = allBatchGroupsBounds.Minimum;
					bgMax = allBatchGroupsBounds.Maximum;
				}

				for( int z = bgMin.Z; z <= bgMax.Z; z++ )
				{
					for( int y = bgMin.Y; y <= bgMax.Y; y++ )
					{
						for( int x = bgMin.X; x <= bgMax.X; x++ )
						{
							Vec3i pos = new Vec3i( x, y, z );
							BatchGroup batchGroup;
							if( batchGroups.TryGetValue( pos, out batchGroup ) )
							{
								foreach( Item item in batchGroup.Items )
								{
									if( boundsCleared || bounds.IsContainsPoint( item.position ) )
										callBackMethod( item.position, item.rotation, item.scale, item.meshIndex );
								}
							}
						}
					}
				}
			}

			public int GetItemCount()
			{
				// Adds up the item lists of every existing cell inside the overall cell bounds.
				int count = 0;
				Vec3i min = allBatchGroupsBounds.Minimum;
				Vec3i max = allBatchGroupsBounds.Maximum;

				for( int z = min.Z; z <= max.Z; z++ )
				{
					for( int y = min.Y; y <= max.Y; y++ )
					{
						for( int x = min.X; x <= max.X; x++ )
						{
							Vec3i pos = new Vec3i( x, y, z );
							BatchGroup batchGroup;
							if( batchGroups.TryGetValue( pos, out batchGroup ) )
								count += batchGroup.Items.Count;
						}
					}
				}

				return count;
			}

			bool CompareVertexDeclaration( VertexDeclaration declaration1, VertexDeclaration declaration2 )
			{
				// Offsets and sources are not compared, since the BufferItem layout is repacked
				// anyway.
				VertexElement[] elements1 = declaration1.Elements;
				VertexElement[] elements2 = declaration2.Elements;
				if( elements1.Length != elements2.Length )
					return false;
				for( int n = 0; n < elements1.Length; n++ )
				{
					VertexElement e1 = elements1[ n ];
					VertexElement e2 = elements2[ n ];
					if( e1.Type != e2.Type || e1.Semantic != e2.Semantic || e1.Index != e2.Index )
						return false;
				}
				return true;
			}
		}

		///////////////////////////////////////////////

		[TypeField]
		DecorativeObjectManagerType type = null;

		/// <summary>
		/// One entry per type that has been touched by loading or editing; entries are created on
		/// demand by GetTypeItem.
		/// </summary>
		Dictionary<DecorativeObjectType, TypeItem> typeItems = new Dictionary<DecorativeObjectType, TypeItem>();

		//additional structures
		DecorativeObjectType lastAccessedTypeItemType;
		/// <summary>
		/// Cache for GetTypeItem, paired with lastAccessedTypeItemType.
		/// </summary>
		TypeItem lastAccessedTypeItem;

		/// <summary>
		/// Frame time of the last cached-state check; OnRender compares against it to check roughly
		/// once a second.
		/// </summary>
		float checkTime;

		//fields for avoid memory recreation
		static IntPtr newVerticesSpace;
		/// <summary>
		/// The scratch buffers and their sizes are static, shared by all batch builds and freed in
		/// OnDestroy.
		/// </summary>
		static int newVerticesSpaceNeedSize;
		static IntPtr newIndicesSpace;
		static int newIndicesSpaceNeedSize;

		/// <summary>
		/// Groups waiting for a rebuild; SetNeedUpdate adds to it and UpdateBatchGroups drains it.
		/// </summary>
		List<BatchGroup> batchGroupsToUpdate = new List<BatchGroup>( 128 );
		/// <summary>
		/// Built static mesh objects of distance-destroyed types, in build order; CheckCachedStates
		/// walks it to release distant ones.
		/// </summary>
		List<BatchGroup.StaticMeshObjectItem> initializedStaticMeshObjects = new List<BatchGroup.StaticMeshObjectItem>( 64 );

		//need for visibility checking
		List<Camera> cachedList = new List<Camera>();

		///////////////////////////////////////////////

		public DecorativeObjectManager()
		{
			// The latest constructed manager becomes the instance.
			instance = this;
		}

		public DecorativeObjectManagerType Type
		{
			get { return type; }
		}

		public static DecorativeObjectManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Reads one binary file per child of the typeItems block and adds each stored item through
		/// AddItem, which queues its batch group for a rebuild.
		/// </summary>
		protected override unsafe bool OnLoad( TextBlock block )
		{
			if( !base.OnLoad( block ) )
				return false;

			LongOperationCallbackManager.CallCallback( "DecorativeObjectManager: OnLoad" );

			string dataPath = Path.Combine( Map.Instance.GetVirtualFileDirectory(), "DecorativeObjectManager" );

			// Blocks without the attribute are read as version 1.
			int itemDataVersion = 1;
			if( block.IsAttributeExist( "itemDataVersion" ) )
				itemDataVersion = int.Parse( block.GetAttribute( "itemDataVersion" ) );

			TextBlock typeItemsBlock = block.FindChild( "typeItems" );
			if( typeItemsBlock != null )
			{
				for( int n = 0; n < typeItemsBlock.Children.Count; n++ )
				{
					var item = typeItemsBlock.Children[ n ];

					string typeName = item.GetAttribute( "type" );

					DecorativeObjectType type = EntityTypes.Instance.GetByName( typeName ) as DecorativeObjectType;
					if( type == null )
					{
						Log.Error( "{0}: Entity type not exists \"{1}\".", GetType().Name, typeName );
						return false;
					}

					LongOperationCallbackManager.CallCallback( "DecorativeObjectManager: OnLoad: Load type item: " + typeName );

					//get item
					TypeItem typeItem = GetTypeItem( type );

					// Version 2 records are a Vec3 and two ushorts and a byte, 17 bytes; version 1
					// has no scale and takes 15.
					int itemSize = 17;
					if( itemDataVersion == 1 )
						itemSize = 15;

					int itemCount = int.Parse( item.GetAttribute( "itemCount" ) );

					// Holds 2048 records at a time, so large files are read in chunks.
					byte[] buffer = new byte[ itemSize * 2048 ];

					//read from binary
					string dataFileName = Path.Combine( dataPath, string.Format( "Item{0}.data", n ) );
					// The n-th child reads Item{n}.data, matching the order OnSave writes files
					// in.
					try
					{
						using( Stream stream = VirtualFile.Open( dataFileName ) )
						{
							// The length must equal exactly itemCount records, otherwise loading
							// stops with an error.
							if( stream.Length != itemCount * itemSize )
							{
								Log.Error( "DecorativeObjectManager: The data file \"{0}\" is broken.", dataFileName );
								return false;
							}

							int itemsLeft = itemCount;
							while( itemsLeft > 0 )
							{
								// Example: 5000 items are read as 2048, 2048 and then 904.
								int itemReadCount = Math.Min( itemsLeft, buffer.Length / itemSize );
								int readLength = stream.Read( buffer, 0, itemReadCount * itemSize );

								if( readLength != itemReadCount * itemSize )
								{
									Log.Error( "DecorativeObjectManager: Read data from file \"{0}\" failed.", dataFileName );
									return false;
								}

								fixed( byte* pBuffer = buffer )
								{
									byte* pointer = pBuffer;
									for( int n2 = 0; n2 < itemReadCount; n2++ )
									{
										Vec3 position = *(Vec3*)pointer;
										pointer += sizeof( Vec3 );

										ushort rotation = *(ushort*)pointer;
										pointer += 2;

										ushort scale;
										// Version 1 data has no stored scale, so each item gets a
										// random one.
										if( itemDataVersion >= 2 )
										{
											scale = *(ushort*)pointer;
											pointer += 2;
										}
										else
											scale = (ushort)World.Instance.Random.Next( 65536 );

										byte meshIndex = *pointer;
										pointer += 1;

										typeItem.AddItem( position, rotation, scale, meshIndex );
									}
								}

								itemsLeft -= itemReadCount;
							}
						}
					}
					catch( Exception e )
					{
						Log.Error( "DecorativeObjectManager: Read data from file \"{0}\" failed ({1}).", dataFileName, e.Message );
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Writes each non-empty type's items to a numbered binary file and records the type name
		/// and count in the text block; Scene serialization skips all of it.
		/// </summary>
		protected override void OnSave( TextBlock block )
		{
			base.OnSave( block );

			if( EntitySystemWorld.Instance.SerializationMode == SerializationModes.Scene )
			{
				Log.Warning( "Scene export: DecorativeObjectManager is not supported." );
				return;
			}

			string sourceDataPath = VirtualFileSystem.GetRealPathByVirtual( Map.Instance.GetVirtualFileDirectory() );
			string dataPath = Path.Combine( sourceDataPath, "DecorativeObjectManager" );

			//delete old items
			if( Directory.Exists( dataPath ) )
			{
				// Old data files are removed first, so files from types that are now empty do not
				// remain; a failed delete stops the save.
				string[] files = Directory.GetFiles( dataPath, "*.data" );
				foreach( string file in files )
				{
					try
					{
						File.Delete( file );
					}
					catch( Exception e )
					{
						Log.Error( "DecorativeObjectManager: Delete file \"{0}\" failed ({1}).", file, e.Message );
						return;
					}
				}
			}

			//create directory
			try
			{
				Directory.CreateDirectory( dataPath );
			}
			catch( Exception e )
			{
				Log.Error( "DecorativeObjectManager: Create data directory failed ({0}).", e.Message );
				return;
			}

			// Files written here are always in the 17-byte version 2 layout.
			block.SetAttribute( "itemDataVersion", 2.ToString() );

			TextBlock typeItemsBlock = block.AddChild( "typeItems" );
			{
				// Counts only types that produce a file, so the file numbers match the child order
				// OnLoad reads.
				int index = 0;
				foreach( TypeItem typeItem in typeItems.Values )
				{
					WriteTypeItem itemToWrite = new WriteTypeItem();

					// Empty types get neither a child block nor a file.
					int itemCount = typeItem.GetItemCount();

					if( itemCount != 0 )
					{
						TextBlock item = typeItemsBlock.AddChild( "item" );
						item.SetAttribute( "type", typeItem.Type.Name );

						string dataFileName = Path.Combine( dataPath, string.Format( "Item{0}.data", index ) );

						itemToWrite.itemSize = 17;
						itemToWrite.bufferItemCount = 2048;
						itemToWrite.buffer = new byte[ itemToWrite.itemSize * itemToWrite.bufferItemCount ];

						try
						{
							FileWriter writer = new FileWriter();

							//binary
							writer.stream = new FileStream( dataFileName, FileMode.Create );
							try
							{
								WriteTypeItemClass writeTypeItemClass = new WriteTypeItemClass();
								writeTypeItemClass.writer = writer;
								writeTypeItemClass.itemToWrite = itemToWrite;
								writeTypeItemClass.itemsInBuffer = 0;
								// Cleared bounds pass every item of the type to
								// WriteTypeItemMethod.
								typeItem.GetItems( Bounds.Cleared, writeTypeItemClass.WriteTypeItemMethod );

								// Writes the records still held in the buffer after the last
								// callback.
								if( writeTypeItemClass.itemsInBuffer != 0 )
								{
									writer.stream.Write( itemToWrite.buffer, 0, writeTypeItemClass.itemsInBuffer * itemToWrite.itemSize );
									writeTypeItemClass.itemsInBuffer = 0;
								}
							}
							finally
							{
								if( writer.stream != null )
									writer.stream.Dispose();
							}

						}
						catch( Exception e )
						{
							Log.Error( "DecorativeObjectManager: Save data failed ({0}).", e.Message );
							return;
						}

						// Set only after the file was written without an exception.
						item.SetAttribute( "itemCount", itemCount.ToString() );

						index++;
					}
				}
			}
		}

		/// <summary>
		/// In the editor, every type is initialized and all its groups queued, then the queue is
		/// rebuilt at once.
		/// </summary>
		protected override void OnPostCreate( bool loaded )
		{
			//set instance if not set
			if( instance == null )
				instance = this;

			base.OnPostCreate( loaded );

			//prepare in editor
			if( instance == this && EntitySystemWorld.Instance.IsEditor() )
			{
				foreach( TypeItem typeItem in typeItems.Values )
				{
					typeItem.Initialize();
					foreach( var batchGroup in typeItem.BatchGroups )
						batchGroup.SetNeedUpdate();
				}
			}

			// Runs outside the editor too, building any groups queued during loading.
			UpdateBatchGroups();
		}

		protected override void OnDestroy()
		{
			// The static scratch buffers are freed here and reset so a later build allocates them
			// again.
			if( newVerticesSpace != IntPtr.Zero )
			{
				NativeUtils.Free( newVerticesSpace );
				newVerticesSpace = IntPtr.Zero;
				newVerticesSpaceNeedSize = 0;
			}
			if( newIndicesSpace != IntPtr.Zero )
			{
				NativeUtils.Free( newIndicesSpace );
				newIndicesSpace = IntPtr.Zero;
				newIndicesSpaceNeedSize = 0;
			}

			//shutdown
			if( instance == this )
			{
				// Only the active instance releases the type data.
				foreach( TypeItem typeItem in typeItems.Values )
					typeItem.Shutdown();
			}

			base.OnDestroy();

			if( instance == this )
				instance = null;
		}

		/// <summary>
		/// Rebuilds queued groups, then keeps a list of the non-shadow cameras seen recently and
		/// passes it to CheckCachedStates about once a second.
		/// </summary>
		protected override void OnRender( Camera camera )
		{
			base.OnRender( camera );

			UpdateBatchGroups();

			//remove disposed object from caches
			{
				// Disposed cameras are dropped before the list is used for distance checks.
				for( int n = cachedList.Count - 1; n >= 0; n-- )
				{
					if( cachedList[ n ]._IsDisposed() )
						cachedList.RemoveAt( n );
				}
			}

			//add camera to the cache list
			if( !cachedList.Contains( camera ) )
			{
				if( camera.Purpose != Camera.Purposes.ShadowMap )
					cachedList.Add( camera );
			}

			//check cached states
			{
				float time = RendererWorld.Instance.FrameRenderTime;

				// If the frame time goes backwards, the check time is reset to it.
				if( time < checkTime )
					checkTime = time;

				if( time - checkTime > 1.0f )
				{
					// The next check is set back by up to 0.2 seconds at random, so checks do not
					// land at a fixed interval.
					checkTime = time - World.Instance.Random.NextFloat() * 0.2f;

					CheckCachedStates();

					// The list restarts each period, so only cameras rendered since the last check
					// count.
					cachedList.Clear();
				}
			}
		}

		/// <summary>
		/// For each distance-destroyed type, releases every built object that none of the recently
		/// seen cameras is near; those near a camera keep their geometry.
		/// </summary>
		void CheckCachedStates()
		{
			foreach( TypeItem typeItem in typeItems.Values )
			{
				bool destroyOnDistance = typeItem.Type.DestroyBatchOnDistance;
				if( destroyOnDistance )
				{
					float distance = typeItem.Type.VisibilityDistance;
					// The release threshold is 1.2 times the squared visibility distance, e.g. 100
					// gives 12000 against the 10000 the render cull uses.
					float distanceSqr = distance * distance * 1.2f;

					for( int n = 0; n < initializedStaticMeshObjects.Count; n++ )
					{
						BatchGroup.StaticMeshObjectItem item = initializedStaticMeshObjects[ n ];
						if( item.batchGroup.typeItem != typeItem )
							continue;

						bool destroyItem = false;
						foreach( var camera in cachedList )
						{
							float quad = GetDistanceQuadToBounds( item.staticMeshObject.Bounds, camera.Position );

							if( quad < distanceSqr )
							{
								destroyItem = true;
								break;
							}
						}

						// ClearStaticMeshObject removes the entry from
						// initializedStaticMeshObjects, so the index steps back to visit the item
						// that moved into this slot.
						if( !destroyItem )
						{
							item.batchGroup.ClearStaticMeshObject( item );
							n--;
						}
					}
				}
			}
		}

		/// <summary>
		/// Squared distance from a point to a box, summed over the axes where the point lies
		/// outside; inside gives 0. Example: box 0..10 on each axis and point (13, 4, -2) give 9 +
		/// 0 + 4 = 13.
		/// </summary>
		static float GetDistanceQuadToBounds( Bounds bounds, Vec3 position )
		{
			float result = 0;

			float delta;

			if( position.X < bounds.Minimum.X )
			{
				delta = bounds.Minimum.X - position.X;
				result += delta * delta;
			}
			else
				if( position.X > bounds.Maximum.X )
				{
					delta = position.X - bounds.Maximum.X;
					result += delta * delta;
				}

			if( position.Y < bounds.Minimum.Y )
			{
				delta = bounds.Minimum.Y - position.Y;
				result += delta * delta;
			}
			else
				if( position.Y > bounds.Maximum.Y )
				{
					delta = position.Y - bounds.Maximum.Y;
					result += delta * delta;
				}

			if( position.Z < bounds.Minimum.Z )
			{
				delta = bounds.Minimum.Z - position.Z;
				result += delta * delta;
			}
			else
				if( position.Z > bounds.Maximum.Z )
				{
					delta = position.Z - bounds.Maximum.Z;
					result += delta * delta;
				}

			return result;
		}

		/// <summary>
		/// Returns the cached entry for the type, creating and initializing it on first use.
		/// </summary>
		TypeItem GetTypeItem( DecorativeObjectType type )
		{
			//use last accessed type item
			if( lastAccessedTypeItemType == type )
				return lastAccessedTypeItem;

			TypeItem typeItem;
			if( !typeItems.TryGetValue( type, out typeItem ) )
			{
				typeItem = new TypeItem( type );
				typeItem.Initialize();
				typeItems.Add( type, typeItem );
			}

			lastAccessedTypeItemType = type;
			lastAccessedTypeItem = typeItem;

			return typeItem;
		}

		/// <summary>
		/// Adds one item and queues its batch group; the geometry changes at the next
		/// UpdateBatchGroups.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _AddItem( DecorativeObjectType type, Vec3 position, ushort rotation, ushort scale, byte meshIndex )
		{
			TypeItem typeItem = GetTypeItem( type );
			typeItem.AddItem( position, rotation, scale, meshIndex );
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _RemoveItem( DecorativeObjectType type, Vec3 position )
		{
			TypeItem typeItem = GetTypeItem( type );
			typeItem.RemoveItem( position );
		}

		/// <summary>
		/// Removes every item within radius of center on X and Y, calling the callback for each
		/// before it is removed.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _RemoveItems( DecorativeObjectType type, Vec2 center, float radius, _GetItemsDelegate callBackMethodRemovedItems )
		{
			TypeItem typeItem = GetTypeItem( type );
			typeItem.RemoveItems( center, radius, callBackMethodRemovedItems );
		}

		/// <summary>
		/// Moves or changes the first item found at oldPosition and returns its previous rotation,
		/// scale and mesh index.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _UpdateItem( DecorativeObjectType type, Vec3 oldPosition, Vec3 position, ushort rotation,
			ushort scale, byte meshIndex, out ushort oldRotation, out ushort oldScale, out byte oldMeshIndex )
		{
			TypeItem typeItem = GetTypeItem( type );
			typeItem.UpdateItem( oldPosition, position, rotation, scale, meshIndex, out oldRotation, out oldScale, out oldMeshIndex );
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public int _GetItemCount( DecorativeObjectType type )
		{
			TypeItem typeItem = GetTypeItem( type );
			return typeItem.GetItemCount();
		}

		/// <summary>
		/// Rebuilds every queued group and empties the queue.
		/// </summary>
		void UpdateBatchGroups()
		{
			// While the device is lost the queue is kept, so the groups are rebuilt on a later
			// call.
			if( RenderSystem.Instance.IsDeviceLost() )
				return;

			foreach( BatchGroup batchGroup in batchGroupsToUpdate )
			{
				batchGroup.CreateStaticMeshObjects();
			}
			batchGroupsToUpdate.Clear();
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _GetItems( DecorativeObjectType type, Bounds bounds, _GetItemsDelegate callBackMethod )
		{
			TypeItem typeItem = GetTypeItem( type );
			typeItem.GetItems( bounds, callBackMethod );
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public List<DecorativeObjectType> _GetUsingTypes()
		{
			// Lists every type that has an entry, including types whose items are all removed.
			List<DecorativeObjectType> ret = new List<DecorativeObjectType>( typeItems.Count );

			foreach( TypeItem item in typeItems.Values )
				ret.Add( item.Type );

			return ret;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public delegate void _ItemsChangeDelegate( DecorativeObjectType type );

		/// <summary>
		/// Raised with the type whenever one of its groups is newly queued for a rebuild.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public event _ItemsChangeDelegate _ItemsChange;

		//

		[DefaultValue( true )]
		public bool Visible
		{
			// Read by every batch's render callback; false keeps all decorative objects out of the
			// render queue.
			get { return visible; }
			set
			{
				if( visible == value )
					return;
				visible = value;
			}
		}
		[FieldSerialize( "visible" )]
		bool visible = true;

		/// <summary>
		/// Materials not found as high-level materials are skipped.
		/// </summary>
		static void PreloadMaterial( string materialName )
		{
			HighLevelMaterial material = HighLevelMaterialManager.Instance.GetMaterialByName( materialName );
			if( material != null )
				material.PreloadResources();
		}

		/// <summary>
		/// Loads every mesh of each used type and preloads the materials of its sub-meshes.
		/// </summary>
		protected override void OnPreloadResources()
		{
			base.OnPreloadResources();

			foreach( TypeItem typeItem in typeItems.Values )
			{
				foreach( DecorativeObjectType.Item item in typeItem.Type.Items )
				{
					Mesh mesh = MeshManager.Instance.Load( item.MeshName );
					if( mesh != null )
					{
						foreach( SubMesh subMesh in mesh.SubMeshes )
							PreloadMaterial( subMesh.MaterialName );
					}
				}
			}
		}
	}
}
