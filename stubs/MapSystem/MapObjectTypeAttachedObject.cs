// Stand-in for the engine's attached-object descriptions (namespace Engine.MapSystem): what a map
// object type says its entities carry. The engine reads them from the type files; here they are
// added in code to MapObjectType.AttachedObjects, and Entities.Create makes each entity's own
// attached objects from them.
using Engine.EntitySystem;
using Engine.MathEx;

namespace Engine.MapSystem
{
	public abstract class MapObjectTypeAttachedObject
	{
		public string Alias { get; set; } = "";

		public bool Visible { get; set; } = true;

		public Vec3 PositionOffset { get; set; }

		public Quat RotationOffset { get; set; } = Quat.Identity;

		public Vec3 ScaleOffset { get; set; } = new Vec3( 1, 1, 1 );

		internal abstract MapObjectAttachedObject CreateObject( MapObject owner );

		internal void InitObject( MapObjectAttachedObject obj )
		{
			obj.typeObject = this;
			obj.Alias = Alias;
			obj.Visible = Visible;
			obj.PositionOffset = PositionOffset;
			obj.RotationOffset = RotationOffset;
			obj.ScaleOffset = ScaleOffset;
		}
	}

	/// <summary>
	/// A mesh; with Collision, a box collision body the size of the (unit box) placeholder mesh
	/// times the scale.
	/// </summary>
	public class MapObjectTypeAttachedMesh : MapObjectTypeAttachedObject
	{
		public string MeshName { get; set; } = "";

		public bool Collision { get; set; }

		internal override MapObjectAttachedObject CreateObject( MapObject owner )
		{
			MapObjectAttachedMesh obj = new MapObjectAttachedMesh();
			InitObject( obj );
			obj.MeshName = MeshName;
			obj.Collision = Collision;
			return obj;
		}

		/// <summary>
		/// The mesh's name starts at index 11.
		/// </summary>
		public override string ToString()
		{
			return "MeshObject " + MeshName;
		}
	}

	/// <summary>
	/// A map object of the named type, made with its owner and post-created with it.
	/// </summary>
	public class MapObjectTypeAttachedMapObject : MapObjectTypeAttachedObject
	{
		public string TypeName { get; set; } = "";

		internal override MapObjectAttachedObject CreateObject( MapObject owner )
		{
			Entity parent = Map.Instance != null ? Map.Instance : owner.Parent;
			MapObject mapObject = Entities.Instance.Create( TypeName, parent ) as MapObject;
			if( mapObject == null )
				Log.Fatal( "MapObjectTypeAttachedMapObject: The type \"{0}\" is not a map object type.", TypeName );
			MapObjectAttachedMapObject obj = new MapObjectAttachedMapObject();
			InitObject( obj );
			obj.MapObject = mapObject;
			return obj;
		}

		public override string ToString()
		{
			return "EntityType " + TypeName;
		}
	}

	public class MapObjectTypeAttachedParticle : MapObjectTypeAttachedObject
	{
		public string ParticleName { get; set; } = "";

		internal override MapObjectAttachedObject CreateObject( MapObject owner )
		{
			MapObjectAttachedParticle obj = new MapObjectAttachedParticle();
			InitObject( obj );
			obj.ParticleName = ParticleName;
			return obj;
		}

		public override string ToString()
		{
			return "Particle   " + ParticleName;
		}
	}
}
