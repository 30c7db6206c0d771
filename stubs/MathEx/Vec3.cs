// Stand-in for the engine's math library (Engine.MathEx): a 3D float vector.
// Exactly 12 bytes, sequential X, Y, Z: the code reads and writes it through pointers.
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	[StructLayout( LayoutKind.Sequential )]
	public struct Vec3
	{
		public float X;
		public float Y;
		public float Z;

		public static readonly Vec3 Zero = new Vec3( 0, 0, 0 );

		public Vec3( float x, float y, float z )
		{
			X = x;
			Y = y;
			Z = z;
		}

		public float this[ int index ]
		{
			get
			{
				switch( index )
				{
				case 0: return X;
				case 1: return Y;
				case 2: return Z;
				}
				throw new ArgumentOutOfRangeException( "index" );
			}
			set
			{
				switch( index )
				{
				case 0: X = value; break;
				case 1: Y = value; break;
				case 2: Z = value; break;
				default: throw new ArgumentOutOfRangeException( "index" );
				}
			}
		}

		public static Vec3 operator +( Vec3 a, Vec3 b )
		{
			return new Vec3( a.X + b.X, a.Y + b.Y, a.Z + b.Z );
		}

		public static Vec3 operator -( Vec3 a, Vec3 b )
		{
			return new Vec3( a.X - b.X, a.Y - b.Y, a.Z - b.Z );
		}

		public static Vec3 operator -( Vec3 v )
		{
			return new Vec3( -v.X, -v.Y, -v.Z );
		}

		// Component by component, as in "velocity *= new Vec3( 1, 1, 0 )".
		public static Vec3 operator *( Vec3 a, Vec3 b )
		{
			return new Vec3( a.X * b.X, a.Y * b.Y, a.Z * b.Z );
		}

		public static Vec3 operator *( Vec3 v, float s )
		{
			return new Vec3( v.X * s, v.Y * s, v.Z * s );
		}

		public static Vec3 operator /( Vec3 v, float s )
		{
			float inv = 1.0f / s;
			return new Vec3( v.X * inv, v.Y * inv, v.Z * inv );
		}

		public static bool operator ==( Vec3 a, Vec3 b )
		{
			return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		}

		public static bool operator !=( Vec3 a, Vec3 b )
		{
			return !( a == b );
		}

		public override bool Equals( object obj )
		{
			return obj is Vec3 && this == (Vec3)obj;
		}

		public bool Equals( Vec3 v, float epsilon )
		{
			return Math.Abs( X - v.X ) <= epsilon && Math.Abs( Y - v.Y ) <= epsilon && Math.Abs( Z - v.Z ) <= epsilon;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ ( Y.GetHashCode() * 397 ) ^ ( Z.GetHashCode() * 7919 );
		}

		public float Length()
		{
			return (float)Math.Sqrt( X * X + Y * Y + Z * Z );
		}

		public float LengthSqr()
		{
			return X * X + Y * Y + Z * Z;
		}

		public static float Dot( Vec3 a, Vec3 b )
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		public static Vec3 Cross( Vec3 a, Vec3 b )
		{
			return new Vec3( a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X );
		}

		public Vec2 ToVec2()
		{
			return new Vec2( X, Y );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0} {1} {2}", X, Y, Z );
		}
	}
}
