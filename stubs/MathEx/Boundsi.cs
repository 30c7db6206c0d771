// Stand-in for the engine's math library (Engine.MathEx): an axis-aligned box of integer cells,
// both ends inclusive. Cleared is the empty box; Add grows it in place.
using System;

namespace Engine.MathEx
{
	public struct Boundsi
	{
		public Vec3i Minimum;
		public Vec3i Maximum;

		public static readonly Boundsi Cleared = new Boundsi(
			new Vec3i( int.MaxValue, int.MaxValue, int.MaxValue ),
			new Vec3i( int.MinValue, int.MinValue, int.MinValue ) );

		public Boundsi( Vec3i minimum, Vec3i maximum )
		{
			Minimum = minimum;
			Maximum = maximum;
		}

		public bool IsCleared()
		{
			return Minimum.X > Maximum.X;
		}

		public void Add( Vec3i point )
		{
			if( point.X < Minimum.X ) Minimum.X = point.X;
			if( point.Y < Minimum.Y ) Minimum.Y = point.Y;
			if( point.Z < Minimum.Z ) Minimum.Z = point.Z;
			if( point.X > Maximum.X ) Maximum.X = point.X;
			if( point.Y > Maximum.Y ) Maximum.Y = point.Y;
			if( point.Z > Maximum.Z ) Maximum.Z = point.Z;
		}

		// The overlap of the two boxes; Minimum above Maximum on some axis when they miss.
		public Boundsi Intersect( Boundsi bounds )
		{
			return new Boundsi(
				new Vec3i( Math.Max( Minimum.X, bounds.Minimum.X ), Math.Max( Minimum.Y, bounds.Minimum.Y ), Math.Max( Minimum.Z, bounds.Minimum.Z ) ),
				new Vec3i( Math.Min( Maximum.X, bounds.Maximum.X ), Math.Min( Maximum.Y, bounds.Maximum.Y ), Math.Min( Maximum.Z, bounds.Maximum.Z ) ) );
		}
	}
}
