// Stand-in for the engine's math library (Engine.MathEx): a ray. Direction is not unit: its
// length is the length of the cast.
namespace Engine.MathEx
{
	public struct Ray
	{
		public Vec3 Origin;
		public Vec3 Direction;

		public Ray( Vec3 origin, Vec3 direction )
		{
			Origin = origin;
			Direction = direction;
		}

		public Vec3 GetPointOnRay( float t )
		{
			return Origin + Direction * t;
		}
	}
}
