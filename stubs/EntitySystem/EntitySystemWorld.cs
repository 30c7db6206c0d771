// Stand-in for the engine's EntitySystemWorld and World (Engine.EntitySystem): runs the world
// ticks (physics step, then the entities' timers, then the deletions asked for) and holds the
// world's random numbers.
using System.Collections.Generic;
using Engine.PhysicsSystem;

namespace Engine.EntitySystem
{
	public enum SerializationModes
	{
		Map,
		Scene,
	}

	public sealed class EntitySystemWorld
	{
		static EntitySystemWorld instance = new EntitySystemWorld();

		internal List<Entity> timerEntities = new List<Entity>();

		public static EntitySystemWorld Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// There is no editor here: the world always runs the game.
		/// </summary>
		public bool IsEditor()
		{
			return false;
		}

		/// <summary>
		/// While false, Tick does nothing.
		/// </summary>
		public bool Simulation { get; set; } = true;

		public SerializationModes SerializationMode { get; set; } = SerializationModes.Map;

		/// <summary>
		/// The part of the next tick that a drawn frame shows, from 0 (the old transforms) to 1 (the
		/// current ones); MapObject.GetInterpolatedPosition blends by it.
		/// </summary>
		public float TickInterpolation { get; set; } = 1;

		/// <summary>
		/// One world tick of Entity.TickDelta seconds.
		/// </summary>
		public void Tick()
		{
			if( !Simulation )
				return;

			Entity[] entities = Entities.Instance.list.ToArray();
			foreach( Entity entity in entities )
				entity.OnWorldTickStart();

			PhysicsWorld.Instance.Simulate( Entity.TickDelta );

			foreach( Entity entity in entities )
			{
				if( !entity.deleted )
					entity.OnPhysicsStepDone();
			}

			Entity[] ticking = timerEntities.ToArray();
			foreach( Entity entity in ticking )
			{
				if( !entity.deleted && entity.HasTimer )
					entity.CallTick();
			}

			foreach( Entity entity in Entities.Instance.list.ToArray() )
			{
				if( entity.shouldDelete )
					entity.SetDeleted();
			}
			foreach( Entity entity in ticking )
			{
				if( entity.shouldDelete )
					entity.SetDeleted();
			}
		}
	}

	/// <summary>
	/// System.Random with NextFloat.
	/// </summary>
	public class WorldRandom : System.Random
	{
		/// <summary>
		/// A number in [0, 1).
		/// </summary>
		public float NextFloat()
		{
			return (float)NextDouble();
		}
	}

	public sealed class World
	{
		static World instance = new World();

		WorldRandom random = new WorldRandom();

		public static World Instance
		{
			get { return instance; }
		}

		public WorldRandom Random
		{
			get { return random; }
		}
	}
}
