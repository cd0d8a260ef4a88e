/*
 * Turns this object's 2D trigger callbacks into plain events that fire only for colliders passing
 * a filter: the layer mask when enabled, otherwise the tag. The last entering and staying
 * colliders are kept for listeners to read. MovingPlatform subscribes to enter and exit through
 * its visionField.
 */
using System;
using Gamelogic.Extensions;
using ObveRio.Creator.Extensions;
using UnityEngine;

namespace ObveRio.Creator
{
    public class OnTrigger2DAction : SGMonoBehaviour
    {
        [SerializeField] private Tag objectTag;
        [SerializeField] private OptionalLayerMask layerMask;

        private Collider2D collider2D;
        public Collider2D Collider2D
        {
            get
            {
                // Looked up once on first access and cached.
                if (collider2D == null)
                {
                    collider2D = GetComponent<Collider2D>();
                }

                return collider2D;
            }
        }

        public Collider2D ObjectCollider { get; private set; }
        public Collider2D OnStayObjectCollider { get; private set; }

        public event Action OnTriggerEnter;
        public event Action OnTriggerExit;
        public event Action OnTriggerStay;

        #region Excecution Methods

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Set before filtering, so it can hold a collider that raised no event. Any exit
            // clears it, even if another collider is still inside.
            ObjectCollider = collision;
            CheckTrigger(OnTriggerEnter, collision);
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            ObjectCollider = null;
            CheckTrigger(OnTriggerExit, collision);
        }

        private void OnTriggerStay2D(Collider2D collision)
        {
            OnStayObjectCollider = collision;
            CheckTrigger(OnTriggerStay, collision);
        }

        #endregion

        #region Helper Methods

        public void ResetTrigger()
        {
            // Stay subscribers are kept.
            OnTriggerEnter = null;
            OnTriggerExit = null;
        }

        void CheckTrigger(Action triggerAction, Collider2D collision)
        {
            // Skips filtering when nobody listens.
            if (triggerAction == null) { return; }

            if (layerMask.UseValue)
            {
                // Shift binds tighter than &, so a collider on layer 8 tests bit 256 of the mask.
                if ((1 << collision.transform.gameObject.layer & layerMask.Value) == 0)
                {
                    return;
                }
            }
            else if (!collision.CompareTag(objectTag.Value))
            {
                // With the mask enabled the tag is never checked.
                return;
            }

            triggerAction();
        }

        #endregion
    }

    /// <summary>
    /// A concrete serializable type for the generic Optional, as used by MovingPlatform's
    /// visionField.
    /// </summary>
    [Serializable]
    public class OptionalOnTrigger2DAction : Optional<OnTrigger2DAction>
    {
    }
}
