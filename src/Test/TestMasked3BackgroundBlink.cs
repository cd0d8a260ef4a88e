/*
 * Makes a background sprite flash at random moments in an endless cycle. Initialize hides it and
 * schedules a shine after a random delay between minTime and maxTime. Shine shows it and plays a
 * random clip from Shine1 to ShineN, and the end of that clip hides the sprite and schedules the
 * next shine.
 */
using ObveRio.Creator;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace ObveRio.LinkedMask.Test
{
    public class TestMasked3BackgroundBlink : SGMonoBehaviour
    {
        [SerializeField] private SpriteAnimator animator;
        [SerializeField] private int shineNumber;
        [SerializeField] private float maxTime;
        [SerializeField] private float minTime;

        public void Initialize()
        {
            Hide();
            SetTime();
        }
        
        private void SetTime()
        {
            float time = SGRandom.Range(minTime, maxTime);
            Invoke(Shine, time);
        }
        
        private void Shine()
        {
            Show();
            // E.g. shineNumber 3 yields Shine1, Shine2 or Shine3.
            int randomizedShine = SGRandom.RangeIntInclusive(1, shineNumber);
            animator.PlayOnce("Shine" + randomizedShine, () =>
            {
                SetTime();
                Hide();
            });
        }

        private void Hide()
        {
            animator.VisualSpriteAnimatorImplementation.Hide();
        }

        private void Show()
        {
            animator.VisualSpriteAnimatorImplementation.Show();
        }

    }
}
