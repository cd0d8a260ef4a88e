/*
 * Runs a timed barrier that removes itself. Initialize sets an absolute deactivation time from
 * Time.time. Update blinks the sprite during the last startFlickerTimeBeforeDestroy seconds and
 * destroys the object at that time. Destroy(float) starts a hit blink and schedules an earlier
 * removal. Both paths share isBeingDestroyed and flickerTimer, so whichever starts first sets the
 * blink interval.
 */
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test {
    public class TestElectricSwordBarrier : SGMonoBehaviour {
        [SerializeField] private SpriteAnimator animator;

        [SerializeField] private float onHitFlickerTime;
        [SerializeField] private float onTimedOutFlickerTime;
        [SerializeField] private float startFlickerTimeBeforeDestroy;

        private bool isBeingDestroyed;
        private bool isTimedOut;

        private float flickerTimer;
        private float timeToDeactivate;
        private float timeToFlicker;

        private void Update() {
            if(timeToDeactivate <= Time.time) {
                Destroy(gameObject);
                return;
            }

            // A zero flickerTimer means no blink has started yet. A hit through Destroy(float)
            // makes it nonzero, so the timed-out interval never replaces the hit interval.
            if(timeToFlicker <= Time.time && flickerTimer == 0) {
                isBeingDestroyed = true;
                isTimedOut = true;
                flickerTimer = Time.time + onTimedOutFlickerTime;
            }

            if(!isBeingDestroyed)
                return;

            if(Time.time < flickerTimer)
                return;

            // Each time the interval runs out, the next interval is scheduled and the sprite's
            // visibility is toggled.
            flickerTimer = Time.time + (isTimedOut ? onTimedOutFlickerTime : onHitFlickerTime);

            if(animator.VisualSpriteAnimatorImplementation.IsShowingSprite)
                animator.VisualSpriteAnimatorImplementation.Hide();
            else
                animator.VisualSpriteAnimatorImplementation.Show();
        }

        public void Initialize(float timeToDeactivate) {
            this.timeToDeactivate = timeToDeactivate;
            // Example: a deactivation time of 10 with startFlickerTimeBeforeDestroy 2 starts
            // blinking at 8.
            timeToFlicker         = timeToDeactivate - startFlickerTimeBeforeDestroy;

            animator.Play("Barrier");
            flickerTimer = 0;
        }

        public void Destroy(float destroyTime) {
            if(isBeingDestroyed)
                return;

            flickerTimer     = Time.time + onHitFlickerTime;
            isBeingDestroyed = true;

            Destroy(gameObject, destroyTime);
        }
    }
}
