// Stand-in for the engine's math library (Engine.MathEx): a 3x3 matrix.
// Stored as three columns: Item0, Item1, Item2 are the images of the X, Y and Z axes, so
// for a rotation they are the turned axes and Mat3 * Vec3 = Item0 * v.X + Item1 * v.Y + Item2 * v.Z.
using System;

namespace Engine.MathEx
{
	public struct Mat3
	{
		public Vec3 Item0;
		public Vec3 Item1;
		public Vec3 Item2;

		public static readonly Mat3 Identity = new Mat3( new Vec3( 1, 0, 0 ), new Vec3( 0, 1, 0 ), new Vec3( 0, 0, 1 ) );

		public Mat3( Vec3 column0, Vec3 column1, Vec3 column2 )
		{
			Item0 = column0;
			Item1 = column1;
			Item2 = column2;
		}

		public static Vec3 operator *( Mat3 m, Vec3 v )
		{
			return m.Item0 * v.X + m.Item1 * v.Y + m.Item2 * v.Z;
		}

		public static Mat3 operator *( Mat3 a, Mat3 b )
		{
			return new Mat3( a * b.Item0, a * b.Item1, a * b.Item2 );
		}

		// Rotation about Z by the angle in radians (counterclockwise seen from +Z).
		public static Mat3 FromRotateByZ( float angle )
		{
			float s = (float)Math.Sin( angle );
			float c = (float)Math.Cos( angle );
			return new Mat3( new Vec3( c, s, 0 ), new Vec3( -s, c, 0 ), new Vec3( 0, 0, 1 ) );
		}

		public static Mat3 FromScale( Vec3 scale )
		{
			return new Mat3( new Vec3( scale.X, 0, 0 ), new Vec3( 0, scale.Y, 0 ), new Vec3( 0, 0, scale.Z ) );
		}

		// The rotation as roll (about X), pitch (about Y) and yaw (about Z) in degrees, with the
		// matrix taken as RotZ( -yaw ) * RotY( pitch ) * RotX( roll ): the yaw grows clockwise seen
		// from above. Expects a pure rotation.
		public Angles ToAngles()
		{
			float sinPitch = -Item0.Z;
			if( sinPitch > 1 )
				sinPitch = 1;
			if( sinPitch < -1 )
				sinPitch = -1;
			float pitch = (float)Math.Asin( sinPitch );
			float roll, yaw;
			if( Math.Abs( sinPitch ) < 0.99999f )
			{
				roll = (float)Math.Atan2( Item1.Z, Item2.Z );
				yaw = -(float)Math.Atan2( Item0.Y, Item0.X );
			}
			else
			{
				// Gimbal lock: roll and yaw turn about the same axis, so all of it goes to yaw.
				roll = 0;
				yaw = -(float)Math.Atan2( -Item1.X, Item1.Y );
			}
			return new Angles( MathFunctions.RadToDeg( roll ), MathFunctions.RadToDeg( pitch ), MathFunctions.RadToDeg( yaw ) );
		}
	}
}
