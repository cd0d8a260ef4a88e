/*
 * Extension methods that map a Stage to its start screen, weapon or pose animation, and map a
 * tower number back to a Stage. Each is a switch that throws ArgumentOutOfRangeException for any
 * value it does not list, so callers may only pass the cases each method handles.
 */
using System;

namespace ObveRio.LinkedMask.Test
{
    public static class StageExtensions
    {
        /// <summary>
        /// Intro and Tower1 to Tower6 map to start screens, while the castle stages map to other
        /// screens. For example, Castle1 gives Castle1BossKaizoScreen and Castle3 gives
        /// Castle3IsolatedScreen.
        /// </summary>
        public static Screens.GameSceneScreen ToGameSceneScreen(this Stage stage)
        {
            switch (stage)
            {
                case Stage.Intro:
                    return Screens.GameSceneScreen.IntroStartScreen;
                case Stage.Tower1:
                    return Screens.GameSceneScreen.Tower1StartScreen;
                case Stage.Tower2:
                    return Screens.GameSceneScreen.Tower2StartScreen;
                case Stage.Tower3:
                    return Screens.GameSceneScreen.Tower3StartScreen;
                case Stage.Tower4:
                    return Screens.GameSceneScreen.Tower4StartScreen;
                case Stage.Tower5:
                    return Screens.GameSceneScreen.Tower5StartScreen;
                case Stage.Tower6:
                    return Screens.GameSceneScreen.Tower6StartScreen;
                case Stage.Castle1:
                    return Screens.GameSceneScreen.Castle1BossKaizoScreen;
                case Stage.Castle2:
                    return Screens.GameSceneScreen.Castle2BossKaizoScreen;
                case Stage.Castle3:
                    return Screens.GameSceneScreen.Castle3IsolatedScreen;
                // Any Stage value not listed above throws, including integers cast to Stage
                // outside the declared members.
                default:
                    throw new ArgumentOutOfRangeException(nameof(stage), stage, null);
            }
        }

        /// <summary>
        /// Only Intro and the six towers have a weapon: Intro gives Orb, and TowerN gives WeaponN.
        /// </summary>
        public static PlayerWeapon ToPlayerWeapon(this Stage stage)
        {
            switch (stage)
            {
                case Stage.Intro:
                    return PlayerWeapon.Orb;
                case Stage.Tower1:
                    return PlayerWeapon.Weapon1;
                case Stage.Tower2:
                    return PlayerWeapon.Weapon2;
                case Stage.Tower3:
                    return PlayerWeapon.Weapon3;
                case Stage.Tower4:
                    return PlayerWeapon.Weapon4;
                case Stage.Tower5:
                    return PlayerWeapon.Weapon5;
                case Stage.Tower6:
                    return PlayerWeapon.Weapon6;
                // The castle stages share the default branch, so asking for their weapon throws.
                case Stage.Castle1:
                case Stage.Castle2:
                case Stage.Castle3:
                default:
                    throw new ArgumentOutOfRangeException(nameof(stage), stage, null);
            }
        }

        /// <summary>
        /// Poses follow stage order, so Intro gives Pose00, Tower3 gives Pose03 and Castle3 gives
        /// Pose09.
        /// </summary>
        public static PlayerAnimation ToPlayerAnimation(this Stage stage)
        {
            switch (stage)
            {
                case Stage.Intro:
                    return PlayerAnimation.Pose00;
                case Stage.Tower1:
                    return PlayerAnimation.Pose01;
                case Stage.Tower2:
                    return PlayerAnimation.Pose02;
                case Stage.Tower3:
                    return PlayerAnimation.Pose03;
                case Stage.Tower4:
                    return PlayerAnimation.Pose04;
                case Stage.Tower5:
                    return PlayerAnimation.Pose05;
                case Stage.Tower6:
                    return PlayerAnimation.Pose06;
                case Stage.Castle1:
                    return PlayerAnimation.Pose07;
                case Stage.Castle2:
                    return PlayerAnimation.Pose08;
                case Stage.Castle3:
                    return PlayerAnimation.Pose09;
                default:
                    throw new ArgumentOutOfRangeException(nameof(stage), stage, null);
            }
        }

        /// <summary>
        /// This is an extension on int that accepts only 1 to 6, so 3 returns Tower3. Zero,
        /// negative numbers and 7 or more throw, and Intro or a castle can never be produced here.
        /// </summary>
        public static Stage ParseTowerIndex(this int towerIndex)
        {
            switch (towerIndex)
            {
                case 1:
                    return Stage.Tower1;
                case 2:
                    return Stage.Tower2;
                case 3:
                    return Stage.Tower3;
                case 4:
                    return Stage.Tower4;
                case 5:
                    return Stage.Tower5;
                case 6:
                    return Stage.Tower6;
                default:
                    throw new ArgumentOutOfRangeException(nameof(towerIndex), towerIndex, null);
            }
        }
    }
}
