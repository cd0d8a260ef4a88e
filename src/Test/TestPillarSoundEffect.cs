/*
 * Shows a pillar sprite frame by frame from Koreographer events. Each event sets a playback
 * counter to 1, and every frame the counter picks a frame of the clip and then falls toward 0 at
 * fallbackSpeed per second.
 */
using SonicBloom.Koreo;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestPillarSoundEffect : SGMonoBehaviour
    {
        [SerializeField, EventID] private string eventID;
        [SerializeField] private SpriteAnimator spriteAnimator;
        [SerializeField] private string animationClipName;
        [SerializeField] private float fallbackSpeed = 0.1f;

        private float animationPlaybackCounter;

        private void Start()
        {
            Koreographer.Instance.RegisterForEvents(eventID, StartAnimationHandler);
            animationPlaybackCounter = 0;
        }

        private void StartAnimationHandler(KoreographyEvent koreographyEvent)
        {
            animationPlaybackCounter = 1.0f;
        }

        private void Update()
        {
            SpriteAnimationData spriteAnimationData = spriteAnimator.SpriteAnimationCollection.GetAnimationClip(animationClipName);
            // Lerp clamps the counter to 0..1. With 10 sprites, 1 gives frame 9, 0.5 gives 4.5 cut
            // to 4, and 0 gives frame 0. At fallbackSpeed 0.1 the fall from 1 to 0 takes 10
            // seconds.
            int spriteIndex = (int)Mathf.Lerp(0, spriteAnimationData.TotalSprites - 1, animationPlaybackCounter);

            animationPlaybackCounter -= fallbackSpeed * Time.deltaTime;
            animationPlaybackCounter = Mathf.Max(animationPlaybackCounter, 0.0f);

            spriteAnimator.ShowFrameFromStart(animationClipName, spriteIndex);
        }

        private void OnDestroy()
        {
            if (Koreographer.Instance == null)
            {
                return;
            }

            Koreographer.Instance.UnregisterForAllEvents(this);
        }
    }
}
