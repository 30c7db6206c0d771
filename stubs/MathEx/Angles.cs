// Stand-in for the engine's math library (Engine.MathEx): Euler angles in degrees.
// Roll turns about X, Pitch about Y, Yaw about Z, clockwise seen from above; the rotation is
// RotZ( -Yaw ) * RotY( Pitch ) * RotX( Roll ).
namespace Engine.MathEx
{
	public struct Angles
	{
		public float Roll;
		public float Pitch;
		public float Yaw;

		public Angles( float roll, float pitch, float yaw )
		{
			Roll = roll;
			Pitch = pitch;
			Yaw = yaw;
		}

		public Quat ToQuat()
		{
			Quat roll = Quat.FromAxisAngle( new Vec3( 1, 0, 0 ), MathFunctions.DegToRad( Roll ) );
			Quat pitch = Quat.FromAxisAngle( new Vec3( 0, 1, 0 ), MathFunctions.DegToRad( Pitch ) );
			Quat yaw = Quat.FromAxisAngle( new Vec3( 0, 0, 1 ), MathFunctions.DegToRad( -Yaw ) );
			return yaw * pitch * roll;
		}
	}
}
