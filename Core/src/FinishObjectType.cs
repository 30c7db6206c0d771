/*
 * Serialized count of holo keys a FinishObject needs; FinishObject copies it to a static field and
 * compares it with LogicSystem.HoloKeys on contact.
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
	/// Defines a type of <see cref="FinishObject"/>.
	/// </summary>
	public class FinishObjectType : LogicObjectType
	{
		[FieldSerialize]
		private int holoKeysNeed;

		[DefaultValue(0)]
		public int HoloKeysNeed
		{
			get { return holoKeysNeed; }
			set { holoKeysNeed = value; }
		}
	}
}
