/*
 * Implements a platform that toggles between two materials at random intervals. The type supplies
 * the interval range, an extra Latency, the starting state and both material names. On creation
 * the platform copies the starting state and starts its timer only when Dynamic is set. Each tick
 * while LogicSystem.TimeFreeze is off counts toward a randomly drawn target; reaching it flips the
 * material and draws a new target.
 */
using System;
using System.ComponentModel;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.Renderer;
using Engine.FileSystem;
using Engine.SoundSystem;
using Engine.PhysicsSystem;
using Engine.UISystem;
using GameEntities;

namespace Core
{
	public class MenuPlatformType : DynamicType
	{
		[FieldSerialize]
		bool @dynamic = true;
		[FieldSerialize]
		int randomMin = 10;
		[FieldSerialize]
		int randomMax = 60;
		[FieldSerialize]
		bool activated;
		[FieldSerialize]
		int latency;
		[FieldSerialize]
		string baseMaterial = "";
		[FieldSerialize]
		string activeMaterial = "";

		[DefaultValue(true)]
		public bool Dynamic
		{
			get { return @dynamic; }
			set { @dynamic = value; }
		}

		[DefaultValue(10)]
		public int RandomMin
		{
			get { return randomMin; }
			set { randomMin = value; }
		}

		[DefaultValue(60)]
		public int RandomMax
		{
			get { return randomMax; }
			set { randomMax = value; }
		}

		[DefaultValue(false)]
		public bool Activated
		{
			get { return activated; }
			set { activated = value; }
		}
		[DefaultValue(0)]
		public int Latency
		{
			get { return latency; }
			set { latency = value; }
		}

		[DefaultValue("")]
		public string BaseMaterial
		{
			get { return baseMaterial; }
			set { baseMaterial = value; }
		}
		[DefaultValue("")]
		public string ActiveMaterial
		{
			get { return activeMaterial; }
			set { activeMaterial = value; }
		}

	}

	// ==========================================================================================================
	public class MenuPlatform : Dynamic
	{

		/// <summary>
		/// One static generator is shared by every platform, so all of them draw from a single
		/// sequence.
		/// </summary>
		public static Random Randomizer = new Random();

		private MenuPlatformType _type;

		public MenuPlatformType Type
		{
			get
			{
				return _type;
			}
		}

		int RandomValue;
		int Counter;
		bool Activated;

		protected override void OnPostCreate2( bool loaded )
		{
			base.OnPostCreate2(loaded);
			Activated = Type.Activated;

			if( Type.Dynamic )
			{
				AddTimer();
			}

		}

		override protected void OnTick()
		{
			base.OnTick();
			if (!LogicSystem.TimeFreeze)
			{
				if (RandomValue == 0)
				{
					// Random.Next excludes its upper bound, hence the +1. Example: Latency 5,
					// RandomMin 10 and RandomMax 60 give a target of 15 to 65 ticks. Next throws
					// if RandomMin exceeds RandomMax + 1.
					RandomValue = Type.Latency + Randomizer.Next(Type.RandomMin, Type.RandomMax + 1);
				}
				Counter++;
				if (Counter == RandomValue)
				{
					MapObjectAttachedMesh attachedMesh = AttachedObjects[0] as MapObjectAttachedMesh;
					// Each tile starts from its type's Activated and then keeps its own on/off state.
					if (!Activated)
					{
						attachedMesh.MeshObject.SubObjects[0].MaterialName = Type.ActiveMaterial;
						Activated = true;
					}
					else
					{
						attachedMesh.MeshObject.SubObjects[0].MaterialName = Type.BaseMaterial;
						Activated = false;
					}
					// A value of zero makes the next tick draw a new target.
					RandomValue = 0;
					Counter = 0;
				}
			}

		}
	}

}
