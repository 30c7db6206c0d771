/*
 * Makes a logic object into a platform that drains time energy while it is touched. A contact sets
 * Used, swaps in SwitchMaterial when there is energy and projection is off, unhooks the handler
 * and starts the timer. The next OnTick subtracts Strength from LogicSystem.TimeEnergy, sets the
 * player type's WalkForce to 4000 and hooks the handler back. ReturnTick counts ticks after the
 * last contact; once it passes 2, the base material and a WalkForce of 6000 return and the timer
 * stops.
 */
using System;
using System.ComponentModel;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.PhysicsSystem;
using Engine.MapSystem;
using Game;
using GameEntities;

namespace Core
{
    public class DrainPlatformType : LogicObjectType
    {
        [DefaultValue(2)]
        public int Strength
        {
            get { return strength; }
            set { strength = value; }
        }
        [FieldSerialize]
        private int strength = 2;

        [DefaultValue("")]
        public string SwitchMaterial
        {
            get { return switchMaterial; }
            set { switchMaterial = value; }
        }
        [FieldSerialize]
        private string switchMaterial = "";
    }

    public class DrainPlatform : LogicObject
    {
        private DrainPlatformType _type;
        public new DrainPlatformType Type { get { return _type; } }

        protected override void OnPostCreate2(bool loaded)
        {
            base.OnPostCreate2(loaded);

            // Type is the shared type object, so this fills SwitchMaterial for every platform of
            // this type; it stays empty only when BaseMaterial is empty too.
            if (Type.SwitchMaterial == "")
            {
                Type.SwitchMaterial = Type.BaseMaterial;
            }

            if (AttachedObjects.Length > 0)
            {

                MapObjectAttachedMesh mesh = AttachedObjects[0] as MapObjectAttachedMesh;
                mesh.Collision = true;
                mesh.CollisionBody.Collision += CollisionBody_Collision;
            }
        }

        bool Used = false;

        /// <summary>
        /// Unhooking lets at most one contact count per tick until OnTick hooks the handler back.
        /// Setting ReturnTick to 1 restarts the return countdown on each counted contact.
        /// </summary>
        void CollisionBody_Collision(ref CollisionEvent collisionEvent)
        {
            if (!Used)
            {
                MapObjectAttachedMesh mesh = AttachedObjects[0] as MapObjectAttachedMesh;
                mesh.CollisionBody.Collision -= CollisionBody_Collision;

                if (Type.SwitchMaterial != "" && GameSystem.LogicSystem.TimeEnergy > 0 && !GameSystem.LogicSystem.Projection)
                {
                    mesh.MeshObject.SubObjects[0].MaterialName = Type.SwitchMaterial;
                    ReturnTick = 1;
                }

                Used = true;
                AddTimer();
            }
        }

        int ReturnTick = 0;

        protected override void OnTick()
        {
            base.OnTick();

            // While cheat_energy or Projection is on, this block is skipped, so Used stays true
            // and the handler stays unhooked until both are off.
            if (Used && !GameSystem.cheat_energy && !GameSystem.LogicSystem.Projection)
            {
                // Example with Strength 2: energy 5 leaves 3 and the slow walk force. Energy 1 is
                // set to 0, and the base material comes back at once.
                if (GameSystem.LogicSystem.TimeEnergy - Type.Strength >= 0)
                {
                    GameSystem.LogicSystem.TimeEnergy -= Type.Strength;
                    PlayerCharacter pl = Game.PulseShiftWindow.GetPlayerUnit() as PlayerCharacter;
                    pl.Type.WalkForce = 4000f;
                }

                else if (GameSystem.LogicSystem.TimeEnergy - Type.Strength < 0)
                {
                    GameSystem.LogicSystem.TimeEnergy = 0;
                    MapObjectAttachedMesh mesh = AttachedObjects[0] as MapObjectAttachedMesh;
                    mesh.MeshObject.SubObjects[0].MaterialName = Type.BaseMaterial;
                }

                Used = false;
                (AttachedObjects[0] as MapObjectAttachedMesh).CollisionBody.Collision += CollisionBody_Collision;

                if (Type.SwitchMaterial == "")
                {
                    RemoveTimer();
                }
            }

            // Trace: a contact sets ReturnTick to 1, and the next tick drains and raises it to 2.
            // If no contact comes before the tick after that, it becomes 3 and the platform
            // resets; any contact in between puts it back to 1.
            if (Type.SwitchMaterial != "" && ReturnTick > 0 && !Used)
            {
                ReturnTick++;

                if (ReturnTick > 2)
                {

                    MapObjectAttachedMesh mesh = AttachedObjects[0] as MapObjectAttachedMesh;
                    mesh.MeshObject.SubObjects[0].MaterialName = Type.BaseMaterial;

                    PlayerCharacter pl = Game.PulseShiftWindow.GetPlayerUnit() as PlayerCharacter;
                    pl.Type.WalkForce = 6000f;

                    ReturnTick = 0;
                    RemoveTimer();
                }
            }
        }
    }
}
