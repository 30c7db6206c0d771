/*
 * Awards one-time achievements and plays a fading badge popup for some of them. Each award method
 * checks and sets its own static flag. Four of them only store the badge name in
 * Game.MainMenuWindow.AchString, and the other four call Show. Show loads the badge texture into
 * PulseShiftWindow.Ach and starts the timer, and OnTick then fades the popup in, holds it, fades
 * it out, hides it and removes the timer.
 */
using System;
using Engine.MathEx;
using Engine.EntitySystem;
using Engine.Utils;
using Engine.PhysicsSystem;
using Engine.MapSystem;
using Engine.Renderer;
using Engine.SoundSystem;
using Game;

namespace Core
{
    public class AchievementsType : MapObjectType
    {
        public AchievementsType()
        {

        }
    }

    public class Achievements : MapObject
    {
        AchievementsType _type;
        public new AchievementsType Type { get { return _type; } }

        /// <summary>
        /// Static and public, so all instances share them: once a flag is true, its method does
        /// nothing until other code sets it back to false.
        /// </summary>
        public static bool Achiev1 = false;
        public static bool Achiev2 = false;
        public static bool Achiev3 = false;
        public static bool Achiev4 = false;
        public static bool Achiev5 = false;
        public static bool Achiev6 = false;
        public static bool Achiev7 = false;
        public static bool Achiev8 = false;

        int Ach_tick;

        public static string TimeTravelerCounter = "0";


        /// <summary>
        /// BonusCollector, Completionist, DiedInTuturial and PathFinder only store the name; they
        /// start no timer and leave the popup alone. The others go through Show and appear at once.
        /// </summary>
        public void BonusCollector()
        {

            if (!Achiev1)
            {
                Game.MainMenuWindow.AchString = "bonus_collector_big";
                Achiev1 = true;
            }

        }

        public void Completionist()
        {

            if (!Achiev2)
            {
                Game.MainMenuWindow.AchString = "completionist_big";
                Achiev2 = true;
            }

        }

        public void DiedInTuturial()
        {

            if (!Achiev3)
            {
                Game.MainMenuWindow.AchString = "died_in_tutorial_big";
                Achiev3 = true;
            }

        }

        public void FullyArmed()
        {
            if (!Achiev4)
            {
                Show("fully_armed_big");
                Achiev4 = true;
            }
        }

        public void PathFinder()
        {

            if (!Achiev5)
            {
                Game.MainMenuWindow.AchString = "path_finder_big";
                Achiev5 = true;
            }

        }

        public void SomethingGoesWrong()
        {
            if (!Achiev6)
            {
                Show("something_goes_wrong_big");
                Achiev6 = true;
            }
        }

        public void TimeTraveler()
        {

            if (!Achiev7)
            {
                Show("time_traveler_big");
                Achiev7 = true;
            }

        }

        public void TimeWarper()
        {

            if (!Achiev8)
            {
                Show("time_warper_big");
                Achiev8 = true;
            }
        }

        /// <summary>
        /// Each tick rebuilds the multiplier with RGB 1 and carries only Alpha over. For the
        /// fade-in, ticks 0 to 5 add 0.2 each, so alpha reaches 1.2 after six ticks, then holds
        /// until the count passes 135.
        /// </summary>
        protected override void OnTick()
        {
            base.OnTick();

            if (Ach_tick <= 5)
            {
                Game.PulseShiftWindow.Ach.ColorMultiplier = new Engine.MathEx.ColorValue(1, 1, 1, Game.PulseShiftWindow.Ach.ColorMultiplier.Alpha + 0.2f);
            }

            // The fade-out takes 0.02 per tick, so from 1.2 alpha drops below 0.04 after about 59
            // ticks. Hiding the popup, resetting the count and removing the timer stops ticks
            // until the next Show.
            if (Ach_tick > 135)
            {
                Game.PulseShiftWindow.Ach.ColorMultiplier = new Engine.MathEx.ColorValue(1, 1, 1, Game.PulseShiftWindow.Ach.ColorMultiplier.Alpha - 0.02f);

                if (Game.PulseShiftWindow.Ach.ColorMultiplier.Alpha < 0.04f)
                {
                    Game.PulseShiftWindow.Ach.Visible = false;
                    Ach_tick = 0;
                    RemoveTimer();
                }

            }
            Ach_tick++;
        }

        public void Show(String Ach)
        {
            Texture texture = TextureManager.Instance.Load("Gui\\HUD\\Achievements\\" + Ach + ".png");
            PulseShiftWindow.Ach.BackTexture = texture;
            // Alpha and the tick count start at 0 so that the fade-in in OnTick starts from
            // invisible, also when a popup is still shown.
            PulseShiftWindow.Ach.ColorMultiplier = new ColorValue(255, 255, 255, 0);
            Ach_tick = 0;
            PulseShiftWindow.Ach.Visible = true;
            AddTimer();
        }
    }
}
