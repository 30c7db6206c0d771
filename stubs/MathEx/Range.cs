// Stand-in for the engine's math library (Engine.MathEx): a float range Minimum..Maximum.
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
	}
}
