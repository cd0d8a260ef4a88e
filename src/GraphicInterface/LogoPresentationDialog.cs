/*
 * Runs the title screen menu: Initialize wires three highlightable widgets to blink koreographers,
 * sounds and press actions, then hides them until ShowOptions is called. Pressing the first widget
 * raises onLetsGoPressed, and BlinkLetsGo then plays the confirm blink and hides the menu before
 * its callback fires. The other two widgets each open a web page. Directional and interact input
 * reaches the widgets through InputUpdateHandler.
 */
using Gamelogic.Extensions;
using SonicBloom.Koreo;
using ObveRio.Creator;
using ObveRio.Creator.GraphicInterface;
using ObveRio.Creator.ThirdPartyExtension;
using System;
using DigitalRuby.Tween;
using UnityEngine;
using UnityEngine.UI;

namespace ObveRio.LinkedMask.GraphicInterface
{
    public class LogoPresentationDialog : JoystickBaseDialog
    {
        [Header("Koreographers")]
        [SerializeField] private PlayAnimationOnceKoreographer logoMaskKoreographer = null;
        [SerializeField] private BlinkImageKoreographer letsGoKoreographer = null;
        [SerializeField] private BlinkImageKoreographer twitterKoreographer = null;
        [SerializeField] private BlinkImageKoreographer discordKoreographer = null;

        [Header("Navigation Widgets")]
        [SerializeField] private HighlightNavigationWidget letsGoWidget = null;
        [SerializeField] private HighlightNavigationWidget twitterWidget = null;
        [SerializeField] private HighlightNavigationWidget discordWidget = null;

        [Header("Lets Go Blink")]
        [SerializeField][EventID] private string blinkEventID = null;
        [SerializeField] [NonNegative] private float duration;

        [Header("Other Elements")]
        [SerializeField] private Text versionText = null;

        #region CONSTRUCTORS
        public event Action onLetsGoPressed;
        #endregion

        #region PUBLIC METHODS 
        public void Initialize(string version)
        {
            logoMaskKoreographer.Initialize();

            InitializeKoreographerWidget(letsGoWidget, letsGoKoreographer);
            // Set after the shared setup, which leaves every koreographer unsynced, so the lets-go
            // widget blinks with the music from the start, even before it is selected.
            letsGoKoreographer.IsSynced = true;
            letsGoWidget.OnPressed.AddListener(() => { onLetsGoPressed(); });

            InitializeKoreographerWidget(twitterWidget, twitterKoreographer);
            twitterWidget.OnPressed.AddListener(() => { Application.OpenURL("https://twitter.com/example_studio"); });

            InitializeKoreographerWidget(discordWidget, discordKoreographer);
            discordWidget.OnPressed.AddListener(() => { Application.OpenURL("https://discord.gg/EXAMPLE"); });

            // Called last so every option starts hidden, whatever active state the widgets had in
            // the prefab.
            HideOptions();
            versionText.text = version;
        }

        /// <summary>
        /// Links a widget's selection to its koreographer, so only the selected widget follows the
        /// music, and the select sound plays from that widget's own audio point.
        /// </summary>
        private void InitializeKoreographerWidget(HighlightNavigationWidget widget, BlinkImageKoreographer koreographer)
        {
            koreographer.Initialize();
            koreographer.IsSynced = false;
            widget.OnSelect += () =>
            {
                koreographer.IsSynced = true;
                GlobalSingleton<GameMaster>.Instance.AudioManager.PlayTitleScreenOptionSelectedSound(widget.AudioPoint);                
            };
            widget.OnDeselect += () =>
            {
                koreographer.IsSynced = false;
                // Deselecting can stop the blink while the image is switched off, so the image is
                // forced back on to stay visible.
                koreographer.Image.enabled = true;
            };            
        }

        public void HideOptions()
        {
            letsGoWidget.gameObject.SetActive(false);
            twitterWidget.gameObject.SetActive(false);
            discordWidget.gameObject.SetActive(false);
        }

        public void ShowOptions()
        {
            letsGoWidget.gameObject.SetActive(true);
            twitterWidget.gameObject.SetActive(true);
            discordWidget.gameObject.SetActive(true);
        }

        /// <summary>
        /// The other two options vanish at once, while the lets-go widget keeps blinking on the
        /// blink event until the delay ends; its event ID is then reset before every option is
        /// hidden and onBlinkDone runs.
        /// </summary>
        public void BlinkLetsGo(Action onBlinkDone)
        {
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayPressLetsGoSound(letsGoWidget.AudioPoint);
            letsGoKoreographer.UpdateEventID(blinkEventID);            
            twitterWidget.gameObject.SetActive(false);
            discordWidget.gameObject.SetActive(false);
            TweenFactoryExtension.Delay(null, duration, (ITween<bool> completion) => 
            {
                letsGoKoreographer.ResetEventID();
                HideOptions();
                onBlinkDone();
            });
        }
        #endregion

        #region INPUT
        protected override void InputUpdateHandler(Creator.InputConfiguration.InputData data)
        {
            // A negative press on the Down axis moves down and a positive one moves up; on Right,
            // negative moves left. Because of the else-if, a negative press wins when both flags
            // are set in the same update.
            switch(data.ActionNameId)
            {
                case ActionName.Down: 
                    if(data.NegativeButtonDown) MoveDown();
                    else if(data.ButtonDown) MoveUp();
                    break;
                case ActionName.Right:
                    if(data.NegativeButtonDown) MoveLeft();
                    else if(data.ButtonDown) MoveRight();
                    break;
                case ActionName.Interact:
                    if(data.ButtonDown) PressSelectedWidget();
                    break;
            }
        }
        #endregion
    }
}
