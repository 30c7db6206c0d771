// Stand-in for the engine's UI button (namespace Engine.UISystem): a control with Click handlers,
// which the host raises when the button is clicked.
namespace Engine.UISystem
{
	public class Button : Control
	{
		public delegate void ClickDelegate( Button sender );

		public event ClickDelegate Click;

		/// <summary>
		/// Clicks the button: its Click handlers run.
		/// </summary>
		public void PerformClick()
		{
			if( Click != null )
				Click( this );
		}
	}
}
