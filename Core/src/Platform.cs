/*
 * Defines a platform that switches between solid and passable on a random period, with its
 * editable type settings. OnPostCreate2 hooks collision on the first attached mesh and starts the
 * timer only for Dynamic platforms. OnTick re-arms the collision handler one tick after each
 * contact and keeps Touched for 300 + Difficulty ticks after the last one. During time warp it
 * forces touched platforms solid. Otherwise, unless time is frozen, it counts ticks to a random
 * target and toggles between ActiveMaterial without collision and BaseMaterial with collision,
 * turning solid only when nothing dynamic overlaps.
 */
using System;
using System.ComponentModel;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.PhysicsSystem;
using Engine.MapSystem;
using Engine.SoundSystem;
using Game;
using GameEntities;

namespace Core
{
    public class PlatformType : DynamicType
    {
        /// <summary>
        /// When false, no timer is added, so the platform never cycles and its Touched flag is
        /// never counted down.
        /// </summary>
        [DefaultValue(true)]
        public bool Dynamic
        {
            get { return @dynamic; }
            set
            {
                @dynamic = value;
            }
        }
        [FieldSerialize]
        private bool @dynamic = true;

        /// <summary>
        /// Defines a rand min count cicles for use platform in seconds (60 - 1 sec).
        /// </summary>
        [DefaultValue(10)]
        public int RandomMin
        {
            get { return randomMin; }
            set { randomMin = value; }
        }
        [FieldSerialize]
        private int randomMin = 10;

        /// <summary>
        /// Defines a rand max count cicles for use platform in seconds (60 - 1 sec).
        /// </summary>
        [DefaultValue(60)]
        public int RandomMax
        {
            get { return randomMax; }
            set { randomMax = value; }
        }
        [FieldSerialize]
        private int randomMax = 60;

        /// <summary>
        /// Defines a latency before use platform in game ticks (60 - 1 sec).
        /// </summary>
        [DefaultValue(0)]
        public int Latency
        {
            get { return latency; }
            set { latency = value; }
        }
        [FieldSerialize]
        private int latency;

        [DefaultValue("")]
        public string BaseMaterial
        {
            get { return baseMaterial; }
            set { baseMaterial = value; }
        }
        [FieldSerialize]
        private string baseMaterial = "";

        [DefaultValue("")]
        public string ActiveMaterial
        {
            get { return activeMaterial; }
            set { activeMaterial = value; }
        }
        [FieldSerialize]
        private string activeMaterial = "";
    }

    public class Platform : Dynamic
    {
        private PlatformType _type;
        public new PlatformType Type { get { return _type; } }

        /// <summary>
        /// RandomValue is the current period in ticks, where 0 means a new one must be drawn;
        /// Counter counts ticks toward it. Both return to 0 after each toggle.
        /// </summary>
        int RandomValue;
        int Counter;

        protected override void OnPostCreate2(bool loaded)
        {
            base.OnPostCreate2(loaded);


            if (this.AttachedObjects.Length != 0)
            {
                MapObjectAttachedMesh mesh = AttachedObjects[0] as MapObjectAttachedMesh;
                mesh.Collision = true;
                mesh.CollisionBody.Collision += CollisionBody_Collision;
            }

            if (Type.Dynamic)
            {
                AddTimer();
            }
        }

        bool Used;
        bool Touched;

        int UsedTicks;
        int TouchedTicks;

        /// <summary>
        /// Sets Touched and restarts its countdown, then unhooks itself so a contact counts at most
        /// once until OnTick hooks it back.
        /// </summary>
        void CollisionBody_Collision(ref CollisionEvent collisionEvent)
        {
            if (!Used)
            {
                Touched = true;
                TouchedTicks = 0;

                MapObjectAttachedMesh mesh = AttachedObjects[0] as MapObjectAttachedMesh;
                mesh.CollisionBody.Collision -= CollisionBody_Collision;

                Used = true;
            }
        }

        bool Activated;

