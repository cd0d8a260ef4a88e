/*
 * Adds clips, sounds and an on-flag to the base moving platform. Starting plays a one-shot "On"
 * clip before the movement begins, and stopping plays "Off".
 */
namespace ObveRio.LinkedMask.Test
{
    using ObveRio.Creator;
    using UnityEngine;

    public class TestMovingPlatformSetup : MovingPlatform
    {
        [SerializeField]
        private SpriteAnimator animator;

        public bool IsOn { get; private set; }

        public event System.Action OnActivate;

        public override void ResetState()
        {
            base.ResetState();

            // After a reset, platforms set to start on their own count as on and loop "Moving";
            // the others show "Off".
            IsOn = autoStart;

            if (IsOn)
            {
                animator.Play("Moving");
            }
            else
            {
                animator.Play("Off");
            }
        }

        /// <summary>
        /// ActivateMovingPlatform
        /// </summary>
        public void ActivateMovingPlatform()
        {
            StartMovingPlatform();
        }

        protected override void StartMovingPlatform()
        {
            // A platform already at its last target does not restart, play a sound or raise
            // OnActivate.
            if (IsAtLastTargetPosition)
            {
                return;
            }

            GameMaster.Instance.AudioManager.PlayPlatformTurnOnSound(transform);

            animator.PlayOnce("On", () =>
            {
                // Checked when the clip ends, not at the start: if the platform returns on detach
                // and nothing is attached by then, it stays off.
                if (returnOnDetach && objectsAttached == 0)
                {
                    return;
                }

                IsOn = true;
                base.StartMovingPlatform();
                animator.Play("Moving");
            });

            // Raised at once, before the "On" clip ends and even if the movement then does not
            // begin.
            if (OnActivate != null)
            {
                OnActivate();
            }
        }

        protected override void StopMovingPlatform()
        {
            animator.PlayOnce("Off");
            GameMaster.Instance.AudioManager.PlayPlatformTurnOffSound(transform);
            base.StopMovingPlatform();
        }
    }
}
