/*
 * A touched platform runs a tick-counted cycle. It switches to its active material, vanishes and
 * drops collision, then comes back once no dynamic body is in its space, and later restores its
 * base materials and rearms. The collision handler only raises two flags, and OnTick makes every
 * state change while neither time-warp flag is set and time is not frozen. Outside a warp, each
 * tick writes the counter, flags, visibility, collision and material names into 150-slot buffers
 * at the logic system's RewindIndex. During a warp the same slot is read back, so the platform
 * replays its recorded states.
 */
using System;
using Engine;
using Engine.Renderer;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.PhysicsSystem;
using Engine.Utils;
using Engine.SoundSystem;
using Engine.UISystem;
using Engine.EntitySystem;

namespace Core
{
    public class DisappearPlatform : LogicObject
    {
        /// <summary>
        /// -1 marks an idle platform, so the first counted tick after a touch is 0; all phase
        /// checks below compare against this value.
        /// </summary>
        int Ticker = -1;
        /// <summary>
        /// These parallel buffers share one slot per RewindIndex value, so that index has to stay
        /// within 0 to 149 for reads and writes to succeed.
        /// </summary>
        int[] TickerRewind = new int[150];
        bool[] Visibility = new bool[150];
        bool[] Collision = new bool[150];
        bool[] DoRewind = new bool[150];
        bool[] UsedRewind = new bool[150];
        string[] Material1 = new string[150];
        /// <summary>
        /// Slots here are only written when the type defines a second base material.
        /// </summary>
        string[] Material2 = new string[150];
        DisappearPlatformType _type;

        public new DisappearPlatformType Type
        {
            get { return _type; }
        }


        /// <summary>
        /// Used blocks retriggering until the cycle resets, and Do enables the countdown; the
        /// handler sets both, and the reset and the rewind restore change them together.
        /// </summary>
        bool Used = false;
        bool Do = false;
        protected override void OnPostCreate2(bool loaded)
        {
            base.OnPostCreate2(loaded);

            Type.AdvancedTimerUse = true;

            if (AttachedObjects.Length > 0)
            {
                // The first attached object is taken as the platform mesh, here and in each branch
                // of OnTick.
                MapObjectAttachedMesh mesh = AttachedObjects[0] as MapObjectAttachedMesh;
                mesh.Collision = true;
                mesh.CollisionBody.Collision += new Body.CollisionDelegate(CollisionBody_Collision);
            }
        }
        

        private void CollisionBody_Collision(ref CollisionEvent collisionEvent)
        {
            // Contacts during a warp or projection are ignored so replayed states cannot start a
            // cycle, and Used makes later contacts in a running cycle do nothing.
            if (!Used && !GameSystem.LogicSystem.TimeWarp_temp && !GameSystem.LogicSystem.TimeWarp_tempInverse && !GameSystem.LogicSystem.Projection)
            {
                Used = true;
                Do = true;
            }
        }

