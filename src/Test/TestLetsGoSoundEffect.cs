/*
 * Toggles a sprite renderer's visibility on each Koreographer event with the configured ID. It
 * registers in Start and drops all of this object's registrations on destroy.
 */
using SonicBloom.Koreo;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestLetsGoSoundEffect : SGMonoBehaviour
    {
        [SerializeField, EventID] private string eventID;
        [SerializeField] private SpriteRenderer spriteRenderer;

        private void Start()
        {
            Koreographer.Instance.RegisterForEvents(eventID, StartAnimationHandler);
        }

        private void StartAnimationHandler(KoreographyEvent koreographyEvent)
        {
            spriteRenderer.enabled = !spriteRenderer.enabled;
        }

        private void OnDestroy()
        {
            // Skipped when no Koreographer instance exists any more.
            if (Koreographer.Instance == null)
            {
                return;
            }

            Koreographer.Instance.UnregisterForAllEvents(this);
        }
    }
}
