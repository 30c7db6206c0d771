// Stand-in for the engine's math library (Engine.MathEx): Euler angles in degrees.
// Roll turns about X, Pitch about Y, Yaw about Z; the rotation is RotZ( Yaw ) * RotY( Pitch ) * RotX( Roll ).
using System.Globalization;

namespace Engine.MathEx
{
	public struct Angles
	{
		public float Roll;
		public float Pitch;
		public float Yaw;

		public static readonly Angles Zero = new Angles( 0, 0, 0 );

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
			Quat yaw = Quat.FromAxisAngle( new Vec3( 0, 0, 1 ), MathFunctions.DegToRad( Yaw ) );
			return yaw * pitch * roll;
		}

		public Mat3 ToMat3()
		{
			return ToQuat().ToMat3();
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0} {1} {2}", Roll, Pitch, Yaw );
		}
	}
}
