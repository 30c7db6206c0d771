// Stand-in for the engine's math library (Engine.MathEx): an integer rectangle of grid cells.
// Left..Right and Top..Bottom are inclusive cell ranges; Size is Right - Left, Bottom - Top.
namespace Engine.MathEx
{
	public struct Recti
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		public Recti( Vec2i minimum, Vec2i maximum )
		{
			Left = minimum.X;
			Top = minimum.Y;
			Right = maximum.X;
			Bottom = maximum.Y;
		}

		public Recti( int left, int top, int right, int bottom )
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public Vec2i Minimum
		{
			get { return new Vec2i( Left, Top ); }
		}

		public Vec2i Maximum
		{
			get { return new Vec2i( Right, Bottom ); }
		}

		public Vec2i Size
		{
			get { return new Vec2i( Right - Left, Bottom - Top ); }
		}

		public override string ToString()
		{
			return Left + " " + Top + " " + Right + " " + Bottom;
		}
	}
}
