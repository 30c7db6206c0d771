using System;
using System.Collections.Generic;
using System.IO;
using Core;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.UISystem;
using Game;
using GameEntities;

// The engine's part, and no more: it sets up the stand-in world, loads the level (see Level.cs),
// opens the in-game window and feeds it the lines of standard input: a key name is pressed on the
// window, "tick N" runs N world ticks (1/30 s each), "look DEGREES" turns the player's look (the
// mouse), "click NAME" clicks the button of that name on screen, "menu" leaves the level for the
// main menu. A map load that the game asks for loads the level again under that name.
// Usage: Example.exe PROFILE < input
static class Program
{
	static int messagesShown;

	static void Main( string[] args )
	{
		new GameEngineApp();
		MainMenuWindow.usingProfile = args.Length > 0 ? args[ 0 ] : "Player";
		string profileFolder = "./UserSettings/Profiles/" + MainMenuWindow.usingProfile;
		if( !Directory.Exists( profileFolder ) )
		{
			Directory.CreateDirectory( profileFolder );
			GameSystem.SaveDefault();
		}
		GameSystem.LoadLevelStats();

		Level.DefineTypes();
		LoadMap( @"Maps\Chapter 1 - Example\Map.map" );
		PrintState( "start" );

		string line;
		while( ( line = Console.ReadLine() ) != null )
		{
			line = line.Trim();
			if( line == "" || line.StartsWith( "#" ) )
			{
				Console.WriteLine( line );
				continue;
			}
			if( line.StartsWith( "tick " ) )
			{
				for( int n = int.Parse( line.Substring( 5 ) ); n > 0; n-- )
				{
					EntitySystemWorld.Instance.Tick();
					PrintMessages();
					if( GameEngineApp.Instance.NeedMapLoadName != null )
						LoadMap( GameEngineApp.Instance.NeedMapLoadName );
				}
			}
			else if( line.StartsWith( "look " ) )
				PlayerIntellect.Instance.LookDirection = new SphereDir( new Degree( float.Parse( line.Substring( 5 ) ) ).InRadians(), 0 );
			else if( line.StartsWith( "click " ) )
				FindButton( GameEngineApp.Instance.ControlManager, line.Substring( 6 ) ).PerformClick();
			else if( line == "menu" )
				LoadMenu();
			else
				GameEngineApp.Instance.ControlManager.DoKeyDown( new KeyEvent( GameSystem.StringToEKey( line ) ) );
			PrintMessages();
			PrintState( line );
		}
		LogicSystem.Timer_.Stop();
		GameSystem.SaveLevelStats();
	}

	// Closes the windows on screen and unloads the map there is.
	static void Unload()
	{
		if( Map.Instance == null )
			return;
		foreach( Control control in new List<Control>( GameEngineApp.Instance.ControlManager.Controls ) )
			GameEngineApp.Instance.ControlManager.Controls.Remove( control );
		GameSystem.LogicSystem.SetDeleted();
		GameSystem.Achievements.SetDeleted();
		PlayerIntellect.Instance?.SetDeleted();
		Map.Instance.SetDeleted();
	}

	// Unloads the map there is, loads the level under the name and opens a new in-game window on it.
	static void LoadMap( string mapName )
	{
		GameEngineApp.Instance.NeedMapLoadName = null;
		Unload();
		Console.WriteLine( "load " + mapName );
		Level.Load( mapName );
		GameEngineApp.Instance.ControlManager.Controls.Add( new PulseShiftWindow() );
		PrintMessages();
	}

	// Leaves the level, loads the menu's map and opens the main menu on it.
	static void LoadMenu()
	{
		Unload();
		Console.WriteLine( "load the menu" );
		Level.LoadMenu();
		GameEngineApp.Instance.ControlManager.Controls.Add( new MainMenuWindow() );
	}

	static Button FindButton( Control parent, string name )
	{
		foreach( Control control in parent.Controls )
		{
			Button button = control as Button ?? FindButton( control, name );
			if( button != null && button.Name == name )
				return button;
		}
		return null;
	}

	static void PrintMessages()
	{
		for( ; messagesShown < GameEngineApp.Instance.ScreenMessages.Count; messagesShown++ )
			Console.WriteLine( "  message: " + GameEngineApp.Instance.ScreenMessages[ messagesShown ] );
	}

	static void PrintState( string input )
	{
		LogicSystem logic = GameSystem.LogicSystem;
		string compositors = string.Join( " ", RendererWorld.Instance.DefaultViewport.Compositors );
		if( PulseShiftWindow.GetPlayerUnit() == null )
		{
			Console.WriteLine( "{0,-8} level list {1} compositors [{2}] banner alpha {3}", input, MainMenuWindow.LevelsActive ? "open" : "closed",
				compositors, MainMenuWindow.Ach.ColorMultiplier.Alpha );
			return;
		}
		List<string> powers = new List<string>();
		if( logic.TimeWarp_temp || logic.TimeWarp_tempInverse )
			powers.Add( "Rewind" );
		// A power in use lights its HUD button.
		foreach( Control button in new Control[] { PulseShiftWindow.LowGravity, PulseShiftWindow.FreezeTime, PulseShiftWindow.Visualize,
			PulseShiftWindow.Recharge, PulseShiftWindow.Projection } )
		{
			if( button.BackColor != PulseShiftWindow.TempCf )
				powers.Add( button.Name );
		}
		List<string> screen = new List<string>();
		foreach( Control control in GameEngineApp.Instance.ControlManager.Controls )
			screen.Add( control.GetType().Name );
		Console.WriteLine( "{0,-8} energy {1} life {2} holokeys {3} player {4} powers [{5}] compositors [{6}] screen [{7}]", input,
			logic.TimeEnergy, logic.LifeEnergy, logic.HoloKeys, PulseShiftWindow.GetPlayerUnit().Position, string.Join( " ", powers ),
			compositors, string.Join( " ", screen ) );
	}
}
