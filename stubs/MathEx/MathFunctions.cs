// Stand-in for the engine's math library (Engine.MathEx): float math helpers, angles in radians.
using System;

namespace Engine.MathEx
{
	public static class MathFunctions
	{
		public const float PI = (float)Math.PI;

		public static float Sin( float angle )
		{
			return (float)Math.Sin( angle );
		}

		public static float Cos( float angle )
		{
			return (float)Math.Cos( angle );
		}

		// The angle of the point (x, y): atan2( y, x ). ATan16( rise, run ) is the slope angle.
		public static float ATan16( float y, float x )
		{
			return (float)Math.Atan2( y, x );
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
