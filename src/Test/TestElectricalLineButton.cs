/*
 * Implements a floor button that a character presses by landing on it, which activates every
 * linked electrical line. It stays pressed until the button trigger reports an exit. It also
 * listens to each linked line's OnActivate, so a line activated from another source shows this
 * button as pressed as well.
 */
using System.Collections.Generic;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestElectricalLineButton : SGMonoBehaviour
    {
        [Header("Elements")]
        [SerializeField]
        private EffectsAnimationCollectionData effectAnimationCollection;

        [SerializeField]
        private SpriteAnimator buttonAnimator;

        [SerializeField]
        private InteractiveJumpableTrigger interactiveJumpableTrigger;

        [SerializeField]
        private OnTrigger2DAction buttonTrigger;

        [SerializeField]
        private PixelPerfectBoxCollider2D boxCollider2D;

        [SerializeField]
        private List<TestElectricalLine> linkedElectricalLines;

        [Header("AudioPoints")]
        [SerializeField]
        private Transform doorButtonAudioPoint;

        private bool isPressed;

        private void Start()
        {
            SubscribeToEvents();

            interactiveJumpableTrigger.OnJumpFromTop += ButtonPress;
            buttonTrigger.OnTriggerExit += ButtonReset;

            // Hands the collider's SetSizeAndOffset to the animator together with the effects
            // data, so the animation can resize the collider.
            buttonAnimator.SetEffectsData(effectAnimationCollection, boxCollider2D.SetSizeAndOffset);

            isPressed = false;
        }

        private void SubscribeToEvents()
        {
            foreach (var electricalLine in linkedElectricalLines)
            {
                electricalLine.OnActivate += ButtonDeactivation;
            }
        }

        private bool ButtonPress(IHittable character, bool isHittingOthers, bool isSpinning)
        {
            // Presses made while the character is hitting others are ignored.
            if (isHittingOthers)
            {
                return false;
            }

            if (isPressed)
            {
                return false;
            }

            // Marked pressed before the lines activate, because each Activate raises OnActivate
            // back into ButtonDeactivation, which then returns without replaying the sound.
            isPressed = true;

            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayButtonUseSound(doorButtonAudioPoint);
            buttonAnimator.PlayOnce("Off");

            foreach (var electricalLine in linkedElectricalLines)
            {
                electricalLine.Activate();
            }

            return true;
        }

        private void ButtonReset()
        {
            if (!isPressed)
            {
                return;
            }

            isPressed = false;

            buttonAnimator.PlayOnce("On");
        }

        /// <summary>
        /// Shows this button as pressed when a linked line is activated from elsewhere; after a
        /// press on this button the flag is already set, so it does nothing.
        /// </summary>
        private void ButtonDeactivation()
        {
            if (isPressed)
            {
                return;
            }

            isPressed = true;

            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayButtonUseSound(doorButtonAudioPoint);
            buttonAnimator.PlayOnce("Off");
        }
    }
}
