// Stand-in for the engine's math library (Engine.MathEx): a rotation quaternion (X, Y, Z, W).
using System;
using System.Globalization;

namespace Engine.MathEx
{
	public struct Quat
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public static readonly Quat Identity = new Quat( 0, 0, 0, 1 );

		public Quat( float x, float y, float z, float w )
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public Quat( Vec3 xyz, float w )
		{
			X = xyz.X;
			Y = xyz.Y;
			Z = xyz.Z;
			W = w;
		}

		public Quat( Quat source )
		{
			X = source.X;
			Y = source.Y;
			Z = source.Z;
			W = source.W;
		}

		// The rotation a * b turns by b first, then by a (b is applied in a's local frame).
		public static Quat operator *( Quat a, Quat b )
		{
			return new Quat(
				a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
				a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
				a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W,
				a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z );
		}

		// Rotates the vector.
		public static Vec3 operator *( Quat q, Vec3 v )
		{
			Vec3 u = new Vec3( q.X, q.Y, q.Z );
			Vec3 t = Vec3.Cross( u, v ) * 2.0f;
			return v + t * q.W + Vec3.Cross( u, t );
		}

		public static bool operator ==( Quat a, Quat b )
		{
			return a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
		}

		public static bool operator !=( Quat a, Quat b )
		{
			return !( a == b );
		}

		public override bool Equals( object obj )
		{
			return obj is Quat && this == (Quat)obj;
		}

		public bool Equals( Quat q, float epsilon )
		{
			return Math.Abs( X - q.X ) <= epsilon && Math.Abs( Y - q.Y ) <= epsilon &&
				Math.Abs( Z - q.Z ) <= epsilon && Math.Abs( W - q.W ) <= epsilon;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ ( Y.GetHashCode() * 397 ) ^ ( Z.GetHashCode() * 7919 ) ^ ( W.GetHashCode() * 104729 );
		}

		// The inverse rotation (conjugate over the squared length).
		public Quat GetInverse()
		{
			float lengthSqr = X * X + Y * Y + Z * Z + W * W;
			float inv = lengthSqr != 0 ? 1.0f / lengthSqr : 0;
			return new Quat( -X * inv, -Y * inv, -Z * inv, W * inv );
		}

		// The local +X axis, rotated.
		public Vec3 GetForward()
		{
			return this * new Vec3( 1, 0, 0 );
		}

		public void GetForward( out Vec3 result )
		{
			result = GetForward();
		}

		public Mat3 ToMat3()
		{
			float xx = X * X, yy = Y * Y, zz = Z * Z;
			float xy = X * Y, xz = X * Z, yz = Y * Z;
			float wx = W * X, wy = W * Y, wz = W * Z;
			return new Mat3(
				new Vec3( 1 - 2 * ( yy + zz ), 2 * ( xy + wz ), 2 * ( xz - wy ) ),
				new Vec3( 2 * ( xy - wz ), 1 - 2 * ( xx + zz ), 2 * ( yz + wx ) ),
				new Vec3( 2 * ( xz + wy ), 2 * ( yz - wx ), 1 - 2 * ( xx + yy ) ) );
		}

		// Roll, pitch and yaw in degrees (see Mat3.ToAngles).
		public Angles ToAngles()
		{
			return ToMat3().ToAngles();
		}

		// Rotation by the angle in radians about the given unit axis.
		public static Quat FromAxisAngle( Vec3 axis, float angle )
		{
			float half = angle * 0.5f;
			return new Quat( axis * (float)Math.Sin( half ), (float)Math.Cos( half ) );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0} {1} {2} {3}", X, Y, Z, W );
		}
	}
}
