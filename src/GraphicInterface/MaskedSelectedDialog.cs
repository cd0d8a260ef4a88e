/*
 * Plays a music-synced presentation: Initialize starts the music, registers two Koreographer event
 * handlers, starts every koreographer and slides the two back lines in, leaving the tower and text
 * images present but disabled. An end-of-disc event switches the background and rectangle
 * koreographers to their follow-up event IDs, and each final-beat event reveals the next element,
 * tracked by finalBeatCounter. The fifth beat starts the first transition and, after a delay, the
 * second, whose completion raises OnPresentationComplete. Input is ignored throughout.
 */
using Gamelogic.Extensions;
using SonicBloom.Koreo;
using ObveRio.Creator;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.Creator.InputConfiguration;
using ObveRio.Creator.ThirdPartyExtension;
using ObveRio.LinkedMask.InputConfiguration;
using System;
using DigitalRuby.Tween;
using UnityEngine;
using UnityEngine.UI;

namespace ObveRio.LinkedMask.GraphicInterface
{
    public class MaskedSelectedDialog : JoystickBaseDialog
    {
        [Header("Audio")]
        [SerializeField] private GameMusicData gameMusicData = null;
        [SerializeField] private Transform audioPoint = null;

        [Header("Elements")]
        [SerializeField] private Image upBackLine = null;
        [SerializeField] private Transform upBackLineStartingPosition = null;
        [SerializeField] private Transform upBackLineTargetPosition = null;

        [SerializeField] private Image downBackLine = null;
        [SerializeField] private Transform downBackLineStartingPosition = null;
        [SerializeField] private Transform downBackLineTargetPosition = null;

        [SerializeField] private Image tower = null;
        [SerializeField] private SpriteAnimator arrow = null;
        [SerializeField] private Image maskedText = null;
        [SerializeField] private Image zeroText = null;
        [SerializeField] private Image twoText = null;
        [SerializeField] private Transition firstTransition = null;
        [SerializeField] private Transition secondTransition = null;

        [Header("Koreographers")]
        [SerializeField] private MoveToPositionKoreographer backgroundKoreographer = null;
        [SerializeField] private MoveToPositionKoreographer rectangleKoreographer = null;
        [SerializeField] private MoveToPositionKoreographer godMovementKoreographer = null;
        [SerializeField] private SwapTwoImageKoreographer godSwapKoreographer = null;
        [SerializeField] private MoveToPositionKoreographer backgroundLinesKoreographer = null;

        [Header("Configurations")]
        [SerializeField] [NonNegative] private float backLineInPositionTime;
        
        [SerializeField] [EventID] private string eventIDEndDJDisc = null;
        [SerializeField] [EventID] private string eventIDBackgroundAfterDJDisc = null;
        [SerializeField] [EventID] private string eventIDRectangleAfterDJDisc = null;
        [SerializeField] [EventID] private string eventIDFinalBeats = null;
        /// <summary>
        /// These are the white flash length on the first final beat, the first transition's length,
        /// the gap after it and the second transition's length; the second transition starts
        /// firstTransitionTime plus delayToSecondTransitionTime after the fifth beat.
        /// </summary>
        [SerializeField] [NonNegative] private float whiteTransitionTime;
        [SerializeField] [NonNegative] private float firstTransitionTime;
        [SerializeField] [NonNegative] private float delayToSecondTransitionTime;
        [SerializeField] [NonNegative] private float secondTransitionTime;

        /// <summary>
        /// Index of the next final beat; reset to zero in Initialize and advanced on every
        /// final-beat event.
        /// </summary>
        private int finalBeatCounter;

        #region CONSTRUCTORS
        public event Action OnPresentationComplete; 
        #endregion

