/*
 * Holds the option choices and dialog texts that an options dialog reads; it is a Unity asset
 * created from the Create menu and edited in the inspector. Choices are stored as enum lists or
 * MinMaxInt ranges, and the properties hand them out as string lists. Enum lists become strings
 * through ToString, and ranges through ToStringList. A string the dialog shows can be turned back
 * into its typed value with the GetOptionsSwitch, GetOptionsInputMode, GetGameLanguage and
 * GetGameFont parsers. Text fields are returned unchanged. The enum member names are therefore the
 * link between the displayed text and the parsed value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    /// <summary>
    /// The attribute adds an Assets &gt; Create entry under the given menu path, and new assets get
    /// the default file name OptionsDialogData.
    /// </summary>
    [CreateAssetMenu(fileName = "OptionsDialogData", menuName = "Linked Mask/Dialogs/Options Dialog Data")]
    public class OptionsDialogData : Settings<OptionsDialogData>
    {
        #region Public Enums

        /// <summary>
        /// The member names On and Off are both the text shown in the switch lists and the only
        /// names GetOptionsSwitch(string) accepts. Renaming a member changes both at once.
        /// </summary>
        public enum OptionsSwitch
        {
            /// <summary>
            /// Implicit values are On = 0 and Off = 1. This matters because Enum.Parse also accepts
            /// numeric strings.
            /// </summary>
            On, Off
        }

        /// <summary>
        /// As with OptionsSwitch, the member names are the displayed choices and the input
        /// GetOptionsInputMode expects.
        /// </summary>
        public enum OptionsInputMode
        {
            Keyboard, Controller
        }

        #endregion Public Enums

        #region Inspector Variables

        /// <summary>
        /// The order of each list as set in the inspector is kept by the matching string property,
        /// because Select preserves order. Reordering here reorders the choices handed to the
        /// dialog.
        /// </summary>
        [Header("Gameplay")]
        [SerializeField]
        private List<OptionsSwitch> showDeathCounterOptions;

        [SerializeField]
        private List<GameLanguage> languageOptions;

        [SerializeField]
        private List<OptionsSwitch> screenShakeOptions;

        [SerializeField]
        private List<OptionsSwitch> showAchievementOptions;

        [SerializeField]
        private List<GameFont> fontOptions;

        [Header("Controls")]
        [SerializeField]
        private List<OptionsInputMode> inputModeOptions;

        [SerializeField]
        private List<OptionsSwitch> swapAcceptOptions;

        [SerializeField]
        private List<OptionsSwitch> rumbleOptions;

        [Header("Audio")]
        [SerializeField]
        private List<OptionsSwitch> muteOption;

        /// <summary>
        /// Volume choices are a MinMaxInt range rather than a list. The MasterVolumeOptions,
        /// MusicVolumeOptions and SoundVolumeOptions properties turn it into strings with
        /// ToStringList.
        /// </summary>
        [SerializeField]
        private MinMaxInt masterOptions;

        [SerializeField]
        private MinMaxInt musicOptions;

        [SerializeField]
        private MinMaxInt soundOptions;

        [Header("Video")]
        [SerializeField]
        private List<OptionsSwitch> isFullScreenOptions;

        /// <summary>
        /// Window scale uses the same range form as the volumes and is exposed through
        /// WindowScaleOptions.
        /// </summary>
        [SerializeField]
        private MinMaxInt windowScaleOptions;

        [SerializeField]
        private List<OptionsSwitch> isVSyncOptions;

        /// <summary>
        /// From here on, each string field has a read-only property that returns it exactly as
        /// entered in the inspector.
        /// </summary>
        [Header("Texts")]
        [Title("General")]
        [SerializeField]
        private string backDescription;

        [SerializeField]
        private string applyDescription;

        [SerializeField]
        private string defaultDescription;

        [Title("Titles")]
        [SerializeField]
        private string mainSubDialogTitle;

        [SerializeField]
        private string gameplaySubDialogTitle;

        [SerializeField]
        private string controlsSubDialogTitle;

        [SerializeField]
        private string inputModesSubDialogTitle;

        [SerializeField]
        private string audioSubDialogTitle;

        [SerializeField]
        private string videoSubDialogTitle;

        /// <summary>
        /// This field is placed among the titles in the inspector but is exposed as
        /// CloseGameDescription.
        /// </summary>
        [SerializeField]
        private string closeGameDescription;

        [SerializeField]
        private string creditsSubDialogTitle;

        [Title("Main Descriptions")]
        [SerializeField]
        private string gameplayDescription;

        [SerializeField]
        private string controlsDescription;

        [SerializeField]
        private string audioDescription;

        [SerializeField]
        private string videoDescription;

        [SerializeField]
        private string creditsDescription;

        [SerializeField]
        private string exitDescription;

        [Title("Gameplay Descriptions")]
        [SerializeField]
        private string showDeathCounterDescription;

        [SerializeField]
        private string languageDescription;

        [SerializeField]
        private string screenShakeDescription;

        [SerializeField]
        private string showAchievementDescription;

        [SerializeField]
        private string fontDescription;

        [Title("Controls Descriptions")]
        [SerializeField]
        private string inputModeDescription;

        [SerializeField]
        private string swapAcceptDescription;

        [SerializeField]
        private string rumbleDescription;

        [Title("Input Modes Descriptions")]
        [SerializeField]
        private string inputModesDescription;

        [Title("Audio Descriptions")]
        [SerializeField]
        private string muteDescription;

        [SerializeField]
        private string masterDescription;

        [SerializeField]
        private string musicDescription;

        [SerializeField]
        private string soundDescription;

        [Title("Video Descriptions")]
        [SerializeField]
        private string fullScreenDescription;

        [SerializeField]
        private string windowScaleDescription;

        [SerializeField]
        private string vSyncDescription;

        [Title("Credits Descriptions")]
        [SerializeField]
        private string creditsBackDescription;

        #endregion Inspector Variables

        #region Properties

        /// <summary>
        /// Every get builds a new List&lt;string&gt;, so a caller may change the result without
        /// touching the asset. Each call allocates a fresh list. Select on a null list throws
        /// ArgumentNullException.
        /// </summary>
        public List<string> DeathCounterOptions
        {
            get { return showDeathCounterOptions.Select(option => option.ToString()).ToList(); }
        }

        public List<string> LanguageOptions
        {
            // GameLanguage values are turned into their member names, and GetGameLanguage parses
            // those same names back.
            get { return languageOptions.Select(option => option.ToString()).ToList(); }
        }

        public List<string> ScreenShakeOptions
        {
            get { return screenShakeOptions.Select(option => option.ToString()).ToList(); }
        }

        public List<string> ShowAchievementOptions
        {
            get { return showAchievementOptions.Select(option => option.ToString()).ToList(); }
        }

        public List<string> FontOptions
        {
            // The font names produced here are the strings GetGameFont expects.
            get { return fontOptions.Select(option => option.ToString()).ToList(); }
        }

        public List<string> InputModeOptions
        {
            get { return inputModeOptions.Select(option => option.ToString()).ToList(); }
        }

        public List<string> SwapAcceptOptions
        {
            get { return swapAcceptOptions.Select(option => option.ToString()).ToList(); }
        }

        public List<string> RumbleOptions
        {
            get { return rumbleOptions.Select(option => option.ToString()).ToList(); }
        }

        public List<string> MuteOption
        {
            get { return muteOption.Select(option => option.ToString()).ToList(); }
        }

        public List<string> MasterVolumeOptions
        {
            // The range is converted by the MinMaxInt ToStringList call, so the list of volume
            // steps depends on that type's bounds.
            get { return masterOptions.ToStringList(); }
        }

        public List<string> MusicVolumeOptions
        {
            get { return musicOptions.ToStringList(); }
        }

        public List<string> SoundVolumeOptions
        {
            get { return soundOptions.ToStringList(); }
        }

        public List<string> IsFullScreenOptions
        {
            get { return isFullScreenOptions.Select(option => option.ToString()).ToList(); }
        }

        public List<string> WindowScaleOptions
        {
            get { return windowScaleOptions.ToStringList(); }
        }

        public List<string> IsVSyncOptions
        {
            get { return isVSyncOptions.Select(option => option.ToString()).ToList(); }
        }

        public string MainSubDialogTitle
        {
            // Title and description getters do no conversion or fallback. An unset field returns
            // whatever the serializer stored.
            get { return mainSubDialogTitle; }
        }

        public string GameplaySubDialogTitle
        {
            get { return gameplaySubDialogTitle; }
        }

        public string ControlsSubDialogTitle
        {
            get { return controlsSubDialogTitle; }
        }

        public string InputModesSubDialogTitle
        {
            get { return inputModesSubDialogTitle; }
        }

        public string AudioSubDialogTitle
        {
            get { return audioSubDialogTitle; }
        }

        public string VideoSubDialogTitle
        {
            get { return videoSubDialogTitle; }
        }

        public string CreditsSubDialogTitle
        {
            get { return creditsSubDialogTitle; }
        }

        public string GameplayDescription
        {
            get { return gameplayDescription; }
        }

        public string ControlsDescription
        {
            get { return controlsDescription; }
        }

        public string AudioDescription
        {
            get { return audioDescription; }
        }

        public string VideoDescription
        {
            get { return videoDescription; }
        }

        public string CloseGameDescription
        {
            get { return closeGameDescription; }
        }

        public string CreditsDescription
        {
            get { return creditsDescription; }
        }

        public string ExitDescription
        {
            get { return exitDescription; }
        }

        public string BackDescription
        {
            get { return backDescription; }
        }

        public string ApplyDescription
        {
            get { return applyDescription; }
        }

        public string DefaultDescription
        {
            get { return defaultDescription; }
        }

        public string ShowDeathCounterDescription
        {
            get { return showDeathCounterDescription; }
        }

        public string LanguageDescription
        {
            get { return languageDescription; }
        }

        public string ScreenShakeDescription
        {
            get { return screenShakeDescription; }
        }

        public string ShowAchievementDescription
        {
            get { return showAchievementDescription; }
        }

        public string FontDescription
        {
            get { return fontDescription; }
        }

        public string InputModeDescription
        {
            get { return inputModeDescription; }
        }

        public string SwapAcceptDescription
        {
            get { return swapAcceptDescription; }
        }

        public string RumbleDescription
        {
            get { return rumbleDescription; }
        }

        public string InputModesDescription
        {
            get { return inputModesDescription; }
        }

        public string MuteDescription
        {
            get { return muteDescription; }
        }

        public string MasterDescription
        {
            get { return masterDescription; }
        }

        public string MusicDescription
        {
            get { return musicDescription; }
        }

        public string SoundDescription
        {
            get { return soundDescription; }
        }

        public string FullScreenDescription
        {
            get { return fullScreenDescription; }
        }

        public string WindowScaleDescription
        {
            get { return windowScaleDescription; }
        }

        public string VSyncDescription
        {
            get { return vSyncDescription; }
        }

        public string CreditsBackDescription
        {
            get { return creditsBackDescription; }
        }

        #endregion Properties

        /// <summary>
        /// Gets the type <see cref="OptionsSwitch"/> depending on the option value passed in.
        /// </summary>
        /// <param name="optionValue"></param>
        /// <returns></returns>
        public OptionsSwitch GetOptionsSwitch(bool optionValue)
        {
            // The mapping is true to On and false to Off. It is the inverse of
            // GetOptionsSwitchAsBool for the two defined members.
            return optionValue ? OptionsSwitch.On : OptionsSwitch.Off;
        }

        /// <summary>
        /// Gets the type <see cref="OptionsSwitch"/> depending on the option value passed in.
        /// </summary>
        /// <param name="optionValue"></param>
        /// <returns></returns>
        public OptionsSwitch GetOptionsSwitch(string optionValue)
        {
            // Enum.Parse with this overload is case-sensitive. "On" gives On, while "on" or an
            // unknown name throws ArgumentException, and null throws ArgumentNullException.
            // Numeric strings also parse. For example, "1" gives Off, and "5" gives an undefined
            // value that GetOptionsSwitchAsBool later rejects.
            return (OptionsSwitch)System.Enum.Parse(typeof(OptionsSwitch), optionValue);
        }

        /// <summary>
        /// Gets the value of the <see cref="OptionsSwitch"/> as type bool.
        /// </summary>
        /// <param name="optionsSwitch"></param>
        /// <returns></returns>
        public bool GetOptionsSwitchAsBool(OptionsSwitch optionsSwitch)
        {
            // Only the two named members map to a bool. Any other value, such as one cast from an
            // int or parsed from a numeric string, reaches the default branch.
            switch (optionsSwitch)
            {
                case OptionsSwitch.On:
                    return true;

                case OptionsSwitch.Off:
                    return false;

                default:
                    // Throwing rather than returning a default keeps an out-of-range switch from
                    // silently reading as false.
                    throw new ArgumentOutOfRangeException(nameof(optionsSwitch), optionsSwitch, null);
            }
        }

        /// <summary>
        /// Gets the type <see cref="OptionsInputMode"/> depending on the option value passed in.
        /// </summary>
        /// <param name="optionValue"></param>
        /// <returns></returns>
        public OptionsInputMode GetOptionsInputMode(string optionValue)
        {
            // The input must match an OptionsInputMode name exactly, such as "Keyboard" or
            // "Controller". Strings taken from InputModeOptions satisfy this because they come
            // from ToString on the same enum.
            return (OptionsInputMode)System.Enum.Parse(typeof(OptionsInputMode), optionValue);
        }

        /// <summary>
        /// Gets the type <see cref="GameLanguage"/> depending on the option value passed in.
        /// </summary>
        /// <param name="optionValue"></param>
        /// <returns></returns>
        public GameLanguage GetGameLanguage(string optionValue)
        {
            // This round-trips with LanguageOptions: ToString on a defined GameLanguage yields its
            // name, and Enum.Parse maps that name back. A mismatched or differently cased string
            // throws ArgumentException.
            return (GameLanguage)System.Enum.Parse(typeof(GameLanguage), optionValue);
        }

        /// <summary>
        /// Gets the type <see cref="GameFont"/> depending on the option value passed in.
        /// </summary>
        /// <param name="optionValue"></param>
        /// <returns></returns>
        public GameFont GetGameFont(string optionValue)
        {
            // The parsing rules match the other parsers. The string must be a GameFont member name
            // or a numeric value, and anything else throws.
            return (GameFont)System.Enum.Parse(typeof(GameFont), optionValue);
        }
    }
}
