// Stand-in for the engine's math library (Engine.MathEx): an RGBA float colour.
using System.Globalization;

namespace Engine.MathEx
{
	public struct ColorValue
	{
		public float Red;
		public float Green;
		public float Blue;
		public float Alpha;

		public ColorValue( float red, float green, float blue, float alpha = 1 )
		{
			Red = red;
			Green = green;
			Blue = blue;
			Alpha = alpha;
		}

		public static bool operator ==( ColorValue a, ColorValue b )
		{
			return a.Red == b.Red && a.Green == b.Green && a.Blue == b.Blue && a.Alpha == b.Alpha;
		}

		public static bool operator !=( ColorValue a, ColorValue b )
		{
			return !( a == b );
		}

		public override bool Equals( object obj )
		{
			return obj is ColorValue && this == (ColorValue)obj;
		}

		public override int GetHashCode()
		{
			return Red.GetHashCode() ^ ( Green.GetHashCode() * 397 ) ^ ( Blue.GetHashCode() * 7919 ) ^ ( Alpha.GetHashCode() * 104729 );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0} {1} {2} {3}", Red, Green, Blue, Alpha );
		}
	}
}
