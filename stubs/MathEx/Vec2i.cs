// Stand-in for the engine's math library (Engine.MathEx): a 2D integer vector (grid cells).
using System;

namespace Engine.MathEx
{
	public struct Vec2i
	{
		public int X;
		public int Y;

		public Vec2i( int x, int y )
		{
			X = x;
			Y = y;
		}

		public static Vec2i operator +( Vec2i a, Vec2i b )
		{
			return new Vec2i( a.X + b.X, a.Y + b.Y );
		}

		public static Vec2i operator -( Vec2i a, Vec2i b )
		{
			return new Vec2i( a.X - b.X, a.Y - b.Y );
		}

		public static bool operator ==( Vec2i a, Vec2i b )
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=( Vec2i a, Vec2i b )
		{
			return !( a == b );
		}

		public override bool Equals( object obj )
		{
			return obj is Vec2i && this == (Vec2i)obj;
		}

		public override int GetHashCode()
		{
			return X ^ ( Y * 397 );
		}

		// Clamps in place, each component into [min, max].
		public void Clamp( Vec2i min, Vec2i max )
		{
			X = Math.Max( min.X, Math.Min( max.X, X ) );
			Y = Math.Max( min.Y, Math.Min( max.Y, Y ) );
		}

		public Vec2 ToVec2()
		{
			return new Vec2( X, Y );
		}

		public override string ToString()
		{
			return X + " " + Y;
		}
	}
}
