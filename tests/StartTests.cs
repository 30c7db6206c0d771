using Core;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Engine.UISystem;
using Game;
using Xunit;

// The start: the in-game window runs the power bound to a key, and when it opens after the rupture's
// way back it restores the level saved at the crack.
public class StartTests
{
	[Fact]
	public void KeyOnTheWindowTogglesTheBoundPower()
	{
		using var level = new TestLevel();
		GameSystem.LowGravity = EKeys.G;
		try
		{
			Assert.True( level.Window.DoKeyDown( new KeyEvent( EKeys.G ) ) );
			Assert.Equal( new Vec3( 0, 0, -5 ), PhysicsWorld.Instance.Gravity );
			Assert.NotEqual( PulseShiftWindow.TempCf, PulseShiftWindow.LowGravity.BackColor );
			level.Window.DoKeyDown( new KeyEvent( EKeys.G ) );
			Assert.Equal( new Vec3( 0, 0, -10 ), PhysicsWorld.Instance.Gravity );
			// The old key is no longer bound, and a key bound to nothing is not taken.
			Assert.False( level.Window.DoKeyDown( new KeyEvent( EKeys.C ) ) );
			Assert.Equal( new Vec3( 0, 0, -10 ), PhysicsWorld.Instance.Gravity );
		}
		finally
		{
			GameSystem.LowGravity = EKeys.C;
		}
	}

	[Fact]
	public void WindowOpenedAfterCrackOutRestoresTheSavedLevel()
	{
		using( var before = new TestLevel() )
		{
			before.Player.Position = new Vec3( 3, 2, .9f );
			GameSystem.LogicSystem.CrackIn();
		}
		using var level = new TestLevel( start: false );
		GameSystem.CrackOut = true;
		GameEngineApp.Instance.ControlManager.Controls.Add( level.Window );
		Assert.NotNull( GameSystem.LogicSystem );
		Assert.Equal( new Vec3( 3, 2, .9f ), level.Player.Position );
		GameSystem.CrackOut = false;
	}
}
