// Stand-in for the engine's DebugGeometry (Engine.Renderer): nothing is drawn; what would be drawn
// is recorded, each primitive with the colour current when it was added.
using System.Collections.Generic;
using Engine.MathEx;

namespace Engine.Renderer
{
	public class DebugGeometry
	{
		public class Primitive
		{
			/// <summary>
			/// "Line", "Arrow" or "Triangles".
			/// </summary>
			public string Kind;
			public ColorValue Color;
			/// <summary>
			/// Two points for a line or an arrow; three a triangle for triangles.
			/// </summary>
			public Vec3[] Points;
		}

		List<Primitive> primitives = new List<Primitive>();

		public ColorValue Color { get; set; } = new ColorValue( 1, 1, 1, 1 );

		/// <summary>
		/// What was drawn; whoever draws frames clears it.
		/// </summary>
		public List<Primitive> Primitives
		{
			get { return primitives; }
		}

		void Add( string kind, Vec3[] points )
		{
			primitives.Add( new Primitive { Kind = kind, Color = Color, Points = points } );
		}

		public void AddLine( Vec3 start, Vec3 end )
		{
			Add( "Line", new Vec3[] { start, end } );
		}

		public void AddArrow( Vec3 from, Vec3 to )
		{
			Add( "Arrow", new Vec3[] { from, to } );
		}

		/// <summary>
		/// A triangle list: each three indices name the vertices of a triangle, moved by transform.
		/// </summary>
		public void AddVertexIndexBuffer( IList<Vec3> vertices, IList<int> indices, Mat4 transform, bool wireframe, bool depthTest )
		{
			Vec3[] points = new Vec3[ indices.Count ];
			for( int n = 0; n < points.Length; n++ )
				points[ n ] = transform * vertices[ indices[ n ] ];
			Add( "Triangles", points );
		}
	}
}
