/*
 * Plays the configured clip once on the sprite animator for each Koreographer event with the
 * configured ID. It registers in Start, and OnDestroy drops all of this object's registrations.
 */
using SonicBloom.Koreo;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestLogoMaskSoundEffect : SGMonoBehaviour
    {
        [SerializeField, EventID] private string eventID;
        [SerializeField] private SpriteAnimator spriteAnimator;
        [SerializeField] private string animationClipName;

        private void Start()
        {
            Koreographer.Instance.RegisterForEvents(eventID, StartAnimationHandler);
        }

        private void StartAnimationHandler(KoreographyEvent koreographyEvent)
        {
            spriteAnimator.PlayOnce(animationClipName);
        }

        private void OnDestroy()
        {
            // With no instance there is nothing to unregister from.
            if (Koreographer.Instance == null)
            {
                return;
            }

            Koreographer.Instance.UnregisterForAllEvents(this);
        }
    }
}
