/*
 * Holds the integer ids that the Rewired input library uses for players, actions, map categories,
 * input behaviors and controller layouts, plus an InputGameMode enum naming the same input modes
 * as the categories. Code passes these constants to Rewired calls instead of literal numbers, so
 * each constant must match the id Rewired holds for that item. The attributes record the friendly
 * name and category linked to each id.
 */
using UnityEngine;
using Rewired.Dev;

namespace ObveRio.LinkedMask.InputConfiguration
{
    /// <summary>
    /// Values count up from 0 and match the Category ids through MaskedSelected (6). Category skips
    /// 7, so from PauseDialog on the enum is one lower (PauseDialog is 7, PAUSEDIALOG is 8), and a
    /// plain int cast does not map between them.
    /// </summary>
    public enum InputGameMode {
        Default,
        Shared,
        SharedGUI,
        GamePlay,
        TitleScreenDialog,
        StageSelectDialog,
        MaskedSelected,
        PauseDialog,
        TextBoxDialog,
        OptionsDialog,
        BinarySelectionDialog,
        SplashScreenDialog
    }

    #pragma warning disable 0219
        // Constants

        public static class RewiredConsts {
            /// <summary>
            /// Player ids: SYSTEM is the player the attribute names System, and PLAYER, id 0, is
            /// the single other player.
            /// </summary>
            public static class Player {

                    [PlayerIdFieldInfo(friendlyName = "System")]
                    public const int SYSTEM = 9999999;
                [PlayerIdFieldInfo(friendlyName = "Player")]
                public const int PLAYER = 0;
            }

            /// <summary>
            /// Action ids are grouped by category but share one id space. They are not contiguous,
            /// with 4, 14 and 15 unused here, so never compute an id from its position.
            /// </summary>
            public static class Action {
                public static class Shared {

                        [ActionIdFieldInfo(categoryName = "Shared", friendlyName = "Move Horizontal")]
                        public const int MOVE_HORIZONTAL = 0;
                        [ActionIdFieldInfo(categoryName = "Shared", friendlyName = "Move Vertical")]
                        public const int MOVE_VERTICAL = 1;
                }
                public static class SharedGUI {

                        [ActionIdFieldInfo(categoryName = "SharedGUI", friendlyName = "Close")]
                        public const int CLOSE = 2;
                        [ActionIdFieldInfo(categoryName = "SharedGUI", friendlyName = "Select")]
                        public const int SELECT = 3;
                }
                public static class GamePlay {

                        [ActionIdFieldInfo(categoryName = "GamePlay", friendlyName = "Jump")]
                        public const int JUMP = 5;
                        [ActionIdFieldInfo(categoryName = "GamePlay", friendlyName = "Spin")]
                        public const int SPIN = 6;
                        [ActionIdFieldInfo(categoryName = "GamePlay", friendlyName = "Blink")]
                        public const int BLINK = 7;
                        [ActionIdFieldInfo(categoryName = "GamePlay", friendlyName = "Pause")]
                        public const int PAUSE = 8;
                        [ActionIdFieldInfo(categoryName = "GamePlay", friendlyName = "Attack")]
                        public const int ATTACK = 9;
                        [ActionIdFieldInfo(categoryName = "GamePlay", friendlyName = "RightStickVertical")]
                        public const int RIGHTSTICKVERTICAL = 10;
                        [ActionIdFieldInfo(categoryName = "GamePlay", friendlyName = "RightStickHorizontal")]
                        public const int RIGHTSTICKHORIZONTAL = 11;
                        [ActionIdFieldInfo(categoryName = "GamePlay", friendlyName = "OpenWeaponMenu")]
                        public const int OPENWEAPONMENU = 12;
                        [ActionIdFieldInfo(categoryName = "GamePlay", friendlyName = "OpenMaskMenu")]
                        public const int OPENMASKMENU = 13;
                        /// <summary>
                        /// The mask-cycling actions jump to 16 and 17 after OPENMASKMENU at 13.
                        /// </summary>
                        [ActionIdFieldInfo(categoryName = "GamePlay", friendlyName = "NextMask")]
                        public const int NEXTMASK = 16;
                        [ActionIdFieldInfo(categoryName = "GamePlay", friendlyName = "PreviousMask")]
                        public const int PREVIOUSMASK = 17;
                }
            }

            /// <summary>
            /// Map category ids, one per InputGameMode entry; 7 has no constant.
            /// </summary>
            public static class Category {

                public const int DEFAULT = 0;
                public const int SHARED = 1;
                public const int SHAREDGUI = 2;
                public const int GAMEPLAY = 3;
                public const int TITLESCREENDIALOG = 4;
                public const int STAGESELECTDIALOG = 5;
                public const int MASKEDSELECTEDDIALOG = 6;
                public const int PAUSEDIALOG = 8;
                public const int TEXTBOXDIALOG = 9;
                public const int OPTIONSDIALOG = 10;
                public const int BINARYSELECTIONDIALOG = 11;
                public const int SPLASHSCREENDIALOG = 12;
            }

            /// <summary>
            /// Only the default input behavior, id 0, is defined.
            /// </summary>
            public static class InputBehavior {

                public const int DEFAULT = 0;
            }

            /// <summary>
            /// Layout ids per controller type. Each type starts at DEFAULT 0, and Joystick alone
            /// adds a second layout with id 1.
            /// </summary>
            public static class Layout {
                public static class Joystick {

                    public const int DEFAULT = 0;
                    public const int NINTENDOSWITCH = 1;
                }

                public static class Keyboard {

                    public const int DEFAULT = 0;
                }

                public static class Mouse {

                    public const int DEFAULT = 0;
                }

                public static class CustomController {

                    public const int DEFAULT = 0;
                }
            }
        }

    #pragma warning restore 0219
}
