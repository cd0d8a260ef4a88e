/*
 * Initialize may be called more than once. It first removes any earlier registration, so the
 * handler stays registered a single time for the inspector event id. OnDestroy removes that
 * registration.
 */
using SonicBloom.Koreo;
using UnityEngine;

namespace ObveRio.Creator.ThirdPartyExtension
{
    // Plays a SpriteAnimator clip once on every Koreographer event of its event id.
    public class PlayAnimationOnceKoreographer : SGMonoBehaviour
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
        /// A flag is enough here because the event id comes only from the inspector field.
        /// </summary>
        private bool isRegistered;

        //**************************************************
        // METHODS
        //**************************************************

        public void Initialize()
        {
            UnregisterEvent();
            // UnregisterEvent later removes the registration through the same eventID field, so
            // both calls use one id.
            Koreographer.Instance.RegisterForEvents(eventID, PlayAnimationHandler);
            isRegistered = true;
        }

        private void PlayAnimationHandler(KoreographyEvent koreographyEvent)
        {
            spriteAnimator.PlayOnce(animationClipName);
        }

        private void UnregisterEvent()
        {
            // Nothing is removed before the first Initialize, or when the Koreographer instance no
            // longer exists.
            if (!isRegistered || Koreographer.Instance == null)
            {
                return;
            }

            Koreographer.Instance.UnregisterForEvents(eventID, PlayAnimationHandler);
            isRegistered = false;
        }

        private void OnDestroy()
        {
            UnregisterEvent();
        }
    }
}
