/*
 * Raises OnCollision when a physics collision begins with an object that passes a filter: the
 * layer mask when it is enabled, otherwise the tag. The other collider is stored in ObjectCollider
 * before filtering, so listeners can read it. Nothing shown here raises OnTriggerExit, and
 * ResetTrigger drops all subscribers from both events.
 */
using System;
using UnityEngine;
using ObveRio.Creator;

#pragma warning disable RCS1036 // Remove unnecessary blank line

namespace ObveRio.LinkedMask.Test
{
    public class TestOnCollision2DAction : SGMonoBehaviour
    {
        #region Fields

        #region SerializedFields

        [SerializeField] private Tag objectTag;
        [SerializeField] private OptionalLayerMask layerMask;

        #endregion SerializedFields

        private Collider2D collider2d;

        #endregion Fields

        #region Events

        public event Action OnCollision;
        public event Action OnTriggerExit;

        #endregion Events

        #region Properties

        /// <summary>
        /// The Collider2D on this object is looked up on first access and cached.
        /// </summary>
        public Collider2D Collider2D
        {
            get
            {
                if (collider2d == null)
                {
                    collider2d = GetComponent<Collider2D>();
                }
                return collider2d;
            }
        }

        public Collider2D ObjectCollider { get; private set; }

        #endregion Properties

        #region Methods

        private void OnCollisionEnter2D(Collision2D collision)
        {
            // Stored even when the filter then rejects the collision.
            ObjectCollider = collision.collider;
            CheckCollision(OnCollision, collision.collider);
        }

        public void ResetTrigger()
        {
            OnCollision = null;
            OnTriggerExit = null;
        }

        private void CheckCollision(Action triggerAction, Collider2D collision)
        {
            // With no subscribers there is nothing to filter for.
            if (triggerAction == null)
                return;

            if (layerMask.UseValue)
            {
                // The layer index becomes a single bit to test against the mask; an object on
                // layer 8 gives 256, which passes only if that bit is set in the mask.
                if (((1 << collision.transform.gameObject.layer) & layerMask.Value) == 0)
                    return;
            }
            else
            {
                if (!collision.CompareTag(objectTag.Value))
                    return;
            }

            triggerAction();
        }

        #endregion Methods
    }
}
