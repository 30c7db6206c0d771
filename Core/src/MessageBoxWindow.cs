using Engine.UISystem;

namespace Game
{
	/// <summary>
	/// A box with a caption, a text and an OK button; the button closes the box and calls the
	/// handler when there is one.
	/// </summary>
	public class MessageBoxWindow : Control
	{
		Button.ClickDelegate handler;

		public MessageBoxWindow( string text, string caption, Button.ClickDelegate handler )
		{
			this.handler = handler;
			Name = "MessageBox";
			Control captionControl = new Control();
			captionControl.Name = "Caption";
			captionControl.Text = caption;
			Controls.Add( captionControl );
			Control textControl = new Control();
			textControl.Name = "Text";
			textControl.Text = text;
			Controls.Add( textControl );
			Button button = new Button();
			button.Name = "OK";
			button.Text = "OK";
			button.Click += Button_Click;
			Controls.Add( button );
		}

		void Button_Click( Button sender )
		{
			if( Parent != null )
				Parent.Controls.Remove( this );
			if( handler != null )
				handler( sender );
		}
	}
}
