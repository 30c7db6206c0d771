// Stand-in for the engine's screen control manager (namespace Engine.UISystem): the root control that
// holds the windows on screen and takes the key presses first.
namespace Engine.UISystem
{
	public class ScreenControlManager : Control
	{
	}
}
