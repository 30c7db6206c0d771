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
		public static readonly Mat3 Zero = new Mat3( Vec3.Zero, Vec3.Zero, Vec3.Zero );

		public Mat3( Vec3 column0, Vec3 column1, Vec3 column2 )
		{
			Item0 = column0;
			Item1 = column1;
			Item2 = column2;
		}

		// Element at row, column.
		public float this[ int row, int column ]
		{
			get
			{
				switch( column )
				{
				case 0: return Item0[ row ];
				case 1: return Item1[ row ];
				case 2: return Item2[ row ];
				}
				throw new ArgumentOutOfRangeException( "column" );
			}
		}

		public static Vec3 operator *( Mat3 m, Vec3 v )
		{
			return m.Item0 * v.X + m.Item1 * v.Y + m.Item2 * v.Z;
		}

		public static Mat3 operator *( Mat3 a, Mat3 b )
		{
			return new Mat3( a * b.Item0, a * b.Item1, a * b.Item2 );
		}

		public static Mat3 operator *( Mat3 m, float s )
		{
			return new Mat3( m.Item0 * s, m.Item1 * s, m.Item2 * s );
		}

		public static bool operator ==( Mat3 a, Mat3 b )
		{
			return a.Item0 == b.Item0 && a.Item1 == b.Item1 && a.Item2 == b.Item2;
		}

		public static bool operator !=( Mat3 a, Mat3 b )
		{
			return !( a == b );
		}

		public override bool Equals( object obj )
		{
			return obj is Mat3 && this == (Mat3)obj;
		}

		public bool Equals( Mat3 m, float epsilon )
		{
			return Item0.Equals( m.Item0, epsilon ) && Item1.Equals( m.Item1, epsilon ) && Item2.Equals( m.Item2, epsilon );
		}

		public override int GetHashCode()
		{
			return Item0.GetHashCode() ^ ( Item1.GetHashCode() * 397 ) ^ ( Item2.GetHashCode() * 7919 );
		}

		public Mat3 GetTranspose()
		{
			return new Mat3(
				new Vec3( Item0.X, Item1.X, Item2.X ),
				new Vec3( Item0.Y, Item1.Y, Item2.Y ),
				new Vec3( Item0.Z, Item1.Z, Item2.Z ) );
		}

		// Rotation about Z by the angle in radians (counterclockwise seen from +Z).
		public static Mat3 FromRotateByZ( float angle )
		{
			float s = (float)Math.Sin( angle );
			float c = (float)Math.Cos( angle );
			return new Mat3( new Vec3( c, s, 0 ), new Vec3( -s, c, 0 ), new Vec3( 0, 0, 1 ) );
		}

		public static Mat3 FromRotateByX( float angle )
		{
			float s = (float)Math.Sin( angle );
			float c = (float)Math.Cos( angle );
			return new Mat3( new Vec3( 1, 0, 0 ), new Vec3( 0, c, s ), new Vec3( 0, -s, c ) );
		}

		public static Mat3 FromRotateByY( float angle )
		{
			float s = (float)Math.Sin( angle );
			float c = (float)Math.Cos( angle );
			return new Mat3( new Vec3( c, 0, -s ), new Vec3( 0, 1, 0 ), new Vec3( s, 0, c ) );
		}

		public static Mat3 FromScale( Vec3 scale )
		{
			return new Mat3( new Vec3( scale.X, 0, 0 ), new Vec3( 0, scale.Y, 0 ), new Vec3( 0, 0, scale.Z ) );
		}

		// The rotation as roll (about X), pitch (about Y) and yaw (about Z) in degrees, with the
		// matrix taken as RotZ( yaw ) * RotY( pitch ) * RotX( roll ). Expects a pure rotation.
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
				yaw = (float)Math.Atan2( Item0.Y, Item0.X );
			}
			else
			{
				// Gimbal lock: roll and yaw turn about the same axis, so all of it goes to yaw.
				roll = 0;
				yaw = (float)Math.Atan2( -Item1.X, Item1.Y );
			}
			return new Angles( MathFunctions.RadToDeg( roll ), MathFunctions.RadToDeg( pitch ), MathFunctions.RadToDeg( yaw ) );
		}

		// Expects a pure rotation.
		public Quat ToQuat()
		{
			float m00 = Item0.X, m11 = Item1.Y, m22 = Item2.Z;
			float trace = m00 + m11 + m22;
			Quat q;
			if( trace > 0 )
			{
				float s = (float)Math.Sqrt( trace + 1 ) * 2;
				q = new Quat( ( Item1.Z - Item2.Y ) / s, ( Item2.X - Item0.Z ) / s, ( Item0.Y - Item1.X ) / s, 0.25f * s );
			}
			else if( m00 > m11 && m00 > m22 )
			{
				float s = (float)Math.Sqrt( 1 + m00 - m11 - m22 ) * 2;
				q = new Quat( 0.25f * s, ( Item1.X + Item0.Y ) / s, ( Item2.X + Item0.Z ) / s, ( Item1.Z - Item2.Y ) / s );
			}
			else if( m11 > m22 )
			{
				float s = (float)Math.Sqrt( 1 + m11 - m00 - m22 ) * 2;
				q = new Quat( ( Item1.X + Item0.Y ) / s, 0.25f * s, ( Item2.Y + Item1.Z ) / s, ( Item2.X - Item0.Z ) / s );
			}
			else
			{
				float s = (float)Math.Sqrt( 1 + m22 - m00 - m11 ) * 2;
				q = new Quat( ( Item2.X + Item0.Z ) / s, ( Item2.Y + Item1.Z ) / s, 0.25f * s, ( Item0.Y - Item1.X ) / s );
			}
			q.Normalize();
			return q;
		}

		public override string ToString()
		{
			return Item0 + "; " + Item1 + "; " + Item2;
		}
	}
}
