/*
 * Defines three kinds of map entity driven by per-tick logic and by settings from their serialized
 * type classes. A LogicObject in dynamic mode starts with its first attached mesh hidden, waits a
 * random number of ticks, shows the mesh with an active material, waits again, then settles on its
 * base materials; it also plays a shared, rate-limited sound on hard collisions. A
 * RotationPlatform rotates an object attached to the map object named "room", spends energy gained
 * from damage, and undoes its recorded rotations while time is warped. An InvisiblePlatform shows
 * its attachments only while the logic system's visualizer flag is set.
 */
using System;
using System.ComponentModel;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.PhysicsSystem;
using Engine.Renderer;
using GameEntities;

namespace Core
{
	/// <summary>
	/// Serialized settings shared by every LogicObject of this type; the random range plus Latency
	/// sets the wait in ticks before each material change.
	/// </summary>
	public class LogicObjectType : DynamicType
	{
		[FieldSerialize]
		bool dynamic = true;
		[DefaultValue( true )]
		public bool Dynamic
		{
			get { return dynamic; }
			set { dynamic = value; }
		}

		[FieldSerialize]
		int randomMin = 10;
		[DefaultValue( 10 )]
		public int RandomMin
		{
			get { return randomMin; }
			set { randomMin = value; }
		}

		[FieldSerialize]
		int randomMax = 60;
		[DefaultValue( 60 )]
		public int RandomMax
		{
			get { return randomMax; }
			set { randomMax = value; }
		}

		/// <summary>
		/// Added to each random draw, so it lengthens both waits without widening their range.
		/// </summary>
		[FieldSerialize]
		int latency;
		[DefaultValue( 0 )]
		public int Latency
		{
			get { return latency; }
			set { latency = value; }
		}

		[FieldSerialize]
		string baseMaterial = "";
		[DefaultValue( "" )]
		public string BaseMaterial
		{
			get { return baseMaterial; }
			set { baseMaterial = value; }
		}

		/// <summary>
		/// When left empty, OnTick never touches the second mesh subobject.
		/// </summary>
		[FieldSerialize]
		string baseMaterial2 = "";
		[DefaultValue( "" )]
		public string BaseMaterial2
		{
			get { return baseMaterial2; }
			set { baseMaterial2 = value; }
		}

		[FieldSerialize]
		string activeMaterial = "";
		[DefaultValue( "" )]
		public string ActiveMaterial
		{
			get { return activeMaterial; }
			set { activeMaterial = value; }
		}

		/// <summary>
		/// When true, OnPostCreate2 starts the "root" animation.
		/// </summary>
		[FieldSerialize]
		public bool isAnimation;

		/// <summary>
		/// When true, the timer stays after materialization instead of being removed.
		/// </summary>
		[FieldSerialize]
		bool advancedTimerUse;
		[DefaultValue( false )]
		public bool AdvancedTimerUse
		{
			get { return advancedTimerUse; }
			set { advancedTimerUse = value; }
		}
	}

	/// <summary>
	/// Adds per-tick rotation angles in degrees, the alias of the attached object to rotate on
	/// "room", and the material shown while energy lasts.
	/// </summary>
	public class RotationPlatformType : LogicObjectType
	{
		[FieldSerialize]
		float rotationX;
		[DefaultValue( 0 )]
		public float RotationX
		{
			get { return rotationX; }
			set { rotationX = value; }
		}

		[FieldSerialize]
		float rotationY;
		[DefaultValue( 0 )]
		public float RotationY
		{
			get { return rotationY; }
			set { rotationY = value; }
		}

		[FieldSerialize]
		float rotationZ;
		[DefaultValue( 0 )]
		public float RotationZ
		{
			get { return rotationZ; }
			set { rotationZ = value; }
		}

		[FieldSerialize]
		string usedAlias = "";
		[DefaultValue( "" )]
		public string UsedAlias
		{
			get { return usedAlias; }
			set { usedAlias = value; }
		}

		/// <summary>
		/// When empty, RotationPlatform ignores energy and rotates on every eligible tick.
		/// </summary>
		[FieldSerialize]
		string switchMaterial = "";
		[DefaultValue( "" )]
		public string SwitchMaterial
		{
			get { return switchMaterial; }
			set { switchMaterial = value; }
		}
	}

	/// <summary>
	/// Defines a <see cref="LogicObject"/> logic entity.
	/// </summary>
	public class LogicObject : Dynamic
	{
		LogicObjectType _type = null; public new LogicObjectType Type { get { return _type; } }

		int RandomValue;	//hold amoung of ticks to wait untill object will change material
		int Counter;		//counter ticks
		bool Activated;		//material activator

		public bool Materialized;	//should activate only once per game

