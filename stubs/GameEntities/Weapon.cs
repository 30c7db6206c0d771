// Stand-in for the SDK library GameEntities: weapons. A weapon is held by a unit (see
// PlayerCharacter.SetActiveWeapon); a gun's shot is a ray from the weapon along the player's look
// (or the weapon's forward axis) whose first hit, when it is a Dynamic, gets the gun's damage.
using System.ComponentModel;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.PhysicsSystem;

namespace GameEntities
{
	public class WeaponType : DynamicType
	{
	}

	public class Weapon : Dynamic
	{
		WeaponType _type = null;
		internal Unit owner;

		public new WeaponType Type
		{
			get { return _type; }
		}

		/// <summary>
		/// True when the weapon fired; a plain weapon does not fire.
		/// </summary>
		public virtual bool TryFire( bool alternative )
		{
			return false;
		}
	}

	public class GunType : WeaponType
	{
		[FieldSerialize]
		float damage = 10;
		[FieldSerialize]
		float distance = 100;

		[DefaultValue( 10f )]
		public float Damage
		{
			get { return damage; }
			set { damage = value; }
		}

		/// <summary>
		/// How far a shot reaches.
		/// </summary>
		[DefaultValue( 100f )]
		public float Distance
		{
			get { return distance; }
			set { distance = value; }
		}
	}

	public class Gun : Weapon
	{
		GunType _type = null;

		public new GunType Type
		{
			get { return _type; }
		}

		/// <summary>
		/// Fires one shot: the first body on the line of fire (other than the holder's and the gun's
		/// own) stops it, and its map object gets the damage when it is a Dynamic.
		/// </summary>
		public override bool TryFire( bool alternative )
		{
			Vec3 direction;
			if( owner != null && PlayerIntellect.Instance != null && PlayerIntellect.Instance.ControlledObject == owner )
				direction = PlayerIntellect.Instance.LookDirection.GetVector();
			else
				direction = Rotation.GetForward();
			Ray ray = new Ray( Position, direction * Type.Distance );
			foreach( RayCastResult hit in PhysicsWorld.Instance.RayCastPiercing( ray, (int)ContactGroup.CastOnlyContact ) )
			{
				MapObject obj = MapObject.GetByBody( hit.Shape.Body );
				if( obj == this || ( obj != null && obj == owner ) )
					continue;
				Dynamic dynamic = obj as Dynamic;
				if( dynamic != null )
					dynamic.DoDamage( owner != null ? (MapObject)owner : this, hit.Position, hit.Shape, Type.Damage, true );
				break;
			}
			return true;
		}
	}
}
