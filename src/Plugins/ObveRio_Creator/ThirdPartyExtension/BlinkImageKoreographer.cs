/*
 * Initialize registers the handler for the inspector event id. UpdateEventID can switch it to
 * another id, and ResetEventID goes back to the inspector one. Each switch removes the previous
 * registration first, so the handler is not left on the old id. IsSynced starts false, so nothing
 * blinks until the owner sets it, and OnDestroy unregisters.
 */
using SonicBloom.Koreo;
using UnityEngine;
using UnityEngine.UI;

namespace ObveRio.Creator.ThirdPartyExtension
{
    // Toggles an Image on and off on every Koreographer event of its current event id, while synced.
    public class BlinkImageKoreographer : SGMonoBehaviour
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

        /// <summary>
        /// Null whenever nothing is registered; UnregisterEvent uses it to know what to remove.
        /// </summary>
        private string currentEventID;

        //**************************************************
        // PROPERTIES
        //**************************************************

        public Image Image
        {
            get { return image; }
        }

        public bool IsSynced { get; set; }

        //**************************************************
        // METHODS
        //**************************************************

        public void Initialize()
        {
            UpdateEventID(eventID);
        }

        public void UpdateEventID(string newEventID)
        {
            UnregisterEvent();
            currentEventID = newEventID;
            Koreographer.Instance.RegisterForEvents(currentEventID, BlinkHandler);
        }

        public void ResetEventID()
        {
            UpdateEventID(eventID);
        }

        private void BlinkHandler(KoreographyEvent koreographyEvent)
        {
            // Events that arrive while not synced are skipped and leave the image as it is.
            if (!IsSynced)
            {
                return;
            }

            // Toggling rather than setting means the image ends up on or off by the parity of the
            // events counted while synced.
            image.enabled = !image.enabled;
        }

        private void UnregisterEvent()
        {
            // The check for a missing Koreographer instance lets OnDestroy run after the
            // Koreographer itself is gone.
            if (currentEventID == null || Koreographer.Instance == null)
            {
                return;
            }

            Koreographer.Instance.UnregisterForEvents(currentEventID, BlinkHandler);
            currentEventID = null;
        }

        private void OnDestroy()
        {
            UnregisterEvent();
        }
    }
}
