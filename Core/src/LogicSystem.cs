/*
 * Runs the game's time and room-rotation abilities. Public methods toggle freeze, low gravity,
 * visualize, recharge, projection and rewind, and OnTick then advances the running effects, drains
 * or refills TimeEnergy and LifeEnergy, and limits player velocity. The entity named "room" turns
 * in 90-degree steps requested by RotateX/Y/Z and animated per tick. Before each turn,
 * RotationTransformation shifts the room's attached objects by the player's position and permutes
 * six axis labels, which SpawnObject also uses to turn world positions into room offsets. Rewind
 * keeps four parallel 150-slot lists used as a ring: OnTick fills them while recording and replays
 * them backwards, undoing the offsets and label permutations stored in each frame. Abilities share
 * the energy drain through a counter raised by TimeEnergyStart and lowered by TimeEnergyEnd, and a
 * static System.Timers.Timer counts level time that Timer(false) formats and SetTotalTime adds to
 * a packed hhmmss total.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;

using Engine;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.Renderer;
using Engine.PhysicsSystem;
using Engine.SoundSystem;
using Engine.EntitySystem;
using Engine.UISystem;

using Game;
using GameCommon;
using GameEntities;

namespace Core
{
    /// <summary>
    /// A MapObject subclass, so the engine calls OnTick once per tick. Most state is per instance,
    /// but the level clock, TimeFreeze and Freezed are static and shared by all instances. OnTick
    /// itself calls some methods through GameSystem.LogicSystem rather than through this.
    /// </summary>
    public class LogicSystem : MapObject
    {
        LogicSystemType _type; public LogicSystemType Type { get { return _type; } }

        //TimeScale
        public static Timer Timer_ = new Timer(1000);
        /// <summary>
        /// Level clock in seconds, minutes and hours. Timer__Elapsed advances it on a thread-pool
        /// thread rather than in OnTick, and only while the entity simulation runs; Timer(true)
        /// zeroes it.
        /// </summary>
        public static int Timer_Sec = 0;
        public static int Timer_Min = 0;
        public static int Timer_Hour = 0;
        /// <summary>
        /// Holds the formatted "HH : MM : SS" level time only after Timer(false); it is emptied
        /// when the clock starts.
        /// </summary>
        public static string TimeText = "";
        /// <summary>
        /// Reset to false by each Timer(true); nothing in this class sets it true.
        /// </summary>
        public static bool TimeTextShown = false;
        /// <summary>
        /// Static guard so the Elapsed handler is attached to the shared timer only once, however
        /// many times or from however many instances Timer(true) is called.
        /// </summary>
        private static bool TimerDeclared = false;
        /// <summary>
        /// Zero when no time-scale ramp is active. TimeScale sets it to 1 and OnTick counts it up;
        /// while it is nonzero, further TimeScale calls are ignored.
        /// </summary>
        private int TimeScale_tick = 0;
        /// <summary>
        /// Ramp length passed to TimeScale; OnTick multiplies it by 30 to find the tick of the last
        /// 0.1 step.
        /// </summary>
        private int TimeScale_time = 0;
        //TimeFreeze
        public static bool TimeFreeze = false;
        //TimeWarp
        List<Rewind> PlayerPosition = new List<Rewind>();
        /// <summary>
        /// Room rotation per slot, parallel to PlayerPosition. TimeWarpRecorder(true) refills each
        /// of these lists to exactly 150 entries, and all of them are indexed by the same ring
        /// slot.
        /// </summary>
        List<Quat> RoomRotation = new List<Quat>();
        /// <summary>
        /// RotateX/Y/Z counter values per slot, packed into a Vec3 so a replay restores the
        /// rotation counters along with the room's rotation.
        /// </summary>
        List<Vec3> RoomRotationBuffer = new List<Vec3>();
        /// <summary>
        /// Per-slot flag for whether low gravity was on; it is read once, at RewindIndex, when a
        /// rewind finishes.
        /// </summary>
        List<bool> LowGravityUsed = new List<bool>();
        /// <summary>
        /// True while frames are recorded; it is cleared for the whole replay so the lists aren't
        /// written while being read.
        /// </summary>
        private bool TimeWarp = false;
        /// <summary>
        /// Next ring slot to write, wrapping from 149 back to 0; the slot just before it holds the
        /// newest frame.
        /// </summary>
        private int TimeWarp_tick = 0;
        /// <summary>
        /// First replay phase, walking back from the newest slot down to slot 0.
        /// </summary>
        public bool TimeWarp_temp = false;
        /// <summary>
        /// Second replay phase, walking back from slot 149 down to TimeWarp_tick, which covers the
        /// older part of the ring; DisableRewind also sets it to end a rewind early.
        /// </summary>
        public bool TimeWarp_tempInverse = false;
        /// <summary>
        /// Slot read on the current replay tick; -1 ends the first phase.
        /// </summary>
        private int TimeWarp_replayTick = 0;
        /// <summary>
        /// Readiness counter: 1 right after the recorder starts, raised by one per recorded tick up
        /// to 150, and a rewind may start only at exactly 150. Each replayed frame lowers it again.
        /// </summary>
        public int TimeWarpNextUse = 0;
        /// <summary>
        /// Freeze state of the frame being replayed, copied from the buffer on each replay tick and
        /// reset to false when the rewind ends.
        /// </summary>
        public static bool Freezed = false;
        /// <summary>
        /// Slot last written while recording, or last replayed; the end of a rewind reads the
        /// velocity and low-gravity state from this slot.
        /// </summary>
        public int RewindIndex = 0;
        /// <summary>
        /// Cleared for the duration of a rewind, which blocks rotations and projections while the
        /// room is driven from the buffer.
        /// </summary>
        private bool Rotate_enabled = true;
        //RotateX
        private int RotateX_tick = 0;
        /// <summary>
        /// Rotation animation counters per axis: 0 means idle, a positive value counts up from 1
        /// past 90, and a negative one counts up from -90 to 0, by RotateCoef per tick.
        /// </summary>
        private int RotateY_tick = 0;
        private int RotateZ_tick = 0;
        /// <summary>
        /// Set when any rotation counter is nonzero and cleared when an animation completes, when a
        /// rewind ends, or by RotateReset; it blocks new rotations and projections.
        /// </summary>
        public bool isRotating = false;
        /// <summary>
        /// Offset and rotation label from the latest RotationTransformation, handed to the recorder
        /// so the next recorded frame can undo them on replay.
        /// </summary>
        private Vec3 OldOffset = new Vec3();
        private string OldRotationUsed = "";
        /// <summary>
        /// Set by RotationTransformation and cleared by the first recorded frame that copies
        /// OldOffset; while no recording runs it stays set.
        /// </summary>
        private bool SaveOldOffset = false;
        //LowGravity
        private bool LGravity = false;
        //ReturnFov
        private int FovReturn_tick = 0;
        //Fix
        private int RotationFix_tick = 0;
        //Select
        private int MenuSelect_tick = 0;
        /// <summary>
        /// Tick counter for the 30-tick blur transition into the maps screen, 0 when idle;
        /// MenuSelect_tick drives the reverse transition.
        /// </summary>
        private int MapsSelect_tick = 0;
        /// <summary>
        /// Passed to the main menu's Maps_Click when the maps transition finishes; this class never
        /// assigns it.
        /// </summary>
        public Button MenuButton;
        //Energy
        public int TimeEnergy = 300;
        /// <summary>
        /// True while at least one ability holds the energy counter. OnTick drains TimeEnergy only
        /// while it is set, and otherwise refills it unless the recharger is on.
        /// </summary>
        private bool TimeEnergyUse = false;
        /// <summary>
        /// Number of abilities currently running, raised by TimeEnergyStart and lowered by
        /// TimeEnergyEnd; DisableEffects sets it straight back to 0.
        /// </summary>
        private int TimeEnergyBuffer = 0;
        //Life
        public int LifeEnergy = 60;
        /// <summary>
        /// Set by PreDeath or VoidFall to start the LifeEnergy countdown in OnTick; a rewind start
        /// clears it, which lets LifeEnergy refill.
        /// </summary>
        public bool LifeEnergyUse = false;
        //Test
        public bool TestVariable = false;
        //Holomap
        public int HoloKeys = 0;
        public int HoloKeysRequired = 9999;
        //Visualizer
        public bool Visualizer = false;
        //Blood
        private int Blood_tick = 0;
        //Recharger
        public bool Recharger = false;
        /// <summary>
        /// -1 means the recharger is idle and may start. Recharge sets it to 0, OnTick adds 2 per
        /// tick while it runs, and it returns to -1 after the cooldown or through DisableEffects.
        /// </summary>
        public int RechargeEnergy = -1;
        /// <summary>
        /// Cooldown counter, set to 1 when the recharger is switched off; OnTick raises it to 90
        /// and then resets both it and RechargeEnergy.
        /// </summary>
        public int RechargeTick = 0;
        //Projection
        public bool Projection = false;
        /// <summary>
        /// Set when a projection ends, to run the blur and bloom fade-out in OnTick.
        /// </summary>
        private bool ProjectionEnd = false;
        /// <summary>
        /// Remaining fade-out ticks after a projection; Project neither starts nor ends a
        /// projection while it is nonzero.
        /// </summary>
        private int ProjectionTick = 0;
        /// <summary>
        /// Position and look direction saved when a projection starts. The player is returned there
        /// when it ends, and the recorder stores this position instead of the live one while
        /// projecting.
        /// </summary>
        public Rewind ProjectPosition = new Rewind(Vec3.Zero, Vec3.Zero, SphereDir.Zero, Vec3.Zero, "", false);
        //rewindReady
        private int rewindReadyFirstTime = 0;
        //Imprint
        private int Imprint_tick = 0;
        /// <summary>
        /// Number of TryImprint calls inside the current 20-tick window opened by Imprint_tick.
        /// </summary>
        private int Imprint_clicks = 0;
        //Crack
        private int Crack_tick = 0;
        //Other
        public int RotateCoef = 1;

        //Axis Reset
        public string Xplus = "x";
        /// <summary>
        /// Axis labels, starting as the identity. Xplus, Yplus and Zplus each name the world
        /// component, with an optional minus sign, that becomes that component of a room offset in
        /// SpawnObject and RotationTransformation. The minus labels take part only in the
        /// permutations applied by each 90-degree turn.
        /// </summary>
        public string Xminus = "-x";
        public string Yplus = "y";
        public string Yminus = "-y";
        public string Zplus = "z";
        public string Zminus = "-z";

        /// <summary>
        /// Starts a slow-down ramp only if none is running. Time scale and sound pitch jump to
        /// value, and OnTick raises both by 0.1 at ticks time*30-50, -40, -30, -20, -10 and
        /// time*30. For TimeScale(0.4f, 3) those are ticks 40, 50, 60, 70, 80 and 90, lifting 0.4
        /// toward 1.
        /// </summary>
        public void TimeScale(float value, int time)
        {
            if (TimeScale_tick == 0)
            {
                EngineApp.Instance.TimeScale = value;
                // Sound pitch is set to the same value, so audio slows together with the game.
                Engine.SoundSystem.SoundWorld.Instance.MasterChannelGroup.Pitch = value;
                // A nonzero tick both blocks further calls and switches on the ramp in OnTick.
                TimeScale_tick++;
                TimeScale_time = time;
            }
        }

        //Freeze Time
        public void TimeFreezer()
        {
            // Toggles time freeze. Turning on needs nonzero TimeEnergy, stops the room's
            // particles, takes an energy share, starts a RotationFix pass and drops the pitch to
            // 0.1; turning off reverses each step. OnTick calls this again to switch off once
            // energy runs out.
            if (TimeFreeze == false)
            {
                if (TimeEnergy != 0)
                {
                    ParticleFreeze(true);
                    TimeEnergyStart();
                    TimeFreeze = true;
                    // The RotationFix pass keeps the room's previous transform in step with the
                    // current one and removes small upward player velocity over the next few
                    // ticks.
                    RotationFix();
                    GameSystem.GameMessager("Time Freeze");
                    Statistics.FreezeTimeUsed += 1;
                    Engine.SoundSystem.SoundWorld.Instance.MasterChannelGroup.Pitch = 0.1f;
                    
                    // The character at index 13 of the map's virtual file name is parsed as a
                    // digit to choose the bloom change. For 5 and 6 the HDR setting picks the HDR
                    // or LDR compositor; any other digit adjusts LDR bloom by a smaller scale.
                    // int.Parse throws if that character is not a digit.
                    if (int.Parse(Map.Instance.VirtualFileName.Substring(13, 1)) != 5 && int.Parse(Map.Instance.VirtualFileName.Substring(13, 1)) != 6)
                    {
                        // These changes are relative, so the off branch and DisableEffects must
                        // apply exactly the opposite amounts under the same map and HDR conditions
                        // to return bloom to where it started.
                        GameCommon.LDRBloomCompositorInstance.BloomBrightThreshold -= 0.13f;
                        GameCommon.LDRBloomCompositorInstance.BloomScale += 0.12f;
                    }
                    if (int.Parse(Map.Instance.VirtualFileName.Substring(13, 1)) == 5 && PulseShiftWindow.isHDR)
                    {
                        GameCommon.HDRCompositorInstance.BloomBrightThreshold -= 0.7f;
                    }
                    if (int.Parse(Map.Instance.VirtualFileName.Substring(13, 1)) == 5 && !PulseShiftWindow.isHDR)
                    {
                        GameCommon.LDRBloomCompositorInstance.BloomBrightThreshold -= 0.13f;
                        GameCommon.LDRBloomCompositorInstance.BloomScale += 0.32f;
                    }
                    if (int.Parse(Map.Instance.VirtualFileName.Substring(13, 1)) == 6 && !PulseShiftWindow.isHDR)
                    {
                        GameCommon.LDRBloomCompositorInstance.BloomBrightThreshold -= 0.13f;
                        GameCommon.LDRBloomCompositorInstance.BloomScale += 0.32f;
                    }
                    if (int.Parse(Map.Instance.VirtualFileName.Substring(13, 1)) == 6 && PulseShiftWindow.isHDR)
                    {
                        GameCommon.HDRCompositorInstance.BloomBrightThreshold -= 0.7f;
                    }

                    // Highlights the HUD button while the ability is on; switching off restores
                    // TempCf. The ability toggles in this class use the same highlight colour.
                    PulseShiftWindow.FreezeTime.BackColor = new ColorValue(0.35f, 1f, 0.5f, 1f);
                }
            }else if( TimeFreeze == true )
            {
                // Switching off doesn't check energy, which lets OnTick call it when TimeEnergy
                // reaches 0.
                ParticleFreeze(false);
                TimeFreeze = false;
                TimeEnergyEnd();
                Engine.SoundSystem.SoundWorld.Instance.MasterChannelGroup.Pitch = 1f;
                
                // Mirror of the freeze-on bloom changes, with the signs reversed.
                if (int.Parse(Map.Instance.VirtualFileName.Substring(13, 1)) != 5 && int.Parse(Map.Instance.VirtualFileName.Substring(13, 1)) != 6)
                {
                    GameCommon.LDRBloomCompositorInstance.BloomBrightThreshold += 0.13f;
                    GameCommon.LDRBloomCompositorInstance.BloomScale -= 0.12f;
                }
                if (int.Parse(Map.Instance.VirtualFileName.Substring(13, 1)) == 5 && PulseShiftWindow.isHDR)
                {
                    GameCommon.HDRCompositorInstance.BloomBrightThreshold += 0.7f;
                }
                if (int.Parse(Map.Instance.VirtualFileName.Substring(13, 1)) == 5 && !PulseShiftWindow.isHDR)
                {
                    GameCommon.LDRBloomCompositorInstance.BloomBrightThreshold += 0.13f;
                    GameCommon.LDRBloomCompositorInstance.BloomScale -= 0.32f;
                }
                if (int.Parse(Map.Instance.VirtualFileName.Substring(13, 1)) == 6 && !PulseShiftWindow.isHDR)
                {
                    GameCommon.LDRBloomCompositorInstance.BloomBrightThreshold += 0.13f;
                    GameCommon.LDRBloomCompositorInstance.BloomScale -= 0.32f;
                }
                if (int.Parse(Map.Instance.VirtualFileName.Substring(13, 1)) == 6 && PulseShiftWindow.isHDR)
                {
                    GameCommon.HDRCompositorInstance.BloomBrightThreshold += 0.7f;
                }

                PulseShiftWindow.FreezeTime.BackColor = PulseShiftWindow.TempCf;
            }
            
        }

        /// <summary>
        /// Sets the speed factor of the particle system attached to the room under the alias
        /// "Particle": 0 stops it during freeze and 1 restores it. A room without that attachment
        /// is left alone.
        /// </summary>
        void ParticleFreeze( bool value )
        {
            MapObject room = (MapObject)Entities.Instance.GetByName("room");
            if (room.GetAttachedObjectByAlias("Particle") != null)
            {
                MapObjectAttachedParticle obj = room.GetAttachedObjectByAlias("Particle") as MapObjectAttachedParticle;
                ParticleSystem particle = obj.ParticleSystem;
                if (value)
                {
                    if (particle != null)
                        particle.SpeedFactor = 0;
                }
                else
                {
                    if (particle != null)
                        particle.SpeedFactor = 1;
                }
            }
        }

        //Rewind Time
        public void TimeWarpRecorder(bool value)
        {
            // With true, clears all four lists and fills each with 150 copies of the current
            // state, so a rewind has a full buffer from the first tick. With false, stops
            // recording and resets the write slot and the readiness counter. The end of a rewind
            // calls false and then true, which restarts recording from a fresh buffer.
            if (value)
            {
                MapObject room = (MapObject)Entities.Instance.GetByName("room");
                PlayerPosition.Clear();
                RoomRotation.Clear();
                RoomRotationBuffer.Clear();
                LowGravityUsed.Clear();
                for (int i = 0; i < 150; i++ )
                {
                    RoomRotation.Add(room.Rotation);
                    // A UseOldOffset of (1000, 1000, 1000) is the value replay compares against to
                    // tell that no rotation happened in a frame; a null rotation label goes with
                    // it.
                    PlayerPosition.Add(new Rewind(PulseShiftWindow.GetPlayerUnit().Position, PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity, PlayerIntellect.Instance.LookDirection, new Vec3(1000, 1000, 1000), null, false));
                    RoomRotationBuffer.Add(new Vec3(RotateX_tick, RotateY_tick, RotateZ_tick));
                    LowGravityUsed.Add(false);
                }
                TimeWarp = true;
                // After TimeWarpRecorder(false) this sets TimeWarpNextUse to 1; OnTick then needs
                // 149 recorded ticks to raise it to 150, the value TimeWarper requires.
                TimeWarpNextUse += 1;
            }
            else
            {
                TimeWarp = false;
                TimeWarp_tick = 0;
                TimeWarpNextUse = 0;
            }
        }

        /// <summary>
        /// Starts a rewind when all checks pass: 155 ticks since this object began ticking, rewinds
        /// left (-1 meaning no limit), at least 150 TimeEnergy, no replay already running, and a
        /// full buffer. It ends the other abilities, adds the replay compositors, doubles time
        /// scale and pitch, stops recording and points the replay at the newest slot; OnTick then
        /// replays one frame per tick.
        /// </summary>
        public void TimeWarper()
        {
            if (rewindReadyFirstTime == 155)
            {
                // A count of 0, or any value below -1, falls through to the "No Rewind left !"
                // message.
                if (GameSystem.RewindsLeft == -1 || GameSystem.RewindsLeft > 0)
                {
                    if ((TimeEnergy >= 150) & (TimeWarp_temp == false) & (TimeWarp_tempInverse == false) & TimeWarpNextUse == 150)
                    {

                        // Projection bloom is removed here directly because the fade-out that
                        // would remove it is cancelled just below. The check comes first, since
                        // DisableEffects clears Projection.
                        if (Projection == true)
                        {
                            GameCommon.LDRBloomCompositorInstance.BloomScale -= 0.6f;
                        }
                        // DisableEffects does nothing while a replay flag is set, so it has to run
                        // before TimeWarp_temp becomes true below.
                        DisableEffects();
                        // Cancels the 10-tick fade-out that DisableEffects has just scheduled for
                        // an active projection.
                        ProjectionEnd = false;
                        ProjectionTick = 0;
                        //Start timewarp effects
                        RendererWorld.Instance.DefaultViewport.RemoveCompositor("RadialBlur");
                        Viewport viewport = RendererWorld.Instance.DefaultViewport;
                        RendererWorld.Instance.DefaultViewport.AddCompositor("RadialBlur");
                        viewport.SetCompositorEnabled("RadialBlur", true);
                        viewport.AddCompositor("Grayscale");
                        viewport.SetCompositorEnabled("Grayscale", true);
                        viewport.AddCompositor("ColorCorrection");
                        viewport.SetCompositorEnabled("ColorCorrection", true);
                        GameCommon.ColorCorrectionCompositorInstance.Red = 0.9f;
                        GameCommon.ColorCorrectionCompositorInstance.Green = 0.95f;
                        GameCommon.ColorCorrectionCompositorInstance.Blue = 1.2f;
                        GameCommon.RadialBlurCompositorInstance.BlurFactor = 0.1f;
                        Rotate_enabled = false;
                        TimeWarp = false;
                        // Replay starts at the slot just before the write slot, which holds the
                        // newest frame. If TimeWarp_tick is 0 this gives -1, and the first phase
                        // ends at once and moves straight to slot 149.
                        TimeWarp_replayTick = TimeWarp_tick - 1;
                        TimeWarp_temp = true;
                        // Time scale 2 plays the rewind at double speed; OnTick lowers it by 0.025
                        // per frame once 40 or fewer frames remain.
                        EngineApp.Instance.TimeScale = 2;
                        Engine.SoundSystem.SoundWorld.Instance.MasterChannelGroup.Pitch = 2f;
                        GameSystem.PlayFX("TimeWarp");
                        TimeEnergyStart();
                        // Cancels a running near-death countdown, so OnTick starts refilling
                        // LifeEnergy.
                        LifeEnergyUse = false;
                        PlayerCharacter playerunit = PulseShiftWindow.GetPlayerUnit() as PlayerCharacter;
                        // Restores the walk force that PreDeath, VoidFall and the crack effects
                        // set to 0.
                        playerunit.Type.WalkForce = 6000;
                        Statistics.RewindUsed++;
                        // Only a positive count is decremented, so -1 stays unlimited. Reaching 2,
                        // 1 and 0 hides the third, second and first green HUD marker in turn.
                        if (GameSystem.RewindsLeft > 0)
                        {
                            GameSystem.RewindsLeft -= 1;
                            if (GameSystem.RewindsLeft == 2)
                            {
                                PulseShiftWindow.hudControl.Controls["Rewind3/Green"].Visible = false;
                            }
                            if (GameSystem.RewindsLeft == 1)
                            {
                                PulseShiftWindow.hudControl.Controls["Rewind2/Green"].Visible = false;
                            }
                            if (GameSystem.RewindsLeft == 0)
                            {
                                PulseShiftWindow.hudControl.Controls["Rewind1/Green"].Visible = false;
                            }

                        }
                    }
                }
                else
                {
                    GameSystem.GameMessager("No Rewind left !");
                }
            }
        }

        /// <summary>
        /// Stops a running rewind early, but only after at least 31 frames have been replayed
        /// (TimeWarpNextUse counts down from 150 and must be below 120). It forces the second phase
        /// with the read slot one below TimeWarp_tick, so that phase's test fails on the next tick
        /// and the end-of-rewind handling runs at the last replayed slot.
        /// </summary>
        public void DisableRewind()
        {
            if (TimeWarp_temp == true || TimeWarp_tempInverse == true)
            {
                if (TimeWarpNextUse < 120)
                {
                    TimeWarp_temp = false;
                    TimeWarp_tempInverse = true;
                    TimeWarp_replayTick = TimeWarp_tick - 1;
                }
	        }
        }

        //Low Gravity
        public void LowGravity()
        {
            // Toggles gravity between (0, 0, -5) and the normal (0, 0, -10). Turning on needs
            // nonzero TimeEnergy, and OnTick switches it off when energy runs out. While it is on,
            // the void-fall check in OnTick uses -15 instead of -25.
            if (LGravity == false)
            {
                if (TimeEnergy != 0)
                {
                    PhysicsWorld.Instance.Gravity = new Vec3(0, 0, -5);
                    LGravity = true;
                    TimeEnergyStart();
                    GameSystem.GameMessager("Low Gravity");
                    Statistics.LowGravityUsed += 1;
                    PulseShiftWindow.LowGravity.BackColor = new ColorValue(0.35f, 1f, 0.5f, 1f);
                }
            }
            else if (LGravity == true)
            {
                PhysicsWorld.Instance.Gravity = new Vec3(0, 0, -10);
                LGravity = false;
                TimeEnergyEnd();

                PulseShiftWindow.LowGravity.BackColor = PulseShiftWindow.TempCf;
            }
            
        }

        //Visualize
        public void Visualize()
        {
            // Toggles a Blur compositor with fuzziness 0.2 on the default viewport. Like the other
            // toggles it needs nonzero energy to turn on, and OnTick switches it off when
            // TimeEnergy reaches 0.
            Viewport viewport = RendererWorld.Instance.DefaultViewport;
            if (Visualizer == false)
            {
                if (TimeEnergy != 0)
                {
                    Visualizer = true;
                    TimeEnergyStart();
                    GameSystem.GameMessager("Visualize");
                    Statistics.VisualizeUsed += 1;
                    viewport.AddCompositor("Blur");
                    viewport.SetCompositorEnabled("Blur", true);
                    GameCommon.BlurCompositorInstance.Fuzziness = 0.2f;
                    PulseShiftWindow.Visualize.BackColor = new ColorValue(0.35f, 1f, 0.5f, 1f);
                }
            }
            else if (Visualizer == true)
            {
                Visualizer = false;
                TimeEnergyEnd();
                viewport.RemoveCompositor("Blur");
                PulseShiftWindow.Visualize.BackColor = PulseShiftWindow.TempCf;
            }
        }

        //Recharger System
        public void Recharge()
        {
            // Switching on needs positive TimeEnergy and an idle recharger. A temporary
            // "Recharger" gun entity is created only to hand its type to the player and is then
            // deleted, and the player switches to weapon slot 1. Switching off starts the
            // cooldown, returns to slot 0 and hides that weapon's HoloMap attachment.
            PlayerCharacter player = PulseShiftWindow.GetPlayerUnit() as PlayerCharacter;
            if (Recharger == false)
            {
                if (TimeEnergy > 0 && RechargeEnergy == -1)
                {
                    Recharger = true;
                    // Moves RechargeEnergy from -1 to 0, which marks the recharger busy until the
                    // cooldown resets it.
                    RechargeEnergy++;
                    TimeEnergyStart();
                    Gun gun = (Gun)Entities.Instance.Create("Recharger", Map.Instance);
                    player.TakeWeapon(gun.Type);
                    gun.SetDeleted();
                    PulseShiftWindow.Cross.Visible = true;
                    player.SetActiveWeapon(1);
                    PulseShiftWindow.Recharge.BackColor = new ColorValue(0.35f, 1f, 0.5f, 1f);
                }
            }
            else if (Recharger == true)
            {
                // Setting RechargeTick to 1 starts the cooldown; a new recharge is refused until
                // OnTick puts RechargeEnergy back to -1 at tick 90.
                RechargeTick++;
                TimeEnergyEnd();
                // TryFire(false) is called on the recharger weapon before the player switches away
                // from it.
                player.ActiveWeapon.TryFire(false);
                PulseShiftWindow.Cross.Visible = false;
                player.SetActiveWeapon(0);
                // GameSystem.HoloMap is taken from the weapon now in slot 0, and that attachment
                // is shrunk to zero scale and hidden.
                GameSystem.HoloMap = player.ActiveWeapon.GetAttachedObjectByAlias("HoloMap") as MapObjectAttachedMesh;
                GameSystem.HoloMap.PositionOffset = new Vec3(1, 0, 2);
                GameSystem.HoloMap.ScaleOffset = new Vec3(0, 0, 0);
                GameSystem.HoloMap.Visible = false;
                Recharger = false;
                Statistics.RechargeUsed += 1;
                PulseShiftWindow.Recharge.BackColor = PulseShiftWindow.TempCf;
                // Plays one of the "Pulse" effects, with the numeric suffix picked by
                // RandomNumber(1, 3).
                GameSystem.PlayFX("Pulse" + GameSystem.RandomNumber(1, 3));
            }
            
        }

        //Project
        public void Project()
        {
            // While ProjectionTick is nonzero, during the fade-out after a projection, calls
            // neither start nor end a projection.
            if (ProjectionTick == 0)
            {
                Viewport viewport = RendererWorld.Instance.DefaultViewport;
                if (Projection == false)
                {
                    // A nonzero rotation counter means an animation is still running, so
                    // isRotating is set before the start test.
                    if (RotateX_tick != 0 || RotateY_tick != 0 || RotateZ_tick != 0)
                        isRotating = true;
                    Character Player = PulseShiftWindow.GetPlayerUnit() as Character;
                    // A projection starts under the same conditions as a rotation (no rotation
                    // running, player on the ground, not rewinding, no RotationFix pass), plus
                    // nonzero TimeEnergy.
                    if (isRotating == false && Player.IsOnGround() && Rotate_enabled == true && RotationFix_tick == 0 && TimeEnergy != 0)
                    {
                        Projection = true;
                        //Projecting
                        ProjectPosition.Position = PulseShiftWindow.GetPlayerUnit().Position;
                        ProjectPosition.LookDir = PlayerIntellect.Instance.LookDirection;

                        TimeEnergyStart();
                        GameSystem.GameMessager("Projection");
                        Statistics.ProjectionUsed += 1;
                        // Bloom rises by 0.6 and radial blur is set to 0.05. The fade-out in
                        // OnTick removes 0.06 bloom and 0.005 blur per tick over 10 ticks, undoing
                        // both.
                        GameCommon.LDRBloomCompositorInstance.BloomScale += 0.6f;
                        GameCommon.RadialBlurCompositorInstance.BlurFactor = 0.05f;
                        viewport.AddCompositor("RadialBlur");
                        viewport.SetCompositorEnabled("RadialBlur", true);
                        // Game music is paused for the projection and unpaused when it ends.
                        GameCommon.GameMusic.MusicChannel.Pause = true;
                        GameSystem.PlayFX("Projection");
                        PulseShiftWindow.Projection.BackColor = new ColorValue(0.35f, 1f, 0.5f, 1f);
                        // ProjectionUsed was just incremented, so this holds only for the first
                        // projection counted in Statistics.
                        if (Statistics.ProjectionUsed == 1)
                            GameSystem.Achievements.FullyArmed();
                    }
                }
                else if (Projection == true)
                {
                    // Ending teleports the player back to the saved spot with zero velocity and
                    // the saved look direction.
                    Projection = false;
                    PulseShiftWindow.GetPlayerUnit().Position = ProjectPosition.Position;
                    // The player's previous transform is set to the same position as the new one.
                    PulseShiftWindow.GetPlayerUnit().SetOldTransform(ProjectPosition.Position, Quat.Identity, new Vec3(1, 1, 1));
                    PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity = Vec3.Zero;
                    PlayerIntellect.Instance.LookDirection = ProjectPosition.LookDir;
                    // Re-centres the radial blur, which OnTick jitters randomly while a projection
                    // runs.
                    GameCommon.RadialBlurCompositorInstance.Center = new Vec2(0.5f, 0.5f);
                    TimeEnergyEnd();
                    // Stops the sound channel held in GameSystem.channel, if there is one, before
                    // the music resumes.
                    if (GameSystem.channel != null)
                        GameSystem.channel.Stop();
                    GameCommon.GameMusic.MusicChannel.Pause = false;
                    ProjectionEnd = true;
                    // Starts the 10-tick fade-out, which also blocks Project until it completes.
                    ProjectionTick = 10;
                    PulseShiftWindow.Projection.BackColor = PulseShiftWindow.TempCf;
                }
            }
        }

        //SpawnObject
        public void SpawnObject( string type, Vec3 Offseter )
        {
            // Creates an entity of the given type and attaches it to the room under the alias
            // "Spawner", so it turns with the room. Its offset is the player's position plus
            // Offseter, remapped into room axes through Xplus, Yplus and Zplus, and its rotation
            // offset copies the room's current rotation.
            MapObject room = (MapObject)Entities.Instance.GetByName("room");
            MapObjectAttachedMapObject obj = new MapObjectAttachedMapObject();
            obj.MapObject = (MapObject)Entities.Instance.Create(type, Engine.MapSystem.Map.Instance);
            Vec3 AttachedOffset = PulseShiftWindow.GetPlayerUnit().Position + Offseter;
            Vec3 RoomOffset = Vec3.Zero;

            // Each room component takes the world component named by its label, negated for a "-"
            // label. Example: with Xplus "-z" and a world point (2, 0, 5), RoomOffset.X becomes
            // -5; with the starting labels the point is copied unchanged.
            if (Xplus == "x") RoomOffset.X = AttachedOffset.X;
            if (Xplus == "y") RoomOffset.X = AttachedOffset.Y;
            if (Xplus == "z") RoomOffset.X = AttachedOffset.Z;
            if (Xplus == "-x") RoomOffset.X = -AttachedOffset.X;
            if (Xplus == "-y") RoomOffset.X = -AttachedOffset.Y;
            if (Xplus == "-z") RoomOffset.X = -AttachedOffset.Z;

            if (Yplus == "x") RoomOffset.Y = AttachedOffset.X;
            if (Yplus == "y") RoomOffset.Y = AttachedOffset.Y;
            if (Yplus == "z") RoomOffset.Y = AttachedOffset.Z;
            if (Yplus == "-x") RoomOffset.Y = -AttachedOffset.X;
            if (Yplus == "-y") RoomOffset.Y = -AttachedOffset.Y;
            if (Yplus == "-z") RoomOffset.Y = -AttachedOffset.Z;

            if (Zplus == "x") RoomOffset.Z = AttachedOffset.X;
            if (Zplus == "y") RoomOffset.Z = AttachedOffset.Y;
            if (Zplus == "z") RoomOffset.Z = AttachedOffset.Z;
            if (Zplus == "-x") RoomOffset.Z = -AttachedOffset.X;
            if (Zplus == "-y") RoomOffset.Z = -AttachedOffset.Y;
            if (Zplus == "-z") RoomOffset.Z = -AttachedOffset.Z;

            obj.PositionOffset = RoomOffset;
            obj.RotationOffset = room.Rotation;
            obj.Alias = "Spawner";
            // PostCreate is called on the new entity before it is attached to the room.
            obj.MapObject.PostCreate();
            room.Attach(obj);
        }

        //Set Timer
        public void Timer( bool value )
        {
            // Starting zeroes the clock, clears the text and enables the static timer. Stopping
            // freezes the counters, builds TimeText and stores the time as a packed hhmmss number.
            if (value)
            {
                if (!TimerDeclared)
                {
                    Timer_.Elapsed += new ElapsedEventHandler(Timer__Elapsed);
                    TimerDeclared = true;
                }
                Timer_Sec = 0;
                Timer_Min = 0;
                Timer_Hour = 0;
                TimeTextShown = false;
                TimeText = "";
                Timer_.Enabled = true;
                Timer_.Start();
            }
            else
            {
                Timer_.Stop();

                TimeText = "";
                // Each part is padded to two digits, so 1 h 5 min 30 s becomes "01 : 05 : 30".
                if (Timer_Hour < 10)
                {
                    TimeText = "0" + Timer_Hour + " : ";
                }
                else
                {
                    TimeText = "" + Timer_Hour + " : ";
                }

                if (Timer_Min < 10)
                {
                    TimeText = TimeText + "0" + Timer_Min + " : ";
                }
                else
                {
                    TimeText = TimeText + Timer_Min + " : ";
                }

                if (Timer_Sec < 10)
                {
                    TimeText = TimeText + "0" + Timer_Sec;
                }
                else
                {
                    TimeText = TimeText + Timer_Sec;
                }
                // Packs the time as decimal hhmmss: 1 h 5 min 30 s gives 10530, the same layout
                // SetTotalTime reads from Statistics.TotalPlayed.
                GameSystem.ActualLevelTime = 10000 * Timer_Hour + 100 * Timer_Min + Timer_Sec;
            }
        }

        /// <summary>
        /// Adds the current level clock to the packed hhmmss total in Statistics.TotalPlayed.
        /// </summary>
        public void SetTotalTime()
        {
            //Set new total time
            //      h        m      s
            int Hours = Statistics.TotalPlayed / 10000;
            // Unpacks the total: 12345 gives 1 hour, (12345 - 10000) / 100 = 23 minutes, and 45
            // seconds left over.
            int Minutes = (Statistics.TotalPlayed - Hours * 10000) / 100;
            int Seconds = Statistics.TotalPlayed - Hours * 10000 - Minutes * 100;

            Seconds += Timer_Sec;
            Minutes += Timer_Min;
            Hours += Timer_Hour;

            // One carry per unit is enough because both addends are below 60. Adding 0:40:30 to
            // 1:23:45 gives 75 s, so 15 s and 64 min, so 4 min and 2 h, stored as 20415.
            if (Seconds > 59)
            {
                Seconds -= 60;
                Minutes += 1;
            }
            if (Minutes > 59)
            {
                Minutes -= 60;
                Hours += 1;
            }
            
            Statistics.TotalPlayed = Hours * 10000 + Minutes * 100 + Seconds;
        }

        /// <summary>
        /// Elapsed handler for the shared one-second timer; it counts only while the entity
        /// simulation runs. At 60 seconds it carries into minutes, and at 59 minutes it also
        /// carries into the hour by moving minutes to -1 so the shared increment lands on 0. A
        /// message announces each new minute count from 1 upward; none is shown when the hour rolls
        /// over.
        /// </summary>
        void Timer__Elapsed(object sender, ElapsedEventArgs e)
        {
            if (EntitySystemWorld.Instance.Simulation == true)
            {
                Timer_Sec += 1;
                if (Timer_Sec == 60)
                {
                    if (Timer_Min == 59)
                    {
                        Timer_Hour++;
                        Timer_Min = -1;
                    }
                    Timer_Min += 1;
                    if (Timer_Min == 1)
                    {
                        GameSystem.GameMessager("1 Minute Past");
                    }
                    if (Timer_Min > 1)
                    {
                        GameSystem.GameMessager(Timer_Min + " Minutes Past");
                    }
                    Timer_Sec = 0;
                }
            }
        }

        //Rotate
        public void RotateX(string value)
        {
            // Requests a 90-degree room turn about X. "+" sets the counter to 1 and "-" sets it to
            // -90, and OnTick then turns the room by RotateCoef per tick until the counter passes
            // 90 or reaches 0. RotationTransformation runs first, so the contents are shifted and
            // the labels permuted before the turn begins. Any other value only sets isRotating.
            if (RotateX_tick != 0 || RotateY_tick != 0 || RotateZ_tick != 0)
                isRotating = true;
            Character Player = PulseShiftWindow.GetPlayerUnit() as Character;
            // The turn is refused while one is running, while the player is in the air, during a
            // rewind, or during a RotationFix pass.
            if (isRotating == false && Player.IsOnGround() && Rotate_enabled == true && RotationFix_tick == 0)
            {
                if (value == "+")
                {
                    RotationTransformation("x");
                    // Counting from 1 to 91 gives 90 degrees in steps of RotateCoef: 90 one-degree
                    // steps with RotateCoef 1, and still 90 degrees for any RotateCoef that
                    // divides 90.
                    RotateX_tick += 1;
                }
                if (value == "-")
                {
                    RotationTransformation("-x");
                    // The negative direction counts up from -90 to exactly 0, again 90 degrees in
                    // RotateCoef steps.
                    RotateX_tick -= 90;
                }
                isRotating = true;
            }
        }

        /// <summary>
        /// Same as RotateX, about the Y axis.
        /// </summary>
        public void RotateY(string value)
        {
            if (RotateX_tick != 0 || RotateY_tick != 0 || RotateZ_tick != 0)
                isRotating = true;
            Character Player = PulseShiftWindow.GetPlayerUnit() as Character;
            if (isRotating == false && Player.IsOnGround() && Rotate_enabled == true && RotationFix_tick == 0)
            {
                if (value == "+")
                {
                    RotationTransformation("y");
                    RotateY_tick += 1;
                }
                if (value == "-")
                {
                    RotationTransformation("-y");
                    RotateY_tick -= 90;
                }
                isRotating = true;
            }
        }

        /// <summary>
        /// Same as RotateX, about the Z axis.
        /// </summary>
        public void RotateZ(string value)
        {
            if (RotateX_tick != 0 || RotateY_tick != 0 || RotateZ_tick != 0)
                isRotating = true;
            Character Player = PulseShiftWindow.GetPlayerUnit() as Character;
            if (isRotating == false && Player.IsOnGround() && Rotate_enabled == true && RotationFix_tick == 0)
            {
                if (value == "+")
                {
                    RotationTransformation("z");
                    RotateZ_tick += 1;
                }
                if (value == "-")
                {
                    RotationTransformation("-z");
                    RotateZ_tick -= 90;
                }
                isRotating = true;
            }
        }

        //RotationTransformation
        void RotationTransformation(string input)
        {
            // Prepares a turn. The player's negated position is mapped into room axes through the
            // current labels, the labels are permuted for the requested turn, and every object
            // attached to the room is shifted by the mapped offset. The offset and label are kept
            // so a rewind can subtract the shift and apply the inverse permutation.
            MapObject room = (MapObject)Entities.Instance.GetByName("room");
            Vec3 RoomOffset = -PulseShiftWindow.GetPlayerUnit().Position;
            Vec3 AttachedOffset = Vec3.Zero;

            // Mapping uses the labels as they stand before the turn. With the starting labels and
            // the player at (3, 4, 1), every attached object moves by (-3, -4, -1).
            if (Xplus == "x") AttachedOffset.X = RoomOffset.X;
            if (Xplus == "y") AttachedOffset.X = RoomOffset.Y;
            if (Xplus == "z") AttachedOffset.X = RoomOffset.Z;
            if (Xplus == "-x") AttachedOffset.X = -RoomOffset.X;
            if (Xplus == "-y") AttachedOffset.X = -RoomOffset.Y;
            if (Xplus == "-z") AttachedOffset.X = -RoomOffset.Z;

            if (Yplus == "x") AttachedOffset.Y = RoomOffset.X;
            if (Yplus == "y") AttachedOffset.Y = RoomOffset.Y;
            if (Yplus == "z") AttachedOffset.Y = RoomOffset.Z;
            if (Yplus == "-x") AttachedOffset.Y = -RoomOffset.X;
            if (Yplus == "-y") AttachedOffset.Y = -RoomOffset.Y;
            if (Yplus == "-z") AttachedOffset.Y = -RoomOffset.Z;

            if (Zplus == "x") AttachedOffset.Z = RoomOffset.X;
            if (Zplus == "y") AttachedOffset.Z = RoomOffset.Y;
            if (Zplus == "z") AttachedOffset.Z = RoomOffset.Z;
            if (Zplus == "-x") AttachedOffset.Z = -RoomOffset.X;
            if (Zplus == "-y") AttachedOffset.Z = -RoomOffset.Y;
            if (Zplus == "-z") AttachedOffset.Z = -RoomOffset.Z;

            // Each case is a four-cycle of labels around the turn axis. "x" and "-x" undo each
            // other, as do the y and z pairs, and the rewind relies on this to reverse a turn.
            if (input == "x")
            {
                string label = Zplus;
                Zplus = Yplus;
                Yplus = Zminus;
                Zminus = Yminus;
                Yminus = label;
            }
            if (input == "-x")
            {
                string label = Zplus;
                Zplus = Yminus;
                Yminus = Zminus;
                Zminus = Yplus;
                Yplus = label;
            }
            if (input == "y")
            {
                string label = Zplus;
                Zplus = Xminus;
                Xminus = Zminus;
                Zminus = Xplus;
                Xplus = label;
            }
            if (input == "-y")
            {
                string label = Zplus;
                Zplus = Xplus;
                Xplus = Zminus;
                Zminus = Xminus;
                Xminus = label;
            }
            if (input == "z")
            {
                string label = Xplus;
                Xplus = Yminus;
                Yminus = Xminus;
                Xminus = Yplus;
                Yplus = label;
            }
            if (input == "-z")
            {
                string label = Xplus;
                Xplus = Yplus;
                Yplus = Xminus;
                Xminus = Yminus;
                Yminus = label;
            }
            // Every attachment of the room moves by the same offset, the spawned "Spawner" objects
            // included.
            for (int i = 0; i < room.AttachedObjects.Length; i++)
            {
                room.AttachedObjects[i].PositionOffset = room.AttachedObjects[i].PositionOffset + AttachedOffset;
            }
            // The player is placed at the world origin, with its previous transform set to match.
            PulseShiftWindow.GetPlayerUnit().Position = Vec3.Zero;
            PulseShiftWindow.GetPlayerUnit().SetOldTransform(Vec3.Zero, Quat.Identity, new Vec3(1, 1, 1));
            // The next recorded tick in OnTick picks these up.
            OldOffset = AttachedOffset;
            OldRotationUsed = input;
            SaveOldOffset = true;
        }

        //IdentifyAxis
        public string IdentifyAxis()
        {
            // Returns a label for the room axis the player is looking along, or "" when the yaw
            // falls outside the four 60-degree bands around ±X and ±Y. The band gives a first
            // guess and a helper offset. When a rotation could start now, the helper markers are
            // measured to choose among all six labels.
            string AxisHelp = "";
            Vec3 AxisLinePos = Vec3.Zero;
            // Yaw in degrees picks the band. For example, yaw 10 lies in -30..30 and gives the
            // first guess "-X" with offset (5, 0, 2); yaw 45 matches no band, so "" is returned
            // without spawning anything.
            float playerangle = PulseShiftWindow.GetPlayerUnit().Rotation.ToAngles().Yaw;
            Vec3 PlayerPos = PulseShiftWindow.GetPlayerUnit().Position;
            Character PCharacter = PulseShiftWindow.GetPlayerUnit() as Character;

            if ( (playerangle >= 150 && playerangle <= 180) || (playerangle <= -150 && playerangle >= -180))
            {
                AxisLinePos = new Vec3(-5, 0, 2);
                AxisHelp = "X";
            }
            if (playerangle >= -30 && playerangle <= 30)
            {
                AxisLinePos = new Vec3(5, 0, 2);
                AxisHelp = "-X";
            }
            if (playerangle >= 60 && playerangle <= 120)
            {
                AxisLinePos = new Vec3(0, -5, 2);
                AxisHelp = "Y";
            }
            if (playerangle <= -60 && playerangle >= -120)
            {
                AxisHelp = "-Y";
                AxisLinePos = new Vec3(0, 5, 2);
            }

            if (RotateX_tick != 0 || RotateY_tick != 0 || RotateZ_tick != 0)
                isRotating = true;

            // The helper is used only under the same conditions RotateX checks; otherwise the band
            // guess is returned as is.
            if (AxisHelp != "" && isRotating == false && PCharacter.IsOnGround() && Rotate_enabled == true && RotationFix_tick == 0)
            {
                // A temporary helper with six labelled markers is placed 5 units in front of the
                // player and turned to match the room's rotation. This shows which room axis faces
                // the player. It is deleted again before returning.
                Dynamic TempCube = (Dynamic)Entities.Instance.Create("AxisHelper", Map.Instance);
                TempCube.Position = PulseShiftWindow.GetPlayerUnit().Position + AxisLinePos;
                TempCube.Name = "AxisHelper";
                TempCube.PostCreate();
                MapObject helper = (MapObject)Entities.Instance.GetByName("AxisHelper");
                MapObject room = (MapObject)Entities.Instance.GetByName("room");
                helper.Rotation = room.Rotation;

                MapObjectAttachedMesh SingleCube1 = helper.GetAttachedObjectByAlias("Xplus") as MapObjectAttachedMesh;
                MapObjectAttachedMesh SingleCube2 = helper.GetAttachedObjectByAlias("Yplus") as MapObjectAttachedMesh;
                MapObjectAttachedMesh SingleCube3 = helper.GetAttachedObjectByAlias("Zplus") as MapObjectAttachedMesh;
                MapObjectAttachedMesh SingleCube4 = helper.GetAttachedObjectByAlias("Xminus") as MapObjectAttachedMesh;
                MapObjectAttachedMesh SingleCube5 = helper.GetAttachedObjectByAlias("Yminus") as MapObjectAttachedMesh;
                MapObjectAttachedMesh SingleCube6 = helper.GetAttachedObjectByAlias("Zminus") as MapObjectAttachedMesh;

                // 30 is an upper bound: a marker counts only if its value is below it. If none is,
                // the band guess is kept unless some value equals 30 exactly.
                float smallestDistance = 30f;
                float X_Distance, X_Distance2, Y_Distance, Y_Distance2, Z_Distance, Z_Distance2;


                // Each value is the player-minus-marker offset along the axis on which the helper
                // was placed, signed per band, so the marker on the side of the helper facing the
                // player gets the smallest value.
                SingleCube1.GetGlobalTransform(out Vec3 pos, out _, out _);
                Vec3 dist = PlayerPos - pos;
                X_Distance = dist.X;
                if (AxisHelp == "X") X_Distance = dist.X;
                if (AxisHelp == "Y") X_Distance = dist.Y;
                if (AxisHelp == "-X") X_Distance = -dist.X;
                if (AxisHelp == "-Y") X_Distance = -dist.Y;

                SingleCube4.GetGlobalTransform(out Vec3 pos2, out _, out _);
                dist = PlayerPos - pos2;
                X_Distance2 = dist.X;
                if (AxisHelp == "X") X_Distance2 = dist.X;
                if (AxisHelp == "Y") X_Distance2 = dist.Y;
                if (AxisHelp == "-X") X_Distance2 = -dist.X;
                if (AxisHelp == "-Y") X_Distance2 = -dist.Y;

                SingleCube2.GetGlobalTransform(out Vec3 pos3, out _, out _);
                dist = PlayerPos - pos3;
                Y_Distance = dist.X;
                if (AxisHelp == "X") Y_Distance = dist.X;
                if (AxisHelp == "Y") Y_Distance = dist.Y;
                if (AxisHelp == "-X") Y_Distance = -dist.X;
                if (AxisHelp == "-Y") Y_Distance = -dist.Y;

                SingleCube5.GetGlobalTransform(out Vec3 pos4, out _, out _);
                dist = PlayerPos - pos4;
                Y_Distance2 = dist.X;
                if (AxisHelp == "X") Y_Distance2 = dist.X;
                if (AxisHelp == "Y") Y_Distance2 = dist.Y;
                if (AxisHelp == "-X") Y_Distance2 = -dist.X;
                if (AxisHelp == "-Y") Y_Distance2 = -dist.Y;

                SingleCube3.GetGlobalTransform(out Vec3 pos5, out _, out _);
                dist = PlayerPos - pos5;
                Z_Distance = dist.X;
                if (AxisHelp == "X") Z_Distance = dist.X;
                if (AxisHelp == "Y") Z_Distance = dist.Y;
                if (AxisHelp == "-X") Z_Distance = -dist.X;
                if (AxisHelp == "-Y") Z_Distance = -dist.Y;

                SingleCube6.GetGlobalTransform(out Vec3 pos6, out _, out _);
                dist = PlayerPos - pos6;
                Z_Distance2 = dist.X;
                if (AxisHelp == "X") Z_Distance2 = dist.X;
                if (AxisHelp == "Y") Z_Distance2 = dist.Y;
                if (AxisHelp == "-X") Z_Distance2 = -dist.X;
                if (AxisHelp == "-Y") Z_Distance2 = -dist.Y;

                // The first pass finds the minimum and the second names it. On a tie the later
                // test wins, so Z labels take precedence over Y, and Y over X.
                if (X_Distance < smallestDistance)
                    smallestDistance = X_Distance;
                if (X_Distance2 < smallestDistance)
                    smallestDistance = X_Distance2;
                if (Y_Distance < smallestDistance)
                    smallestDistance = Y_Distance;
                if (Y_Distance2 < smallestDistance)
                    smallestDistance = Y_Distance2;
                if (Z_Distance < smallestDistance)
                    smallestDistance = Z_Distance;
                if (Z_Distance2 < smallestDistance)
                    smallestDistance = Z_Distance2;

                if (smallestDistance == X_Distance)
                    AxisHelp = "X";
                if (smallestDistance == X_Distance2)
                    AxisHelp = "-X";
                if (smallestDistance == Y_Distance)
                    AxisHelp = "Y";
                if (smallestDistance == Y_Distance2)
                    AxisHelp = "-Y";
                if (smallestDistance == Z_Distance)
                    AxisHelp = "Z";
                if (smallestDistance == Z_Distance2)
                    AxisHelp = "-Z";

                TempCube.SetDeleted();
            }

            return AxisHelp;
        }

        //RotationFix
        public void RotationFix()
        {
            // Starts a RotationFix pass only if none is running. OnTick counts it from 1 to 4 and
            // back to 0, acting on the ticks when it reads 2, 3 and 4; rotations and projections
            // stay blocked while it is nonzero.
            if (RotationFix_tick == 0)
            {
                RotationFix_tick++;
            }
        }

        //MapsSelect
        public void MapsSelect()
        {
            // Starts the 30-tick transition into the maps screen. RadialBlur starts at factor 0
            // and OnTick raises it, then adds a full Blur and calls Maps_Click with MenuButton.
            MapsSelect_tick++;
            Engine.Renderer.Viewport viewport = Engine.Renderer.RendererWorld.Instance.DefaultViewport;
            viewport.AddCompositor("RadialBlur");
            GameCommon.RadialBlurCompositorInstance.BlurFactor = 0f;
            viewport.SetCompositorEnabled("RadialBlur", true);
        }

        //MenuSelect
        public void MenuSelect()
        {
            // Starts the reverse transition: the Blur and HDR compositors are removed at once, and
            // OnTick lowers the radial blur over 30 ticks before removing it.
            MenuSelect_tick++;
            Engine.Renderer.Viewport viewport = Engine.Renderer.RendererWorld.Instance.DefaultViewport;
            viewport.RemoveCompositor("Blur");
            viewport.RemoveCompositor("HDR");
        }

        /// <summary>
        /// Reference count of running abilities. The first start switches the drain on, and it
        /// stays on until the matching last TimeEnergyEnd, so starts and ends must stay paired for
        /// the drain to stop at the right time.
        /// </summary>
        void TimeEnergyStart()
        {
            if (TimeEnergyBuffer == 0)
                TimeEnergyUse = true;
            TimeEnergyBuffer++;
        }
        /// <summary>
        /// Only the end that takes the count from 1 to 0 switches the drain off.
        /// </summary>
        void TimeEnergyEnd()
        {
            if (TimeEnergyBuffer == 1)
                TimeEnergyUse = false;
            TimeEnergyBuffer--;
        }

        //PreDeath
        public void PreDeath()
        {
            // Begins the near-death state unless a rewind is replaying, the state is already
            // running, the no-death cheat is on, or a projection is active. Walk force drops to 0,
            // OughEffect plays, and OnTick counts LifeEnergy down; a rewind before it reaches 0
            // restores the walk force and lets LifeEnergy refill.
            if (TimeWarp_temp == false && TimeWarp_tempInverse == false && LifeEnergyUse == false && GameSystem.cheat_die == false && Projection == false)
            {
                LifeEnergyUse = true;
                Statistics.NearDeath++;
                GameSystem.GameMessager("Argh !");
                PlayerCharacter playerunit = PulseShiftWindow.GetPlayerUnit() as PlayerCharacter;
                playerunit.Type.WalkForce = 0;
                OughEffect();
            }
        }

        //Void Fall
        public void VoidFall()
        {
            // The same near-death start for falling too fast, called from OnTick. It has no screen
            // effect and no cheat or projection check, and it is also counted as a void fall.
            if (TimeWarp_temp == false && TimeWarp_tempInverse == false && LifeEnergyUse == false)
            {
                LifeEnergyUse = true;
                Statistics.NearDeath++;
                Statistics.VoidFalls++;
                // One of two messages is chosen with RandomNumber(1, 10); only a result of 1
                // selects the first.
                if (GameSystem.RandomNumber(1, 10) == 1)
                {
                    GameSystem.GameMessager("Gerooonnniiimoooo !");
                }
                else
                {
                    GameSystem.GameMessager("Noooooo !");
                }
                PlayerCharacter playerunit = PulseShiftWindow.GetPlayerUnit() as PlayerCharacter;
                playerunit.Type.WalkForce = 0;
            }
        }

        //Ough Effect
        public void OughEffect()
        {
            // Flashes the blood overlay at full opacity with RadialBlur 0.1 and a random "Ough"
            // sound; setting Blood_tick to 1 starts the 20-tick fade in OnTick.
            Viewport viewport = RendererWorld.Instance.DefaultViewport;
            GameCommon.RadialBlurCompositorInstance.BlurFactor = 0.1f;
            viewport.AddCompositor("RadialBlur");
            viewport.SetCompositorEnabled("RadialBlur", true);
            Texture texture = TextureManager.Instance.Load("Gui\\HUD\\Blood.dds");
            PulseShiftWindow.Blood.BackTexture = texture;
            PulseShiftWindow.Blood.ColorMultiplier = new ColorValue(1f, 1f, 1f, 1f);
            GameSystem.PlayFX("Ough" + GameSystem.RandomNumber(1, 4));
            Blood_tick = 1;
        }

        //ImprintEffect
        public void ImprintEffect()
        {
            // Same flash and fade as OughEffect with the imprint texture and sound; it shares the
            // Blood overlay and Blood_tick.
            Viewport viewport = RendererWorld.Instance.DefaultViewport;
            GameCommon.RadialBlurCompositorInstance.BlurFactor = 0.1f;
            viewport.AddCompositor("RadialBlur");
            viewport.SetCompositorEnabled("RadialBlur", true);
            Texture texture = TextureManager.Instance.Load("Gui\\HUD\\Imprint.dds");
            PulseShiftWindow.Blood.BackTexture = texture;
            PulseShiftWindow.Blood.ColorMultiplier = new ColorValue(1f, 1f, 1f, 1f);
            GameSystem.PlayFX("Imprint");
            Blood_tick = 1;
        }

        /// <summary>
        /// Turns off all toggled abilities at once without messages, statistics or per-ability
        /// TimeEnergyEnd calls, then zeroes the energy counter. It does nothing while a rewind is
        /// replaying.
        /// </summary>
        public void DisableEffects()
        {
            if (TimeWarp_temp == false && TimeWarp_tempInverse == false)
            {
                // Same steps and bloom reversal as the off branch of TimeFreezer.
                if (TimeFreeze == true)
                {
                    ParticleFreeze(false);
                    TimeFreeze = false;
                    Engine.SoundSystem.SoundWorld.Instance.MasterChannelGroup.Pitch = 1f;

                    if (int.Parse(Map.Instance.VirtualFileName.Substring(13, 1)) != 5 && int.Parse(Map.Instance.VirtualFileName.Substring(13, 1)) != 6)
                    {
                        GameCommon.LDRBloomCompositorInstance.BloomBrightThreshold += 0.13f;
                        GameCommon.LDRBloomCompositorInstance.BloomScale -= 0.12f;
                    }
                    if (int.Parse(Map.Instance.VirtualFileName.Substring(13, 1)) == 5 && PulseShiftWindow.isHDR)
                    {
                        GameCommon.HDRCompositorInstance.BloomBrightThreshold += 0.7f;
                    }
                    if (int.Parse(Map.Instance.VirtualFileName.Substring(13, 1)) == 5 && !PulseShiftWindow.isHDR)
                    {
                        GameCommon.LDRBloomCompositorInstance.BloomBrightThreshold += 0.13f;
                        GameCommon.LDRBloomCompositorInstance.BloomScale -= 0.32f;
                    }
                    if (int.Parse(Map.Instance.VirtualFileName.Substring(13, 1)) == 6 && !PulseShiftWindow.isHDR)
                    {
                        GameCommon.LDRBloomCompositorInstance.BloomBrightThreshold += 0.13f;
                        GameCommon.LDRBloomCompositorInstance.BloomScale -= 0.32f;
                    }
                    if (int.Parse(Map.Instance.VirtualFileName.Substring(13, 1)) == 6 && PulseShiftWindow.isHDR)
                    {
                        GameCommon.HDRCompositorInstance.BloomBrightThreshold += 0.7f;
                    }

                    PulseShiftWindow.FreezeTime.BackColor = PulseShiftWindow.TempCf;
                }
                if (LGravity == true)
                {
                    PhysicsWorld.Instance.Gravity = new Vec3(0, 0, -10);
                    LGravity = false;
                    PulseShiftWindow.LowGravity.BackColor = PulseShiftWindow.TempCf;
                }
                if (Visualizer == true)
                {
                    Visualizer = false;
                    RendererWorld.Instance.DefaultViewport.RemoveCompositor("Blur");
                    PulseShiftWindow.Visualize.BackColor = PulseShiftWindow.TempCf;
                }
                // Unlike Recharge, this only hides the crosshair and makes the recharger available
                // again at once; the weapon slot stays the same and no cooldown starts.
                if (Recharger == true)
                {
                    PulseShiftWindow.Cross.Visible = false;
                    Recharger = false;
                    RechargeEnergy = -1;
                }
                // Ends a projection the way Project does, including the 10-tick fade-out, but
                // without the ProjectionTick guard.
                if (Projection == true)
                {
                    Projection = false;
                    PulseShiftWindow.GetPlayerUnit().Position = ProjectPosition.Position;
                    PulseShiftWindow.GetPlayerUnit().SetOldTransform(ProjectPosition.Position, Quat.Identity, new Vec3(1, 1, 1));
                    PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity = Vec3.Zero;
                    PlayerIntellect.Instance.LookDirection = ProjectPosition.LookDir;
                    GameCommon.RadialBlurCompositorInstance.Center = new Vec2(0.5f, 0.5f);
                    if (GameSystem.channel != null)
                        GameSystem.channel.Stop();
                    GameCommon.GameMusic.MusicChannel.Pause = false;
                    ProjectionEnd = true;
                    ProjectionTick = 10;
                    PulseShiftWindow.Projection.BackColor = PulseShiftWindow.TempCf;
                }
                // Setting the counter directly keeps it consistent with every ability just
                // switched off.
                TimeEnergyUse = false;
                TimeEnergyBuffer = 0;
                PulseShiftWindow.Recharge.BackColor = PulseShiftWindow.TempCf;
            }
        }

        //Imprint
        public void TryImprint()
        {
            // The first call opens a 20-tick window, and the third call inside it runs
            // Imprint.DoImprint. Later calls before the window closes run it again, since the
            // count stays at 3, until OnTick resets both counters. Calls are ignored during a
            // rewind.
            if (TimeWarp_temp == false && TimeWarp_tempInverse == false)
            {
                if (Imprint_tick == 0)
                    Imprint_tick++;
                if (Imprint_clicks < 3 && Imprint_tick > 0)
                    Imprint_clicks++;
                if (Imprint_clicks == 3 && Imprint_tick > 0)
                    Imprint.DoImprint();
            }
        }

        //RotateReset
        public void RotateReset()
        {
            // Cancels any turn in progress by zeroing the counters; the room keeps whatever angle
            // it had reached.
            RotateX_tick = 0;
            RotateY_tick = 0;
            RotateZ_tick = 0;
            isRotating = false;
        }

        //Crack In Effect
        public void CrackIn()
        {
            // Saves the rupture state and the look direction, stops movement, and sets Crack_tick
            // to 1 to start a fade to white in OnTick. When the fade completes, the clock is
            // stored in GameSystem and the crack level is loaded.
            Rupture.DoRuptureSave();
            GameSystem.PlayerDir = PlayerIntellect.Instance.LookDirection;
            PlayerCharacter playerunit = PulseShiftWindow.GetPlayerUnit() as PlayerCharacter;
            playerunit.Type.WalkForce = 0;
            GameSystem.GameMessager("Rupture Of Time");
            Crack_tick = 1;
            GameSystem.CrackIn = true;
            GameSystem.CrackOut = false;
            GameSystem.CrackStatus = "FadingIn";
        }

        //Crack Out Effect
        public void CrackOut()
        {
            // The same fade as CrackIn, driven by a negative Crack_tick, without saving the
            // rupture state or the look direction.
            PlayerCharacter playerunit = PulseShiftWindow.GetPlayerUnit() as PlayerCharacter;
            playerunit.Type.WalkForce = 0;
            GameSystem.GameMessager("Rupture Of Time");
            Crack_tick = -1;
            GameSystem.CrackIn = false;
            GameSystem.CrackOut = true;
            GameSystem.CrackStatus = "FadingIn";
        }

        //Tick
        protected override void OnTick()
        {
            // base.OnTick runs first; the blocks below then advance each timed effect once per
            // engine tick, in this order.
            base.OnTick();
            #region Code
            //TimerScale
            if (TimeScale_tick > 0)
            {
                TimeScale_tick++;
                // Ramp steps land on six fixed ticks, 10 apart, ending at TimeScale_time * 30.
                if (TimeScale_tick == (TimeScale_time * 30) - 50 | TimeScale_tick == (TimeScale_time * 30) - 40 | TimeScale_tick == (TimeScale_time * 30) - 30 | TimeScale_tick == (TimeScale_time * 30) - 20 | TimeScale_tick == (TimeScale_time * 30) - 10 | TimeScale_tick == (TimeScale_time * 30))
                {
                    if (EngineApp.Instance.TimeScale != 1f)
                    {
                        EngineApp.Instance.TimeScale += 0.1f;
                        Engine.SoundSystem.SoundWorld.Instance.MasterChannelGroup.Pitch += 0.1f;
                        // Once the scale reaches 1 it is clamped together with the pitch, and both
                        // counters return to 0, freeing TimeScale for another call.
                        if (EngineApp.Instance.TimeScale >= 1)
                        {
                            EngineApp.Instance.TimeScale = 1;
                            Engine.SoundSystem.SoundWorld.Instance.MasterChannelGroup.Pitch = 1;
                            TimeScale_tick = 0;
                            TimeScale_time = 0;
                        }
                    }
                }
            }

            // Counts the first 155 ticks; TimeWarper won't start a rewind until this reaches 155.
            if (rewindReadyFirstTime < 155)
                rewindReadyFirstTime++;

            // Recording: the current frame is written into slot TimeWarp_tick, and the slot
            // advances.
            if (TimeWarp)
            {
                // While projecting, the saved projection start is recorded instead of the live
                // position, so a rewind puts the player back there.
                if (Projection == true)
                {
                    PlayerPosition[TimeWarp_tick].Position = ProjectPosition.Position;
                    PlayerPosition[TimeWarp_tick].Velocity = Vec3.Zero;
                    PlayerPosition[TimeWarp_tick].LookDir = ProjectPosition.LookDir;
                    PlayerPosition[TimeWarp_tick].UseOldOffset = new Vec3(1000, 1000, 1000);
                }
                if (Projection == false)
                {
                    PlayerPosition[TimeWarp_tick].Position = PulseShiftWindow.GetPlayerUnit().GetInterpolatedPosition();
                    PlayerPosition[TimeWarp_tick].Velocity = PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity;
                    PlayerPosition[TimeWarp_tick].LookDir = PlayerIntellect.Instance.LookDirection;
                    PlayerPosition[TimeWarp_tick].UseOldOffset = new Vec3(1000, 1000, 1000);
                }
                PlayerPosition[TimeWarp_tick].Freezed = TimeFreeze;
                // A turn since the previous recorded tick is stored in this frame by replacing the
                // marker value with the real offset and label.
                if (SaveOldOffset)
                {
                    PlayerPosition[TimeWarp_tick].UseOldOffset = OldOffset;
                    PlayerPosition[TimeWarp_tick].OldRotation = OldRotationUsed;
                    SaveOldOffset = false;
                }
                MapObject room = (MapObject)Entities.Instance.GetByName("room");
                RoomRotation[TimeWarp_tick] = new Quat(room.Rotation);
                RoomRotationBuffer[TimeWarp_tick] = new Vec3(RotateX_tick, RotateY_tick, RotateZ_tick);
                if (LGravity == true)
                    LowGravityUsed[TimeWarp_tick] = true;
                if (LGravity == false)
                    LowGravityUsed[TimeWarp_tick] = false;
                RewindIndex = TimeWarp_tick;
                TimeWarp_tick++;
                // Wraps to 0 after slot 149, which makes the lists a 150-slot ring.
                if (TimeWarp_tick == 150)
                {
                    TimeWarp_tick = 0;
                }
                // Advances readiness until it reaches 150, which happens 149 ticks after
                // TimeWarpRecorder(true).
                if (TimeWarpNextUse > 0 & TimeWarpNextUse < 150)
                {
                    TimeWarpNextUse++;
                }
            }

            // First replay phase: one slot per tick, counting TimeWarpNextUse down.
            if (TimeWarp_temp)
            {
                if (TimeWarp_replayTick != -1)
                {
                    TimeWarpNextUse--;
                    MapObject room = (MapObject)Entities.Instance.GetByName("room");
                    RotateX_tick = (int)RoomRotationBuffer[TimeWarp_replayTick].X;
                    RotateY_tick = (int)RoomRotationBuffer[TimeWarp_replayTick].Y;
                    RotateZ_tick = (int)RoomRotationBuffer[TimeWarp_replayTick].Z;
                    // The room's rotation and the rotation counters are both taken from the
                    // recorded slot.
                    room.SetTransform(room.Position, RoomRotation[TimeWarp_replayTick], room.Scale);
                    // A frame holding a real offset marks a turn. The shift from
                    // RotationTransformation is subtracted from every attached object, and the
                    // inverse label permutation is applied, so the "-x" case here equals the "x"
                    // case there and the other way round.
                    if (PlayerPosition[TimeWarp_replayTick].UseOldOffset != new Vec3(1000, 1000, 1000))
                    {
                        for (int i = 0; i < room.AttachedObjects.Length; i++)
                        {
                            room.AttachedObjects[i].PositionOffset = room.AttachedObjects[i].PositionOffset - PlayerPosition[TimeWarp_replayTick].UseOldOffset;
                        }
                        string RotationInput = PlayerPosition[TimeWarp_replayTick].OldRotation;
                        if (RotationInput == "-x")
                        {
                            string label = Zplus;
                            Zplus = Yplus;
                            Yplus = Zminus;
                            Zminus = Yminus;
                            Yminus = label;
                        }
                        if (RotationInput == "x")
                        {
                            string label = Zplus;
                            Zplus = Yminus;
                            Yminus = Zminus;
                            Zminus = Yplus;
                            Yplus = label;
                        }
                        if (RotationInput == "-y")
                        {
                            string label = Zplus;
                            Zplus = Xminus;
                            Xminus = Zminus;
                            Zminus = Xplus;
                            Xplus = label;
                        }
                        if (RotationInput == "y")
                        {
                            string label = Zplus;
                            Zplus = Xplus;
                            Xplus = Zminus;
                            Zminus = Xminus;
                            Xminus = label;
                        }
                        if (RotationInput == "-z")
                        {
                            string label = Xplus;
                            Xplus = Yminus;
                            Yminus = Xminus;
                            Xminus = Yplus;
                            Yplus = label;
                        }
                        if (RotationInput == "z")
                        {
                            string label = Xplus;
                            Xplus = Yplus;
                            Yplus = Xminus;
                            Xminus = Yminus;
                            Yminus = label;
                        }
                    }
                    PlayerIntellect.Instance.LookDirection = new SphereDir(PlayerPosition[TimeWarp_replayTick].LookDir);
                    Freezed = PlayerPosition[TimeWarp_replayTick].Freezed;
                    PulseShiftWindow.GetPlayerUnit().Position = PlayerPosition[TimeWarp_replayTick].Position;
                    // Only frames with a turn also set the player's previous transform to the
                    // replayed position.
                    if (PlayerPosition[TimeWarp_replayTick].UseOldOffset != new Vec3(1000, 1000, 1000))
                        PulseShiftWindow.GetPlayerUnit().SetOldTransform(PulseShiftWindow.GetPlayerUnit().Position, PulseShiftWindow.GetPlayerUnit().Rotation, new Vec3(1, 1, 1));
                    RewindIndex = TimeWarp_replayTick;
                    TimeWarp_replayTick--;
                    // FOV widens by 5 per frame in this phase and by 2 in the second, up to 100;
                    // after the rewind it returns to 70.
                    if (GameWindow.fov < 100)
                        GameWindow.fov += 5;
                    // In the last 40 frames, time scale and pitch fall by 0.025 per frame, and 40
                    // × 0.025 brings 2 down to about 1; the end of the rewind sets exactly 1
                    // either way.
                    if (TimeWarpNextUse <= 40)
                    {
                        Engine.EngineApp.Instance.TimeScale -= 0.025f;
                        Engine.SoundSystem.SoundWorld.Instance.MasterChannelGroup.Pitch -= 0.025f;
                    }
                }
                else
                {
                    // Slot 0 has been replayed; the second phase continues from slot 149 in the
                    // same tick.
                    TimeWarp_temp = false;
                    TimeWarp_replayTick = 149;
                    TimeWarp_tempInverse = true;
                }
            }
            // Second replay phase: it runs down to the write slot, which held the oldest frame,
            // and then the rewind ends.
            if (TimeWarp_tempInverse)
            {
                if (TimeWarp_replayTick >= TimeWarp_tick)
                {
                    TimeWarpNextUse--;
                    MapObject room = (MapObject)Entities.Instance.GetByName("room");
                    RotateX_tick = (int)RoomRotationBuffer[TimeWarp_replayTick].X;
                    RotateY_tick = (int)RoomRotationBuffer[TimeWarp_replayTick].Y;
                    RotateZ_tick = (int)RoomRotationBuffer[TimeWarp_replayTick].Z;
                    room.SetTransform(room.Position, RoomRotation[TimeWarp_replayTick], room.Scale);
                    if (PlayerPosition[TimeWarp_replayTick].UseOldOffset != new Vec3(1000, 1000, 1000))
                    {
                        for (int i = 0; i < room.AttachedObjects.Length; i++)
                        {
                            room.AttachedObjects[i].PositionOffset = room.AttachedObjects[i].PositionOffset - PlayerPosition[TimeWarp_replayTick].UseOldOffset;
                        }
                        string RotationInput = PlayerPosition[TimeWarp_replayTick].OldRotation;
                        if (RotationInput == "-x")
                        {
                            string label = Zplus;
                            Zplus = Yplus;
                            Yplus = Zminus;
                            Zminus = Yminus;
                            Yminus = label;
                        }
                        if (RotationInput == "x")
                        {
                            string label = Zplus;
                            Zplus = Yminus;
                            Yminus = Zminus;
                            Zminus = Yplus;
                            Yplus = label;
                        }
                        if (RotationInput == "-y")
                        {
                            string label = Zplus;
                            Zplus = Xminus;
                            Xminus = Zminus;
                            Zminus = Xplus;
                            Xplus = label;
                        }
                        if (RotationInput == "y")
                        {
                            string label = Zplus;
                            Zplus = Xplus;
                            Xplus = Zminus;
                            Zminus = Xminus;
                            Xminus = label;
                        }
                        if (RotationInput == "-z")
                        {
                            string label = Xplus;
                            Xplus = Yminus;
                            Yminus = Xminus;
                            Xminus = Yplus;
                            Yplus = label;
                        }
                        if (RotationInput == "z")
                        {
                            string label = Xplus;
                            Xplus = Yplus;
                            Yplus = Xminus;
                            Xminus = Yminus;
                            Yminus = label;
                        }
                    }
                    PlayerIntellect.Instance.LookDirection = new SphereDir(PlayerPosition[TimeWarp_replayTick].LookDir);
                    Freezed = PlayerPosition[TimeWarp_replayTick].Freezed;
                    PulseShiftWindow.GetPlayerUnit().Position = PlayerPosition[TimeWarp_replayTick].Position;
                    if (PlayerPosition[TimeWarp_replayTick].UseOldOffset != new Vec3(1000, 1000, 1000))
                        PulseShiftWindow.GetPlayerUnit().SetOldTransform(PulseShiftWindow.GetPlayerUnit().Position, PulseShiftWindow.GetPlayerUnit().Rotation, new Vec3(1, 1, 1));
                    RewindIndex = TimeWarp_replayTick;
                    TimeWarp_replayTick--;
                    if (GameWindow.fov < 100)
                        GameWindow.fov += 2;
                    if (TimeWarpNextUse <= 40)
                    {
                        Engine.EngineApp.Instance.TimeScale -= 0.025f;
                        Engine.SoundSystem.SoundWorld.Instance.MasterChannelGroup.Pitch -= 0.025f;
                    }
                }
                else
                {
                    // End of rewind: a player in the air gets the velocity stored in the last
                    // replayed slot.
                    PlayerCharacter playerunit = PulseShiftWindow.GetPlayerUnit() as PlayerCharacter;
                    if (playerunit.IsOnGround() == false)
                        PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity = PlayerPosition[RewindIndex].Velocity;

                    // Low gravity comes back on if it was active in that frame and energy remains,
                    // taking its own energy share.
                    if (LowGravityUsed[RewindIndex] && TimeEnergy != 0)
                    {
                        PhysicsWorld.Instance.Gravity = new Vec3(0, 0, -5);
                        LGravity = true;
                        TimeEnergyStart();
                        PulseShiftWindow.LowGravity.BackColor = new ColorValue(0.35f, 1f, 0.5f, 1f);
                    }
                    Freezed = false;
                    TimeWarp_tempInverse = false;
                    // Restarting the recorder discards the replayed frames and refills all 150
                    // slots with the current state, so the next rewind needs another 149 recorded
                    // ticks.
                    TimeWarpRecorder(false);
                    TimeWarpRecorder(true);
                    Rotate_enabled = true;
                    EngineApp.Instance.TimeScale = 1;
                    Engine.SoundSystem.SoundWorld.Instance.MasterChannelGroup.Pitch = 1f;
                    Viewport viewport = RendererWorld.Instance.DefaultViewport;
                    viewport.RemoveCompositor("RadialBlur");
                    viewport.RemoveCompositor("Grayscale");
                    viewport.RemoveCompositor("ColorCorrection");
                    isRotating = false;
                    // Starts the FOV return to 70 in a block further down.
                    FovReturn_tick++;
                    // Releases the energy share taken by TimeWarper.
                    TimeEnergyEnd();
                    RotationFix();
                    if (Statistics.RewindUsed == 1000)
                        GameSystem.Achievements.TimeWarper();
                }
            }

            //rotation
            if (RotateX_tick > 0 && TimeFreeze == false)
            {
                // Positive counter: the room turns by -RotateCoef degrees per tick about X until
                // the counter passes 90. The turn pauses while time is frozen.
                if (RotateX_tick < 91)
                {
                    MapObject room = (MapObject)Entities.Instance.GetByName("room");
                    // Unit quaternion with the half-angle sine on X and the half-angle cosine as
                    // W: a rotation of -RotateCoef degrees about X.
                    Quat rotationStep = new Quat(new Vec3(MathFunctions.Sin(new Degree(-RotateCoef).InRadians() / 2), 0f, 0f), MathFunctions.Cos(new Degree(-RotateCoef).InRadians() / 2));
                    room.Rotation *= rotationStep;
                    RotateX_tick += RotateCoef;
                }
                else
                {
                    // Completion clears the counter and isRotating, and starts a RotationFix pass.
                    isRotating = false;
                    RotateX_tick = 0;
                    RotationFix();
                }
            }

            // Negative counter: the room turns by +RotateCoef degrees per tick until the counter
            // reaches 0.
            if (RotateX_tick < 0 && TimeFreeze == false && RotateX_tick != 0)
            {
                MapObject room = (MapObject)Entities.Instance.GetByName("room");
                Quat rotationStep = new Quat(new Vec3(MathFunctions.Sin(new Degree(RotateCoef).InRadians() / 2), 0f, 0f), MathFunctions.Cos(new Degree(RotateCoef).InRadians() / 2));
                room.Rotation *= rotationStep;
                RotateX_tick += RotateCoef;
                if (RotateX_tick == 0)
                {
                    isRotating = false;
                    RotationFix();
                }
            }

            // Same as the X blocks, about Y.
            if (RotateY_tick > 0 && TimeFreeze == false)
            {
                if (RotateY_tick < 91)
                {
                    MapObject room = (MapObject)Entities.Instance.GetByName("room");
                    Quat rotationStep = new Quat(new Vec3(0f, MathFunctions.Sin(new Degree(-RotateCoef).InRadians() / 2), 0f), MathFunctions.Cos(new Degree(-RotateCoef).InRadians() / 2));
                    room.Rotation *= rotationStep;
                    RotateY_tick += RotateCoef;
                }
                else
                {
                    isRotating = false;
                    RotateY_tick = 0;
                    RotationFix();
                }
            }

            if (RotateY_tick < 0 && TimeFreeze == false && RotateY_tick != 0)
            {
                MapObject room = (MapObject)Entities.Instance.GetByName("room");
                Quat rotationStep = new Quat(new Vec3(0f, MathFunctions.Sin(new Degree(RotateCoef).InRadians() / 2), 0f), MathFunctions.Cos(new Degree(RotateCoef).InRadians() / 2));
                room.Rotation *= rotationStep;
                RotateY_tick += RotateCoef;
                if (RotateY_tick == 0)
                {
                    isRotating = false;
                    RotationFix();
                }
            }

            // Same as the X blocks, about Z.
            if (RotateZ_tick > 0 && TimeFreeze == false)
            {
                if (RotateZ_tick < 91)
                {
                    MapObject room = (MapObject)Entities.Instance.GetByName("room");
                    Quat rotationStep = new Quat(new Vec3(0f, 0f, MathFunctions.Sin(new Degree(-RotateCoef).InRadians() / 2)), MathFunctions.Cos(new Degree(-RotateCoef).InRadians() / 2));
                    room.Rotation *= rotationStep;
                    RotateZ_tick += RotateCoef;
                }
                else
                {
                    isRotating = false;
                    RotateZ_tick = 0;
                    RotationFix();
                }
            }

            if (RotateZ_tick < 0 && TimeFreeze == false && RotateZ_tick != 0)
            {
                MapObject room = (MapObject)Entities.Instance.GetByName("room");
                Quat rotationStep = new Quat(new Vec3(0f, 0f, MathFunctions.Sin(new Degree(RotateCoef).InRadians() / 2)), MathFunctions.Cos(new Degree(RotateCoef).InRadians() / 2));
                room.Rotation *= rotationStep;
                RotateZ_tick += RotateCoef;
                if (RotateZ_tick == 0)
                {
                    isRotating = false;
                    RotationFix();
                }
            }

            //TimeEnergy
            if (TimeFreeze == true && TimeEnergy <= 0)
                TimeFreezer();
            // Frozen time, low gravity and visualize switch themselves off through their own
            // toggles once TimeEnergy is at or below 0; a projection is ended further down.
            if (LGravity == true && TimeEnergy <= 0)
                LowGravity();
            if (Visualizer == true && TimeEnergy <= 0)
                Visualize();
            
            //Energy Effect
            if (TimeEnergyUse == true && GameSystem.cheat_energy == false)
            {
                // Each active ability costs 1 energy per tick and the recharger costs 2, so freeze
                // and low gravity together drain 2 per tick; the energy cheat skips draining.
                if (TimeEnergy > 0)
                {
                    if (Visualizer == true)
                    {
                        TimeEnergy -= 1;
                    }
                    if (LGravity == true)
                    {
                        TimeEnergy -= 1;
                    }
                    if (TimeFreeze == true)
                    {
                        TimeEnergy -= 1;
                    }
                    if (TimeWarp_temp == true || TimeWarp_tempInverse == true)
                    {
                        TimeEnergy -= 1;
                    }
                    if (Recharger == true)
                    {
                        TimeEnergy -= 2;
                    }
                    if (Projection == true)
                    {
                        TimeEnergy -= 1;
                    }
                }
                else
                {
                    // At 0 the drain flag is dropped, but the counter keeps its value until the
                    // abilities end.
                    TimeEnergyUse = false;
                }
            }
            else if (Recharger == false)
            {
                // Refills by 1 per tick up to a cap set by difficulty: 300 below 1, 450 at 45, 600
                // at 90; other difficulty values don't refill. Nothing refills while the recharger
                // is on.
                if (GameSystem.Difficulty < 1)
                { if (TimeEnergy < 300) TimeEnergy += 1; }
                if (GameSystem.Difficulty == 45)
                { if (TimeEnergy < 450) TimeEnergy += 1; }
                if (GameSystem.Difficulty == 90)
                { if (TimeEnergy < 600) TimeEnergy += 1; }
            }


            //Life stuff
            if (LifeEnergyUse == true && GameSystem.InGame)
            {
                // Near-death countdown: LifeEnergy falls by 1 per tick and the HUD background
                // grows more opaque, by a smaller step at higher difficulty. At 0 an imprint is
                // used if one exists; otherwise the level clock is stopped.
                if (LifeEnergy > 0 && GameSystem.Difficulty < 1)
                {
                    LifeEnergy -= 1;
                    ColorValue temp = PulseShiftWindow.hudControl.BackColor;
                    PulseShiftWindow.hudControl.BackColor = new ColorValue(temp.Red, temp.Green, temp.Blue, temp.Alpha + 0.02f);
                    if (LifeEnergy == 0)
                    {
                        if (Imprint.Imprinted)
                            Imprint.Use();
                        else
                            GameSystem.LogicSystem.Timer(false);
                    }
                }
                if (LifeEnergy > 0 && GameSystem.Difficulty == 45)
                {
                    LifeEnergy -= 1;
                    ColorValue temp = PulseShiftWindow.hudControl.BackColor;
                    PulseShiftWindow.hudControl.BackColor = new ColorValue(temp.Red, temp.Green, temp.Blue, temp.Alpha + 0.015f);
                    if (LifeEnergy == 0)
                    {
                        if (Imprint.Imprinted)
                            Imprint.Use();
                        else
                            GameSystem.LogicSystem.Timer(false);
                    }
                }
                if (LifeEnergy > 0 && GameSystem.Difficulty == 90)
                {
                    LifeEnergy -= 1;
                    ColorValue temp = PulseShiftWindow.hudControl.BackColor;
                    PulseShiftWindow.hudControl.BackColor = new ColorValue(temp.Red, temp.Green, temp.Blue, temp.Alpha + 0.01f);
                    if (LifeEnergy == 0)
                    {
                        if (Imprint.Imprinted)
                            Imprint.Use();
                        else
                            GameSystem.LogicSystem.Timer(false);
                    }
                }
            }
            if (LifeEnergyUse == false && GameSystem.InGame)
            {
                // Refill toward a cap of 60, 90 or 120 by difficulty, fading the HUD background
                // back; only the two higher difficulties stop the fade at alpha 0.
                if (LifeEnergy < 60 && GameSystem.Difficulty < 1)
                {
                    LifeEnergy += 1;
                    ColorValue temp = PulseShiftWindow.hudControl.BackColor;
                    PulseShiftWindow.hudControl.BackColor = new ColorValue(temp.Red, temp.Green, temp.Blue, temp.Alpha - 0.02f);
                }
                if (LifeEnergy < 90 && GameSystem.Difficulty == 45)
                {
                    LifeEnergy += 1;
                    ColorValue temp = PulseShiftWindow.hudControl.BackColor;
                    if (PulseShiftWindow.hudControl.BackColor.Alpha > 0)
                    {
                        PulseShiftWindow.hudControl.BackColor = new ColorValue(temp.Red, temp.Green, temp.Blue, temp.Alpha - 0.02f);
                    }
                }
                if (LifeEnergy < 120 && GameSystem.Difficulty == 90)
                {
                    LifeEnergy += 1;
                    ColorValue temp = PulseShiftWindow.hudControl.BackColor;
                    if (PulseShiftWindow.hudControl.BackColor.Alpha > 0)
                    {
                        PulseShiftWindow.hudControl.BackColor = new ColorValue(temp.Red, temp.Green, temp.Blue, temp.Alpha - 0.02f);
                    }
                }
            }

            //Recharge Use
            if (Recharger == true && TimeEnergy > 1 && TimeEnergyUse == true)
            {
                // RechargeEnergy grows by 2 per tick while the recharger runs and energy is above
                // 1, matching the amount drained from TimeEnergy above.
                RechargeEnergy += 2;
            }

            // Cooldown after the recharger is switched off: 89 ticks, from RechargeTick 1 to 90.
            if (RechargeTick < 90 && RechargeTick > 0)
            {
                RechargeTick++;
                if (RechargeTick == 90)
                {
                    RechargeEnergy = -1;
                    RechargeTick = 0;
                }
            }

            //Projection
            if (Projection == true)
            {
                // Each tick, moves the radial blur centre on each axis by RandomNumber(-2, 2)
                // divided by 250, and ends the projection once energy runs out.
                GameCommon.RadialBlurCompositorInstance.Center += new Vec2( GameSystem.RandomNumber( -2, 2), GameSystem.RandomNumber( -2, 2 )) / 250;
                if (TimeEnergy <= 0)
                {
                    Project();
                }
            }
            if (Projection == false && ProjectionEnd == true && PulseShiftWindow.GetPlayerUnit() != null)
            {
                // Fade-out after a projection: 10 ticks of -0.005 blur and -0.06 bloom, matching
                // what starting the projection added.
                if (GameCommon.RadialBlurCompositorInstance.BlurFactor > 0)
                {
                    GameCommon.RadialBlurCompositorInstance.BlurFactor -= 0.005f;
                    GameCommon.LDRBloomCompositorInstance.BloomScale -= 0.06f;
                    ProjectionTick -= 1;
                    if (ProjectionTick == 0)
                    {
                        ProjectionEnd = false;
                    }
                }
            }

            //Fov Return
            if(FovReturn_tick > 0 && GameWindow.fov > 70)
            {
                // Narrows FOV by 5 per tick back to 70 after a rewind; once FOV is at 70 or below,
                // the counter is cleared.
                GameWindow.fov -= 5;
                FovReturn_tick++;
            }
            else
            {
                FovReturn_tick = 0;
            }

            //RotationFix
            if (RotationFix_tick > 0)
            {
                // RotationFix pass: from the second tick on, the room's previous transform is set
                // equal to its current one, and an upward player speed below 7 is removed unless
                // time is frozen or the player has just jumped.
                if (RotationFix_tick > 1)
                {
                    MapObject room = (MapObject)Entities.Instance.GetByName("room");
                    room.SetOldTransform(room.Position, room.Rotation, room.Scale);
                    if (PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity.Z > 0)
                    {
                        if (PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity.Z < 7 && TimeFreeze == false && Character.Jumped == false)
                        {
                            PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity *= new Vec3(1, 1, 0);
                        }
                    }
                }
                if (RotationFix_tick > 3)
                {
                    RotationFix_tick = 0;
                }
                else
                {
                    RotationFix_tick++;
                }
            }

            //Maps Select
            if (MapsSelect_tick > 0)
            {
                // Maps transition: 0.033 per tick over 29 ticks brings RadialBlur near 1. At tick
                // 30 it is set to 1, a full Blur is added and the maps screen opens.
                MapsSelect_tick++;
                Viewport viewport = RendererWorld.Instance.DefaultViewport;
                GameCommon.RadialBlurCompositorInstance.BlurFactor += 0.033f;
                if (MapsSelect_tick == 30)
                {
                    viewport.AddCompositor("Blur");
                    GameCommon.BlurCompositorInstance.Fuzziness = 1f;
                    GameCommon.RadialBlurCompositorInstance.BlurFactor = 1f;
                    viewport.SetCompositorEnabled("Blur", true);
                    Game.MainMenuWindow.Instance.Maps_Click(MenuButton);
                    MapsSelect_tick = 0;
                }
            }

            //Menu Select
            if (MenuSelect_tick > 0)
            {
                // Reverse transition: RadialBlur falls by 0.033 per tick and is removed at tick
                // 30.
                MenuSelect_tick++;
                Viewport viewport = RendererWorld.Instance.DefaultViewport;
                GameCommon.RadialBlurCompositorInstance.BlurFactor -= 0.033f;
                if (MenuSelect_tick == 30)
                {
                    GameCommon.RadialBlurCompositorInstance.BlurFactor = 0f;
                    viewport.RemoveCompositor("RadialBlur");
                    MenuSelect_tick = 0;
                    Game.MainMenuWindow.LevelsActive = false;
                }
            }

            //Achievmements
            if (Game.MainMenuWindow.AchString != null && PulseShiftWindow.GetPlayerUnit() == null)
            {
                // Achievement banner on the main menu, shown only when no player exists and no map
                // is waiting to continue. Once the menu is at least half visible, the banner fades
                // in by 0.2 per tick for the first 6 ticks, holds until tick 255, then fades by
                // 0.02 per tick and is hidden and cleared below 0.04 alpha.
                if (Game.MainMenuWindow.ContinueMap == null || Game.MainMenuWindow.ContinueMap == "")
                {
                    if (Game.MainMenuWindow.Instance.ColorMultiplier.Alpha >= 0.5)
                    {
                        if (Game.MainMenuWindow.Ach_tick <= 5)
                        {
                            float temp = Game.MainMenuWindow.Ach.ColorMultiplier.Alpha + 0.2f;
                            Game.MainMenuWindow.Ach.ColorMultiplier = new ColorValue(1f, 1f, 1f, temp);
                        }
                        if (Game.MainMenuWindow.Ach_tick > 255)
                        {
                            float temp = Game.MainMenuWindow.Ach.ColorMultiplier.Alpha - 0.02f;
                            Game.MainMenuWindow.Ach.ColorMultiplier = new ColorValue(1f, 1f, 1f, temp);
                            if (Game.MainMenuWindow.Ach.ColorMultiplier.Alpha < 0.04f)
                            {
                                Game.MainMenuWindow.Ach.Visible = false;
                                Game.MainMenuWindow.Ach_tick = 0;
                                Game.MainMenuWindow.AchString = null;
                            }
                        }
                        Game.MainMenuWindow.Ach_tick++;
                    }
                }
            }

            //Void Check
            if (PulseShiftWindow.GetPlayerUnit() != null && GameSystem.cheat_falldamage == false && Projection == false)
            {
                // A vertical speed below -25, or below -15 under low gravity, counts as a void
                // fall; frozen time, a projection and the fall-damage cheat skip the check.
                if (LGravity == false)
                {
                    if (PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity.Z < -25 && TimeFreeze == false)
                    {
                        VoidFall();
                    }
                }
                else//low gravity
                {
                    if (PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity.Z < -15 && TimeFreeze == false)
                    {
                        VoidFall();
                    }
                }
            }

            
            if (PulseShiftWindow.GetPlayerUnit() != null)
            {
                //Z Velocity
                if (PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity.Z > 7 && TimeFreeze == false)
                {
                    // Any upward speed above 7 is removed entirely unless time is frozen.
                    PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity *= new Vec3(1, 1, 0);
                }
                //X & Y Velocity Fix
                if (PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity.Y > 12 || PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity.Y < -12)
                {
                    if (TimeFreeze == false)
                        PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity *= new Vec3(1, 0, 1);
                }
                // X and Y are limited the same way as Y above: a component beyond ±12 is set to 0
                // rather than clamped, except while time is frozen.
                if (PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity.X > 12 || PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity.X < -12)
                {
                    if (TimeFreeze == false)
                        PulseShiftWindow.GetPlayerUnit().PhysicsModel.Bodies[0].LinearVelocity *= new Vec3(0, 1, 1);
                }
            }

            // Fade for the blood or imprint overlay: alpha falls by 0.05 and radial blur by 0.005
            // per tick. At tick 20 the overlay is cleared and RadialBlur removed, unless a rewind
            // is using it.
            if (Blood_tick > 0)
            {
                GameCommon.RadialBlurCompositorInstance.BlurFactor -= 0.005f;
                PulseShiftWindow.Blood.ColorMultiplier = new ColorValue(1f, 1f, 1f, PulseShiftWindow.Blood.ColorMultiplier.Alpha - 0.05f);
                Blood_tick++;
                if (Blood_tick == 20)
                {
                    if (GameSystem.LogicSystem.TimeWarp_temp == false && GameSystem.LogicSystem.TimeWarp_tempInverse == false)
                    {
                        Viewport viewport = RendererWorld.Instance.DefaultViewport;
                        viewport.RemoveCompositor("RadialBlur");
                    }
                    PulseShiftWindow.Blood.ColorMultiplier = new ColorValue(1f, 1f, 1f, 0f);
                    Blood_tick = 0;
                }
            }

            //Collision effect timing
            if (LogicObject.soundCollisionTimeRemaining != 0)
            {
                // Counts the shared collision sound cooldown down by the tick length, stopping at
                // 0.
                LogicObject.soundCollisionTimeRemaining -= Entity.TickDelta;
                if (LogicObject.soundCollisionTimeRemaining < 0)
                    LogicObject.soundCollisionTimeRemaining = 0.0f;
            }

            //Imprint 
            if (Imprint_tick > 0)
            {
                // Closes the TryImprint window at tick 20 and forgets the clicks.
                Imprint_tick++;
                if (Imprint_tick == 20)
                {
                    Imprint_tick = 0;
                    Imprint_clicks = 0;
                }
            }

            //Crack in
            if (Crack_tick > 0)
            {
                // Fade to white: the window background starts transparent on the first tick and
                // gains 0.01 alpha per tick, about 100 ticks, while bloom rises by 0.02 per tick.
                if (Crack_tick == 1)
                {
                    GameWindow.Instance.BackColor = new ColorValue(1, 1, 1, 0);
                }
                if (GameWindow.Instance.BackColor.Alpha < 1)
                {
                    GameWindow.Instance.BackColor = new ColorValue(1, 1, 1, GameWindow.Instance.BackColor.Alpha + 0.01f);
                    GameCommon.LDRBloomCompositorInstance.BloomScale += 0.02f;
                    Crack_tick++;
                }
                else
                {
                    Crack_tick = 0;
                    // At full white the level clock is copied to GameSystem and stopped before the
                    // crack level is loaded.
                    GameSystem.CrackSec = Timer_Sec;
                    GameSystem.CrackMin = Timer_Min;
                    GameSystem.CrackHour = Timer_Hour;
                    Timer_.Stop();
                    GameSystem.LogicSystem.RemoveTimer();
                    Game.GameEngineApp.Instance.SetNeedMapLoad( Game.PulseShiftWindow.CrackLevel );
                }
            }
            if (Crack_tick < 0)
            {
                // The same fade for CrackOut, with the tick counting down from -1.
                if (Crack_tick == -1)
                {
                    Game.GameWindow.Instance.BackColor = new ColorValue(1, 1, 1, 0);
                }
                if (Game.GameWindow.Instance.BackColor.Alpha < 1)
                {
                    GameWindow.Instance.BackColor = new ColorValue(1, 1, 1, GameWindow.Instance.BackColor.Alpha + 0.01f);
                    GameCommon.LDRBloomCompositorInstance.BloomScale += 0.02f;
                    Crack_tick--;
                }
                else
                {
                    Crack_tick = 0;
                    GameSystem.CrackSec = Timer_Sec;
                    GameSystem.CrackMin = Timer_Min;
                    GameSystem.CrackHour = Timer_Hour;
                    Timer_.Stop();
                    GameSystem.LogicSystem.RemoveTimer();
                    Game.GameEngineApp.Instance.SetNeedMapLoad(Game.PulseShiftWindow.CrackLevel);
                }
            }

            #endregion
        }

        //Software testing
        public void Test()
        {

            // Starts TimeScale(0.4f, 3), a ramp that ends at tick 90, only when the active profile
            // name matches this one.
            if (Game.MainMenuWindow.usingProfile == "DrabeVio")
            {
                GameSystem.LogicSystem.TimeScale(0.4f, 3);
            }
        }
    }
}
