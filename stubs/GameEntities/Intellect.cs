// Stand-in for the SDK library GameEntities: intellects, the minds that control units, and the
// player's one. The player's look direction turns the controlled unit about Z (its yaw).
using Engine.EntitySystem;
using Engine.MathEx;

namespace GameEntities
{
	public class IntellectType : EntityType
	{
	}

	public class Intellect : Entity
	{
		/// <summary>
		/// The unit this intellect controls; null when none.
		/// </summary>
		public Unit ControlledObject { get; set; }
	}

	public class PlayerIntellectType : IntellectType
	{
	}

	public class PlayerIntellect : Intellect
	{
		static PlayerIntellect instance;

		SphereDir lookDirection;

		/// <summary>
		/// The last player intellect made becomes the instance.
		/// </summary>
		public PlayerIntellect()
		{
			instance = this;
		}

		public static PlayerIntellect Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Where the player looks; setting it turns the controlled unit to its horizontal direction.
		/// </summary>
		public SphereDir LookDirection
		{
			get { return lookDirection; }
			set
			{
				lookDirection = value;
				if( ControlledObject != null )
				{
					float half = value.Horizontal * .5f;
					ControlledObject.Rotation = new Quat( 0, 0, MathFunctions.Sin( half ), MathFunctions.Cos( half ) );
				}
			}
		}

		protected override void OnDestroy()
		{
			if( instance == this )
				instance = null;
			base.OnDestroy();
		}
	}
}
