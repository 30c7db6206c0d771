// Stand-in for the engine's meshes (namespace Engine.Renderer): the mesh files are art and are not
// here, so MeshManager.Load gives a blank placeholder for any name: one unit box sub-mesh (24
// vertices of position and normal, 36 indices) whose material is named after the mesh.
using System;
using System.Collections.Generic;
using Engine.MathEx;

namespace Engine.Renderer
{
	public class SubMesh
	{
		Mesh parent;
		VertexData vertexData;
		IndexData indexData;
		string materialName;

		internal SubMesh( Mesh parent, VertexData vertexData, IndexData indexData, string materialName )
		{
			this.parent = parent;
			this.vertexData = vertexData;
			this.indexData = indexData;
			this.materialName = materialName;
		}

		public Mesh Parent
		{
			get { return parent; }
		}

		public bool UseSharedVertices
		{
			get { return vertexData == null; }
		}

		public VertexData VertexData
		{
			get { return vertexData; }
		}

		public IndexData IndexData
		{
			get { return indexData; }
		}

		public string MaterialName
		{
			get { return materialName; }
		}
	}

	public class Mesh
	{
		List<SubMesh> subMeshes = new List<SubMesh>();
		Bounds bounds = new Bounds( new Vec3( -.5f, -.5f, -.5f ), new Vec3( .5f, .5f, .5f ) );

		internal unsafe Mesh( string name )
		{
			VertexData vertexData = new VertexData();
			vertexData.VertexDeclaration.AddElement( 0, 0, VertexElementType.Float3, VertexElementSemantic.Position, 0 );
			vertexData.VertexDeclaration.AddElement( 0, 12, VertexElementType.Float3, VertexElementSemantic.Normal, 0 );
			HardwareVertexBuffer vertexBuffer = HardwareBufferManager.Instance.CreateVertexBuffer( 24, 24, HardwareBuffer.Usage.StaticWriteOnly );
			vertexData.VertexBufferBinding.SetBinding( 0, vertexBuffer, true );
			vertexData.VertexCount = 24;

			int[] indices = new int[ 36 ];
			Vec3* vertex = (Vec3*)vertexBuffer.Lock( HardwareBuffer.LockOptions.Normal );
			for( int face = 0; face < 6; face++ )
			{
				//a face for each axis and side: the normal, and two axes across the face
				float[] normal = new float[ 3 ];
				int axis = face / 2;
				normal[ axis ] = face % 2 == 0 ? 1 : -1;
				for( int corner = 0; corner < 4; corner++ )
				{
					float[] position = new float[ 3 ];
					position[ axis ] = normal[ axis ] * .5f;
					position[ ( axis + 1 ) % 3 ] = corner / 2 == 0 ? -.5f : .5f;
					position[ ( axis + 2 ) % 3 ] = corner % 2 == 0 ? -.5f : .5f;
					*vertex++ = new Vec3( position[ 0 ], position[ 1 ], position[ 2 ] );
					*vertex++ = new Vec3( normal[ 0 ], normal[ 1 ], normal[ 2 ] );
				}
				int[] quad = { 0, 1, 3, 0, 3, 2 };
				for( int n = 0; n < 6; n++ )
					indices[ face * 6 + n ] = face * 4 + quad[ n ];
			}
			vertexBuffer.Unlock();

			IndexData indexData;
			fixed( int* pointer = indices )
				indexData = IndexData.CreateFromArray( pointer, indices.Length, false );

			subMeshes.Add( new SubMesh( this, vertexData, indexData, name + " material" ) );
		}

		public IList<SubMesh> SubMeshes
		{
			get { return subMeshes; }
		}

		/// <summary>
		/// Never set: the placeholder's sub-mesh has its own vertices.
		/// </summary>
		public VertexData SharedVertexData
		{
			get { return null; }
		}

		public Bounds Bounds
		{
			get { return bounds; }
		}
	}

	public class MeshManager
	{
		static MeshManager instance = new MeshManager();

		Dictionary<string, Mesh> meshes = new Dictionary<string, Mesh>();

		public static MeshManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// The placeholder mesh of that name, made the first time; null for an empty name.
		/// </summary>
		public Mesh Load( string name )
		{
			if( string.IsNullOrEmpty( name ) )
				return null;
			Mesh mesh;
			if( !meshes.TryGetValue( name, out mesh ) )
			{
				mesh = new Mesh( name );
				meshes.Add( name, mesh );
			}
			return mesh;
		}
	}
}
