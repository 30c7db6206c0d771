/*
 * Launches the player unit along the platform's forward direction when its first attached mesh is
 * touched. A contact sets Used and starts the timer. The next tick moves the player unit, adds
 * velocity, shows a radial blur when not in projection, and reopens contact. Two ticks later,
 * outside projection, a second velocity push is added and the blur is removed. An active time warp
 * instead clears Used, resubscribes the handler and stops the timer.
 */
using System;
using Engine;
using Engine.FileSystem;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.PhysicsSystem;
using GameEntities;
using GameCommon;
using Game;

namespace Core
{
	public class TurboPlatform : LogicObject
	{
		private TurboPlatformType _type;
		public TurboPlatformType Type { get { return _type; } }

		private bool Used;
		/// <summary>
		/// Set by a contact; gates the blur teardown in OnTick.
		/// </summary>
		private bool NeedRemoveTimer;

		/// <summary>
		/// RadialBlurUsed counts ticks since the last boost; RadialBlurStep counts blur steps up to
		/// 4 and is reset when the blur is removed.
		/// </summary>
		private int RadialBlurUsed;
		private int RadialBlurStep;
		private Vec3 Pos = Vec3.Zero;
		private Quat Rot;
		private Vec3 Sca = Vec3.Zero;

		protected override void OnPostCreate2(bool loaded)
		{
			base.OnPostCreate2(loaded);

			if (AttachedObjects.Length > 0)
			{
				MapObjectAttachedMesh attached = AttachedObjects[0] as MapObjectAttachedMesh;

				attached.Collision = true;
				attached.CollisionBody.Collision += CollisionBody_Collision;
			}
		}

		/// <summary>
		/// The first contact takes the handler off the body; it is added again where Used is
		/// cleared, after the boost or by a time warp.
		/// </summary>
		void CollisionBody_Collision(ref CollisionEvent collisionEvent)
		{
			if (!Used)
			{
				MapObjectAttachedMesh attached = AttachedObjects[0] as MapObjectAttachedMesh;

				attached.CollisionBody.Collision -= CollisionBody_Collision;

				AddTimer();

				Used = true;
				NeedRemoveTimer = true;
			}
		}

		private Vec3 PlayerOffset()
		{
			MapObjectAttachedMesh attached = AttachedObjects[0] as MapObjectAttachedMesh;

			attached.GetGlobalTransform(out Pos, out Rot, out Sca);

			Vec3 forward;

			Rot.GetForward(out forward);

			// With Strength 2 and forward (1, 0, 0) the push is (2, 0, 0).
			return forward * Type.Strength;
		}

		protected override void OnTick()
		{
			base.OnTick();

			// The warp check runs first, so a boost pending on a warp tick is dropped rather than
			// applied.
			if (GameSystem.LogicSystem.TimeWarp_temp | GameSystem.LogicSystem.TimeWarp_tempInverse)
			{
				Used = false;
				MapObjectAttachedMesh attached = AttachedObjects[0] as MapObjectAttachedMesh;
				attached.CollisionBody.Collision -= CollisionBody_Collision;
				attached.CollisionBody.Collision += CollisionBody_Collision;

				RemoveTimer();
			}

			if (!GameSystem.LogicSystem.TimeWarp_temp & !GameSystem.LogicSystem.TimeWarp_tempInverse)
			{
				if (Used)
				{
					RadialBlurUsed = 0;

					PulseShiftWindow.GetPlayerUnit().Position += PlayerOffset();
					PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity += PlayerOffset();

					if (!GameSystem.LogicSystem.Projection)
					{
						Viewport viewport = RendererWorld.Instance.DefaultViewport;

						if (RadialBlurStep < 4)
						{
							if (RadialBlurStep == 0)
								GameCommon.RadialBlurCompositorInstance.BlurFactor = 0;

							GameCommon.RadialBlurCompositorInstance.BlurFactor += 0.025f;
							RadialBlurStep++;
						}
						// The value written here is the one left in place, so a boost tick always
						// ends with BlurFactor 0.1.
						GameCommon.RadialBlurCompositorInstance.BlurFactor = 0.1f;

						viewport.AddCompositor("RadialBlur");
						viewport.SetCompositorEnabled("RadialBlur", true);
					}

					Used = false;
					(AttachedObjects[0] as MapObjectAttachedMesh).CollisionBody.Collision += CollisionBody_Collision;
				}
				else if (!Used)
				{
					RadialBlurUsed++;

					// RadialBlurUsed is 0 on the boost tick and reaches 2 on the second tick after
					// it; while the mesh does not turn, the extra push makes the velocity gain
					// twice PlayerOffset.
					if (RadialBlurUsed == 2 & NeedRemoveTimer && !GameSystem.LogicSystem.Projection)
					{
						Viewport viewport = RendererWorld.Instance.DefaultViewport;
						viewport.SetCompositorEnabled("RadialBlur", false);
						viewport.RemoveCompositor("RadialBlur");

						PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity += PlayerOffset();

						RadialBlurStep = 0;

						RemoveTimer();
					}
				}
			}
		}
	}
}
