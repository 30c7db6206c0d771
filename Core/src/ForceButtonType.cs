/*
 * Serialized settings for ForceButton: up to three aliases of objects attached to the "room"
 * entity, a position offset paired with each, and the action string that ForceButton compares with
 * "flip" and "flippuzzle".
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
	/// Defines a type of <see cref="ForceButton"/>.
	/// </summary>
	public class ForceButtonType : LogicObjectType
	{
		[FieldSerialize]
		private string objectAlias;

		[FieldSerialize]
		private string objectAlias2;

		[FieldSerialize]
		private string objectAlias3;

		/// <summary>
		/// Each offset defaults to (-0.6823, 0, 0) and is read only by flippuzzle, which subtracts
		/// it on one press and adds it back on the next.
		/// </summary>
		[FieldSerialize]
		private Vec3 objectOffset = new Vec3(-0.6823f, 0, 0);

		[FieldSerialize]
		private Vec3 objectOffset2 = new Vec3(-0.6823f, 0, 0);

		[FieldSerialize]
		private Vec3 objectOffset3 = new Vec3(-0.6823f, 0, 0);

		/// <summary>
		/// A value other than "flip" or "flippuzzle" leaves a press with only the sinking
		/// animation.
		/// </summary>
		[FieldSerialize]
		private string objectAction;

		[DefaultValue("")]
		public string ObjectAlias
		{
			get { return objectAlias; }
			set { objectAlias = value; }
		}

		[DefaultValue("")]
		public string ObjectAlias2
		{
			get { return objectAlias2; }
			set { objectAlias2 = value; }
		}

		[DefaultValue("")]
		public string ObjectAlias3
		{
			get { return objectAlias3; }
			set { objectAlias3 = value; }
		}

		[DefaultValue("-0.6823,0,0")]
		public Vec3 ObjectOffset
		{
			get { return objectOffset; }
			set { objectOffset = value; }
		}

		[DefaultValue("-0.6823,0,0")]
		public Vec3 ObjectOffset2
		{
			get { return objectOffset2; }
			set { objectOffset2 = value; }
		}

		[DefaultValue("-0.6823,0,0")]
		public Vec3 ObjectOffset3
		{
			get { return objectOffset3; }
			set { objectOffset3 = value; }
		}

		[DefaultValue("")]
		public string ObjectAction
		{
			get { return objectAction; }
			set { objectAction = value; }
		}
	}
}
