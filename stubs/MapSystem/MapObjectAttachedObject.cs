// Stand-in for the engine's attached objects (namespace Engine.MapSystem): things a map object carries
// at offsets from itself (a mesh, another map object, a particle system). Each one's global transform
// is its owner's transform times its offsets; it follows its owner when the owner or the offsets
// change.
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Engine.Renderer;

namespace Engine.MapSystem
{
	public abstract class MapObjectAttachedObject
	{
		internal MapObject owner;
		internal MapObjectTypeAttachedObject typeObject;
		Vec3 positionOffset;
		Quat rotationOffset = Quat.Identity;
		Vec3 scaleOffset = new Vec3( 1, 1, 1 );

		public string Alias { get; set; } = "";

		public bool Visible { get; set; } = true;

		public Vec3 PositionOffset
		{
			get { return positionOffset; }
			set
			{
				positionOffset = value;
				UpdateTransform();
			}
		}

		public Quat RotationOffset
		{
			get { return rotationOffset; }
			set
			{
				rotationOffset = value;
				UpdateTransform();
			}
		}

		public Vec3 ScaleOffset
		{
			get { return scaleOffset; }
			set
			{
				scaleOffset = value;
				UpdateTransform();
			}
		}

		/// <summary>
		/// The description in the owner's type that this object was made from (null for one made in
		/// code); its text carries the name from index 11.
		/// </summary>
		public virtual object TypeObject
		{
			get { return typeObject; }
		}

		/// <summary>
		/// The owner's transform times the offsets (the offsets alone while not attached).
		/// </summary>
		public void GetGlobalTransform( out Vec3 position, out Quat rotation, out Vec3 scale )
		{
			if( owner == null )
			{
				position = positionOffset;
				rotation = rotationOffset;
				scale = scaleOffset;
				return;
			}
			position = owner.Position + owner.Rotation * ( positionOffset * owner.Scale );
			rotation = owner.Rotation * rotationOffset;
			scale = owner.Scale * scaleOffset;
		}

		/// <summary>
		/// Called when the object is attached, when its owner moves and when an offset changes.
		/// </summary>
		internal virtual void UpdateTransform()
		{
		}

		internal virtual void OnDetach()
		{
		}
	}

	/// <summary>
	/// A mesh: the placeholder mesh of its name, with an optional static collision body, a box the
	/// size of the mesh at the global transform.
	/// </summary>
	public class MapObjectAttachedMesh : MapObjectAttachedObject
	{
		string meshName = "";
		Mesh mesh;
		MeshObject meshObject;
		bool collision;
		Body collisionBody;

		public string MeshName
		{
			get { return meshName; }
			set
			{
				meshName = value ?? "";
				mesh = MeshManager.Instance.Load( meshName );
				meshObject = mesh != null ? new MeshObject( mesh ) : null;
				UpdateTransform();
			}
		}

		public MeshObject MeshObject
		{
			get { return meshObject; }
		}

		/// <summary>
		/// Setting the value it has changes nothing. Turning it on makes a new collision body (with
		/// no Collision handlers); turning it off takes the body out of the world.
		/// </summary>
		public bool Collision
		{
			get { return collision; }
			set
			{
				if( collision == value )
					return;
				collision = value;
				if( collision )
					CreateCollisionBody();
				else
					DestroyCollisionBody();
			}
		}

		/// <summary>
		/// Null while Collision is off.
		/// </summary>
		public Body CollisionBody
		{
			get { return collisionBody; }
		}

		Bounds GetMeshBounds()
		{
			return mesh != null ? mesh.Bounds : Bounds.Zero;
		}

		/// <summary>
		/// The mesh's box at the global transform; Axis is the global rotation.
		/// </summary>
		public Box GetBox()
		{
			Vec3 position;
			Quat rotation;
			Vec3 scale;
			GetGlobalTransform( out position, out rotation, out scale );
			Bounds bounds = GetMeshBounds();
			Vec3 extents = bounds.GetSize() * scale * .5f;
			extents = new Vec3( System.Math.Abs( extents.X ), System.Math.Abs( extents.Y ), System.Math.Abs( extents.Z ) );
			return new Box( position + rotation * ( bounds.GetCenter() * scale ), extents, rotation.ToMat3() );
		}

		void CreateCollisionBody()
		{
			if( owner == null )
				return;
			collisionBody = PhysicsWorld.Instance.CreateBody();
			collisionBody.Static = true;
			collisionBody.CreateBoxShape();
			UpdateTransform();
		}

		void DestroyCollisionBody()
		{
			if( collisionBody == null )
				return;
			collisionBody.Dispose();
			collisionBody = null;
		}

		internal override void UpdateTransform()
		{
			if( owner != null && collision && collisionBody == null )
				CreateCollisionBody();
			if( collisionBody == null )
				return;
			Vec3 position;
			Quat rotation;
			Vec3 scale;
			GetGlobalTransform( out position, out rotation, out scale );
			Bounds bounds = GetMeshBounds();
			BoxShape shape = (BoxShape)collisionBody.Shapes[ 0 ];
			Vec3 size = bounds.GetSize() * scale;
			shape.Dimensions = new Vec3( System.Math.Abs( size.X ), System.Math.Abs( size.Y ), System.Math.Abs( size.Z ) );
			shape.Position = bounds.GetCenter() * scale;
			collisionBody.Position = position;
			collisionBody.Rotation = rotation;
		}

		internal override void OnDetach()
		{
			DestroyCollisionBody();
		}
	}

	/// <summary>
	/// Another map object carried by the owner: it is moved to the global transform whenever the
	/// owner or the offsets change.
	/// </summary>
	public class MapObjectAttachedMapObject : MapObjectAttachedObject
	{
		MapObject mapObject;

		public MapObject MapObject
		{
			get { return mapObject; }
			set
			{
				mapObject = value;
				UpdateTransform();
			}
		}

		/// <summary>
		/// The carried map object's type, whose text is "EntityType " + its name.
		/// </summary>
		public override object TypeObject
		{
			get { return mapObject != null ? ( (Entity)mapObject ).Type : base.TypeObject; }
		}

		internal override void UpdateTransform()
		{
			if( owner == null || mapObject == null || mapObject.deleted )
				return;
			Vec3 position;
			Quat rotation;
			Vec3 scale;
			GetGlobalTransform( out position, out rotation, out scale );
			mapObject.SetTransform( position, rotation, scale );
		}

		/// <summary>
		/// The carried object goes with its owner.
		/// </summary>
		internal override void OnDetach()
		{
			if( mapObject != null && owner != null && owner.deleted )
				mapObject.SetDeleted();
		}
	}

	public class MapObjectAttachedParticle : MapObjectAttachedObject
	{
		ParticleSystem particleSystem;

		public string ParticleName
		{
			get { return particleSystem != null ? particleSystem.Name : ""; }
			set { particleSystem = string.IsNullOrEmpty( value ) ? null : new ParticleSystem( value ); }
		}

		/// <summary>
		/// Null when no particle system is named.
		/// </summary>
		public ParticleSystem ParticleSystem
		{
			get { return particleSystem; }
		}
	}
}
