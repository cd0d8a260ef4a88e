using ObveRio.Creator;
using UnityEngine;
using UnityEngine.Events;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// A button that lights a wick: stepping on it burns the wick once ("Burn"), and when the fire reaches its end
    /// the onWickBurnt event fires (wired in the scene). A checkpoint reset puts the button and the wick back.
    /// </summary>
    public class TestButtonWick : SGMonoBehaviour, IResettable
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [Header("Elements")]
        [SerializeField]
        private SpriteAnimator buttonAnimator;
        [SerializeField]
        private InteractiveJumpableTrigger buttonTrigger;
        [SerializeField]
        private SpriteAnimator wickAnimator;
        [SerializeField]
        private Transform audioPoint;

        [Header("Events")]
        [SerializeField]
        private UnityEvent onWickBurnt = new UnityEvent();

        private bool isPressed;

        //**************************************************
        // METHODS
        //**************************************************

        public void Initialize()
        {
            // Each call adds the handler again, so Initialize must run only once per button.
            buttonTrigger.OnJumpFromTop += ButtonPressHandler;
            ResetState();
        }

        /// <summary>
        /// Nothing to save: a reset always returns the button to unpressed and the wick to unburnt.
        /// </summary>
        public void SaveState()
        {
        }

        public void ResetState()
        {
            isPressed = false;
            buttonAnimator.Play("On");
            // Holding frame 0 of Burn shows the unlit wick without playing the animation.
            wickAnimator.ShowFrameFromStart("Burn", 0);
        }

        public void ActivateState()
        {
        }

        private bool ButtonPressHandler(IHittable character, bool isHittingOthers, bool isSpinning)
        {
            // A hit while hitting others is refused. So is any press after the first one, until
            // ResetState clears isPressed. Both return false.
            if (isHittingOthers || isPressed)
            {
                return false;
            }

            isPressed = true;

            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayButtonUseSound(audioPoint);
            buttonAnimator.PlayOnce("Off");
            wickAnimator.PlayOnce("Burn", onWickBurnt.Invoke);

            return true;
        }
    }
}
