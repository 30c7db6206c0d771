/*
 * Implements a platform that changes its material once touched and changes back once the space
 * around it is clear. The type adds a ReturnIn tick count and a SchemeMaterial to the inherited
 * settings. On creation the platform makes its first attached mesh collidable and listens for its
 * collisions. The first contact made while neither TimeWarp_temp flag is set marks it Used and
 * starts the timer. OnTick counts Ticker up, swaps to SchemeMaterial, and at ReturnIn restores the
 * base materials once no moving body is nearby.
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
	public class ElektroSchemePlatformType : LogicObjectType
	{
		[FieldSerialize]
		private int returnIn = 30;




		[DefaultValue(30)]
		public int ReturnIn
		{
			get { return returnIn; }
			set { returnIn = value; }
		}

		[FieldSerialize]
		private string schemeMaterial = "";




		[DefaultValue("")]
		public string SchemeMaterial
		{
			get { return schemeMaterial; }
			set { schemeMaterial = value; }
		}



	}

	// ==========================================================================================================
	
	public class ElektroSchemePlatform : LogicObject
	{

		private ElektroSchemePlatformType _type;

		public ElektroSchemePlatformType Type
		{
			get
			{
				return _type;
			}
		}

		/// <summary>
		/// Set by the first accepted contact and cleared only when the platform reverts; while it
		/// is set, further contacts are ignored.
		/// </summary>
		bool Used;


		protected override void OnPostCreate2( bool loaded )
		{
			base.OnPostCreate2(loaded);

			if( AttachedObjects.Length > 0 )
			{
				MapObjectAttachedMesh attachedMesh = AttachedObjects[ 0 ] as MapObjectAttachedMesh;
				attachedMesh.Collision = true;
				attachedMesh.CollisionBody.Collision += new Body.CollisionDelegate( CollisionBody_Collision );
			}
		}

		/// <summary>
		/// Holds the ticks since activation minus one: -1 when idle and 0 on the first timer tick
		/// after contact. Example: with ReturnIn 30, the material swaps at Ticker 1 and the first
		/// try to revert comes at Ticker 30.
		/// </summary>
		int Ticker = -1;
		void CollisionBody_Collision( ref CollisionEvent collisionEvent )
		{
			if (!Used & !GameSystem.LogicSystem.TimeWarp_temp & !GameSystem.LogicSystem.TimeWarp_tempInverse)
			{
				Used = true;
				AddTimer();
			}
		}

		override protected void OnTick()
		{
			base.OnTick();
			if (!LogicSystem.TimeFreeze)
			{
				if (Used)
				{
					Ticker++;
					if (Ticker == 1)
					{
						MapObjectAttachedMesh attachedMesh = AttachedObjects[0] as MapObjectAttachedMesh;
						attachedMesh.MeshObject.SubObjects[0].MaterialName = Type.SchemeMaterial;
						if (Type.BaseMaterial2 != "")
						{
							attachedMesh.MeshObject.SubObjects[1].MaterialName = Type.SchemeMaterial;
						}
					}
					if (Ticker == Type.ReturnIn)
					{
						bool Occupied = false;
						// The area around the platform is scanned, 1 unit wide in X and Y and 2 in
						// Z, for any non-static body whose shapes can touch the Dynamic contact group.
						Bounds returnBounds = new Bounds(Position);
						returnBounds.Expand(new Vec3(1, 1, 2));
						Body[] returnBodies = PhysicsWorld.Instance.VolumeCast(returnBounds, (int)ContactGroup.CastOnlyContact);
						foreach (Body b in returnBodies)
						{
							if (!b.Static)
							{
								foreach (Shape s in b.Shapes)
								{
									if (PhysicsWorld.Instance.IsContactGroupsContactable(s.ContactGroup, (int)ContactGroup.Dynamic))
									{
										Occupied = true;
										break;
									}
								}
								if (Occupied)
									break;
							}
						}
						// Stepping back one makes the next tick's increment land on ReturnIn
						// again, so the occupancy check repeats every tick until the area is
						// clear.
						if (Occupied)
							Ticker--;

						if (!Occupied)
						{
							MapObjectAttachedMesh attachedMesh = AttachedObjects[0] as MapObjectAttachedMesh;
							attachedMesh.MeshObject.SubObjects[0].MaterialName = Type.BaseMaterial;
							if (Type.BaseMaterial2 != "")
							{
								attachedMesh.MeshObject.SubObjects[1].MaterialName = Type.BaseMaterial2;
							}

							Ticker = -1;
							Used = false;
							// Removing the handler before adding it leaves exactly one
							// subscription of it on the body.
							attachedMesh.CollisionBody.Collision -= new Body.CollisionDelegate(CollisionBody_Collision);
							attachedMesh.CollisionBody.Collision += new Body.CollisionDelegate(CollisionBody_Collision);
							RemoveTimer();
						}
					}

				}
			}
		}

	}

}
