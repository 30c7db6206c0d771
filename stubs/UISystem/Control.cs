// Stand-in for the engine's UI controls (namespace Engine.UISystem): nothing is drawn. A control is a
// tree node with the looks the game sets (visibility, colours, texture, text); key presses are handed
// down the tree. Windows of the game derive from it.
using System.Collections;
using System.Collections.Generic;
using Engine.MathEx;
using Engine.Renderer;

namespace Engine.UISystem
{
	public class Control
	{
		Control parent;
		ControlCollection controls;

		public Control()
		{
			controls = new ControlCollection( this );
		}

		public string Name { get; set; }

		public string Text { get; set; }

		public bool Visible { get; set; } = true;

		public ColorValue BackColor { get; set; } = new ColorValue( 1, 1, 1, 0 );

		public ColorValue ColorMultiplier { get; set; } = new ColorValue( 1, 1, 1, 1 );

		public Texture BackTexture { get; set; }

		public Control Parent
		{
			get { return parent; }
		}

		public ControlCollection Controls
		{
			get { return controls; }
		}

		/// <summary>
		/// Delivers a key press to this control; a hidden control takes none. Returns true when handled.
		/// </summary>
		public bool DoKeyDown( KeyEvent e )
		{
			if( !Visible )
				return false;
			return OnKeyDown( e );
		}

		/// <summary>
		/// Called when the control is added to a parent: a window added to the screen opens.
		/// </summary>
		protected virtual void OnAttach()
		{
		}

		//the last added child is the topmost and is asked first
		protected virtual bool OnKeyDown( KeyEvent e )
		{
			for( int n = controls.Count - 1; n >= 0; n-- )
			{
				if( controls[ n ].DoKeyDown( e ) )
					return true;
			}
			return false;
		}

		public class ControlCollection : IEnumerable<Control>
		{
			Control owner;
			List<Control> list = new List<Control>();

			internal ControlCollection( Control owner )
			{
				this.owner = owner;
			}

			public int Count
			{
				get { return list.Count; }
			}

			public Control this[ int index ]
			{
				get { return list[ index ]; }
			}

			/// <summary>
			/// Finds a descendant by names joined with '/', e.g. "Rewind3/Green"; null when missing.
			/// </summary>
			public Control this[ string path ]
			{
				get
				{
					Control current = owner;
					foreach( string name in path.Split( '/' ) )
					{
						Control found = null;
						foreach( Control child in current.controls.list )
						{
							if( child.Name == name )
							{
								found = child;
								break;
							}
						}
						if( found == null )
							return null;
						current = found;
					}
					return current;
				}
			}

			public void Add( Control control )
			{
				if( control.parent != null )
					control.parent.controls.Remove( control );
				control.parent = owner;
				list.Add( control );
				control.OnAttach();
			}

			public bool Remove( Control control )
			{
				if( !list.Remove( control ) )
					return false;
				control.parent = null;
				return true;
			}

			public IEnumerator<Control> GetEnumerator()
			{
				return list.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return list.GetEnumerator();
			}
		}
	}
}
