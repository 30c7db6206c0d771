// Stand-in for the engine's math library (Engine.MathEx): a 2D float vector.
// Exactly 8 bytes, sequential X, Y: the code reads it through pointers.
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	[StructLayout( LayoutKind.Sequential )]
	public struct Vec2
	{
		public float X;
		public float Y;

		public static readonly Vec2 Zero = new Vec2( 0, 0 );

		public Vec2( float x, float y )
		{
			X = x;
			Y = y;
		}

		public static Vec2 operator +( Vec2 a, Vec2 b )
		{
			return new Vec2( a.X + b.X, a.Y + b.Y );
		}

		public static Vec2 operator -( Vec2 a, Vec2 b )
		{
			return new Vec2( a.X - b.X, a.Y - b.Y );
		}

		public static Vec2 operator *( Vec2 v, float s )
		{
			return new Vec2( v.X * s, v.Y * s );
		}

		public static Vec2 operator /( Vec2 v, float s )
		{
			float inv = 1.0f / s;
			return new Vec2( v.X * inv, v.Y * inv );
		}

		public static bool operator ==( Vec2 a, Vec2 b )
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=( Vec2 a, Vec2 b )
		{
			return !( a == b );
		}

		public override bool Equals( object obj )
		{
			return obj is Vec2 && this == (Vec2)obj;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ ( Y.GetHashCode() * 397 );
		}

		public float Length()
		{
			return (float)Math.Sqrt( X * X + Y * Y );
		}

		public float LengthSqr()
		{
			return X * X + Y * Y;
		}

		// Normalizes in place and returns the old length.
		public float Normalize()
		{
			float length = Length();
			if( length != 0 )
			{
				float inv = 1.0f / length;
				X *= inv;
				Y *= inv;
			}
			return length;
		}

		// Same as Normalize: in place, returns the old length.
		public float NormalizeFast()
		{
			return Normalize();
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0} {1}", X, Y );
		}
	}
}
