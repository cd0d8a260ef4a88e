/*
 * Plays one "Splash" clip at a time, chosen by index. `Splash` is ignored while `isInDelay` is
 * true. That flag stays set while the clip plays and for `afterSplashDelay` seconds after the clip
 * hides. `TestWaterPond` reads `IsInDelay` to skip repositioning during that time.
 */
using ObveRio.Creator;
using System.Collections;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestWaterSplasher : SGMonoBehaviour
    {
        [Header("Elements")]
        [SerializeField]
        private SpriteAnimator spriteAnimator;

        [Header("Configuration")]
        [SerializeField]
        private float afterSplashDelay;

        private bool isInDelay;

        public bool IsInDelay
        {
            get
            {
                return isInDelay;
            }
        }

        public void Splash(int index)
        {
            // A call during a clip or its cooldown is dropped, not queued.
            if (isInDelay)
            {
                return;
            }
            isInDelay = true;
            spriteAnimator.VisualSpriteAnimatorImplementation.Show();
            // The index is appended to the name, so index 3 plays "Splash3".
            spriteAnimator.PlayOnce("Splash" + index, () => 
                                                      {
                                                          spriteAnimator.VisualSpriteAnimatorImplementation.Hide();
                                                          // The cooldown starts only after the clip ends, so
                                                          // the total busy time is the clip length plus
                                                          // `afterSplashDelay`.
                                                          StartCoroutine(Delay());
                                                      });
        }

        private IEnumerator Delay()
        {
            yield return new WaitForSeconds(afterSplashDelay);
            isInDelay = false;
        }
    }
}
