/*
 * Serialized movement settings for MovingPlatform: a per-tick step vector, how many steps to take
 * before turning back, the alias of the room attachment that moves, and an optional material that
 * turns on energy use.
 */
using System.ComponentModel;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;
using Engine.PhysicsSystem;

namespace Core
{
	/// <summary>
	/// Defines a type of <see cref="MovingPlatform"/>.
	/// </summary>
	public class MovingPlatformType : LogicObjectType
	{
		/// <summary>
		/// The X, Y and Z values form the step added to the moved object each tick and also scale
		/// the forward push given to the player unit.
		/// </summary>
		[FieldSerialize]
		private float xDirection;

		[FieldSerialize]
		private float yDirection;

		[FieldSerialize]
		private float zDirection;

		/// <summary>
		/// Zero keeps the object still, while Length still cycles.
		/// </summary>
		[FieldSerialize]
		private int howManyTicks;

		[FieldSerialize]
		private string usedAlias = "";

		[FieldSerialize]
		private string switchMaterial = "";

		[DefaultValue(0)]
		public float XDirection
		{
			get { return xDirection; }
			set { xDirection = value; }
		}

		[DefaultValue(0)]
		public float YDirection
		{
			get { return yDirection; }
			set { yDirection = value; }
		}

		[DefaultValue(0)]
		public float ZDirection
		{
			get { return zDirection; }
			set { zDirection = value; }
		}

		[DefaultValue(0)]
		public int HowManyTicks
		{
			get { return howManyTicks; }
			set { howManyTicks = value; }
		}

		[DefaultValue("")]
		public string UsedAlias
		{
			get { return usedAlias; }
			set { usedAlias = value; }
		}

		[DefaultValue("")]
		public string SwitchMaterial
		{
			get { return switchMaterial; }
			set { switchMaterial = value; }
		}
	}
}
