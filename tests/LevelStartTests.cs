using System;
using Core;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Game;
using GameEntities;
using Xunit;

// The level start: GameSystem.InitSystem() on a level as the map gives it (see TestLevel).
public class LevelStartTests : IDisposable
{
	TestLevel level = new TestLevel( start: false );

	public void Dispose()
	{
		level.Dispose();
	}

	[Fact]
	public void InitSystemStartsTheLevel()
	{
		PlayerCharacter player = level.Player;
		GameSystem.InitSystem();

		Assert.NotNull( GameSystem.LogicSystem );
		Assert.NotNull( GameSystem.Achievements );
		Assert.Equal( "HoloMap", player.ActiveWeapon.Type.Name );
		Assert.Same( player.ActiveWeapon.GetAttachedObjectByAlias( "HoloMap" ), GameSystem.HoloMap );
		Assert.False( GameSystem.HoloMap.Visible );
		Assert.True( LogicSystem.Timer_.Enabled );
		Assert.Equal( 1, GameSystem.LogicSystem.TimeWarpNextUse );
		Assert.Equal( new Vec3( 0, 0, -10 ), PhysicsWorld.Instance.Gravity );

		// Each world tick runs LogicSystem.OnTick, whose recorder counts the frames it holds.
		level.Tick( 3 );
		Assert.Equal( 4, GameSystem.LogicSystem.TimeWarpNextUse );
	}
}
