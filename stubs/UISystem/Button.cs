// Stand-in for the engine's UI button (namespace Engine.UISystem): a control with Click handlers.
namespace Engine.UISystem
{
	public class Button : Control
	{
		public delegate void ClickDelegate( Button sender );

		public event ClickDelegate Click;
	}
}
