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

		public Vec2i Size
		{
			get { return new Vec2i( Right - Left, Bottom - Top ); }
		}
	}
}
