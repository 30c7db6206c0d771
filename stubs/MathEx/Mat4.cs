// Stand-in for the engine's math library (Engine.MathEx): an affine transform, a Mat3 (rotation
// and scale) followed by a translation. Mat4 * Vec3 = Mat3 * v + Translation.
namespace Engine.MathEx
{
	public struct Mat4
	{
		public Mat3 Mat3;
		public Vec3 Translation;

		public Mat4( Mat3 mat3, Vec3 translation )
		{
			Mat3 = mat3;
			Translation = translation;
		}

		public static Mat4 FromTranslate( Vec3 translation )
		{
			return new Mat4( Mat3.Identity, translation );
		}

		public static Vec3 operator *( Mat4 m, Vec3 v )
		{
			return m.Mat3 * v + m.Translation;
		}
	}
}
