// Stand-in for the engine's MapObject (Engine.MapSystem): an entity placed on the map with a
// transform (and the transform of the last tick, for drawing between ticks) and an optional
// physics model whose bodies follow it, and which it follows when they are dynamic.
using System.Collections.Generic;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Engine.Renderer;

namespace Engine.MapSystem
{
	public class MapObjectType : EntityType
	{
		List<MapObjectTypeAttachedObject> attachedObjects = new List<MapObjectTypeAttachedObject>();

		/// <summary>
		/// What each entity of the type carries; Entities.Create makes them for the entity.
		/// </summary>
		public List<MapObjectTypeAttachedObject> AttachedObjects
		{
			get { return attachedObjects; }
		}
	}

	public class MapObject : Entity
	{
		MapObjectType _type = null;

		Vec3 position;
		Quat rotation = Quat.Identity;
		Vec3 scale = new Vec3( 1, 1, 1 );
		Vec3 oldPosition;
		Quat oldRotation = Quat.Identity;
		Vec3 oldScale = new Vec3( 1, 1, 1 );
		PhysicsModel physicsModel;
		bool inMapNodes;
		MapObjectAttachedObject[] attachedObjects = new MapObjectAttachedObject[ 0 ];

		public new MapObjectType Type
		{
			get { return _type; }
		}

		public Vec3 Position
		{
			get { return position; }
			set { SetTransform( value, rotation, scale ); }
		}

		public Quat Rotation
		{
			get { return rotation; }
			set { SetTransform( position, value, scale ); }
		}

		public Vec3 Scale
		{
			get { return scale; }
			set { SetTransform( position, rotation, value ); }
		}

		/// <summary>
		/// Moves the object and its bodies. An object on the map leaves the map's nodes before the
		/// move and comes back after it, so the map's remove and add events see each move.
		/// </summary>
		public void SetTransform( Vec3 position, Quat rotation, Vec3 scale )
		{
			bool wasInMapNodes = inMapNodes;
			if( wasInMapNodes )
				RemoveFromMapNodes();
			this.position = position;
			this.rotation = rotation;
			this.scale = scale;
			UpdateBodies();
			OnSetTransform();
			if( wasInMapNodes )
				AddToMapNodes();
		}

		/// <summary>
		/// Called after each transform change; attached objects follow their owner from here.
		/// </summary>
		protected virtual void OnSetTransform()
		{
			foreach( MapObjectAttachedObject obj in attachedObjects )
				obj.UpdateTransform();
		}

		public MapObjectAttachedObject[] AttachedObjects
		{
			get { return attachedObjects; }
		}

		/// <summary>
		/// The first attached object with the alias; null when there is none.
		/// </summary>
		public MapObjectAttachedObject GetAttachedObjectByAlias( string alias )
		{
			foreach( MapObjectAttachedObject obj in attachedObjects )
			{
				if( obj.Alias == alias )
					return obj;
			}
			return null;
		}

		/// <summary>
		/// The object joins the owner's attached objects and moves to its global transform.
		/// </summary>
		public void Attach( MapObjectAttachedObject obj )
		{
			if( obj.owner != null )
				obj.owner.Detach( obj );
			obj.owner = this;
			System.Array.Resize( ref attachedObjects, attachedObjects.Length + 1 );
			attachedObjects[ attachedObjects.Length - 1 ] = obj;
			obj.UpdateTransform();
		}

		public void Detach( MapObjectAttachedObject obj )
		{
			if( obj.owner != this )
				return;
			obj.OnDetach();
			obj.owner = null;
			List<MapObjectAttachedObject> list = new List<MapObjectAttachedObject>( attachedObjects );
			list.Remove( obj );
			attachedObjects = list.ToArray();
		}

		internal override void OnCreateFromType()
		{
			if( Type == null )
				return;
			foreach( MapObjectTypeAttachedObject description in Type.AttachedObjects )
				Attach( description.CreateObject( this ) );
		}

		/// <summary>
		/// The map objects that the type's attached objects carry are post-created with their owner.
		/// </summary>
		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			foreach( MapObjectAttachedObject obj in attachedObjects )
			{
				MapObjectAttachedMapObject attachedMapObject = obj as MapObjectAttachedMapObject;
				if( attachedMapObject != null && attachedMapObject.MapObject != null && !attachedMapObject.MapObject.postCreated &&
					!attachedMapObject.MapObject.deleted )
					attachedMapObject.MapObject.PostCreate();
			}
		}

		/// <summary>
		/// The map object whose physics model or attached collision mesh holds the body; null when
		/// none does.
		/// </summary>
		public static MapObject GetByBody( Body body )
		{
			foreach( Entity entity in Entities.Instance.list )
			{
				MapObject obj = entity as MapObject;
				if( obj == null || obj.deleted )
					continue;
				if( obj.physicsModel != null && System.Array.IndexOf( obj.physicsModel.Bodies, body ) >= 0 )
					return obj;
				foreach( MapObjectAttachedObject attached in obj.attachedObjects )
				{
					MapObjectAttachedMesh mesh = attached as MapObjectAttachedMesh;
					if( mesh != null && mesh.CollisionBody == body )
						return obj;
				}
			}
			return null;
		}

		/// <summary>
		/// The transform that drawing blends from; each world tick starts by setting it to the
		/// current one.
		/// </summary>
		public void SetOldTransform( Vec3 position, Quat rotation, Vec3 scale )
		{
			oldPosition = position;
			oldRotation = rotation;
			oldScale = scale;
		}

		public Vec3 GetInterpolatedPosition()
		{
			return oldPosition + ( position - oldPosition ) * EntitySystemWorld.Instance.TickInterpolation;
		}

		/// <summary>
		/// The bodies are placed at the object's position and rotation.
		/// </summary>
		public PhysicsModel PhysicsModel
		{
			get { return physicsModel; }
			set
			{
				physicsModel = value;
				UpdateBodies();
			}
		}

		void UpdateBodies()
		{
			if( physicsModel == null )
				return;
			foreach( Body body in physicsModel.Bodies )
			{
				body.Position = position;
				body.Rotation = rotation;
			}
		}

		void AddToMapNodes()
		{
			inMapNodes = true;
			Map.Instance.RaiseAddObjectToNodes( this );
		}

		void RemoveFromMapNodes()
		{
			inMapNodes = false;
			if( Map.Instance != null )
				Map.Instance.RaiseRemoveObjectFromNodes( this );
		}

		internal override void OnAfterPostCreate()
		{
			if( !inMapNodes && Map.Instance != null )
				AddToMapNodes();
		}

		internal override void OnWorldTickStart()
		{
			SetOldTransform( position, rotation, scale );
		}

		internal override void OnPhysicsStepDone()
		{
			if( physicsModel == null || physicsModel.Bodies.Length == 0 )
				return;
			Body body = physicsModel.Bodies[ 0 ];
			if( !body.Static && ( body.Position != position || body.Rotation != rotation ) )
				SetTransform( body.Position, body.Rotation, scale );
		}

		protected override void OnDestroy()
		{
			if( inMapNodes )
				RemoveFromMapNodes();
			if( physicsModel != null )
			{
				foreach( Body body in physicsModel.Bodies )
					body.Dispose();
			}
			foreach( MapObjectAttachedObject obj in attachedObjects )
				obj.OnDetach();
			base.OnDestroy();
		}

		/// <summary>
		/// Called by Map.Render for each camera that draws the map.
		/// </summary>
		protected virtual void OnRender( Camera camera )
		{
		}

		internal void CallRender( Camera camera )
		{
			OnRender( camera );
		}
	}
}
