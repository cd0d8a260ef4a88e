/*
 * Runs a layered options menu driven by joystick-style input. Initialize reads the options text
 * and the current and default game configuration, wires every widget's select, press and value
 * events, and opens the main page. Each page works the same way: its widgets are shown, its root
 * is activated after all other roots are hidden, and its first widget is selected. Back restores
 * widgets from the stored configuration and discards unapplied edits, Apply writes widget values
 * into currentGameConfigurationData, and Default copies the default values. Both Apply and Default
 * then pass the configuration to PlayerDataManager. Horizontal hold input auto-repeats with a
 * delay that shrinks over time, measured in unscaled time.
 */
using System;
using DigitalRuby.Tween;
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using ObveRio.Creator.InputConfiguration;
using ObveRio.LinkedMask.Data;
using ObveRio.LinkedMask.GraphicInterface;
using TMPro;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestOptionsDialog : JoystickBaseDialog
    {
        /// <summary>
        /// Compared against InputData.ActionNameId in InputUpdateHandler; any other action id is
        /// ignored by this dialog.
        /// </summary>
        private const int HorizontalActionId = 0;
        private const int VerticalActionId = 1;
        /// <summary>
        /// Only action ids 0, 1 and 3 are matched; this one triggers PressSelectedWidget on button
        /// down.
        /// </summary>
        private const int AcceptActionId = 3;

        /// <summary>
        /// Delay in seconds before a held horizontal input first repeats, and the starting value of
        /// waitTimeForMovingButton after each fresh press.
        /// </summary>
        [Header("Configuration")]
        [SerializeField] private float initialWaitTimeForMovingButton;
        /// <summary>
        /// Divisor applied to the repeat delay at each speed-up step; values above 1 shorten the
        /// delay, 1 keeps it, and values below 1 lengthen it.
        /// </summary>
        [SerializeField] private float fasterInputFactor;
        /// <summary>
        /// Seconds of continued holding between speed-up steps of the repeat delay.
        /// </summary>
        [SerializeField] private float waitingTimeForFasterInput;
        /// <summary>
        /// Despite its name, this is the floor of the repeat delay, because
        /// CanAutomaticallyMoveHorizontalInput clamps with Mathf.Max.
        /// </summary>
        [SerializeField] private float maxWaitTimeForMovingButton;
        /// <summary>
        /// Length of the linear credits scroll, run in unscaled time.
        /// </summary>
        [SerializeField] private float creditsRollSecondsDuration;

        [Header("General")]
        [SerializeField] private TextMeshProUGUI informationText;
        [SerializeField] private TextMeshProUGUI headerText;

        /// <summary>
        /// Main page: one entry per sub-page, plus close-game and exit-dialog entries.
        /// </summary>
        [Header("MainSubDialog")]
        [SerializeField] private GameObject mainSubDialogRoot;
        [SerializeField] private OptionsWidget gameplayWidget;
        [SerializeField] private OptionsWidget controlsWidget;
        [SerializeField] private OptionsWidget audioWidget;
        [SerializeField] private OptionsWidget videoWidget;
        [SerializeField] private OptionsWidget creditsWidget;
        [SerializeField] private OptionsWidget closeGameWidget;
        [SerializeField] private OptionsWidget exitWidget;

        [Header("GameplaySubDialog")]
        [SerializeField] private GameObject gameplaySubDialogRoot;
        [SerializeField] private OptionsIndicatorWidget showDeathCounterWidget;
        [SerializeField] private OptionsIndicatorWidget languageWidget;
        [SerializeField] private OptionsIndicatorWidget screenShakeWidget;
        [SerializeField] private OptionsIndicatorWidget showAchievementsWidget;
        [SerializeField] private OptionsIndicatorWidget fontWidget;
        [SerializeField] private OptionsWidget gameplayBackWidget;
        [SerializeField] private OptionsWidget gameplayApplyWidget;
        [SerializeField] private OptionsWidget gameplayDefaultWidget;

        [Header("ControlsSubDialog")]
        [SerializeField] private GameObject controlsSubDialogRoot;
        [SerializeField] private OptionsWidget inputModeWidget;
        [SerializeField] private OptionsIndicatorWidget swapAcceptWidget;
        [SerializeField] private OptionsIndicatorWidget rumbleWidget;
        [SerializeField] private OptionsWidget controlsBackWidget;
        [SerializeField] private OptionsWidget controlsApplyWidget;
        [SerializeField] private OptionsWidget controlsDefaultWidget;
        
        /// <summary>
        /// Read-only viewer for the two input-mode key layouts; its selection is never written to
        /// the configuration.
        /// </summary>
        [Title("InputModesSubDialog", 0)]
        [SerializeField] private GameObject inputModesSubDialogRoot;
        [SerializeField] private OptionsIndicatorWidget inputModesWidget;
        [SerializeField] private OptionsWidget inputModesBackWidget;
        /// <summary>
        /// Exactly one of these two objects is active after ShowControllerInputKeys runs, chosen by
        /// the input-mode widget value.
        /// </summary>
        [SerializeField] private GameObject keyboardKeyInputs;
        [SerializeField] private GameObject controllerInputs;

        [Header("AudioSubDialog")]
        [SerializeField] private GameObject audioSubDialogRoot;
        [SerializeField] private OptionsIndicatorWidget muteWidget;
        [SerializeField] private OptionsIndicatorWidget masterVolumeWidget;
        [SerializeField] private OptionsIndicatorWidget musicVolumeWidget;
        [SerializeField] private OptionsIndicatorWidget soundVolumeWidget;
        [SerializeField] private OptionsWidget audioBackWidget;
        [SerializeField] private OptionsWidget audioApplyWidget;
        [SerializeField] private OptionsWidget audioDefaultWidget;

        [Header("VideoSubDialog")]
        [SerializeField] private GameObject videoSubDialogRoot;
        [SerializeField] private OptionsIndicatorWidget fullScreenToggleWidget;
        [SerializeField] private OptionsIndicatorWidget windowScaleWidget;
        [SerializeField] private OptionsIndicatorWidget vSyncWidget;
        [SerializeField] private OptionsWidget videoBackWidget;
        [SerializeField] private OptionsWidget videoApplyWidget;
        [SerializeField] private OptionsWidget videoDefaultWidget;

        [Header("CreditsSubDialog")]
        [SerializeField] private GameObject creditsSubDialogRoot;
        /// <summary>
        /// Only the world-space y of contentRectTransform is animated. It moves from the y of
        /// startingContentRectTransform to the y of endContentRectTransform.
        /// </summary>
        [SerializeField] private RectTransform contentRectTransform;
        [SerializeField] private RectTransform startingContentRectTransform;
        [SerializeField] private RectTransform endContentRectTransform;
        [SerializeField] private OptionsWidget creditsBackWidget;

        /// <summary>
        /// Source of every description, title and option list, and of the converters between option
        /// labels and configuration values.
        /// </summary>
        private OptionsDialogData dialogData;
        /// <summary>
        /// Shared by all pages. Apply and Default handlers mutate its fields and pass it to
        /// UpdateGameConfiguration. Back handlers and CheckAudioButtons/CheckVideoButtons read it
        /// as the last applied state.
        /// </summary>
        private GameConfigurationData currentGameConfigurationData;
        /// <summary>
        /// Read-only here; the Default handlers copy its fields into currentGameConfigurationData
        /// field by field.
        /// </summary>
        private GameConfigurationData defaultGameConfigurationData;
        
        /// <summary>
        /// Unscaled time of the last horizontal move, whether from a press or from an automatic
        /// repeat.
        /// </summary>
        private float movingButtonTime;
        /// <summary>
        /// Unscaled time at which the repeat delay was last shortened, or at which the press began.
        /// </summary>
        private float fasterInputTime;
        /// <summary>
        /// Current repeat delay. It is reset to initialWaitTimeForMovingButton on each press and
        /// divided by fasterInputFactor while the input is held.
        /// </summary>
        private float waitTimeForMovingButton;

        /// <summary>
        /// Set by ShowCreditsRoll. It is only reachable after ShowCreditsSubDialogHandler has run,
        /// so StopCreditsRoll finds it assigned.
        /// </summary>
        private FloatTween creditsFloatTween;
        
        /// <summary>
        /// The data must be read before the page initializers run, because they use dialogData and
        /// currentGameConfigurationData. Every handler is attached with += or AddListener, so each
        /// call adds another set of subscriptions and doubles the handler runs on later events.
        /// </summary>
        public void Initialize()
        {
            dialogData = Settings<OptionsDialogData>.Instance;
            currentGameConfigurationData = GlobalSingleton<PlayerDataManager>.Instance.ReadOnlyGameConfigurationData;
            defaultGameConfigurationData = GlobalSingleton<PlayerDataManager>.Instance.ReadOnlyDefaultGameConfigurationData;
            InitializeMainSubDialog();
            InitializeGameplaySubDialog();
            InitializeControlsSubDialog();
            InitializeInputModesSubDialog();
            InitializeAudioSubDialog();
            InitializeVideoSubDialog();
            InitializeCreditsSubDialog();
            ShowMainSubDialog();
        }
        
        /// <summary>
        /// Every page-show method calls this and then activates its own root, so exactly one page
        /// root is active at a time. A new page needs its root added here.
        /// </summary>
        private void HideAllSubDialogs()
        {
            mainSubDialogRoot.SetActive(false);
            gameplaySubDialogRoot.SetActive(false);
            controlsSubDialogRoot.SetActive(false);
            inputModesSubDialogRoot.SetActive(false);
            audioSubDialogRoot.SetActive(false);
            videoSubDialogRoot.SetActive(false);
            creditsSubDialogRoot.SetActive(false);
        }

        /// <summary>
        /// Used by every Apply and Default handler, so edits take effect only through those
        /// buttons, never while a value is changed.
        /// </summary>
        private void ApplyConfiguration()
        {
            GlobalSingleton<PlayerDataManager>.Instance.UpdateGameConfiguration(currentGameConfigurationData);
        }
        
        /// <summary>
        /// Each OnSelect subscription routes the widget's description string to
        /// SelectWidgetHandler, which writes it to informationText.
        /// </summary>
        private void InitializeMainSubDialog()
        {
            gameplayWidget.OnSelect += SelectWidgetHandler;
            controlsWidget.OnSelect += SelectWidgetHandler;
            audioWidget.OnSelect += SelectWidgetHandler;
            videoWidget.OnSelect += SelectWidgetHandler;
            creditsWidget.OnSelect += SelectWidgetHandler;
            closeGameWidget.OnSelect += SelectWidgetHandler;
            exitWidget.OnSelect += SelectWidgetHandler;
            
            gameplayWidget.Initialize(dialogData.GameplayDescription);
            controlsWidget.Initialize(dialogData.ControlsDescription);
            audioWidget.Initialize(dialogData.AudioDescription);
            videoWidget.Initialize(dialogData.VideoDescription);
            creditsWidget.Initialize(dialogData.CreditsDescription);
            closeGameWidget.Initialize(dialogData.CloseGameDescription);
            exitWidget.Initialize(dialogData.ExitDescription);

            gameplayWidget.OnPressed.AddListener(ShowGameplaySubDialogHandler);
            controlsWidget.OnPressed.AddListener(ShowControlsSubDialogHandler);
            audioWidget.OnPressed.AddListener(ShowAudioSubDialogHandler);
            videoWidget.OnPressed.AddListener(ShowVideoSubDialogHandler);
            creditsWidget.OnPressed.AddListener(ShowCreditsSubDialogHandler);
            closeGameWidget.OnPressed.AddListener(CloseGameHandler);
            exitWidget.OnPressed.AddListener(CloseOptionsDialogHandler);
        }

        /// <summary>
        /// Only the first option has a handler. Choosing the other option just lets the binary
        /// dialog close without an effect here.
        /// </summary>
        private void CloseGameHandler()
        {
            var binaryDialog = GlobalSingleton<GameMaster>.Instance.DialogsManager.RequestBinarySelectionDialog(inputGameMode);
            binaryDialog.Initialize("Are you sure you want to close the game?", "Yes", "No");
            binaryDialog.OnOptionA += () =>
            {
                var transition = GlobalSingleton<GameMaster>.Instance.TransitionsManager.RequestTopBottomCloseTransition();
                // The quit runs in the completion callback, so it waits for the 1-second real-time
                // close transition to finish first.
                transition.AutoPlayInRealTime(1.0f, () =>
                {
                    QuitGame();
                });
            };
        }

        private void QuitGame()
        {
            // In the Unity editor this call has no effect, so the game keeps running after the
            // transition there.
            Application.Quit();
        }
        
        /// <summary>
        /// Selection always returns to gameplayWidget, so coming back from any page lands on the
        /// first entry rather than on the entry that was opened.
        /// </summary>
        private void ShowMainSubDialog()
        {
            gameplayWidget.Show();
            controlsWidget.Show();
            audioWidget.Show();
            videoWidget.Show();
            closeGameWidget.Show();
            creditsWidget.Show();
            exitWidget.Show();
            
            headerText.text = dialogData.MainSubDialogTitle;
            
            HideAllSubDialogs();
            mainSubDialogRoot.SetActive(true);
            
            SelectWidget(gameplayWidget);
        }

        /// <summary>
        /// Each CreateCallbackSection with an empty callback blocks input while a transition plays,
        /// and is paired with a RemoveCallbackSection in that transition's completion. The order
        /// is: close transition, then open transition, then Close(). Close() runs right after the
        /// open transition starts, not after it ends.
        /// </summary>
        private void CloseOptionsDialogHandler()
        {
            var closeTransition = GlobalSingleton<GameMaster>.Instance.TransitionsManager.RequestTopBottomCloseTransition();
            GlobalSingleton<GameMaster>.Instance.InputController.CreateCallbackSection(inputData => { });
            closeTransition.AutoPlayInRealTime(1.0f, () =>
            {
                closeTransition.Close();
                GlobalSingleton<GameMaster>.Instance.InputController.RemoveCallbackSection();

                var openTransition = GlobalSingleton<GameMaster>.Instance.TransitionsManager.RequestTopBottomOpenTransition();
                GlobalSingleton<GameMaster>.Instance.InputController.CreateCallbackSection(inputData => { });
                openTransition.AutoPlayInRealTime(1.0f, () =>
                {
                    openTransition.Close();
                    GlobalSingleton<GameMaster>.Instance.InputController.RemoveCallbackSection();
                });
                
                // Runs inside the close-transition callback, so the dialog closes only after the
                // screen is fully covered.
                Close();
            });
        }

        private void InitializeGameplaySubDialog()
        {
            showDeathCounterWidget.OnSelect += SelectWidgetHandler;
            languageWidget.OnSelect += SelectWidgetHandler;
            screenShakeWidget.OnSelect += SelectWidgetHandler;
            showAchievementsWidget.OnSelect += SelectWidgetHandler;
            fontWidget.OnSelect += SelectWidgetHandler;
            gameplayBackWidget.OnSelect += SelectWidgetHandler;
            gameplayApplyWidget.OnSelect += SelectWidgetHandler;
            gameplayDefaultWidget.OnSelect += SelectWidgetHandler;
            
            showDeathCounterWidget.Initialize(dialogData.ShowDeathCounterDescription);
            languageWidget.Initialize(dialogData.LanguageDescription);
            screenShakeWidget.Initialize(dialogData.ScreenShakeDescription);
            showAchievementsWidget.Initialize(dialogData.ShowAchievementDescription);
            fontWidget.Initialize(dialogData.FontDescription);
            gameplayBackWidget.Initialize(dialogData.BackDescription);
            gameplayApplyWidget.Initialize(dialogData.ApplyDescription);
            gameplayDefaultWidget.Initialize(dialogData.DefaultDescription);
            
            // Boolean settings are shown as labels. GetOptionsSwitch(bool).ToString() produces the
            // label, and the Apply handlers reverse it with GetOptionsSwitch(label) followed by
            // GetOptionsSwitchAsBool.
            showDeathCounterWidget.InitializeValues(dialogData.DeathCounterOptions, dialogData.GetOptionsSwitch(currentGameConfigurationData.ShowDeathCounter).ToString());
            // Language and font use their enum-value text as the widget value; the Apply handler
            // converts back with GetGameLanguage and GetGameFont.
            languageWidget.InitializeValues(dialogData.LanguageOptions, currentGameConfigurationData.GameLanguage.ToString());
            screenShakeWidget.InitializeValues(dialogData.ScreenShakeOptions, dialogData.GetOptionsSwitch(currentGameConfigurationData.ScreenShake).ToString());
            showAchievementsWidget.InitializeValues(dialogData.ShowAchievementOptions, dialogData.GetOptionsSwitch(currentGameConfigurationData.ShowAchievements).ToString());
            fontWidget.InitializeValues(dialogData.FontOptions, currentGameConfigurationData.GameFont.ToString());
            
            gameplayBackWidget.OnPressed.AddListener(GameplayBackHandler);
            gameplayApplyWidget.OnPressed.AddListener(GameplayApplyHandler);
            gameplayDefaultWidget.OnPressed.AddListener(GameplayDefaultHandler);
        }

        private void ShowGameplaySubDialogHandler()
        {
            showDeathCounterWidget.Show();
            languageWidget.Show();
            screenShakeWidget.Show();
            showAchievementsWidget.Show();
            fontWidget.Show();
            gameplayBackWidget.Show();
            gameplayApplyWidget.Show();
            gameplayDefaultWidget.Show();
            
            headerText.text = dialogData.GameplaySubDialogTitle;
            
            // DisableWidget is called on every value widget each time this page opens; the back,
            // apply and default buttons are left as they are.
            showDeathCounterWidget.DisableWidget();
            languageWidget.DisableWidget();
            screenShakeWidget.DisableWidget();
            showAchievementsWidget.DisableWidget();
            fontWidget.DisableWidget();
            
            HideAllSubDialogs();
            gameplaySubDialogRoot.SetActive(true);
            
            SelectWidget(showDeathCounterWidget);
        }

        /// <summary>
        /// Widget values are reset from currentGameConfigurationData, so values changed but not
        /// applied are dropped before the main page returns.
        /// </summary>
        private void GameplayBackHandler()
        {
            showDeathCounterWidget.UpdateValue(dialogData.GetOptionsSwitch(currentGameConfigurationData.ShowDeathCounter).ToString());
            languageWidget.UpdateValue(currentGameConfigurationData.GameLanguage.ToString());
            screenShakeWidget.UpdateValue(dialogData.GetOptionsSwitch(currentGameConfigurationData.ScreenShake).ToString());
            showAchievementsWidget.UpdateValue(dialogData.GetOptionsSwitch(currentGameConfigurationData.ShowAchievements).ToString());
            fontWidget.UpdateValue(currentGameConfigurationData.GameFont.ToString());
            
            ShowMainSubDialog();
        }

        /// <summary>
        /// Reads each widget's current text and converts it back to a configuration value, then
        /// persists all five gameplay fields at once.
        /// </summary>
        private void GameplayApplyHandler()
        {
            currentGameConfigurationData.ShowDeathCounter = dialogData.GetOptionsSwitchAsBool(dialogData.GetOptionsSwitch(showDeathCounterWidget.Value));
            currentGameConfigurationData.GameLanguage = dialogData.GetGameLanguage(languageWidget.Value);
            currentGameConfigurationData.ScreenShake = dialogData.GetOptionsSwitchAsBool(dialogData.GetOptionsSwitch(screenShakeWidget.Value));
            currentGameConfigurationData.ShowAchievements = dialogData.GetOptionsSwitchAsBool(dialogData.GetOptionsSwitch(showAchievementsWidget.Value));
            currentGameConfigurationData.GameFont = dialogData.GetGameFont(fontWidget.Value);
            
            ApplyConfiguration();
        }

        /// <summary>
        /// Updates both the widgets and the configuration and applies right away, so Default needs
        /// no separate Apply. The user stays on this page.
        /// </summary>
        private void GameplayDefaultHandler()
        {
            showDeathCounterWidget.UpdateValue(dialogData.GetOptionsSwitch(defaultGameConfigurationData.ShowDeathCounter).ToString());
            languageWidget.UpdateValue(defaultGameConfigurationData.GameLanguage.ToString());
            screenShakeWidget.UpdateValue(dialogData.GetOptionsSwitch(defaultGameConfigurationData.ScreenShake).ToString());
            showAchievementsWidget.UpdateValue(dialogData.GetOptionsSwitch(defaultGameConfigurationData.ShowAchievements).ToString());
            fontWidget.UpdateValue(defaultGameConfigurationData.GameFont.ToString());
            
            currentGameConfigurationData.ShowDeathCounter = defaultGameConfigurationData.ShowDeathCounter;
            currentGameConfigurationData.GameLanguage = defaultGameConfigurationData.GameLanguage;
            currentGameConfigurationData.ScreenShake = defaultGameConfigurationData.ScreenShake;
            currentGameConfigurationData.ShowAchievements = defaultGameConfigurationData.ShowAchievements;
            currentGameConfigurationData.GameFont = defaultGameConfigurationData.GameFont;
            
            ApplyConfiguration();
        }

        /// <summary>
        /// The input-mode entry is a plain button that opens its own page; only swap-accept and
        /// rumble hold values here.
        /// </summary>
        private void InitializeControlsSubDialog()
        {
            inputModeWidget.OnSelect += SelectWidgetHandler;
            swapAcceptWidget.OnSelect += SelectWidgetHandler;
            rumbleWidget.OnSelect += SelectWidgetHandler;
            controlsBackWidget.OnSelect += SelectWidgetHandler;
            controlsApplyWidget.OnSelect += SelectWidgetHandler;
            controlsDefaultWidget.OnSelect += SelectWidgetHandler;
            
            inputModeWidget.Initialize(dialogData.InputModeDescription);
            swapAcceptWidget.Initialize(dialogData.SwapAcceptDescription);
            rumbleWidget.Initialize(dialogData.RumbleDescription);
            controlsBackWidget.Initialize(dialogData.BackDescription);
            controlsApplyWidget.Initialize(dialogData.ApplyDescription);
            controlsDefaultWidget.Initialize(dialogData.DefaultDescription);
            
            swapAcceptWidget.InitializeValues(dialogData.SwapAcceptOptions, dialogData.GetOptionsSwitch(currentGameConfigurationData.SwapAccept).ToString());
            rumbleWidget.InitializeValues(dialogData.RumbleOptions, dialogData.GetOptionsSwitch(currentGameConfigurationData.Rumble).ToString());
            
            inputModeWidget.OnPressed.AddListener(ShowInputsModeSubDialogHandler);
            controlsBackWidget.OnPressed.AddListener(ControlsBackHandler);
            controlsApplyWidget.OnPressed.AddListener(ControlsApplyHandler);
            controlsDefaultWidget.OnPressed.AddListener(ControlsDefaultHandler);
        }
        
        /// <summary>
        /// Only the two value widgets are disabled on opening. The input-mode button stays usable.
        /// </summary>
        private void ShowControlsSubDialogHandler()
        {
            inputModeWidget.Show();
            swapAcceptWidget.Show();
            rumbleWidget.Show();
            controlsBackWidget.Show();
            controlsApplyWidget.Show();
            controlsDefaultWidget.Show();
            
            headerText.text = dialogData.ControlsSubDialogTitle;
            
            swapAcceptWidget.DisableWidget();
            rumbleWidget.DisableWidget();
            
            HideAllSubDialogs();
            controlsSubDialogRoot.SetActive(true);
            
            SelectWidget(inputModeWidget);
        }

        private void ControlsBackHandler()
        {
            swapAcceptWidget.UpdateValue(dialogData.GetOptionsSwitch(currentGameConfigurationData.SwapAccept).ToString());
            rumbleWidget.UpdateValue(dialogData.GetOptionsSwitch(currentGameConfigurationData.Rumble).ToString());
           
            ShowMainSubDialog();
        }

        /// <summary>
        /// Only SwapAccept and Rumble are written. The input-mode page has no Apply and never
        /// changes the configuration.
        /// </summary>
        private void ControlsApplyHandler()
        {
            currentGameConfigurationData.SwapAccept = dialogData.GetOptionsSwitchAsBool(dialogData.GetOptionsSwitch(swapAcceptWidget.Value));
            currentGameConfigurationData.Rumble = dialogData.GetOptionsSwitchAsBool(dialogData.GetOptionsSwitch(rumbleWidget.Value));
            
            ApplyConfiguration();
        }

        private void ControlsDefaultHandler()
        {
            swapAcceptWidget.UpdateValue(dialogData.GetOptionsSwitch(defaultGameConfigurationData.SwapAccept).ToString());
            rumbleWidget.UpdateValue(dialogData.GetOptionsSwitch(defaultGameConfigurationData.Rumble).ToString());
            
            currentGameConfigurationData.SwapAccept = defaultGameConfigurationData.SwapAccept;
            currentGameConfigurationData.Rumble = defaultGameConfigurationData.Rumble;
            
            ApplyConfiguration();
        }

        /// <summary>
        /// The widget always starts at InputModeOptions[0], whatever the player's device, so that
        /// list must hold at least one entry.
        /// </summary>
        private void InitializeInputModesSubDialog()
        {
            inputModesWidget.OnSelect += SelectWidgetHandler;
            inputModesBackWidget.OnSelect += SelectWidgetHandler;
            
            inputModesWidget.Initialize(dialogData.InputModesDescription);
            inputModesBackWidget.Initialize(dialogData.BackDescription);
            
            inputModesWidget.InitializeValues(dialogData.InputModeOptions, dialogData.InputModeOptions[0]);
            // Every value change on the widget swaps the visible key layout immediately, without
            // any Apply step.
            inputModesWidget.OnValueChange += ShowControllerInputKeys;
            
            inputModesBackWidget.OnPressed.AddListener(InputModesBackHandler);
        }

        /// <summary>
        /// Both layouts are hidden first so that the switch leaves exactly one visible. Option text
        /// that maps to neither Keyboard nor Controller throws ArgumentOutOfRangeException, leaving
        /// both hidden.
        /// </summary>
        private void ShowControllerInputKeys(string inputValue)
        {
            var inputMode = dialogData.GetOptionsInputMode(inputValue);
            keyboardKeyInputs.SetActive(false);
            controllerInputs.SetActive(false);
            switch (inputMode)
            {
                case OptionsDialogData.OptionsInputMode.Keyboard:
                    keyboardKeyInputs.SetActive(true);
                    break;
                case OptionsDialogData.OptionsInputMode.Controller:
                    controllerInputs.SetActive(true);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// The layout is forced to match option 0 on each opening. This matches the widget value
        /// that InputModesBackHandler restores on leaving.
        /// </summary>
        private void ShowInputsModeSubDialogHandler()
        {
            inputModesWidget.Show();
            inputModesBackWidget.Show();
            
            headerText.text = dialogData.InputModesSubDialogTitle;
            ShowControllerInputKeys(dialogData.InputModeOptions[0]);
            HideAllSubDialogs();
            inputModesSubDialogRoot.SetActive(true);
            
            SelectWidget(inputModesWidget);
        }
        
        /// <summary>
        /// Back from this page returns to the Controls page, not to the main page. It first resets
        /// the widget and the layout to option 0.
        /// </summary>
        private void InputModesBackHandler()
        {
            inputModesWidget.UpdateValue(dialogData.InputModeOptions[0]);
            ShowControllerInputKeys(dialogData.InputModeOptions[0]);
            ShowControlsSubDialogHandler();
        }

        /// <summary>
        /// Uses the applied Mute value, not muteWidget's current label. Toggling mute on the widget
        /// therefore does not enable or disable the volume widgets until Apply or Default is
        /// pressed.
        /// </summary>
        private void CheckAudioButtons()
        {
            if (currentGameConfigurationData.Mute)
            {
                masterVolumeWidget.DisableWidget();
                musicVolumeWidget.DisableWidget();
                soundVolumeWidget.DisableWidget();
            }
            else
            {
                masterVolumeWidget.EnableWidget();
                musicVolumeWidget.EnableWidget();
                soundVolumeWidget.EnableWidget();
            }
        }

        private void InitializeAudioSubDialog()
        {
            muteWidget.OnSelect += SelectWidgetHandler;
            masterVolumeWidget.OnSelect += SelectWidgetHandler;
            musicVolumeWidget.OnSelect += SelectWidgetHandler;
            soundVolumeWidget.OnSelect += SelectWidgetHandler;
            audioBackWidget.OnSelect += SelectWidgetHandler;
            audioApplyWidget.OnSelect += SelectWidgetHandler;
            audioDefaultWidget.OnSelect += SelectWidgetHandler;
            
            muteWidget.Initialize(dialogData.MuteDescription);
            masterVolumeWidget.Initialize(dialogData.MasterDescription);
            musicVolumeWidget.Initialize(dialogData.MusicDescription);
            soundVolumeWidget.Initialize(dialogData.SoundDescription);
            audioBackWidget.Initialize(dialogData.BackDescription);
            audioApplyWidget.Initialize(dialogData.ApplyDescription);
            audioDefaultWidget.Initialize(dialogData.DefaultDescription);
            
            muteWidget.InitializeValues(dialogData.MuteOption, dialogData.GetOptionsSwitch(currentGameConfigurationData.Mute).ToString());
            // Volumes are stored as integers and shown as their decimal text, so the option lists
            // must contain that exact text for the round trip.
            masterVolumeWidget.InitializeValues(dialogData.MasterVolumeOptions, currentGameConfigurationData.MasterVolume.ToString());
            musicVolumeWidget.InitializeValues(dialogData.MusicVolumeOptions, currentGameConfigurationData.MusicVolume.ToString());
            soundVolumeWidget.InitializeValues(dialogData.SoundVolumeOptions, currentGameConfigurationData.SoundVolume.ToString());
            
            audioBackWidget.OnPressed.AddListener(AudioBackHandler);
            audioApplyWidget.OnPressed.AddListener(AudioApplyHandler);
            audioDefaultWidget.OnPressed.AddListener(AudioDefaultHandler);
        }

        private void ShowAudioSubDialogHandler()
        {
            muteWidget.Show();
            masterVolumeWidget.Show();
            musicVolumeWidget.Show();
            soundVolumeWidget.Show();
            audioBackWidget.Show();
            audioApplyWidget.Show();
            audioDefaultWidget.Show();
            
            headerText.text = dialogData.AudioSubDialogTitle;
            
            CheckAudioButtons();
            
            HideAllSubDialogs();
            audioSubDialogRoot.SetActive(true);
            
            SelectWidget(muteWidget);
        }

        private void AudioBackHandler()
        {
            // The audio widgets are reset from the stored configuration, and the volume widgets
            // are then enabled or disabled again to match the stored Mute.
            muteWidget.UpdateValue(dialogData.GetOptionsSwitch(currentGameConfigurationData.Mute).ToString());
            masterVolumeWidget.UpdateValue(currentGameConfigurationData.MasterVolume.ToString());
            musicVolumeWidget.UpdateValue(currentGameConfigurationData.MusicVolume.ToString());
            soundVolumeWidget.UpdateValue(currentGameConfigurationData.SoundVolume.ToString());
            
            CheckAudioButtons();
            
            ShowMainSubDialog();
        }

        /// <summary>
        /// Int32.Parse throws FormatException on any volume option that is not integer text. In
        /// that case the configuration is left partly updated and is not applied.
        /// </summary>
        private void AudioApplyHandler()
        {
            currentGameConfigurationData.Mute = dialogData.GetOptionsSwitchAsBool(dialogData.GetOptionsSwitch(muteWidget.Value));
            currentGameConfigurationData.MasterVolume = Int32.Parse(masterVolumeWidget.Value);
            currentGameConfigurationData.MusicVolume = Int32.Parse(musicVolumeWidget.Value);
            currentGameConfigurationData.SoundVolume = Int32.Parse(soundVolumeWidget.Value);
            
            CheckAudioButtons();
            
            ApplyConfiguration();
        }

        /// <summary>
        /// The configuration is updated before CheckAudioButtons runs, because that method reads
        /// currentGameConfigurationData.Mute.
        /// </summary>
        private void AudioDefaultHandler()
        {
            muteWidget.UpdateValue(dialogData.GetOptionsSwitch(defaultGameConfigurationData.Mute).ToString());
            masterVolumeWidget.UpdateValue(defaultGameConfigurationData.MasterVolume.ToString());
            musicVolumeWidget.UpdateValue(defaultGameConfigurationData.MusicVolume.ToString());
            soundVolumeWidget.UpdateValue(defaultGameConfigurationData.SoundVolume.ToString());
            
            currentGameConfigurationData.Mute = defaultGameConfigurationData.Mute;
            currentGameConfigurationData.MasterVolume = defaultGameConfigurationData.MasterVolume;
            currentGameConfigurationData.MusicVolume = defaultGameConfigurationData.MusicVolume;
            currentGameConfigurationData.SoundVolume = defaultGameConfigurationData.SoundVolume;
            
            CheckAudioButtons();
            
            ApplyConfiguration();
        }

        private void InitializeVideoSubDialog()
        {
            fullScreenToggleWidget.OnSelect += SelectWidgetHandler;
            windowScaleWidget.OnSelect += SelectWidgetHandler;
            vSyncWidget.OnSelect += SelectWidgetHandler;
            videoBackWidget.OnSelect += SelectWidgetHandler;
            videoApplyWidget.OnSelect += SelectWidgetHandler;
            videoDefaultWidget.OnSelect += SelectWidgetHandler;
            
            fullScreenToggleWidget.Initialize(dialogData.FullScreenDescription);
            windowScaleWidget.Initialize(dialogData.WindowScaleDescription);
            vSyncWidget.Initialize(dialogData.VSyncDescription);
            videoBackWidget.Initialize(dialogData.BackDescription);
            videoApplyWidget.Initialize(dialogData.ApplyDescription);
            videoDefaultWidget.Initialize(dialogData.DefaultDescription);
            
            fullScreenToggleWidget.InitializeValues(dialogData.IsFullScreenOptions, dialogData.GetOptionsSwitch(currentGameConfigurationData.IsFullScreen).ToString());
            windowScaleWidget.InitializeValues(dialogData.WindowScaleOptions, currentGameConfigurationData.WindowScale.ToString());
            vSyncWidget.InitializeValues(dialogData.IsVSyncOptions, dialogData.GetOptionsSwitch(currentGameConfigurationData.IsVSync).ToString());
            
            videoBackWidget.OnPressed.AddListener(VideoBackHandler);
            videoApplyWidget.OnPressed.AddListener(VideoApplyHandler);
            videoDefaultWidget.OnPressed.AddListener(VideoDefaultHandler);
        }

        /// <summary>
        /// Window scale is locked while the applied configuration is full screen. Like the audio
        /// check, it ignores the unapplied widget value.
        /// </summary>
        private void CheckVideoButtons()
        {
            if (currentGameConfigurationData.IsFullScreen)
            {
                windowScaleWidget.DisableWidget();
            }
            else
            {
                windowScaleWidget.EnableWidget();
            }
        }

        private void ShowVideoSubDialogHandler()
        {
            fullScreenToggleWidget.Show();
            windowScaleWidget.Show();
            vSyncWidget.Show();
            videoBackWidget.Show();
            videoApplyWidget.Show();
            videoDefaultWidget.Show();
            
            headerText.text = dialogData.VideoSubDialogTitle;
            
            CheckVideoButtons();
            
            HideAllSubDialogs();
            videoSubDialogRoot.SetActive(true);
            
            SelectWidget(fullScreenToggleWidget);
        }

        private void VideoBackHandler()
        {
            fullScreenToggleWidget.UpdateValue(dialogData.GetOptionsSwitch(currentGameConfigurationData.IsFullScreen).ToString());
            windowScaleWidget.UpdateValue(currentGameConfigurationData.WindowScale.ToString());
            vSyncWidget.UpdateValue(dialogData.GetOptionsSwitch(currentGameConfigurationData.IsVSync).ToString());
            
            CheckVideoButtons();
            
            ShowMainSubDialog();
        }

        /// <summary>
        /// WindowScale is parsed with Int32.Parse, so the window-scale option strings must be
        /// integer text. A parse failure throws after IsFullScreen has already been written and
        /// before anything is applied.
        /// </summary>
        private void VideoApplyHandler()
        {
            currentGameConfigurationData.IsFullScreen = dialogData.GetOptionsSwitchAsBool(dialogData.GetOptionsSwitch(fullScreenToggleWidget.Value));
            currentGameConfigurationData.WindowScale = Int32.Parse(windowScaleWidget.Value);
            currentGameConfigurationData.IsVSync = dialogData.GetOptionsSwitchAsBool(dialogData.GetOptionsSwitch(vSyncWidget.Value));
            
            CheckVideoButtons();
            
            ApplyConfiguration();
        }

        /// <summary>
        /// Fields are copied before CheckVideoButtons runs, so the window-scale lock follows the
        /// default full-screen value.
        /// </summary>
        private void VideoDefaultHandler()
        {
            fullScreenToggleWidget.UpdateValue(dialogData.GetOptionsSwitch(defaultGameConfigurationData.IsFullScreen).ToString());
            windowScaleWidget.UpdateValue(defaultGameConfigurationData.WindowScale.ToString());
            vSyncWidget.UpdateValue(dialogData.GetOptionsSwitch(defaultGameConfigurationData.IsVSync).ToString());
            
            currentGameConfigurationData.IsFullScreen = defaultGameConfigurationData.IsFullScreen;
            currentGameConfigurationData.WindowScale = defaultGameConfigurationData.WindowScale;
            currentGameConfigurationData.IsVSync = defaultGameConfigurationData.IsVSync;
            
            CheckVideoButtons();
            
            ApplyConfiguration();
        }
        
        /// <summary>
        /// The credits page has only a back button; the scrolling is started each time the page
        /// opens.
        /// </summary>
        private void InitializeCreditsSubDialog()
        {
            creditsBackWidget.OnSelect += SelectWidgetHandler;
            creditsBackWidget.Initialize(dialogData.CreditsBackDescription);
            
            creditsBackWidget.OnPressed.AddListener(CreditsBackHandler);
        }

        /// <summary>
        /// Positions are read on each call, so the roll always restarts from the start anchor. For
        /// example, with start y 100, end y 900 and a 10-second duration, content y reaches 500
        /// after 5 unscaled seconds.
        /// </summary>
        private void ShowCreditsRoll()
        {
            var startingYPosition = startingContentRectTransform.position.y;
            var endingYPosition = endContentRectTransform.position.y;
            
            creditsFloatTween = TweenFactory.Tween(null, startingYPosition, endingYPosition, creditsRollSecondsDuration, TweenScaleFunctions.Linear,
                (progress) =>
                {
                    // WithY keeps x and z of the content unchanged and replaces only y with the
                    // tweened value.
                    contentRectTransform.position = contentRectTransform.position.WithY(progress.CurrentValue);
                },
                (completion) =>
                {
                    L.Method("Done");
                });
            // Advances by unscaled time, so the credits keep scrolling when Time.timeScale is 0.
            creditsFloatTween.TimeScaledUpdate = false;
        }

        /// <summary>
        /// A finished or already stopped tween is left alone. DoNotModify leaves the content where
        /// it is, and the next ShowCreditsRoll sets y back to the start on its first update.
        /// </summary>
        private void StopCreditsRoll()
        {
            if (creditsFloatTween.State != TweenState.Running)
            {
                return;
            }
            creditsFloatTween.Stop(TweenStopBehavior.DoNotModify);
        }

        /// <summary>
        /// The roll starts after the root is activated, so the content moves while it is visible.
        /// </summary>
        private void ShowCreditsSubDialogHandler()
        {
            creditsBackWidget.Show();
            
            headerText.text = dialogData.CreditsSubDialogTitle;
            
            HideAllSubDialogs();
            creditsSubDialogRoot.SetActive(true);
            
            ShowCreditsRoll();
            
            SelectWidget(creditsBackWidget);
        }

        /// <summary>
        /// The tween must be stopped before leaving; otherwise it keeps moving the content while
        /// the page is hidden.
        /// </summary>
        private void CreditsBackHandler()
        {
            StopCreditsRoll();
            ShowMainSubDialog();
        }
        
        /// <summary>
        /// Shared by every widget's OnSelect event. The information line always shows the
        /// description of the most recently selected widget.
        /// </summary>
        private void SelectWidgetHandler(string description)
        {
            informationText.text = description;
        }

        /// <summary>
        /// Vertical and accept actions react only on the frame of the press. Horizontal also
        /// repeats while held, which allows scrolling through option values.
        /// </summary>
        protected override void InputUpdateHandler(InputData data)
        {
            switch (data.ActionNameId)
            {
                case AcceptActionId:
                    if (data.ButtonDown)
                    {
                        PressSelectedWidget();
                    }
                    break;
                // NegativeButtonDown is checked first, so a negative press moves down and a
                // positive press moves up. The code never handles both in one frame.
                case VerticalActionId:
                    if (data.NegativeButtonDown)
                    {
                        MoveDown();
                    }
                    else if (data.ButtonDown)
                    {
                        MoveUp();
                    }
                    break;
                case HorizontalActionId:
                    // A fresh press resets the repeat timers before moving once. The delay
                    // therefore always restarts from initialWaitTimeForMovingButton.
                    if (data.NegativeButtonDown)
                    {
                        InitializeHorizontalInputs();
                        MoveLeft();
                    }
                    else if (data.ButtonDown)
                    {
                        InitializeHorizontalInputs();
                        MoveRight();
                    }

                    // On the press frame the timers were just set to now, so this check returns
                    // false as long as the initial wait is above 0. With a wait of 0, the press
                    // frame would move twice.
                    if (data.NegativeButtonHold && CanAutomaticallyMoveHorizontalInput())
                    {
                        MoveLeft();
                    }
                    else if (data.ButtonHold && CanAutomaticallyMoveHorizontalInput())
                    {
                        MoveRight();
                    }
                    break;
            }
        }

        /// <summary>
        /// Both timers start at the press, so the first repeat and the first speed-up step are both
        /// measured from that moment.
        /// </summary>
        private void InitializeHorizontalInputs()
        {
            fasterInputTime = Time.unscaledTime;
            movingButtonTime = Time.unscaledTime;
            waitTimeForMovingButton = initialWaitTimeForMovingButton;
        }
        
        /// <summary>
        /// Returns true once at least waitTimeForMovingButton seconds have passed since the last
        /// move, and restarts that interval. For example, with an initial wait of 0.4,
        /// waitingTimeForFasterInput of 1, a factor of 2 and a floor of 0.1, pressed at t=0:
        /// repeats happen at 0.4, 0.8 and 1.2. At 1.2 the wait becomes 0.2 and the next repeats are
        /// at 1.4, 1.6 and onward.
        /// </summary>
        private bool CanAutomaticallyMoveHorizontalInput()
        {
            if (movingButtonTime + waitTimeForMovingButton > Time.unscaledTime)
            {
                return false;
            }
            movingButtonTime = Time.unscaledTime;
            // The speed-up is checked only on frames that actually repeat, so steps can come
            // slightly later than waitingTimeForFasterInput after the previous step.
            if (fasterInputTime + waitingTimeForFasterInput < Time.unscaledTime)
            {
                fasterInputTime = Time.unscaledTime;
                // Mathf.Max keeps the delay from going below maxWaitTimeForMovingButton. In the
                // example, 0.2 / 2 = 0.1 at t=2.4, and the delay then stays at 0.1.
                waitTimeForMovingButton = Mathf.Max(waitTimeForMovingButton / fasterInputFactor, maxWaitTimeForMovingButton);
            }
            return true;
        }
    }
}
