/*
 * Defines a map object type holding grid path-finding settings: field size, maximum motion height
 * and maximum motion slope. Each setting is serialized under its field name and exposed through a
 * plain property.
 */
using System.ComponentModel;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;

namespace Engine
{
	public class GridPathFindSystemType : MapGeneralObjectType
	{
		const float defaultFieldSize = 1;
		const float defaultMaxMotionHeight = 3.5f;
		const float defaultMaxMotionSlope = 30;

		/// <summary>
		/// Each field's DefaultValue literal repeats its constant, so change both together to keep
		/// the serialized default consistent.
		/// </summary>
		[FieldSerialize( "fieldSize" )]
		[DefaultValue( 1.0f )]
		float fieldSize = defaultFieldSize;

		[FieldSerialize( "maxMotionHeight" )]
		[DefaultValue( 3.5f )]
		float maxMotionHeight = defaultMaxMotionHeight;

		[FieldSerialize( "maxMotionSlope" )]
		[DefaultValue( typeof( Degree ), "30.0f" )]
		Degree maxMotionSlope = defaultMaxMotionSlope;

		////////////////////////////////////////////////

		public GridPathFindSystemType()
		{
			UniqueEntityInstance = true;
			AllowEmptyName = true;
		}

		[DefaultValue( defaultFieldSize )]
		public float FieldSize
		{
			get { return fieldSize; }
			set { fieldSize = value; }
		}

		[DefaultValue( defaultMaxMotionHeight )]
		public float MaxMotionHeight
		{
			get { return maxMotionHeight; }
			set { maxMotionHeight = value; }
		}

		[DefaultValue( typeof( Degree ), "30.0f" )]
		public Degree MaxMotionSlope
		{
			get { return maxMotionSlope; }
			set { maxMotionSlope = value; }
		}

	}
}