        #region PUBLIC METHODS
        public void Initialize()
        {
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayMusic(gameMusicData, audioPoint);
            Koreographer.Instance.RegisterForEvents(eventIDEndDJDisc, EndDJHandler);
            Koreographer.Instance.RegisterForEvents(eventIDFinalBeats, FinalBeatsHandler);
            backgroundKoreographer.Initialize();
            rectangleKoreographer.Initialize();
            godMovementKoreographer.Initialize();
            godSwapKoreographer.Initialize();
            backgroundLinesKoreographer.Initialize();
            MoveBackLines();
            // Objects are activated but their images disabled, so each beat only has to flip
            // enabled to reveal them.
            tower.gameObject.SetActive(true);
            tower.enabled = false;
            arrow.gameObject.SetActive(false);
            maskedText.gameObject.SetActive(true);
            maskedText.enabled = false;
            zeroText.gameObject.SetActive(true);
            zeroText.enabled = false;
            twoText.gameObject.SetActive(true);
            twoText.enabled = false;
            firstTransition.gameObject.SetActive(false);
            secondTransition.gameObject.SetActive(false);
            // Reset so that a reused dialog replays the sequence from its first beat.
            finalBeatCounter = 0;
        }
        #endregion

        #region PRIVATE METHODS
        private void EndDJHandler(KoreographyEvent koreographyEvent)
        {
            // Events carrying a curve payload are skipped, so only plain events on this track
            // switch the two koreographers.
            if(koreographyEvent.HasCurvePayload()) return;
            backgroundKoreographer.UpdateEventID(eventIDBackgroundAfterDJDisc);
            rectangleKoreographer.UpdateEventID(eventIDRectangleAfterDJDisc);
        }

        private void FinalBeatsHandler(KoreographyEvent koreographyEvent)
        {
            // Beats are handled by count, not by payload: the first five events each do one step.
            // For example, the third event (counter 2) shows zeroText.
            switch(finalBeatCounter)
            {
                case 0:
                    godSwapKoreographer.SetToDifferentSprite();
                    tower.enabled = true;
                    arrow.gameObject.SetActive(true);
                    arrow.PlayOnce("Idle", null);
                    Transition flashTransition = GlobalSingleton<GameMaster>.Instance.TransitionsManager.RequestFadeFromWhiteTransition();
                    // The flash transition is requested from the transitions manager, plays for
                    // whiteTransitionTime and then closes itself.
                    flashTransition.AutoPlay(whiteTransitionTime, () => { flashTransition.Close(); });
                    break;
                case 1:
                    maskedText.enabled = true;
                    break;
                case 2:
                    zeroText.enabled = true;
                    break;
                case 3:
                    twoText.enabled = true;
                    break;
                case 4:
                    firstTransition.gameObject.SetActive(true);
                    firstTransition.AutoPlay(firstTransitionTime);
                    // With firstTransitionTime 1 and delayToSecondTransitionTime 0.5, the second
                    // transition starts 1.5 after this beat, a short pause after the first one
                    // ends.
                    TweenFactoryExtension.Delay(firstTransitionTime + delayToSecondTransitionTime, (ITween<bool> completion) => 
                    {
                        secondTransition.gameObject.SetActive(true);
                        // The event's delegate is read when this lambda runs, so handlers added
                        // before the delay ends still receive the completion.
                        secondTransition.AutoPlay(secondTransitionTime, OnPresentationComplete);
                    });
                    break;
            }
            // Incremented on every event, so beats after the fifth fall through the switch and
            // change nothing.
            finalBeatCounter++;
        }

        private void MoveBackLines()
        {   
            // Both lines move linearly from their start to their target world position over
            // backLineInPositionTime, with the position written on each tween update.
            TweenFactory.Tween(null, upBackLineStartingPosition.position, upBackLineTargetPosition.position, backLineInPositionTime, TweenScaleFunctions.Linear, progress => upBackLine.transform.position = progress.CurrentValue);
            TweenFactory.Tween(null, downBackLineStartingPosition.position, downBackLineTargetPosition.position, backLineInPositionTime, TweenScaleFunctions.Linear, progress => downBackLine.transform.position = progress.CurrentValue);
        }
        #endregion

        #region INPUT
        /// <summary>
        /// Left empty, so no input can skip or steer the presentation while this dialog has the
        /// input callback.
        /// </summary>
        protected override void InputUpdateHandler(InputData data)
        {
            
        }
        #endregion
    }
}
