// Stand-in for the engine's math library (Engine.MathEx): float math helpers, angles in radians.
using System;

namespace Engine.MathEx
{
	public static class MathFunctions
	{
		public const float PI = (float)Math.PI;
		public const float PIHalf = (float)( Math.PI / 2 );

		public static float Sin( float angle )
		{
			return (float)Math.Sin( angle );
		}

		public static float Cos( float angle )
		{
			return (float)Math.Cos( angle );
		}

		public static float Tan( float angle )
		{
			return (float)Math.Tan( angle );
		}

		public static float ASin( float value )
		{
			return (float)Math.Asin( value );
		}

		public static float ACos( float value )
		{
			return (float)Math.Acos( value );
		}

		public static float ATan( float value )
		{
			return (float)Math.Atan( value );
		}

		// The angle of the point (x, y): atan2( y, x ). ATan16( rise, run ) is the slope angle.
		public static float ATan16( float y, float x )
		{
			return (float)Math.Atan2( y, x );
		}

		public static float Sqrt( float value )
		{
			return (float)Math.Sqrt( value );
		}

		public static float Abs( float value )
		{
			return Math.Abs( value );
		}

		public static float Min( float a, float b )
		{
			return Math.Min( a, b );
		}

		public static float Max( float a, float b )
		{
			return Math.Max( a, b );
		}

		public static float Clamp( float value, float min, float max )
		{
			return value < min ? min : ( value > max ? max : value );
		}

		public static float DegToRad( float degrees )
		{
			return degrees * ( PI / 180.0f );
		}

		public static float RadToDeg( float radians )
		{
			return radians * ( 180.0f / PI );
		}
	}
}
