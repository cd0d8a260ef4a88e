/*
 * Initialize sets the image to the first sprite and subscribes SwapHandler to Koreographer events
 * of the event id, so each event then flips the image between the first and second sprite.
 * SetToDifferentSprite and OnDestroy unsubscribe first. The isRegistered flag shared by these
 * methods lets Initialize run again without a second subscription, and it stops an unsubscribe
 * before any Initialize.
 */
using SonicBloom.Koreo;
using UnityEngine;
using UnityEngine.UI;

namespace ObveRio.Creator.ThirdPartyExtension
{
    // Swaps an Image between two sprites on every Koreographer event of its event id, until it is set to a
    // different, final sprite.
    public class SwapTwoImageKoreographer : SGMonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [Header("Koreographer")]
        [SerializeField]
        [EventID]
        private string eventID = null;

        [Header("Elements")]
        [SerializeField]
        private Image image = null;
        [SerializeField]
        private Sprite firstSprite = null;
        [SerializeField]
        private Sprite secondSprite = null;
        [SerializeField]
        private Sprite differentSprite = null;

        private bool isRegistered;

        //**************************************************
        // METHODS
        //**************************************************

        public void Initialize()
        {
            // Dropping any earlier subscription first means a repeated Initialize leaves one
            // handler, so each event still flips the sprite once.
            UnregisterEvent();
            image.sprite = firstSprite;
            Koreographer.Instance.RegisterForEvents(eventID, SwapHandler);
            isRegistered = true;
        }

        public void SetToDifferentSprite()
        {
            UnregisterEvent();
            image.sprite = differentSprite;
        }

        private void SwapHandler(KoreographyEvent koreographyEvent)
        {
            // If the image shows neither sprite, the next event sets firstSprite.
            image.sprite = image.sprite == firstSprite ? secondSprite : firstSprite;
        }

        private void UnregisterEvent()
        {
            if (!isRegistered || Koreographer.Instance == null)
            {
                return;
            }

            Koreographer.Instance.UnregisterForEvents(eventID, SwapHandler);
            isRegistered = false;
        }

        private void OnDestroy()
        {
            UnregisterEvent();
        }
    }
}
