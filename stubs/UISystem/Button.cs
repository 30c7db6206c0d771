// Stand-in for the engine's UI button (namespace Engine.UISystem): a control whose click, given by
// PerformClick, calls its Click handlers.
namespace Engine.UISystem
{
	public class Button : Control
	{
		public delegate void ClickDelegate( Button sender );

		public event ClickDelegate Click;

		public void PerformClick()
		{
			if( Click != null )
				Click( this );
		}
	}
}
