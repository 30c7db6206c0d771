using Core;
using Engine.MathEx;
using Engine.UISystem;
using GameEntities;

namespace Game
{
	/// <summary>
	/// The in-game window with its HUD: a button for each power, the cross, the blood overlay, the
	/// achievement popup and the rewind charges.
	/// </summary>
	public class PulseShiftWindow : GameWindow
	{
		public static bool isHDR;

		/// <summary>
		/// The colour of a HUD button whose power is not in use.
		/// </summary>
		public static ColorValue TempCf = new ColorValue( 1, 1, 1, 1 );

		public static Control FreezeTime;
		public static Control LowGravity;
		public static Control Visualize;
		public static Control Recharge;
		public static Control Projection;
		public static Control Cross;
		public static Control Blood;
		public static Control Ach;
		public static Control hudControl;

		/// <summary>
		/// The map that the crack loads.
		/// </summary>
		public static string CrackLevel;

		public PulseShiftWindow()
		{
			hudControl = AddControl( this, "HUD" );
			FreezeTime = AddControl( hudControl, "FreezeTime" );
			LowGravity = AddControl( hudControl, "LowGravity" );
			Visualize = AddControl( hudControl, "Visualize" );
			Recharge = AddControl( hudControl, "Recharge" );
			Projection = AddControl( hudControl, "Projection" );
			foreach( Control button in new Control[] { FreezeTime, LowGravity, Visualize, Recharge, Projection } )
				button.BackColor = TempCf;
			for( int n = 1; n <= 3; n++ )
				AddControl( AddControl( hudControl, "Rewind" + n ), "Green" );
			Cross = AddControl( hudControl, "Cross" );
			Cross.Visible = false;
			Blood = AddControl( hudControl, "Blood" );
			Blood.ColorMultiplier = new ColorValue( 1, 1, 1, 0 );
			Ach = AddControl( hudControl, "Ach" );
			Ach.Visible = false;
		}

		// The app opens the window (adds it to its ControlManager) once a map is loaded: the level
		// starts, and when the rupture brings the player back, its saved state comes back too.
		protected override void OnAttach()
		{
			base.OnAttach();
			GameSystem.InitSystem();
			if( GameSystem.CrackOut )
				Rupture.LoadRupture();
		}

		// A key runs the power bound to it in GameSystem.
		protected override bool OnKeyDown( KeyEvent e )
		{
			LogicSystem logic = GameSystem.LogicSystem;
			if( e.Key == GameSystem.Rewind )
				logic.TimeWarper();
			else if( e.Key == GameSystem.LowGravity )
				logic.LowGravity();
			else if( e.Key == GameSystem.FreezeTime )
				logic.TimeFreezer();
			else if( e.Key == GameSystem.Visualize )
				logic.Visualize();
			else if( e.Key == GameSystem.Recharge )
				logic.Recharge();
			else if( e.Key == GameSystem.Projection )
				logic.Project();
			else
				return base.OnKeyDown( e );
			return true;
		}

		static Control AddControl( Control parent, string name )
		{
			Control control = new Control();
			control.Name = name;
			parent.Controls.Add( control );
			return control;
		}

		/// <summary>
		/// The unit that the player controls; null when there is none (in the menu).
		/// </summary>
		public static Unit GetPlayerUnit()
		{
			if( PlayerIntellect.Instance == null )
				return null;
			return PlayerIntellect.Instance.ControlledObject as Unit;
		}
	}
}
