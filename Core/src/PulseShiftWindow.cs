using Core;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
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

		// A key runs the power bound to it in GameSystem; Use uses the object in sight, Disabler ends
		// the rewind or the powers.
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
			else if( e.Key == GameSystem.Use )
			{
				Interactivity interactivity = GetInteractivityInSight();
				if( interactivity != null )
					interactivity.Interact();
			}
			else if( e.Key == GameSystem.Disabler )
			{
				logic.DisableRewind();
				logic.DisableEffects();
			}
			else
				return base.OnKeyDown( e );
			return true;
		}

		/// <summary>
		/// The first object along the player's look within 2 m, when it is a shown Interactivity (one
		/// not yet materialized, or hidden in the room once taken, is not in sight); null otherwise.
		/// </summary>
		static Interactivity GetInteractivityInSight()
		{
			Unit unit = GetPlayerUnit();
			Ray ray = new Ray( unit.Position, PlayerIntellect.Instance.LookDirection.GetVector() * 2 );
			foreach( RayCastResult hit in PhysicsWorld.Instance.RayCastPiercing( ray, (int)ContactGroup.CastOnlyContact ) )
			{
				MapObject obj = MapObject.GetByBody( hit.Shape.Body );
				Interactivity interactivity = obj as Interactivity;
				if( obj == unit || ( interactivity != null && !IsShown( interactivity ) ) )
					continue;
				return interactivity;
			}
			return null;
		}

		static bool IsShown( Interactivity interactivity )
		{
			if( interactivity.AttachedObjects.Length > 0 && !interactivity.AttachedObjects[ 0 ].Visible )
				return false;
			MapObject room = (MapObject)Entities.Instance.GetByName( "room" );
			foreach( MapObjectAttachedObject attached in room.AttachedObjects )
			{
				MapObjectAttachedMapObject carrier = attached as MapObjectAttachedMapObject;
				if( carrier != null && carrier.MapObject == interactivity && !carrier.Visible )
					return false;
			}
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
