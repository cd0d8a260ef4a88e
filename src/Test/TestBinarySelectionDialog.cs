/*
 * A two-option dialog driven by joystick input. Initialize fills in the texts, hides the options
 * and body, and plays the background open clip, turning the widgets back on only when that clip
 * ends. Selecting an option plays a sound and shows its highlight. Pressing one flickers that
 * highlight for a set time, disables the widgets and plays the background clip again, then raises
 * the matching event and closes the dialog. Timing uses unscaled time and realtime waits, so a
 * paused time scale does not stall the flicker.
 */
using System;
using System.Collections;
using Rewired;
using ObveRio.Creator;
using ObveRio.Creator.InputConfiguration;
using ObveRio.Creator.GraphicInterface;
using ObveRio.LinkedMask.GraphicInterface;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ObveRio.LinkedMask.Test
{
    public class TestBinarySelectionDialog : JoystickBaseDialog
    {
        #region Elements

        [Header("Elements")]
        [SerializeField]
        private SpriteAnimator backgroundAnimator;
        [SerializeField]
        private TextMeshProUGUI bodyTextWidget;

        [SerializeField]
        private SimpleNavigationWidget optionAWidget;
        [SerializeField]
        private Image optionAHighlight;
        [SerializeField]
        private TextMeshProUGUI optionATextWidget;
        
        [SerializeField]
        private SimpleNavigationWidget optionBWidget;
        [SerializeField]
        private Image optionBHighlight;
        [SerializeField]
        private TextMeshProUGUI optionBTextWidget;
        
        [Header("Configuration")]
        [SerializeField]
        private float selectionTime;
        /// <summary>
        /// Seconds between highlight toggles during the press flicker; selectionTime is the total
        /// length of the flicker.
        /// </summary>
        [SerializeField]
        private float frequencyTime;
        
        #endregion

        #region Public Events

        /// <summary>
        /// Raised when option A's close animation finishes, just before the dialog closes.
        /// </summary>
        public event Action OnOptionA;
        /// <summary>
        /// Raised when option B's close animation finishes, just before the dialog closes.
        /// </summary>
        public event Action OnOptionB;

        #endregion

        #region Public Methods

        public void Initialize(string text, string optionAText, string optionBText)
        {
            bodyTextWidget.text = text;
            optionATextWidget.text = optionAText;
            optionBTextWidget.text = optionBText;
            
            // The options and body stay hidden until the open clip ends, when EnableWidgets runs
            // as its completion callback.
            DisableWidgets();

            // Lets the background animate while the game is paused; the flag stays set for the
            // closing clip as well.
            backgroundAnimator.PlayInPause = true;
            backgroundAnimator.PlayOnce("OpenClose", EnableWidgets);

            optionAWidget.OnSelect += SelectOptionA;
            optionAWidget.OnDeselect += DeselectOptionA;
            optionAWidget.OnPressed.AddListener(PressOptionA);
            
            optionBWidget.OnSelect += SelectOptionB;
            optionBWidget.OnDeselect += DeselectOptionB;
            optionBWidget.OnPressed.AddListener(PressOptionB);

            // Option B starts with its highlight shown and option A without.
            optionAHighlight.enabled = false;
            optionBHighlight.enabled = true;
        }
        
        #endregion

        #region Private Methods

        #region Widgets Enable/Disable

        private void EnableWidgets()
        {
            optionAWidget.gameObject.SetActive(true);
            optionBWidget.gameObject.SetActive(true);
            bodyTextWidget.enabled = true;
        }

        private void DisableWidgets()
        {
            optionAWidget.gameObject.SetActive(false);
            optionBWidget.gameObject.SetActive(false);
            bodyTextWidget.enabled = false;
        }
        
        #endregion

        #region Option Select / Deselect

        private void SelectOptionA()
        {
            GameMaster.Instance.AudioManager.PlayOptionSelectedSound(optionAWidget.AudioPoint);
            optionAHighlight.enabled = true;
        }
        
        private void SelectOptionB()
        {
            GameMaster.Instance.AudioManager.PlayOptionSelectedSound(optionBWidget.AudioPoint);
            optionBHighlight.enabled = true;
        }

        private void DeselectOptionA()
        {
            optionAHighlight.enabled = false;
        }
        
        private void DeselectOptionB()
        {
            optionBHighlight.enabled = false;
        }

        #endregion

        #region Options Pressed / Highlight Flicker

        private void PressOptionA()
        {
            GameMaster.Instance.AudioManager.PlayOptionPressedSound(optionAWidget.AudioPoint);
            StartCoroutine(HighlightFlicker(optionAHighlight, OnOptionA));
        }
        
        private void PressOptionB()
        {
            GameMaster.Instance.AudioManager.PlayOptionPressedSound(optionBWidget.AudioPoint);
            StartCoroutine(HighlightFlicker(optionBHighlight, OnOptionB));
        }

        /// <summary>
        /// Toggles the highlight every frequencyTime seconds until selectionTime has passed.
        /// Example: with selectionTime 0.5 and frequencyTime 0.1, the loop toggles at about 0, 0.1,
        /// 0.2, 0.3 and 0.4 seconds, and it may toggle once more near 0.5 because the check uses
        /// &gt;=.
        /// </summary>
        private IEnumerator HighlightFlicker(Image highlightImage, Action onComplete)
        {
            DeselectCurrentWidget();

            float selectionTimer = selectionTime + Time.unscaledTime;

            while(selectionTimer >= Time.unscaledTime)
            {
                highlightImage.enabled = !highlightImage.enabled;

                yield return new WaitForSecondsRealtime(frequencyTime);
            }

            // The highlight ends off, whatever the number of toggles was.
            highlightImage.enabled = false;
            
            DisableWidgets();
            // Only when the background clip ends is the event raised and the dialog closed.
            backgroundAnimator.PlayOnce("OpenClose", () => CloseDialog(onComplete), false, 1f);
        }
        
        private void CloseDialog(Action onComplete)
        {
            // The listener runs before Close is called.
            onComplete?.Invoke();
            Close();
        }
        
        #endregion

        /// <summary>
        /// Action id 3 presses the selected widget on button down. Action id 0 moves left on its
        /// negative button and right on its positive button. All other ids are ignored.
        /// </summary>
        protected override void InputUpdateHandler(InputData data)
        {
            switch(data.ActionNameId)
            {
                case 3:
                    if(data.ButtonDown)
                    {
                        PressSelectedWidget();
                    }
                    break;
                
                case 0:
                    // The negative button is checked first, so if both report down in the same
                    // frame only MoveLeft runs.
                    if(data.NegativeButtonDown)
                    {
                        MoveLeft();
                    }
                    else if(data.ButtonDown)
                    {
                        MoveRight();
                    }
                    break;
            }
        }
        
        #endregion
    }
}