		/// <summary>
		/// Static, so one collision sound blocks sounds from every LogicObject; a sound plays only
		/// while this is exactly 0, and each sound sets it to 0.35.
		/// </summary>
		public static float soundCollisionTimeRemaining;
		/// <summary>
		/// Static, so only the first object that plays a sound adds its timer for the cooldown.
		/// </summary>
		public static bool soundCollisionTimeRemainingTimerAdded;

		#region Map Object

		protected override void OnPostCreate2( bool loaded )
		{
			base.OnPostCreate2( loaded );

			// In either mode both waits become Latency + 1 ticks; this writes to the type object,
			// so every instance sharing that type sees the change.
			if( ( GameSystem.CrackIn ) || ( GameSystem.CrackOut ) )
			{
				Type.RandomMax = 1;
				Type.RandomMin = 1;
			}


			if( Type.isAnimation )
			{
				base.UpdateBaseAnimation( "root", false, true, 1 );
			}



			// Dynamic objects start with the first mesh hidden and get a timer; non-dynamic ones
			// get no timer here.
			if( ( GameSystem.Dynamic && Type.Dynamic ) & AttachedObjects.Length > 0 )
			{
				MapObjectAttachedMesh attachedMesh = AttachedObjects[ 0 ] as MapObjectAttachedMesh;
				attachedMesh.Visible = false;
				AddTimer();
			}





			// Collision sounds are hooked up whether or not dynamic mode is on, but only when the
			// first attachment has collision.
			if( AttachedObjects.Length > 0 )
			{
				MapObjectAttachedMesh attachedMesh = AttachedObjects[ 0 ] as MapObjectAttachedMesh;
				if( attachedMesh.Collision )
				{
					attachedMesh.CollisionBody.Collision += SoundCollision;
				}
			}

		}

		void SoundCollision( ref CollisionEvent collisionEvent )
		{
			// Sounds are skipped while the cooldown runs or while time warps in either direction.
			if( ( soundCollisionTimeRemaining == 0.0f ) && ( !GameSystem.LogicSystem.TimeWarp_temp ) && ( !GameSystem.LogicSystem.TimeWarp_tempInverse ) )
			{
				Body bodyThis = collisionEvent.ThisShape.Body;
				Body bodyOther = collisionEvent.OtherShape.Body;


				//calculate Velocity delta as Velocity1 - Velocity2
				Vec3 velocityDelta = bodyThis.LastStepLinearVelocity;  //calculate object's velocity
				if( !bodyOther.Static )
					velocityDelta -= bodyOther.LastStepLinearVelocity; //if other object isn't static - calculate its velocity and substract from object's velocity result
				else
					velocityDelta -= bodyThis.LinearVelocity; // otherwise use linear velocity of this object

				//velocity treshold, at which sound will be played
				const float soundPlayMinSpeed = 4.0f;

				// Comparing squared lengths avoids a square root: the limit 4 becomes 16, so a
				// delta of (3,3,0) with squared length 18 plays, while (2,2,2) with 12 does not.
				bool speedThreshold = velocityDelta.LengthSqr() > soundPlayMinSpeed * soundPlayMinSpeed;

				if( speedThreshold && !GameSystem.LogicSystem.Projection )
				{
					// Picks a numbered Step clip at half volume, then starts the 0.35 cooldown.
					SoundPlay3D( "Sounds\\Fx\\Step" + GameSystem.RandomNumber( 1, 8 ) + ".ogg", 0.5f, false );
					soundCollisionTimeRemaining = 0.35f;
					if( !soundCollisionTimeRemainingTimerAdded )
					{
						AddTimer();
						soundCollisionTimeRemainingTimerAdded = true;
					}
				}
			}

		}

		public void Animate( string anim )
		{
			base.UpdateBaseAnimation( anim, false, false, 1 );
		}

