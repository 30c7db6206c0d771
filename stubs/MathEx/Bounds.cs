// Stand-in for the engine's math library (Engine.MathEx): an axis-aligned box of floats.
// Cleared is the empty box (Minimum above Maximum); Add grows it in place.
using System;

namespace Engine.MathEx
{
	public struct Bounds
	{
		public Vec3 Minimum;
		public Vec3 Maximum;

		public static readonly Bounds Zero = new Bounds( Vec3.Zero, Vec3.Zero );
		public static readonly Bounds Cleared = new Bounds(
			new Vec3( float.MaxValue, float.MaxValue, float.MaxValue ),
			new Vec3( float.MinValue, float.MinValue, float.MinValue ) );

		public Bounds( Vec3 point )
		{
			Minimum = point;
			Maximum = point;
		}

		public Bounds( Vec3 minimum, Vec3 maximum )
		{
			Minimum = minimum;
			Maximum = maximum;
		}

		public Bounds( float minX, float minY, float minZ, float maxX, float maxY, float maxZ )
		{
			Minimum = new Vec3( minX, minY, minZ );
			Maximum = new Vec3( maxX, maxY, maxZ );
		}

		public bool IsCleared()
		{
			return Minimum.X > Maximum.X;
		}

		public void Add( Vec3 point )
		{
			if( point.X < Minimum.X ) Minimum.X = point.X;
			if( point.Y < Minimum.Y ) Minimum.Y = point.Y;
			if( point.Z < Minimum.Z ) Minimum.Z = point.Z;
			if( point.X > Maximum.X ) Maximum.X = point.X;
			if( point.Y > Maximum.Y ) Maximum.Y = point.Y;
			if( point.Z > Maximum.Z ) Maximum.Z = point.Z;
		}

		public void Add( Bounds bounds )
		{
			if( bounds.IsCleared() )
				return;
			Add( bounds.Minimum );
			Add( bounds.Maximum );
		}

		// Grows in place by the amount on every side.
		public void Expand( Vec3 amount )
		{
			Minimum -= amount;
			Maximum += amount;
		}

		public Vec3 GetCenter()
		{
			return ( Minimum + Maximum ) * 0.5f;
		}

		public Vec3 GetSize()
		{
			return Maximum - Minimum;
		}

		public bool IsContainsPoint( Vec3 point )
		{
			return point.X >= Minimum.X && point.Y >= Minimum.Y && point.Z >= Minimum.Z &&
				point.X <= Maximum.X && point.Y <= Maximum.Y && point.Z <= Maximum.Z;
		}

		// True when the boxes overlap or touch.
		public bool Intersects( Bounds bounds )
		{
			return bounds.Maximum.X >= Minimum.X && bounds.Minimum.X <= Maximum.X &&
				bounds.Maximum.Y >= Minimum.Y && bounds.Minimum.Y <= Maximum.Y &&
				bounds.Maximum.Z >= Minimum.Z && bounds.Minimum.Z <= Maximum.Z;
		}

		// Distance from the point to the nearest point of the box (0 inside).
		public float GetPointDistance( Vec3 point )
		{
			float dx = Math.Max( 0, Math.Max( Minimum.X - point.X, point.X - Maximum.X ) );
			float dy = Math.Max( 0, Math.Max( Minimum.Y - point.Y, point.Y - Maximum.Y ) );
			float dz = Math.Max( 0, Math.Max( Minimum.Z - point.Z, point.Z - Maximum.Z ) );
			return (float)Math.Sqrt( dx * dx + dy * dy + dz * dz );
		}

		public static Bounds operator +( Vec3 offset, Bounds bounds )
		{
			return new Bounds( bounds.Minimum + offset, bounds.Maximum + offset );
		}

		public static bool operator ==( Bounds a, Bounds b )
		{
			return a.Minimum == b.Minimum && a.Maximum == b.Maximum;
		}

		public static bool operator !=( Bounds a, Bounds b )
		{
			return !( a == b );
		}
	}
}
