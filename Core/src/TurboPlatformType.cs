/*
 * Serialized boost Strength that TurboPlatform multiplies with its mesh's forward direction for
 * the position shift and both velocity pushes.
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
	/// Defines a type of <see cref="TurboPlatform"/>.
	/// </summary>
	public class TurboPlatformType : LogicObjectType
	{
		[FieldSerialize]
		private float strength;

		[DefaultValue(0)]
		public float Strength
		{
			get { return strength; }
			set { strength = value; }
		}
	}
}