		protected override void OnTick()
		{
			base.OnTick();

			if( !LogicSystem.TimeFreeze )
			{
				if( !Materialized )
				{
					// Zero means no wait has been drawn yet; with an exclusive upper bound, as
					// System.Random has, the +1 lets RandomMax itself be drawn, so the defaults
					// give Latency plus 10 to 60 ticks.
					if( RandomValue == 0 )
					{
						RandomValue = Type.Latency + World.Instance.Random.Next( Type.RandomMin, Type.RandomMax + 1 );
					}

					Counter++;

					// Each match ends one phase: the first shows the mesh with ActiveMaterial, the
					// second restores the base materials and marks the object materialized;
					// resetting RandomValue and Counter afterwards draws a fresh wait for the next
					// phase.
					if( Counter == RandomValue )
					{
						MapObjectAttachedMesh attachedMesh = AttachedObjects[ 0 ] as MapObjectAttachedMesh;

						if( !Activated )
						{
							attachedMesh.Visible = true;
							attachedMesh.MeshObject.SubObjects[ 0 ].MaterialName = Type.ActiveMaterial;
							if( Type.BaseMaterial2 != "" )
							{
								attachedMesh.MeshObject.SubObjects[ 1 ].MaterialName = Type.ActiveMaterial;
							}
							Activated = true;
						}
						else
						{
							attachedMesh.MeshObject.SubObjects[ 0 ].MaterialName = Type.BaseMaterial;
							if( Type.BaseMaterial2 != "" )
							{
								attachedMesh.MeshObject.SubObjects[ 1 ].MaterialName = Type.BaseMaterial2;
							}
							attachedMesh.Visible = true;
							Activated = false;

							// Once set, the outer check skips all further work, so this object
							// stops changing unless Materialized is cleared.
							Materialized = true;
							//Materialized!
							if( !Type.AdvancedTimerUse )
							{
								RemoveTimer();
							}
						}
						RandomValue = 0;
						Counter = 0;
					}
				}
			}
		}
		#endregion
	}

	public class RotationPlatform : LogicObject
	{
		/// <summary>
		/// Recomputed each tick; false means the platform has a SwitchMaterial but no energy left.
		/// </summary>
		bool allow = true;
		RotationPlatformType _type = null; public new RotationPlatformType Type { get { return _type; } }

		/// <summary>
		/// Raised by damage and by undone rotations, spent one per rotating tick; it only matters
		/// when SwitchMaterial is set.
		/// </summary>
		int RechargeEnergy;

		/// <summary>
		/// One flag per rewind slot, set when this platform rotated in that slot so a time warp can
		/// undo exactly those rotations.
		/// </summary>
		bool[] RewindEnergy = new bool[ 150 ];

		protected override void OnTick()
		{
			base.OnTick();

			allow = true;

			if( Type.SwitchMaterial != "" )
			{
				if( RechargeEnergy == 0 )
				{
					allow = false;
				}
			}

			// A slot that recorded a rotation lets the body run even without energy, so a warp can
			// still reverse it.
			if( !LogicSystem.TimeFreeze && ( allow || RewindEnergy[ GameSystem.LogicSystem.RewindIndex ] ) && !LogicSystem.Freezed )
			{
				MapObject room = (MapObject)Entities.Instance.GetByName( "room" );


				MapObjectAttachedMesh attachedMesh = AttachedObjects[ 0 ] as MapObjectAttachedMesh;

				if( attachedMesh.MeshObject.SubObjects[ 0 ].MaterialName != Type.SwitchMaterial && Type.SwitchMaterial != "" )
				{
					attachedMesh.MeshObject.SubObjects[ 0 ].MaterialName = Type.SwitchMaterial;
				}

				// The rotated object is an attachment of the "room" map object, found by
				// UsedAlias.
				MapObjectAttachedMapObject attached = room.GetAttachedObjectByAlias( Type.UsedAlias ) as MapObjectAttachedMapObject;

				if( !GameSystem.LogicSystem.TimeWarp_temp && !GameSystem.LogicSystem.TimeWarp_tempInverse && allow )
				{
					if( Type.RotationX != 0 )
					{
						// Each axis multiplies in a quaternion (axis * sin(θ/2), cos(θ/2)) with θ
						// the negated setting; RotationZ = 90 gives (0, 0, -0.707) and w 0.707, a
						// -90 degree turn per tick.
						attached.RotationOffset *= new Quat( new Vec3( MathFunctions.Sin( ( new Degree( -Type.RotationX ).InRadians() ) / 2.0f ), 0, 0 ), MathFunctions.Cos( ( new Degree( -Type.RotationX ).InRadians() ) / 2.0f ) );
					}
					if( Type.RotationY != 0 )
					{
						attached.RotationOffset *= new Quat( new Vec3( 0, MathFunctions.Sin( ( new Degree( -Type.RotationY ).InRadians() ) / 2.0f ), 0 ), MathFunctions.Cos( ( new Degree( -Type.RotationY ).InRadians() ) / 2.0f ) );
					}
					if( Type.RotationZ != 0 )
					{
						attached.RotationOffset *= new Quat( new Vec3( 0, 0, MathFunctions.Sin( ( new Degree( -Type.RotationZ ).InRadians() ) / 2.0f ) ), MathFunctions.Cos( ( new Degree( -Type.RotationZ ).InRadians() ) / 2.0f ) );
					}
					RewindEnergy[ GameSystem.LogicSystem.RewindIndex ] = true;
				}
				// During a warp, a recorded slot is undone with the positive angle and cleared;
				// the +2 outweighs the decrement below, so an allowed rewound tick nets +1 energy,
				// returning what the forward tick spent.
				if( ( GameSystem.LogicSystem.TimeWarp_temp ) || ( GameSystem.LogicSystem.TimeWarp_tempInverse ) )
				{
					if( RewindEnergy[ GameSystem.LogicSystem.RewindIndex ] )
					{
						if( Type.RotationX != 0 )
						{
							attached.RotationOffset *= new Quat( new Vec3( MathFunctions.Sin( ( new Degree( Type.RotationX ).InRadians() ) / 2.0f ), 0, 0 ), MathFunctions.Cos( ( new Degree( Type.RotationX ).InRadians() ) / 2.0f ) );
						}
						if( Type.RotationY != 0 )
						{
							attached.RotationOffset *= new Quat( new Vec3( 0, MathFunctions.Sin( ( new Degree( Type.RotationY ).InRadians() ) / 2.0f ), 0 ), MathFunctions.Cos( ( new Degree( Type.RotationY ).InRadians() ) / 2.0f ) );
						}
						if( Type.RotationZ != 0 )
						{
							attached.RotationOffset *= new Quat( new Vec3( 0, 0, MathFunctions.Sin( ( new Degree( Type.RotationZ ).InRadians() ) / 2.0f ) ), MathFunctions.Cos( ( new Degree( Type.RotationZ ).InRadians() ) / 2.0f ) );
						}
						RewindEnergy[ GameSystem.LogicSystem.RewindIndex ] = false;
						RechargeEnergy += 2;
					}
				}

				// When energy reaches zero the base material returns, and on the next tick allow
				// becomes false.
				if( Type.SwitchMaterial != "" && allow )
				{
					RechargeEnergy--;

					if( RechargeEnergy == 0 )
					{
						attachedMesh.MeshObject.SubObjects[ 0 ].MaterialName = Type.BaseMaterial;
					}
				}
			}
			// Without energy, this slot is cleared so a later warp will not undo a rotation that
			// never happened here.
			if( !allow )
			{
				RewindEnergy[ GameSystem.LogicSystem.RewindIndex ] = false;

				MapObjectAttachedMesh attachedMesh = AttachedObjects[ 0 ] as MapObjectAttachedMesh;

				if( attachedMesh.MeshObject.SubObjects[ 0 ].MaterialName == Type.SwitchMaterial )
				{
					attachedMesh.MeshObject.SubObjects[ 0 ].MaterialName = Type.BaseMaterial;
				}
			}
		}


