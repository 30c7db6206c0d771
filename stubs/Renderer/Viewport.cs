// Stand-in for the engine's viewport (namespace Engine.Renderer): nothing is drawn; the compositors
// (post effects) added to it are kept as a list of names, each enabled or not, that a run can read.
using System.Collections.Generic;

namespace Engine.Renderer
{
	public class Viewport
	{
		List<string> compositors = new List<string>();
		List<string> enabled = new List<string>();

		/// <summary>
		/// The compositors' names in the order they were added.
		/// </summary>
		public IList<string> Compositors
		{
			get { return compositors.AsReadOnly(); }
		}

		/// <summary>
		/// Adds the compositor, disabled, at the end; adding one that is there changes nothing.
		/// </summary>
		public void AddCompositor( string name )
		{
			if( !compositors.Contains( name ) )
				compositors.Add( name );
		}

		public void RemoveCompositor( string name )
		{
			compositors.Remove( name );
			enabled.Remove( name );
		}

		/// <summary>
		/// Only a compositor that was added can be enabled.
		/// </summary>
		public void SetCompositorEnabled( string name, bool value )
		{
			enabled.Remove( name );
			if( value && compositors.Contains( name ) )
				enabled.Add( name );
		}

		public bool IsCompositorEnabled( string name )
		{
			return enabled.Contains( name );
		}
	}
}
