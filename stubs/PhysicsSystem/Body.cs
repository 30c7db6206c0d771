// Stand-in for the engine's physics bodies (Engine.PhysicsSystem): a body with box shapes, moved by
// the physics world's tick when it is not static, and a physics model that groups bodies.
using System;
using System.Collections.Generic;
using Engine.MathEx;

namespace Engine.PhysicsSystem
{
	public struct CollisionEvent
	{
		Shape thisShape;
		Shape otherShape;

		internal CollisionEvent( Shape thisShape, Shape otherShape )
		{
			this.thisShape = thisShape;
			this.otherShape = otherShape;
		}

		public Shape ThisShape
		{
			get { return thisShape; }
		}

		public Shape OtherShape
		{
			get { return otherShape; }
		}
	}

	public sealed class Body
	{
		public delegate void CollisionDelegate( ref CollisionEvent collisionEvent );

		Shape[] shapes = new Shape[ 0 ];
		internal bool disposed;

		internal Body()
		{
		}

		/// <summary>
		/// Where the body is: its shapes sit at their offsets from it.
		/// </summary>
		public Vec3 Position { get; set; }

		public Quat Rotation { get; set; } = Quat.Identity;

		public Vec3 LinearVelocity { get; set; }

		/// <summary>
		/// The velocity that the last world tick moved the body with, before anything stopped it.
		/// </summary>
		public Vec3 LastStepLinearVelocity { get; internal set; }

		/// <summary>
		/// Static bodies are not moved by the world tick.
		/// </summary>
		public bool Static { get; set; }

		public Shape[] Shapes
		{
			get { return shapes; }
		}

		/// <summary>
		/// Raised in the world tick for each body that this one touches.
		/// </summary>
		public event CollisionDelegate Collision;

		public BoxShape CreateBoxShape()
		{
			BoxShape shape = new BoxShape( this );
			Array.Resize( ref shapes, shapes.Length + 1 );
			shapes[ shapes.Length - 1 ] = shape;
			return shape;
		}

		/// <summary>
		/// Takes the body out of the world.
		/// </summary>
		public void Dispose()
		{
			disposed = true;
			PhysicsWorld.Instance.bodies.Remove( this );
		}

		internal void RaiseCollision( Shape thisShape, Shape otherShape )
		{
			CollisionEvent collisionEvent = new CollisionEvent( thisShape, otherShape );
			if( Collision != null )
				Collision( ref collisionEvent );
		}
	}

	public abstract class Shape
	{
		Body body;

		internal Shape( Body body )
		{
			this.body = body;
		}

		public Body Body
		{
			get { return body; }
		}

		/// <summary>
		/// A ContactGroup value.
		/// </summary>
		public int ContactGroup { get; set; }

		/// <summary>
		/// The offset from the body.
		/// </summary>
		public Vec3 Position { get; set; }

		public Quat Rotation { get; set; } = Quat.Identity;

		public abstract Bounds GetGlobalBounds();

		internal abstract void RayCast( Ray ray, List<RayCastResult> results );
	}

	public sealed class BoxShape : Shape
	{
		internal BoxShape( Body body )
			: base( body )
		{
		}

		/// <summary>
		/// The full sizes along the box's own axes.
		/// </summary>
		public Vec3 Dimensions { get; set; } = new Vec3( 1, 1, 1 );

		Vec3 GetCenter()
		{
			return Body.Position + Body.Rotation * Position;
		}

		public override Bounds GetGlobalBounds()
		{
			Quat rotation = Body.Rotation * Rotation;
			Vec3 half = Dimensions * 0.5f;
			Vec3 x = rotation * new Vec3( half.X, 0, 0 );
			Vec3 y = rotation * new Vec3( 0, half.Y, 0 );
			Vec3 z = rotation * new Vec3( 0, 0, half.Z );
			Vec3 extent = new Vec3( Math.Abs( x.X ) + Math.Abs( y.X ) + Math.Abs( z.X ),
				Math.Abs( x.Y ) + Math.Abs( y.Y ) + Math.Abs( z.Y ), Math.Abs( x.Z ) + Math.Abs( y.Z ) + Math.Abs( z.Z ) );
			Vec3 center = GetCenter();
			return new Bounds( center - extent, center + extent );
		}

		/// <summary>
		/// Adds a hit where the ray segment enters the box and one where it leaves it.
		/// </summary>
		internal override void RayCast( Ray ray, List<RayCastResult> results )
		{
			Quat rotation = Body.Rotation * Rotation;
			Quat inverse = rotation.GetInverse();
			Vec3 origin = inverse * ( ray.Origin - GetCenter() );
			Vec3 direction = inverse * ray.Direction;
			Vec3 half = Dimensions * 0.5f;

			float tEnter = float.MinValue;
			float tLeave = float.MaxValue;
			int enterAxis = 0;
			int leaveAxis = 0;
			for( int axis = 0; axis < 3; axis++ )
			{
				float o = origin[ axis ];
				float d = direction[ axis ];
				float h = half[ axis ];
				if( d == 0 )
				{
					if( o < -h || o > h )
						return;
					continue;
				}
				float t1 = ( -h - o ) / d;
				float t2 = ( h - o ) / d;
				if( t1 > t2 )
				{
					float t = t1;
					t1 = t2;
					t2 = t;
				}
				if( t1 > tEnter )
				{
					tEnter = t1;
					enterAxis = axis;
				}
				if( t2 < tLeave )
				{
					tLeave = t2;
					leaveAxis = axis;
				}
			}
			if( tEnter > tLeave )
				return;

			float length = ray.Direction.Length();
			if( tEnter >= 0 && tEnter <= 1 )
				results.Add( new RayCastResult( this, ray.GetPointOnRay( tEnter ), tEnter * length ) );
			if( tLeave >= 0 && tLeave <= 1 )
				results.Add( new RayCastResult( this, ray.GetPointOnRay( tLeave ), tLeave * length ) );
		}
	}

	/// <summary>
	/// The bodies of a map object.
	/// </summary>
	public class PhysicsModel
	{
		Body[] bodies;

		public PhysicsModel( params Body[] bodies )
		{
			this.bodies = bodies;
		}

		public Body[] Bodies
		{
			get { return bodies; }
		}
	}
}
