/*
 * Drives each level object through a TestLevel built around one placed object. Type sets up a
 * shared entity type, and Place builds the level with an object of that type attached to the room
 * under the alias Obj. The tests then move the player, call Interact or send keys to the window,
 * and tick the world. They read the object's material and position, the room's attached objects
 * and GameSystem's static state. That state, the bloom scale and the engine app outlive each test,
 * so the constructor clears what a test reads and Dispose puts back what one changes.
 */
using System;
using System.Collections.Generic;
using Core;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.UISystem;
using Game;
using GameCommon;
using GameEntities;
using Xunit;

// Level objects (ElektroSchemePlatform, FinishObject, ForceButton, Interactivity, MovingPlatform,
// SpecialObject, TurboPlatform), each attached to the room as a map places it (see TestLevel),
// ticked by the world and touched by the player through the physics stand-in.
public class LevelObjectTests : IDisposable
{
	TestLevel level;
	/// <summary>
	/// Read when each test object is created, so Dispose can put back whatever a test leaves in it.
	/// </summary>
	float bloomScale = LDRBloomCompositorInstance.BloomScale;

	// The player standing on an object placed at (3, 0, 0.5).
	static readonly Vec3 OnIt = new Vec3( 3, 0, 1.9f );

	public LevelObjectTests()
	{
		// The app is made once and kept for every later test; only its messages, its pending map
		// load and the time freeze are reset.
		if( GameEngineApp.Instance == null )
			new GameEngineApp();
		GameEngineApp.Instance.ScreenMessages.Clear();
		GameEngineApp.Instance.NeedMapLoadName = null;
		LogicSystem.TimeFreeze = false;
	}

	public void Dispose()
	{
		// The level goes first. The player's character type outlives the level, so its walk force
		// is set back to 6000 for the next one.
		level.Dispose();
		( (CharacterType)level.Player.Type ).WalkForce = 6000;
		GameSystem.Dynamic = false;
		GameSystem.Difficulty = 0;
		GameSystem.RewindsLeft = -1;
		GameSystem.BonusTaken = false;
		GameSystem.CrackStatus = "";
		Achievements.TimeTravelerCounter = "0";
		LDRBloomCompositorInstance.BloomScale = bloomScale;
		// The turbo platform turns RadialBlur on. Removing it here keeps the next test's viewport
		// free of it.
		RendererWorld.Instance.DefaultViewport.RemoveCompositor( "RadialBlur" );
	}

	IList<string> Messages
	{
		get { return GameEngineApp.Instance.ScreenMessages; }
	}

	// A type with one mesh, whose materializing wait (were it ever counted) is longer than any test.
	static T Type<T>( string name, System.Type entityClass ) where T : LogicObjectType
	{
		var type = (T)TestLevel.Type( name, entityClass );
		// Types keep their names between tests and come back already filled, so the mesh is added
		// only the first time.
		if( type.AttachedObjects.Count == 0 )
			type.AttachedObjects.Add( new MapObjectTypeAttachedMesh { MeshName = "Models/Pad.mesh" } );
		// Materializing times are reset on every call, because PlaceMoving lowers them on the same
		// kind of type.
		type.RandomMin = type.RandomMax = 100;
		type.BaseMaterial = "Base";
		return type;
	}

	// The level, with an object of the type attached to the room as "Obj" and the room's other things.
	T Place<T>( string typeName, Vec3 offset, params MapObjectTypeAttachedObject[] more ) where T : MapObject
	{
		level = new TestLevel( room =>
		{
			room.AttachedObjects.Add( new MapObjectTypeAttachedMapObject { Alias = "Obj", TypeName = typeName, PositionOffset = offset } );
			room.AttachedObjects.AddRange( more );
		} );
		// The room's Obj is a MapObjectAttachedMapObject, and its MapObject is the placed object
		// returned here.
		return (T)( (MapObjectAttachedMapObject)level.Room.GetAttachedObjectByAlias( "Obj" ) ).MapObject;
	}

	static MapObjectTypeAttachedMesh Bridge()
	{
		// Gives the button tests a target: a mesh 3 m behind the object's spot and 2 m up.
		return new MapObjectTypeAttachedMesh { Alias = "Bridge", MeshName = "Models/Bridge.mesh", PositionOffset = new Vec3( -3, 0, 2 ) };
	}

