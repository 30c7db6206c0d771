// Stand-in for the engine's Map (Engine.MapSystem): the current map, the parent of the map's
// entities, with events for the objects entering and leaving its scene nodes.
using System;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Engine.Renderer;

namespace Engine.MapSystem
{
	public class MapType : EntityType
	{
	}

	public class Map : Entity
	{
		static Map instance;

		bool initialCollisionBoundsFound;
		Bounds initialCollisionBounds;

		public Map()
		{
			instance = this;
		}

		public static Map Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Raised when a map object is post-created on the map and after each of its moves.
		/// </summary>
		public event Action<MapObject> AddObjectToNodesEvent;

		/// <summary>
		/// Raised before each move of a map object and when it is deleted.
		/// </summary>
		public event Action<MapObject> RemoveObjectFromNodesEvent;

		internal void RaiseAddObjectToNodes( MapObject obj )
		{
			if( AddObjectToNodesEvent != null )
				AddObjectToNodesEvent( obj );
		}

		internal void RaiseRemoveObjectFromNodes( MapObject obj )
		{
			if( RemoveObjectFromNodesEvent != null )
				RemoveObjectFromNodesEvent( obj );
		}

		/// <summary>
		/// The box round every body of the physics scene, taken at the first read; Bounds.Zero when
		/// there is none.
		/// </summary>
		public Bounds InitialCollisionBounds
		{
			get
			{
				if( !initialCollisionBoundsFound )
				{
					initialCollisionBoundsFound = true;
					Bounds bounds = Bounds.Cleared;
					foreach( Body body in PhysicsWorld.Instance.bodies )
					{
						foreach( Shape shape in body.Shapes )
							bounds.Add( shape.GetGlobalBounds() );
					}
					initialCollisionBounds = bounds.IsCleared() ? Bounds.Zero : bounds;
				}
				return initialCollisionBounds;
			}
		}

		/// <summary>
		/// The map file's virtual path.
		/// </summary>
		public string VirtualFileName { get; set; } = "";

		public string GetVirtualFileDirectory()
		{
			int index = VirtualFileName.LastIndexOfAny( new char[] { '\\', '/' } );
			return index < 0 ? "" : VirtualFileName.Substring( 0, index );
		}

		/// <summary>
		/// Draws the map for a camera: each post-created map object on it gets OnRender.
		/// </summary>
		public void Render( Camera camera )
		{
			Render( this, camera );
		}

		static void Render( Entity entity, Camera camera )
		{
			foreach( Entity child in new System.Collections.Generic.List<Entity>( entity.Children ) )
			{
				MapObject obj = child as MapObject;
				if( obj != null && obj.postCreated && !obj.deleted )
					obj.CallRender( camera );
				Render( child, camera );
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if( instance == this )
				instance = null;
		}
	}
}