        protected override void OnTick()
        {
            base.OnTick();

            if (Used)
            {
                UsedTicks++;

                // UsedTicks reaches 1 on the first tick after the contact, so the handler is
                // hooked again every tick.
                if (UsedTicks == 1)
                {
                    UsedTicks = 0;
                    Used = false;
                    (AttachedObjects[0] as MapObjectAttachedMesh).CollisionBody.Collision += CollisionBody_Collision;
                }
            }

            if (Touched)
            {
                TouchedTicks++;

                // Each new contact resets TouchedTicks, so Touched lasts 300 + Difficulty ticks
                // after the last one; for example, Difficulty 45 gives 345 ticks.
                if (TouchedTicks == 300 + GameSystem.Difficulty)
                {
                    TouchedTicks = 0;
                    Touched = false;
                }
            }

            // Either warp flag pauses the cycle, because Counter does not move. A touched platform
            // gets BaseMaterial and collision; removing the handler before adding it keeps it from
            // being hooked twice. Activated is left as it was.
            if (GameSystem.LogicSystem.TimeWarp_temp | GameSystem.LogicSystem.TimeWarp_tempInverse)
            {
                if (Touched)
                {
                    MapObjectAttachedMesh mesh = AttachedObjects[0] as MapObjectAttachedMesh;
                    mesh.MeshObject.SubObjects[0].MaterialName = Type.BaseMaterial;

                    mesh.Collision = true;

                    mesh.CollisionBody.Collision -= CollisionBody_Collision;
                    mesh.CollisionBody.Collision += CollisionBody_Collision;
                }

            }

            else if (!LogicSystem.TimeFreeze)
            {
                if (RandomValue == 0)
                {
                    // Example: with Latency 0, RandomMin 10 and RandomMax 60, Next gets the bounds
                    // 10 and 61. With Difficulty 45 and a draw of 30, the toggle happens when
                    // Counter reaches 75.
                    RandomValue = Type.Latency + World.Instance.Random.Next(Type.RandomMin, Type.RandomMax + 1);
                }

                Counter++;

                if (Counter == RandomValue + GameSystem.Difficulty)
                {
                    MapObjectAttachedMesh mesh = AttachedObjects[0] as MapObjectAttachedMesh;

                    if (!Activated)
                    {
                        mesh.MeshObject.SubObjects[0].MaterialName = Type.ActiveMaterial;
                        mesh.Collision = false;
                        Activated = true;
                    }

                    else
                    {
                        // Before turning solid again, casts the point bounds at Position, grown by
                        // (1, 1, 2), for non-static bodies with a shape that can contact the
                        // Dynamic group.
                        bool foundDynamicBody = false;

                        Bounds bounds = new Bounds(this.Position);
                        bounds.Expand(new Vec3(1f, 1f, 2f));
                        Body[] bodies = PhysicsWorld.Instance.VolumeCast(bounds, (int)ContactGroup.CastOnlyContact);

                        foreach (Body body in bodies)
                        {
                            if (!body.Static)
                            {
                                foreach (Shape shape in body.Shapes)
                                {
                                    if (PhysicsWorld.Instance.IsContactGroupsContactable(shape.ContactGroup, (int)ContactGroup.Dynamic))
                                    {
                                        foundDynamicBody = true;
                                        break;
                                    }
                                }
                                if (foundDynamicBody)
                                    break;
                            }
                        }

                        // When such a body is found, the platform stays passable. Because
                        // RandomValue and Counter are reset below, it waits a full new period
                        // before it checks again.
                        if (foundDynamicBody)
                        {
                            Counter--;
                        }

                        if (!foundDynamicBody)
                        {
                            mesh.MeshObject.SubObjects[0].MaterialName = Type.BaseMaterial;
                            mesh.Collision = true;
                            Activated = false;

                            mesh.CollisionBody.Collision -= CollisionBody_Collision;
                            mesh.CollisionBody.Collision += CollisionBody_Collision;
                        }
                    }

                    RandomValue = 0;
                    Counter = 0;

                }
            }
        }

    }
}