	static string Material( MapObject obj )
	{
		// Reads the first attached mesh's first sub-object, where the tests expect Base, Scheme,
		// Pressed or Charged.
		return ( (MapObjectAttachedMesh)obj.AttachedObjects[ 0 ] ).MeshObject.SubObjects[ 0 ].MaterialName;
	}

	[Fact]
	public void ElektroSchemeShowsItsSchemeUntilNothingIsOnIt()
	{
		var type = Type<ElektroSchemePlatformType>( "ElektroPad", typeof( ElektroSchemePlatform ) );
		type.SchemeMaterial = "Scheme";
		type.ReturnIn = 4;
		var pad = Place<ElektroSchemePlatform>( "ElektroPad", new Vec3( 3, 0, .5f ) );
		level.Player.Position = OnIt;

		level.Tick( 2 );
		Assert.Equal( "Scheme", Material( pad ) );
		// After 8 ticks on the pad in all, well past ReturnIn of 4, the scheme still shows. One
		// tick after the player steps off, Base is back.
		level.Tick( 6 );
		Assert.Equal( "Scheme", Material( pad ) );
		level.Player.Position = new Vec3( 0, 0, .9f );
		level.Tick();
		Assert.Equal( "Base", Material( pad ) );
	}

	// A gate whose Obj1 lies 3 below its Obj2, needing 2 holo keys, with the player on it.
	FinishObject PlaceFinish( int holoKeys )
	{
		var type = Type<FinishObjectType>( "FinishGate", typeof( FinishObject ) );
		// A count of 1 means only the mesh from Type is present, so the two marks are added once
		// per type.
		if( type.AttachedObjects.Count == 1 )
		{
			type.AttachedObjects.Add( new MapObjectTypeAttachedMesh { Alias = "Obj1", MeshName = "Models/Mark.mesh" } );
			type.AttachedObjects.Add( new MapObjectTypeAttachedMesh { Alias = "Obj2", MeshName = "Models/Mark.mesh", PositionOffset = new Vec3( 0, 0, 3 ) } );
		}
		type.HoloKeysNeed = 2;
		var finish = Place<FinishObject>( "FinishGate", new Vec3( 3, 0, .5f ) );
		GameSystem.LogicSystem.HoloKeys = holoKeys;
		level.Player.Position = OnIt;
		return finish;
	}

	[Fact]
	public void FinishStopsTheClockWithAllHoloKeys()
	{
		var finish = PlaceFinish( 2 );
		level.Tick();
		// All keys in hand: one tick stops the level timer and takes the gate out of the map's
		// children.
		Assert.False( LogicSystem.Timer_.Enabled );
		Assert.DoesNotContain( finish, level.Map.Children );
	}

	[Fact]
	public void FinishRefusesUpsideDownAndWithoutAllKeys()
	{
		var finish = PlaceFinish( 2 );
		// Quat(1, 0, 0, 0) is a half turn about X, so Obj2 ends up below Obj1. Even with both
		// keys, the gate then stays and shows no message.
		finish.Rotation = new Quat( 1, 0, 0, 0 );
		level.Tick();
		Assert.Contains( finish, level.Map.Children );
		Assert.Empty( Messages );

		finish.Rotation = Quat.Identity;
		GameSystem.LogicSystem.HoloKeys = 1;
		// With one key of two, 30 ticks give exactly one message and the 31st tick adds a second.
		// The timer keeps running.
		level.Tick( 30 );
		Assert.Equal( new[] { "Need all Holokeys !" }, Messages );
		level.Tick();
		Assert.Equal( 2, Messages.Count );
		Assert.True( LogicSystem.Timer_.Enabled );
	}

