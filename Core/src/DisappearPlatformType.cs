/*
 * Defines a logic object type with three integer settings, BeginIn, DisappearIn and ReturnIn,
 * which are saved with the type through their FieldSerialize backing fields. Each property reads
 * and writes its field directly, and the class adds no behaviour of its own.
 */
using System.ComponentModel;

using Engine;
using Engine.FileSystem;
using Engine.Utils;
using Engine.MathEx;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.Renderer;
using Engine.SoundSystem;
using Engine.PhysicsSystem;
using GameEntities;

namespace Core
{
	public class DisappearPlatformType : LogicObjectType
	{
		[FieldSerialize]
		private int beginIn;
		[FieldSerialize]
		private int disappearIn = 30;
		[FieldSerialize]
		private int returnIn = 120;
		


		[DefaultValue(0)]
		public int BeginIn
		{
			get { return beginIn; }
			set { beginIn = value; }
		}

		[DefaultValue(30)]
		public int DisappearIn
		{
			get { return disappearIn; }
			set { disappearIn = value; }
		}

		[DefaultValue(30)]
		public int ReturnIn
		{
			get { return returnIn; }
			set { returnIn = value; }
		}

		

	}
}
