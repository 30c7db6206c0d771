// Stand-in for the engine's math library (Engine.MathEx): an axis-aligned float rectangle.
namespace Engine.MathEx
{
	public struct Rect
	{
		public float Left;
		public float Top;
		public float Right;
		public float Bottom;

		public Rect( Vec2 minimum, Vec2 maximum )
		{
			Left = minimum.X;
			Top = minimum.Y;
			Right = maximum.X;
			Bottom = maximum.Y;
		}

		public Rect( float left, float top, float right, float bottom )
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public Vec2 Minimum
		{
			get { return new Vec2( Left, Top ); }
		}

		public Vec2 Maximum
		{
			get { return new Vec2( Right, Bottom ); }
		}
	}
}