	[Fact]
	public void ForceButtonShiftsAndFlipsItsTargetOnceThenSinks()
	{
		var type = Type<ForceButtonType>( "PressButton", typeof( ForceButton ) );
		type.ObjectAction = "flippuzzle";
		type.ObjectAlias = "Bridge";
		var button = Place<ForceButton>( "PressButton", new Vec3( 3, 0, .5f ), Bridge() );
		var bridge = level.Room.GetAttachedObjectByAlias( "Bridge" );
		level.Player.Position = OnIt;

		level.Tick( 10 );
		// After 10 ticks, the bridge's forward has turned from +X to −X, the bridge has shifted
		// 0.6823 along x, and the button's mesh has sunk 0.2.
		Assert.True( bridge.RotationOffset.GetForward().Equals( new Vec3( -1, 0, 0 ), 1e-5f ) );
		Assert.True( bridge.PositionOffset.Equals( new Vec3( -3 + .6823f, 0, 2 ), 1e-5f ) );
		Assert.True( button.AttachedObjects[ 0 ].PositionOffset.Equals( new Vec3( 0, 0, -.2f ), 1e-5f ) );
	}

	Interactivity PlaceInteractivity( string interaction, string alias, params MapObjectTypeAttachedObject[] more )
	{
		var type = Type<InteractivityType>( "InterObject", typeof( Interactivity ) );
		// Interaction chooses what Interact does; these tests use holokey, helper, bonus, button
		// and teleport.
		type.Interaction = interaction;
		type.ObjectAlias = alias;
		type.ObjectAction = "flip";
		type.SwitchMaterial = "Pressed";
		type.HelperText = "Jump!";
		// The object is placed 2 m up, not at .5 like the floor objects.
		return Place<Interactivity>( "InterObject", new Vec3( 3, 0, 2 ), more );
	}

	[Fact]
	public void HoloKeyIsTakenUprightFromTheGround()
	{
		var key = PlaceInteractivity( "holokey", "Obj" );
		key.Interact();
		Assert.Equal( 1, GameSystem.LogicSystem.HoloKeys );
		Assert.Equal( "Obj", GameSystem.HolokeysAlias[ 0 ] );
		Assert.False( level.Room.GetAttachedObjectByAlias( "Obj" ).Visible );
		// The message counts the keys taken against FinishObject.HoloKeysNeed.
		Assert.Equal( "Total holo keys  1 of " + FinishObject.HoloKeysNeed, Messages[ 0 ] );

		// At z 5 the player is off the ground, so the use is refused with a message and no key.
		level.Player.Position = new Vec3( 0, 0, 5 );
		key.Interact();
		Assert.Equal( "You need to be on the ground!", Messages[ 1 ] );
		level.Player.Position = new Vec3( 0, 0, .9f );
		// Back on the floor at .9 but with the key upside down, a use adds neither a key nor a
		// message.
		key.Rotation = new Quat( 1, 0, 0, 0 );
		key.Interact();
		Assert.Equal( 1, GameSystem.LogicSystem.HoloKeys );
		Assert.Equal( 2, Messages.Count );
	}

	// Use (E) on the window uses the Interactivity in sight: the first thing along the look within 2 m,
	// not one hidden (a key already taken).
	[Fact]
	public void UseTakesTheHoloKeyInSightOnce()
	{
		var type = Type<InteractivityType>( "SightKey", typeof( Interactivity ) );
		type.Interaction = "holokey";
		type.ObjectAlias = "Obj";
		( (MapObjectTypeAttachedMesh)type.AttachedObjects[ 0 ] ).Collision = true;
		// Collision on the mesh lets the use check along the look hit this key, 1.5 m in front of
		// the player.
		Place<Interactivity>( "SightKey", new Vec3( 1.5f, 0, .5f ) );
		var use = new KeyEvent( GameSystem.Use );

		// Facing away (yaw PI), the key press is handled, so DoKeyDown returns true, but nothing
		// is in sight.
		level.Intellect.LookDirection = new SphereDir( MathFunctions.PI, 0 );
		Assert.True( level.Window.DoKeyDown( use ) );
		Assert.Equal( 0, GameSystem.LogicSystem.HoloKeys );
		level.Intellect.LookDirection = SphereDir.Zero;
		level.Window.DoKeyDown( use );
		Assert.Equal( 1, GameSystem.LogicSystem.HoloKeys );
		// The taken key is hidden, so a second press finds nothing.
		level.Window.DoKeyDown( use );
		Assert.Equal( 1, GameSystem.LogicSystem.HoloKeys );
	}

