// Stand-in for the engine's MapObject (Engine.MapSystem): an entity placed on the map with a
// transform (and the transform of the last tick, for drawing between ticks) and an optional
// physics model whose bodies follow it, and which it follows when they are dynamic.
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Engine.Renderer;

namespace Engine.MapSystem
{
	public class MapObjectType : EntityType
	{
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
