// Stand-in for the engine's math library (Engine.MathEx): a float range Minimum..Maximum.
using System.Globalization;

namespace Engine.MathEx
{
	public struct Range
	{
		public float Minimum;
		public float Maximum;

		public Range( float minimum, float maximum )
		{
			Minimum = minimum;
			Maximum = maximum;
		}

		public float Size()
		{
			return Maximum - Minimum;
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0} {1}", Minimum, Maximum );
		}
	}
}
