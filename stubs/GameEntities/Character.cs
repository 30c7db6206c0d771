// Stand-in for the SDK library GameEntities: Character, a unit with a dynamic box body (Radius wide,
// Height tall, centred on its position) that the physics world's ticks move with gravity and stop
// on what it lands on.
using System.ComponentModel;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.PhysicsSystem;

namespace GameEntities
{
	public class CharacterType : UnitType
	{
		[FieldSerialize]
		float height = 1.8f;
		[FieldSerialize]
		float radius = .4f;
		[FieldSerialize]
		float walkForce = 6000;

		[DefaultValue( 1.8f )]
		public float Height
		{
			get { return height; }
			set { height = value; }
		}

		[DefaultValue( .4f )]
		public float Radius
		{
			get { return radius; }
			set { radius = value; }
		}

		/// <summary>
		/// The force that moves the character when it walks; 0 stops it.
		/// </summary>
		[DefaultValue( 6000f )]
		public float WalkForce
		{
			get { return walkForce; }
			set { walkForce = value; }
		}
	}

	public class Character : Unit
	{
		CharacterType _type = null;

		/// <summary>
		/// Set while the player's character is in a jump.
		/// </summary>
		public static bool Jumped;

		public new CharacterType Type
		{
			get { return _type; }
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			if( PhysicsModel == null )
			{
				Body body = PhysicsWorld.Instance.CreateBody();
				BoxShape shape = body.CreateBoxShape();
				shape.Dimensions = new Vec3( Type.Radius * 2, Type.Radius * 2, Type.Height );
				shape.ContactGroup = (int)ContactGroup.Dynamic;
				PhysicsModel = new PhysicsModel( body );
			}
		}

		/// <summary>
		/// True when a solid shape of another body lies just under the body's feet.
		/// </summary>
		public bool IsOnGround()
		{
			if( PhysicsModel == null || PhysicsModel.Bodies.Length == 0 )
				return false;
			Body body = PhysicsModel.Bodies[ 0 ];
			Bounds feet = Bounds.Cleared;
			foreach( Shape shape in body.Shapes )
				feet.Add( shape.GetGlobalBounds() );
			Bounds probe = new Bounds( feet.Minimum.X + .01f, feet.Minimum.Y + .01f, feet.Minimum.Z - .05f,
				feet.Maximum.X - .01f, feet.Maximum.Y - .01f, feet.Minimum.Z + .01f );
			foreach( Body other in PhysicsWorld.Instance.VolumeCast( probe, (int)ContactGroup.Dynamic ) )
			{
				if( other == body )
					continue;
				foreach( Shape shape in other.Shapes )
				{
					if( shape.ContactGroup == (int)ContactGroup.NoContact || shape.ContactGroup == (int)ContactGroup.CastOnlyContact )
						continue;
					Bounds bounds = shape.GetGlobalBounds();
					if( bounds.Intersects( probe ) && bounds.Maximum.Z <= feet.Minimum.Z + .02f )
						return true;
				}
			}
			return false;
		}
	}
}
