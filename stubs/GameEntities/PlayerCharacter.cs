// Stand-in for the SDK library GameEntities: PlayerCharacter, the player's character with its list of
// weapon types and the one weapon it holds. The held weapon is an entity of its type (with the type's
// attached objects) carried by the character as an attached map object.
using System.Collections.Generic;
using Engine.EntitySystem;
using Engine.MapSystem;

namespace GameEntities
{
	public class PlayerCharacterType : CharacterType
	{
	}

	public class PlayerCharacter : Character
	{
		PlayerCharacterType _type = null;
		List<WeaponType> weapons = new List<WeaponType>();
		int activeWeaponIndex = -1;
		Weapon activeWeapon;
		MapObjectAttachedMapObject activeWeaponAttachedObject;

		public new PlayerCharacterType Type
		{
			get { return _type; }
		}

		/// <summary>
		/// Appends the weapon type; false (and nothing changes) when the character has it already.
		/// </summary>
		public bool TakeWeapon( WeaponType type )
		{
			if( weapons.Contains( type ) )
				return false;
			weapons.Add( type );
			return true;
		}

		/// <summary>
		/// -1 when the character does not have the weapon type.
		/// </summary>
		public int GetWeaponIndex( WeaponType type )
		{
			return weapons.IndexOf( type );
		}

		/// <summary>
		/// The weapon held; null when none.
		/// </summary>
		public Weapon ActiveWeapon
		{
			get { return activeWeapon; }
		}

		/// <summary>
		/// Holds the weapon of that index (-1 for none): the weapon held before is deleted and a new
		/// weapon entity of the type is made and post-created at the character. The index held already
		/// keeps its weapon. False for an index out of the list.
		/// </summary>
		public bool SetActiveWeapon( int index )
		{
			if( index < -1 || index >= weapons.Count )
				return false;
			if( index == activeWeaponIndex && ( activeWeapon == null || !activeWeapon.deleted ) )
				return true;
			if( activeWeapon != null )
			{
				Detach( activeWeaponAttachedObject );
				activeWeapon.SetDeleted();
				activeWeapon = null;
				activeWeaponAttachedObject = null;
			}
			activeWeaponIndex = index;
			if( index == -1 )
				return true;
			Weapon weapon = (Weapon)Entities.Instance.Create( weapons[ index ], Parent );
			weapon.owner = this;
			activeWeaponAttachedObject = new MapObjectAttachedMapObject();
			activeWeaponAttachedObject.MapObject = weapon;
			Attach( activeWeaponAttachedObject );
			weapon.PostCreate();
			activeWeapon = weapon;
			return true;
		}
	}
}
