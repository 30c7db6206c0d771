using System.Collections.Generic;
using System.ComponentModel;
using Engine.EntitySystem;
using Engine.MathEx;

namespace Engine.MapSystem
{
	public class DecorativeObjectType : EntityType
	{
		/// <summary>
		/// One mesh variant; an item's mesh index selects it.
		/// </summary>
		public class Item
		{
			[FieldSerialize( "meshName" )]
			string meshName = "";

			public string MeshName
			{
				get { return meshName; }
				set { meshName = value; }
			}
		}

		[FieldSerialize( "items" )]
		List<Item> items = new List<Item>();

		[FieldSerialize( "castShadows" )]
		bool castShadows;

		[FieldSerialize( "destroyBatchOnDistance" )]
		bool destroyBatchOnDistance;

		[FieldSerialize( "storeObjectsPositionsInVertices" )]
		bool storeObjectsPositionsInVertices;

		[FieldSerialize( "scaleRange" )]
		Range scaleRange = new Range( 1, 1 );

		/// <summary>
		/// Zero means the batches are drawn at any distance.
		/// </summary>
		[FieldSerialize( "visibilityDistance" )]
		float visibilityDistance;

		/// <summary>
		/// Edge length of the square cells the items are batched in.
		/// </summary>
		[FieldSerialize( "batchCellSize" )]
		float batchCellSize = 10;

		////////////////////////////////////////////////

		public List<Item> Items
		{
			get { return items; }
		}

		[DefaultValue( false )]
		public bool CastShadows
		{
			get { return castShadows; }
			set { castShadows = value; }
		}

		[DefaultValue( false )]
		public bool DestroyBatchOnDistance
		{
			get { return destroyBatchOnDistance; }
			set { destroyBatchOnDistance = value; }
		}

		[DefaultValue( false )]
		public bool StoreObjectsPositionsInVertices
		{
			get { return storeObjectsPositionsInVertices; }
			set { storeObjectsPositionsInVertices = value; }
		}

		public Range ScaleRange
		{
			get { return scaleRange; }
			set { scaleRange = value; }
		}

		[DefaultValue( 0.0f )]
		public float VisibilityDistance
		{
			get { return visibilityDistance; }
			set { visibilityDistance = value; }
		}

		/// <summary>
		/// The factor that turns a world position into a batch cell: one over the cell size.
		/// </summary>
		public float GetBatchCellFactor()
		{
			return 1.0f / batchCellSize;
		}
	}
}
