/*
 * Initialize puts the clip back on its first frame, then registers the handler after removing any
 * earlier registration. Each event then advances the frame by one and wraps to the start, so the
 * clip loops for as long as events keep coming. OnDestroy unregisters.
 */
using SonicBloom.Koreo;
using UnityEngine;

namespace ObveRio.Creator.ThirdPartyExtension
{
    // Plays a SpriteAnimator clip to the music: every Koreographer event of its event id shows the clip's next frame.
    public class PlayAnimationToMusicKoreographer : SGMonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [Header("Koreographer")]
        [SerializeField]
        [EventID]
        private string eventID = null;

        [Header("Animation")]
        [SerializeField]
        private SpriteAnimator spriteAnimator = null;
        [SerializeField]
        private string animationClipName = null;

        /// <summary>
        /// Index of the frame on show, from 0 to the clip's frame count minus one.
        /// </summary>
        private int frameIndex;
        private bool isRegistered;

        //**************************************************
        // METHODS
        //**************************************************

        public void Initialize()
        {
            UnregisterEvent();
            frameIndex = 0;
            // Frame 0 is shown before registering, so the first event moves to frame 1.
            spriteAnimator.ShowFrameFromStart(animationClipName, frameIndex);
            Koreographer.Instance.RegisterForEvents(eventID, NextFrameHandler);
            isRegistered = true;
        }

        private void NextFrameHandler(KoreographyEvent koreographyEvent)
        {
            // The frame count is looked up on every event rather than cached.
            int totalFrames = spriteAnimator.SpriteAnimationCollection.GetAnimationClip(animationClipName).TotalSprites;
            // Wraps with modulo: with 4 frames the index runs 0, 1, 2, 3, 0. A clip with zero
            // frames makes the modulo throw DivideByZeroException.
            frameIndex = (frameIndex + 1) % totalFrames;
            spriteAnimator.ShowFrameFromStart(animationClipName, frameIndex);
        }

        private void UnregisterEvent()
        {
            if (!isRegistered || Koreographer.Instance == null)
            {
                return;
            }

            Koreographer.Instance.UnregisterForEvents(eventID, NextFrameHandler);
            isRegistered = false;
        }

        private void OnDestroy()
        {
            UnregisterEvent();
        }
    }
}
