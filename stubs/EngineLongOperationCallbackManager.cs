// Stand-in for the engine's LongOperationCallbackManager (namespace Engine): long operations report
// their steps through it so a loading screen can stay alive. There is no loading screen here.
namespace Engine
{
	public static class LongOperationCallbackManager
	{
		public static void CallCallback( string text )
		{
		}
	}
}
