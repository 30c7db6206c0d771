// Stand-in for the engine's math library (Engine.MathEx): an oriented box. Axis holds the turned
// local axes (as Mat3 columns), Extents the half sizes along them.
namespace Engine.MathEx
{
	public struct Box
	{
		public Vec3 Center;
		public Vec3 Extents;
		public Mat3 Axis;

		public Box( Vec3 center, Vec3 extents, Mat3 axis )
		{
			Center = center;
			Extents = extents;
			Axis = axis;
		}

		// The axis-aligned box around this one.
		public Bounds ToBounds()
		{
			Vec3 e = new Vec3(
				System.Math.Abs( Axis.Item0.X * Extents.X ) + System.Math.Abs( Axis.Item1.X * Extents.Y ) + System.Math.Abs( Axis.Item2.X * Extents.Z ),
				System.Math.Abs( Axis.Item0.Y * Extents.X ) + System.Math.Abs( Axis.Item1.Y * Extents.Y ) + System.Math.Abs( Axis.Item2.Y * Extents.Z ),
				System.Math.Abs( Axis.Item0.Z * Extents.X ) + System.Math.Abs( Axis.Item1.Z * Extents.Y ) + System.Math.Abs( Axis.Item2.Z * Extents.Z ) );
			return new Bounds( Center - e, Center + e );
		}

		public override string ToString()
		{
			return Center + "; " + Extents + "; " + Axis;
		}
	}
}