		/// <summary>
		/// The base handler is not called; damage adds the logic system's recharge amount to this
		/// platform's energy and sets the system's RechargeTick to 85.
		/// </summary>
		protected override void OnDamage( MapObject prejudicial, Vec3 pos, Shape shape, float damage, bool allowMoveDamageToParent )
		{
			RechargeEnergy += GameSystem.LogicSystem.RechargeEnergy;
			GameSystem.LogicSystem.RechargeTick = 85;
		}

	}



	/// <summary>
	/// Holds only a Dynamic switch; the platform has no other settings.
	/// </summary>
	public class InvisiblePlatformType : DynamicType
	{
		[FieldSerialize]
		bool dynamic = true;
		[DefaultValue( true )]
		public bool Dynamic
		{
			get { return dynamic; }
			set { dynamic = value; }
		}
	}

	/// <summary>
	/// Defines a <see cref="InvisiblePlatform"/> logic entity.
	/// </summary>
	public class InvisiblePlatform : Dynamic
	{
		InvisiblePlatformType _type = null; public new InvisiblePlatformType Type { get { return _type; } }

		/// <summary>
		/// Remembers whether the attachments were last shown, so the visibility loops run only when
		/// the visualizer flag changes.
		/// </summary>
		bool Changed;

		#region Map Object

		protected override void OnPostCreate2( bool loaded )
		{
			base.OnPostCreate2( loaded );

			// In dynamic mode every attachment starts hidden and a timer is added; otherwise the
			// attachments stay as placed.
			if( ( GameSystem.Dynamic && Type.Dynamic ) & AttachedObjects.Length > 0 )
			{
				for( int i = 0; i < AttachedObjects.Length; i++ )
				{
					AttachedObjects[ i ].Visible = false;
				}

				AddTimer();
			}
		}

		protected override void OnTick()
		{
			base.OnTick();

			if( GameSystem.LogicSystem.Visualizer && !Changed )
			{
				for( int i = 0; i < AttachedObjects.Length; i++ )
				{
					AttachedObjects[ i ].Visible = true;
				}

				Changed = true;
			}

			if( !GameSystem.LogicSystem.Visualizer && Changed )
			{
				for( int i = 0; i < AttachedObjects.Length; i++ )
				{
					AttachedObjects[ i ].Visible = false;
				}

				Changed = false;
			}

		}



		#endregion
	}
}
