// Stand-in for the engine's mesh object (namespace Engine.Renderer): a mesh placed in the scene, with
// one sub-object per sub-mesh whose material can be changed. Nothing is drawn; the materials are
// names a run can read.
namespace Engine.Renderer
{
	public class MeshObject
	{
		SubObject[] subObjects;

		public class SubObject
		{
			internal SubObject( string materialName )
			{
				MaterialName = materialName;
			}

			public string MaterialName { get; set; }
		}

		internal MeshObject( Mesh mesh )
		{
			subObjects = new SubObject[ mesh.SubMeshes.Count ];
			for( int n = 0; n < subObjects.Length; n++ )
				subObjects[ n ] = new SubObject( mesh.SubMeshes[ n ].MaterialName );
		}

		public SubObject[] SubObjects
		{
			get { return subObjects; }
		}
	}
}