        protected override void OnTick()
        {
            base.OnTick();

            if ((Do) && !GameSystem.LogicSystem.TimeWarp_temp && !GameSystem.LogicSystem.TimeWarp_tempInverse && !LogicSystem.TimeFreeze && Used)
            {
                Ticker++;
                // BeginIn is checked against the raw counter with no difficulty offset, so a
                // BeginIn of 0 changes the material on the first counted tick.
                if (Ticker == Type.BeginIn)
                {
                    MapObjectAttachedMesh mesh = AttachedObjects[0] as MapObjectAttachedMesh;
                    mesh.MeshObject.SubObjects[0].MaterialName = Type.ActiveMaterial;
                    if (Type.BaseMaterial2 != "")
                    {
                        mesh.MeshObject.SubObjects[1].MaterialName = Type.ActiveMaterial;
                    }
                }
                // A DisappearIn of 1 vanishes at tick 1 whatever the difficulty; any other value
                // is shifted, so DisappearIn 20 with Difficulty 2 vanishes at tick 22.
                if (Type.DisappearIn == 1 && Ticker == 1)
                {
                    MapObjectAttachedMesh mesh = AttachedObjects[0] as MapObjectAttachedMesh;
                    mesh.Visible = false;
                    mesh.Collision = false;
                }
                if (Type.DisappearIn != 1 && Ticker == Type.DisappearIn + GameSystem.Difficulty)
                {
                    MapObjectAttachedMesh mesh = AttachedObjects[0] as MapObjectAttachedMesh;
                    mesh.Visible = false;
                    mesh.Collision = false;
                }
                if (Ticker == Type.ReturnIn + GameSystem.Difficulty)
                {
                    bool Player = false;
                    // The probe box is Position grown by 1, 1 and 2, and a non-static body with
                    // any shape that can contact the Dynamic group counts as blocking.
                    Bounds b = new Bounds(Position);
                    b.Expand(new Vec3(1, 1, 2));
                    Body[] column = PhysicsWorld.Instance.VolumeCast(b, (int)ContactGroup.CastOnlyContact);
                        foreach (Body body in column)
                        {
                            if (body.Static == false)
                            {
                                foreach (Shape s in body.Shapes)
                                {
                                    if (PhysicsWorld.Instance.IsContactGroupsContactable(s.ContactGroup, (int)ContactGroup.Dynamic))
                                    {
                                        Player = true;
                                        break;
                                    }
                                }
                                if (Player)
                                {
                                    break;
                                }
                            }
                    }
                    if (Player)
                    {
                        // Stepping back one tick makes this same check run again next tick, so
                        // return and the later reset are delayed for as long as the space stays
                        // occupied; with ReturnIn 100 and Difficulty 2 the counter sits at 101 and
                        // 102 until clear.
                        Ticker--;
                    }
                    if (!Player)
                    {
                        // Returning restores visibility and collision but keeps the active
                        // material until the final step 30 ticks later.
                        MapObjectAttachedMesh mesh = AttachedObjects[0] as MapObjectAttachedMesh;
                        mesh.MeshObject.SubObjects[0].MaterialName = Type.ActiveMaterial;
                        if (Type.BaseMaterial2 != "")
                        {
                            mesh.MeshObject.SubObjects[1].MaterialName = Type.ActiveMaterial;
                        }
                        mesh.Visible = true;
                        mesh.Collision = true;
                    }
                }
                // The counter goes back to -1 and both flags clear, so the next contact starts a
                // fresh cycle from tick 0.
                if (Ticker ==  Type.ReturnIn + 30 + GameSystem.Difficulty )
                {
                    MapObjectAttachedMesh mesh = AttachedObjects[0] as MapObjectAttachedMesh;
                    mesh.Collision = true;
                    mesh.MeshObject.SubObjects[0].MaterialName = Type.BaseMaterial;
                    if (Type.BaseMaterial2 != "")
                    {
                        mesh.MeshObject.SubObjects[1].MaterialName = Type.BaseMaterial2;
                    }
                    Ticker = -1;
                    Used = false;
                    // Removing the same method before adding it leaves one subscription on the
                    // body instead of stacking copies.
                    mesh.CollisionBody.Collision -= new Body.CollisionDelegate(CollisionBody_Collision);
                    mesh.CollisionBody.Collision += new Body.CollisionDelegate(CollisionBody_Collision);
                    Do = false;

                }
            }
            if (!GameSystem.LogicSystem.TimeWarp_temp && !GameSystem.LogicSystem.TimeWarp_tempInverse)
            {
                MapObjectAttachedMesh mesh = AttachedObjects[0] as MapObjectAttachedMesh;
                // The counter is recorded whether or not a cycle is running, so a rewind also
                // restores idle ticks.
                TickerRewind[GameSystem.LogicSystem.RewindIndex] = Ticker;
                if (Materialized == true)
                {
                    Collision[GameSystem.LogicSystem.RewindIndex] = mesh.Collision;
                    Visibility[GameSystem.LogicSystem.RewindIndex] = mesh.Visible;
                    Material1[GameSystem.LogicSystem.RewindIndex] = mesh.MeshObject.SubObjects[0].MaterialName;
                    if (Type.BaseMaterial2 != "")
                    {
                        Material2[GameSystem.LogicSystem.RewindIndex] = mesh.MeshObject.SubObjects[1].MaterialName;
                    }
                    DoRewind[GameSystem.LogicSystem.RewindIndex] = Do;
                    UsedRewind[GameSystem.LogicSystem.RewindIndex] = Used;
                }
                else
                {
                    // While not materialized the slot holds the full base appearance, and the Do
                    // and Used slots keep whatever an earlier pass stored there.
                    Collision[GameSystem.LogicSystem.RewindIndex] = true;
                    Visibility[GameSystem.LogicSystem.RewindIndex] = true;
                    Material1[GameSystem.LogicSystem.RewindIndex] = Type.BaseMaterial;
                    if (Type.BaseMaterial2 != "")
                    {
                        Material2[GameSystem.LogicSystem.RewindIndex] = Type.BaseMaterial2;
                    }
                }
            }
            if (GameSystem.LogicSystem.TimeWarp_temp || GameSystem.LogicSystem.TimeWarp_tempInverse)
            {
                MapObjectAttachedMesh mesh = AttachedObjects[0] as MapObjectAttachedMesh;
                // This restore branch runs only while a warp flag is set, which is exactly when
                // the update and record sections above are skipped.
                Ticker = TickerRewind[GameSystem.LogicSystem.RewindIndex];
                mesh.Collision = Collision[GameSystem.LogicSystem.RewindIndex];
                mesh.Visible = Visibility[GameSystem.LogicSystem.RewindIndex];
                mesh.MeshObject.SubObjects[0].MaterialName = Material1[GameSystem.LogicSystem.RewindIndex];
                if (Type.BaseMaterial2 != "")
                {
                  mesh.MeshObject.SubObjects[1].MaterialName = Material2[GameSystem.LogicSystem.RewindIndex];
                }
                Do = DoRewind[GameSystem.LogicSystem.RewindIndex];
                Used = UsedRewind[GameSystem.LogicSystem.RewindIndex];
                // Solid states restored from the buffers get the collision handler added again, as
                // does the reset at the end of the cycle, in place of one already on the body.
                if (mesh.Collision)
                {
                    mesh.CollisionBody.Collision -= new Body.CollisionDelegate(CollisionBody_Collision);
                    mesh.CollisionBody.Collision += new Body.CollisionDelegate(CollisionBody_Collision);
                }
            }
        }
    }
}
