/*
 * A floor button that starts linked test platforms when jumped on from above and releases once
 * none of them is on. isPressed selects the clip, whether a sound plays and which of two collider
 * objects is active. Each state change calls PlaySound, Animate and ChangeColliders in that order.
 * Platforms report back: starting one without the button presses it, and each movement end tries
 * to release it.
 */
namespace ObveRio.LinkedMask.Test
{
    using System.Collections.Generic;
    using System.Linq;
    using ObveRio.Creator;
    using UnityEngine;

    public class TestMovingPlatformActivationButton : SGMonoBehaviour, IResettable
    {
        [Header("Elements")]

        [SerializeField]
        private SpriteAnimator buttonAnimator;

        [SerializeField]
        private InteractiveJumpableTrigger buttonColliderOn;

        [SerializeField]
        private GameObject buttonColliderOff;

        [SerializeField]
        List<TestMovingPlatformSetup> linkedPlatform;

        [Header("AudioPoints")]

        [SerializeField]
        private Transform doorButtonAudioPoint;

        /// <summary>
        /// True while the button is down; only the off-collider object is active then.
        /// </summary>
        private bool isPressed;

        private void Start()
        {
            SubscribeToEvents();
            buttonColliderOn.OnJumpFromTop += ButtonPress;
            isPressed = false;
            buttonColliderOff.SetActive(false);
        }

        /// <summary>
        /// SubscribeToEvents
        /// </summary>
        private void SubscribeToEvents()
        {
            foreach (TestMovingPlatformSetup platform in linkedPlatform)
            {
                platform.OnActivate += ButtonDeactivation;
                platform.AddMovementEndListener(ButtonReset);
            }
        }

        private bool ButtonPress(IHittable character, bool isHittingOthers, bool isSpinning)
        {
            // The handler returns true only for an accepted press. Presses made while hitting
            // others, or while already pressed, are refused.
            if (isHittingOthers)
            {
                return false;
            }

            if (isPressed)
            {
                return false;
            }

            isPressed = true;
            PlaySound();
            Animate();
            ChangeColliders();

            // Each started platform raises OnActivate, but ButtonDeactivation returns at once
            // because isPressed is already true.
            foreach (TestMovingPlatformSetup platform in linkedPlatform)
            {
                platform.ActivateMovingPlatform();
            }

            return true;
        }

        private void ButtonReset()
        {
            if (!isPressed)
            {
                return;
            }

            // Example: with two platforms, the first to finish leaves the button down while the
            // other still reports IsOn.
            if (linkedPlatform.Any(platform => platform.IsOn))
            {
                return;
            }

            isPressed = false;
            PlaySound();
            Animate();
            ChangeColliders();
        }

        /// <summary>
        /// Handles a platform started some other way: marking the button pressed keeps ButtonPress
        /// from starting the platforms again.
        /// </summary>
        private void ButtonDeactivation()
        {
            if (isPressed)
            {
                return;
            }

            isPressed = true;
            PlaySound();
            Animate();
            ChangeColliders();
        }

        /// <summary>
        /// Animate
        /// </summary>
        private void Animate()
        {
            // When pressed, this plays "Off"; when released, it plays "On".
            buttonAnimator.PlayOnce(isPressed ? "Off" : "On");
        }

        private void PlaySound()
        {
            // Only a press makes a sound; a release through ButtonReset is silent.
            if (!isPressed)
            {
                return;
            }

            GameMaster.Instance.AudioManager.PlayButtonUseSound(doorButtonAudioPoint);
        }

        /// <summary>
        /// ChangeColliders
        /// </summary>
        private void ChangeColliders()
        {
            if (isPressed)
            {
                buttonColliderOn.gameObject.SetActive(false);
                buttonColliderOff.SetActive(true);
            }
            else
            {
                buttonColliderOn.gameObject.SetActive(true);
                buttonColliderOff.SetActive(false);
            }
        }

        public void SaveState()
        {
        }

        /// <summary>
        /// Restores the released look and colliders directly, without a sound.
        /// </summary>
        public void ResetState()
        {
            isPressed = false;
            buttonColliderOff.SetActive(false);
            buttonColliderOn.gameObject.SetActive(true);
            Animate();
        }

        public void ActivateState()
        {
        }
    }
}
