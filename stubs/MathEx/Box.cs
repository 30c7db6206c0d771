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
	}
}
