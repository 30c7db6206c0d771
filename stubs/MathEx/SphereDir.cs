// Stand-in for the engine's math library (Engine.MathEx): a direction on the sphere, in radians.
// Horizontal turns about Z from +X toward +Y; Vertical rises toward +Z.
using System;
using System.Globalization;

namespace Engine.MathEx
{
	public struct SphereDir
	{
		public float Horizontal;
		public float Vertical;

		public static readonly SphereDir Zero = new SphereDir( 0, 0 );

		public SphereDir( float horizontal, float vertical )
		{
			Horizontal = horizontal;
			Vertical = vertical;
		}

		public SphereDir( SphereDir source )
		{
			Horizontal = source.Horizontal;
			Vertical = source.Vertical;
		}

		// The unit vector of this direction.
		public Vec3 GetVector()
		{
			float c = (float)Math.Cos( Vertical );
			return new Vec3( c * (float)Math.Cos( Horizontal ), c * (float)Math.Sin( Horizontal ), (float)Math.Sin( Vertical ) );
		}

		public static bool operator ==( SphereDir a, SphereDir b )
		{
			return a.Horizontal == b.Horizontal && a.Vertical == b.Vertical;
		}

		public static bool operator !=( SphereDir a, SphereDir b )
		{
			return !( a == b );
		}

		public override bool Equals( object obj )
		{
			return obj is SphereDir && this == (SphereDir)obj;
		}

		public override int GetHashCode()
		{
			return Horizontal.GetHashCode() ^ ( Vertical.GetHashCode() * 397 );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0} {1}", Horizontal, Vertical );
		}
	}
}
