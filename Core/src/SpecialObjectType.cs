/*
 * Holds four settings for a logic object type as public properties, each backed by a field marked
 * FieldSerialize: a script string, delete and repeat flags, and an integer delay.
 */
using System.ComponentModel;
using Engine;
using Engine.MapSystem;
using Engine.PhysicsSystem;
using Engine.SoundSystem;
using Engine.Renderer;
using Engine.EntitySystem;
using Engine.MathEx;

namespace Core
{
	public class SpecialObjectType : LogicObjectType
	{
		/// <summary>
		/// Has no initializer, so it starts as false, matching the DefaultValue on Repeat.
		/// </summary>
		[FieldSerialize]
		private bool repeat;

		[DefaultValue( "" )]
		public string Script
		{
			get { return script; }
			set { script = value; }
		}
		[FieldSerialize]
		private string script = "";

		[DefaultValue( true )]
		public bool Delete
		{
			get { return delete; }
			set { delete = value; }
		}
		[FieldSerialize]
		private bool delete = true;

		[DefaultValue( false )]
		public bool Repeat
		{
			get { return repeat; }
			set { repeat = value; }
		}

		/// <summary>
		/// The setter has no range check, so zero or negative delays are stored as given.
		/// </summary>
		[DefaultValue( 1 )]
		public int Delay
		{
			get { return delay; }
			set { delay = value; }
		}
		[FieldSerialize]
		private int delay = 1;
	}

}