	[Fact]
	public void HelperShowsItsTextAndBonusRefillsTheRewinds()
	{
		var obj = PlaceInteractivity( "helper", "Obj" );
		var controls = GameEngineApp.Instance.ControlManager.Controls;
		obj.Interact();
		// The helper's box is the last control added. It is removed so it doesn't stay open over
		// later checks.
		var box = (MessageBoxWindow)controls[ controls.Count - 1 ];
		Assert.Equal( "Jump!", box.Controls[ "Text" ].Text );
		controls.Remove( box );

		// Rewinds are emptied and the second rewind light is hidden, so the bonus's refill shows
		// in both.
		GameSystem.Difficulty = -1;
		GameSystem.RewindsLeft = 0;
		PulseShiftWindow.hudControl.Controls[ "Rewind2/Green" ].Visible = false;
		// This changes the shared type; PlaceInteractivity sets Interaction again for every test.
		obj.Type.Interaction = "bonus";
		obj.Interact();
		Assert.True( GameSystem.BonusTaken );
		Assert.Equal( 3, GameSystem.RewindsLeft );
		Assert.True( PulseShiftWindow.hudControl.Controls[ "Rewind2/Green" ].Visible );
		Assert.False( level.Room.GetAttachedObjectByAlias( "Obj" ).Visible );
	}

	[Fact]
	public void ButtonFlipsItsTargetAndIsPressedForFourTicks()
	{
		var button = PlaceInteractivity( "button", "Bridge", Bridge() );
		var bridge = level.Room.GetAttachedObjectByAlias( "Bridge" );
		button.Interact();
		// The second use, right after the first, changes nothing: after two uses the forward is
		// −X, not back at +X.
		button.Interact();
		Assert.True( bridge.RotationOffset.GetForward().Equals( new Vec3( -1, 0, 0 ), 1e-5f ) );
		// The button shows Pressed for three ticks and Base on the fourth. Only then does a use
		// flip the bridge back to +X.
		level.Tick( 3 );
		Assert.Equal( "Pressed", Material( button ) );
		level.Tick();
		Assert.Equal( "Base", Material( button ) );
		button.Interact();
		Assert.True( bridge.RotationOffset.GetForward().Equals( new Vec3( 1, 0, 0 ), 1e-5f ) );
	}

	[Fact]
	public void TeleportEndsTheProjectionWhereTheProjectionIs()
	{
		var teleport = PlaceInteractivity( "teleport", "Obj" );
		teleport.Interact();
		// With no projection running, the teleport changes nothing.
		Assert.False( GameSystem.LogicSystem.Projection );
		GameSystem.LogicSystem.Project();
		level.Player.Position = new Vec3( 5, 2, .9f );
		teleport.Interact();
		Assert.False( GameSystem.LogicSystem.Projection );
		// Ending the projection through the teleport leaves the player where the projected body
		// stands. Project, by contrast, sends the player back to where it started.
		Assert.Equal( new Vec3( 5, 2, .9f ), level.Player.Position );
	}

	MovingPlatform PlaceMoving( string switchMaterial, int howManyTicks, Vec3 offset )
	{
		var type = Type<MovingPlatformType>( "MovingLift", typeof( MovingPlatform ) );
		// Each step moves the platform 0.1 along x, HowManyTicks steps in each direction.
		type.XDirection = .1f;
		type.HowManyTicks = howManyTicks;
		type.UsedAlias = "Obj";
		type.SwitchMaterial = switchMaterial;
		// Materialized in two ticks in dynamic mode, and ticking on.
		type.RandomMin = type.RandomMax = 1;
		type.AdvancedTimerUse = true;
		GameSystem.Dynamic = true;
		return Place<MovingPlatform>( "MovingLift", offset );
	}

