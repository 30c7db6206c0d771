// Stand-in for the engine's physics world (Engine.PhysicsSystem): box bodies, volume and ray casts,
// and a plain world tick (gravity and velocity move the dynamic bodies, which stop on what they meet
// axis by axis; both bodies of each touch get Collision).
using System;
using System.Collections.Generic;
using Engine.MathEx;

namespace Engine.PhysicsSystem
{
	public enum ContactGroup
	{
		Default = 0,
		Dynamic = 2,
		NoContact = 5,
		/// <summary>
		/// The group of casts: it meets every group but NoContact and itself.
		/// </summary>
		CastOnlyContact = 6,
	}

	public struct RayCastResult
	{
		Shape shape;
		Vec3 position;
		float distance;

		internal RayCastResult( Shape shape, Vec3 position, float distance )
		{
			this.shape = shape;
			this.position = position;
			this.distance = distance;
		}

		public Shape Shape
		{
			get { return shape; }
		}

		public Vec3 Position
		{
			get { return position; }
		}

		public float Distance
		{
			get { return distance; }
		}
	}

	public sealed class PhysicsWorld
	{
		const float epsilon = 0.0001f;

		static PhysicsWorld instance = new PhysicsWorld();

		internal List<Body> bodies = new List<Body>();

		public static PhysicsWorld Instance
		{
			get { return instance; }
		}

		public Vec3 Gravity { get; set; } = new Vec3( 0, 0, -9.81f );

		public Body CreateBody()
		{
			Body body = new Body();
			bodies.Add( body );
			return body;
		}

		public bool IsContactGroupsContactable( int group1, int group2 )
		{
			if( group1 == (int)ContactGroup.NoContact || group2 == (int)ContactGroup.NoContact )
				return false;
			return group1 != (int)ContactGroup.CastOnlyContact || group2 != (int)ContactGroup.CastOnlyContact;
		}

		static bool Overlaps( Bounds a, Bounds b, int skipAxis )
		{
			for( int axis = 0; axis < 3; axis++ )
			{
				if( axis != skipAxis && ( a.Minimum[ axis ] >= b.Maximum[ axis ] - epsilon || a.Maximum[ axis ] <= b.Minimum[ axis ] + epsilon ) )
					return false;
			}
			return true;
		}

		/// <summary>
		/// The bodies with a shape of a group that meets contactGroup inside the bounds.
		/// </summary>
		public Body[] VolumeCast( Bounds bounds, int contactGroup )
		{
			List<Body> result = new List<Body>();
			foreach( Body body in bodies )
			{
				foreach( Shape shape in body.Shapes )
				{
					if( IsContactGroupsContactable( shape.ContactGroup, contactGroup ) && Overlaps( shape.GetGlobalBounds(), bounds, -1 ) )
					{
						result.Add( body );
						break;
					}
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// Every surface that the ray crosses from its origin to origin + direction, nearest first.
		/// </summary>
		public RayCastResult[] RayCastPiercing( Ray ray, int contactGroup )
		{
			List<RayCastResult> result = new List<RayCastResult>();
			foreach( Body body in bodies )
			{
				foreach( Shape shape in body.Shapes )
				{
					if( IsContactGroupsContactable( shape.ContactGroup, contactGroup ) )
						shape.RayCast( ray, result );
				}
			}
			result.Sort( ( a, b ) => a.Distance.CompareTo( b.Distance ) );
			return result.ToArray();
		}

		bool Collides( Shape a, Shape b )
		{
			return IsContactGroupsContactable( a.ContactGroup, b.ContactGroup ) &&
				a.ContactGroup != (int)ContactGroup.CastOnlyContact && b.ContactGroup != (int)ContactGroup.CastOnlyContact;
		}

		struct Touch
		{
			public Shape shape;
			public Shape other;
			public float gap;
		}

		/// <summary>
		/// One tick: each dynamic body gets gravity, then moves by its velocity along X, Y and Z in
		/// turn; a move stops where a shape meets another body's shape and that part of the velocity
		/// becomes 0 (a body that falls onto another lands on it). Then both bodies of each touch get
		/// Collision, once a tick.
		/// </summary>
		internal void Simulate( float delta )
		{
			Body[] all = bodies.ToArray();
			List<Touch> touches = new List<Touch>();
			List<Touch> candidates = new List<Touch>();
			foreach( Body body in all )
			{
				if( body.disposed || body.Static )
					continue;

				Vec3 velocity = body.LinearVelocity + Gravity * delta;
				body.LastStepLinearVelocity = velocity;
				for( int axis = 0; axis < 3; axis++ )
				{
					float move = velocity[ axis ] * delta;
					if( move == 0 )
						continue;
					float allowed = move;
					candidates.Clear();
					foreach( Shape shape in body.Shapes )
					{
						Bounds a = shape.GetGlobalBounds();
						foreach( Body other in all )
						{
							if( other == body || other.disposed )
								continue;
							foreach( Shape otherShape in other.Shapes )
							{
								if( !Collides( shape, otherShape ) )
									continue;
								Bounds b = otherShape.GetGlobalBounds();
								if( !Overlaps( a, b, axis ) )
									continue;
								float gap;
								if( move > 0 && a.Maximum[ axis ] <= b.Minimum[ axis ] + epsilon )
									gap = Math.Max( 0, b.Minimum[ axis ] - a.Maximum[ axis ] );
								else if( move < 0 && a.Minimum[ axis ] >= b.Maximum[ axis ] - epsilon )
									gap = -Math.Max( 0, a.Minimum[ axis ] - b.Maximum[ axis ] );
								else
									continue;
								if( Math.Abs( gap ) > Math.Abs( move ) )
									continue;
								if( Math.Abs( gap ) < Math.Abs( allowed ) )
									allowed = gap;
								candidates.Add( new Touch { shape = shape, other = otherShape, gap = gap } );
							}
						}
					}
					Vec3 position = body.Position;
					position[ axis ] += allowed;
					body.Position = position;
					if( allowed == move )
						continue;
					velocity[ axis ] = 0;
					foreach( Touch touch in candidates )
					{
						if( Math.Abs( touch.gap ) <= Math.Abs( allowed ) + epsilon &&
							!touches.Exists( t => t.shape == touch.shape && t.other == touch.other || t.shape == touch.other && t.other == touch.shape ) )
							touches.Add( touch );
					}
				}
				body.LinearVelocity = velocity;
			}

			foreach( Touch touch in touches )
			{
				if( !touch.shape.Body.disposed && !touch.other.Body.disposed )
					touch.shape.Body.RaiseCollision( touch.shape, touch.other );
				if( !touch.shape.Body.disposed && !touch.other.Body.disposed )
					touch.other.Body.RaiseCollision( touch.other, touch.shape );
			}
		}
	}
}
