// Stand-in for the SDK library GameCommon: the parameters of the screen post effects (compositors).
// Nothing is drawn; each effect's parameters are static values that the game raises and lowers and
// a run can read.
using Engine.MathEx;

namespace GameCommon
{
	public static class LDRBloomCompositorInstance
	{
		public static float BloomBrightThreshold = .75f;
		public static float BloomScale = 1;
	}

	public static class HDRCompositorInstance
	{
		public static float BloomBrightThreshold = 2;
	}

	public static class ColorCorrectionCompositorInstance
	{
		public static float Red = 1;
		public static float Green = 1;
		public static float Blue = 1;
	}

	public static class RadialBlurCompositorInstance
	{
		/// <summary>
		/// The centre of the blur on the screen, from (0,0) to (1,1).
		/// </summary>
		public static Vec2 Center = new Vec2( .5f, .5f );
		public static float BlurFactor = .1f;
	}

	public static class BlurCompositorInstance
	{
		public static float Fuzziness = 1;
	}
}