	[Fact]
	public void MovingPlatformGoesBackAndForthCarryingThePlayer()
	{
		var platform = PlaceMoving( "", 3, new Vec3( 3, 0, .5f ) );
		level.Player.Position = OnIt;
		var xs = new List<double>();
		var playerXs = new List<float>();
		for( int n = 0; n < 9; n++ )
		{
			level.Tick();
			xs.Add( Math.Round( platform.Position.X, 2 ) );
			playerXs.Add( level.Player.PhysicsModel.Bodies[ 0 ].Position.X );
		}
		// With 3 steps, the platform goes out to 3.3, holds one tick at the turn, then comes back
		// through 3.2, 3.1 and 3 to 2.9 and returns to 3.
		Assert.Equal( new[] { 3.1, 3.2, 3.3, 3.3, 3.2, 3.1, 3, 2.9, 3 }, xs );
		// The player rides along: at the platform's 3.3 on the third tick, and between 3 and 3.15
		// on the seventh.
		Assert.InRange( playerXs[ 2 ], 3.29f, 3.31f );
		Assert.InRange( playerXs[ 6 ], 3f, 3.15f );
		level.Player.Position = new Vec3( 0, 0, .9f );
		level.Tick();
		Assert.Equal( 1, TestLevel.Handlers( platform ) );
	}

	[Fact]
	public void MovingPlatformRunsOnTheRechargersEnergy()
	{
		var platform = PlaceMoving( "Charged", 10, new Vec3( 3, 0, .9f ) );
		level.Tick( 3 );
		// Without energy, the platform stays put for three ticks.
		Assert.Equal( 3f, platform.Position.X );

		// Charged 2 a tick for two ticks, the recharger's shot along the player's look gives it 4.
		GameSystem.LogicSystem.Recharge();
		level.Tick( 2 );
		GameSystem.LogicSystem.Recharge();
		level.Tick();
		Assert.Equal( "Charged", Material( platform ) );
		level.Tick( 5 );
		// The 4 energy gives 4 steps of 0.1, from 3 to 3.4. With none left, the material is back
		// to Base.
		Assert.Equal( 3.4, Math.Round( platform.Position.X, 2 ) );
		Assert.Equal( "Base", Material( platform ) );
	}

	[Fact]
	public void SpecialObjectSendsThePlayerThroughTheRupture()
	{
		var type = Type<SpecialObjectType>( "RuptureGate", typeof( SpecialObject ) );
		// Script names the map that is later waiting to load.
		type.Script = @"Maps\Chapter 2 - Hypergate\Map.map";
		Achievements.TimeTravelerCounter = "0";
		var gate = Place<SpecialObject>( "RuptureGate", new Vec3( 3, 0, .5f ) );
		level.Player.Position = OnIt;

		level.Tick();
		Assert.True( GameSystem.CrackOut );
		// The counter is set to exactly this string.
		Assert.Equal( "1000000000", Achievements.TimeTravelerCounter );
		Assert.DoesNotContain( gate, level.Map.Children );
		// 110 ticks later, the script's map is the one waiting to load.
		level.Tick( 110 );
		Assert.Equal( type.Script, GameEngineApp.Instance.NeedMapLoadName );
	}

	[Fact]
	public void TurboPlatformPushesAlongItsForwardAndBlursTheView()
	{
		Type<TurboPlatformType>( "TurboPad", typeof( TurboPlatform ) ).Strength = 5;
		Place<TurboPlatform>( "TurboPad", new Vec3( 3, 0, .5f ) );
		// A quarter turn about Z, so the pad's forward, +X, now points along +Y.
		level.Room.GetAttachedObjectByAlias( "Obj" ).RotationOffset = new Quat( 0, 0, .7071068f, .7071068f );
		var viewport = RendererWorld.Instance.DefaultViewport;
		var body = level.Player.PhysicsModel.Bodies[ 0 ];
		level.Player.Position = OnIt;

		level.Tick();
		// One tick moves the player 5 along y (the Strength), with velocity 5 along y.
		Assert.True( level.Player.Position.Equals( new Vec3( 3, 5, 1.9f ), .01f ) );
		Assert.True( body.LinearVelocity.Equals( new Vec3( 0, 5, 0 ), .01f ) );
		Assert.True( viewport.IsCompositorEnabled( "RadialBlur" ) );
		level.Tick( 2 );
		// Two ticks on, the blur compositor is gone and the y velocity is 10.
		Assert.DoesNotContain( "RadialBlur", viewport.Compositors );
		Assert.Equal( 10, body.LinearVelocity.Y, 2 );
	}
}
