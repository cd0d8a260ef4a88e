/*
 * Drives a save indicator through the SpriteAnimator on the same object: Show plays the "Show"
 * clip once, then Idle plays "Idle" with Hide as its callback, and Hide only starts the "Hide"
 * clip once QueueHide has been called and the minimum show time has passed on the unscaled clock.
 * Initialize must run first, since it fetches the animator and hides the sprite.
 */
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.GraphicInterface
{
    public class SaveDataIconWidget : SGMonoBehaviour
    {
        [SerializeField]
        [NonNegative]
        private float minimumShowTimeInSeconds;

        private SpriteAnimator spriteAnimator;

        private float showStartTime;
        private bool queueForHiding;

        public bool IsShowing => spriteAnimator.VisualSpriteAnimatorImplementation.IsShowingSprite;

        public void Initialize()
        {
            spriteAnimator = GetComponent<SpriteAnimator>();

            showStartTime = 0;
            queueForHiding = false;

            spriteAnimator.PlayInPause = true;

            spriteAnimator.VisualSpriteAnimatorImplementation.Hide();
        }

        public void Show()
        {
            queueForHiding = false;

            showStartTime = Time.unscaledTime;

            spriteAnimator.VisualSpriteAnimatorImplementation.Show();
            spriteAnimator.PlayOnce("Show", Idle, true, 1f);
        }

        private void Idle()
        {
            spriteAnimator.Play("Idle", Hide, true, 1f);
        }

        private void Hide()
        {
            if (queueForHiding == false)
            {
                return;
            }

            // Example: shown at 10.0 s with a 2 s minimum, a callback at 11.5 s returns here and
            // the icon stays up.
            if (showStartTime + minimumShowTimeInSeconds > Time.unscaledTime)
            {
                return;
            }

            queueForHiding = false;

            spriteAnimator.PlayOnce("Hide", spriteAnimator.VisualSpriteAnimatorImplementation.Hide, true, 1f);
        }

        public void QueueHide()
        {
            queueForHiding = true;
        }
    }
}
