// Stand-in for the engine's FieldSerialize attribute (Engine.EntitySystem): marks a field that
// maps and types store, under the given name or the field's own.
using System;

namespace Engine.EntitySystem
{
	[AttributeUsage( AttributeTargets.Field )]
	public class FieldSerializeAttribute : Attribute
	{
		public FieldSerializeAttribute()
		{
		}

		public FieldSerializeAttribute( string propertyName )
		{
		}
	}
}
