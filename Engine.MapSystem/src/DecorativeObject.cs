/*
 * An entity kind hidden from editor browsing; constructing it logs a fatal message, and it exposes
 * its type field read-only.
 */
using Engine.EntitySystem;

namespace Engine.MapSystem
{
	[System.ComponentModel.EditorBrowsable( System.ComponentModel.EditorBrowsableState.Never )]
	public sealed class DecorativeObject : Entity
	{
		[Entity.TypeField]
		DecorativeObjectType type;

		/// <summary>
		/// Being internal, only this assembly can call it.
		/// </summary>
		internal DecorativeObject()
		{
			Log.Fatal( "DecorativeObject: Creation of entity is forbidden." );
		}

		public DecorativeObjectType Type
		{
			get { return type; }
		}
	}
}
