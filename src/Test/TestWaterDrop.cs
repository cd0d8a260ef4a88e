/*
 * Implements a pooled water drop that reports where it lands. `Initialize` turns its collider back
 * on, shows the sprite and plays a random WaterDrop clip. A collision or trigger with a layer in
 * one of the configured masks disables the collider and raises `OnDropCollision`. The event
 * carries a flag that is true for the special mask, plus a point. The special mask is tested first
 * in both handlers, so a layer in both masks reports true. Collisions report the first contact
 * point, while triggers report the drop's own position.
 */
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestWaterDrop : SGMonoBehaviour
    {
        [Header("Elements")]
        [SerializeField]
        private SpriteAnimator dropAnimator;
        [SerializeField]
        private BoxCollider2D boxCollider2D;

        [Header("Configuration")]
        [SerializeField]
        private LayerMask detectNormalCollisionLayerMask;
        [SerializeField]
        private LayerMask detectSpecialCollisionLayerMask;
        [SerializeField]
        private LayerMask detectTriggerCollisionLayerMask;

        /// <summary>
        /// Last chosen clip number; only used inside `Initialize`.
        /// </summary>
        private int randomIndex;
        private ContactPoint2D contactPoint;
        /// <summary>
        /// One-slot buffer, so `GetContacts` fills in only the first contact.
        /// </summary>
        private ContactPoint2D[] contacts;

        public SpriteAnimator DropAnimator
        {
            get
            {
                return dropAnimator;
            }
        }

        public event OnDropCollisionDelegate OnDropCollision;
        /// <summary>
        /// `layerMaskException` is true when the hit layer is in the special mask.
        /// </summary>
        public delegate void OnDropCollisionDelegate(TestWaterDrop drop, bool layerMaskException, Vector2 contactPoint);

        public void Initialize()
        {
            boxCollider2D.enabled = true;
            contacts = new ContactPoint2D[1];
            dropAnimator.VisualSpriteAnimatorImplementation.Show();
            // Integer `Random.Range` excludes its maximum, so with 3 clips this yields 1 to 3 and
            // plays WaterDrop1 to WaterDrop3.
            randomIndex = Random.Range(1, dropAnimator.SpriteAnimationCollection.CountClips() + 1);
            dropAnimator.Play("WaterDrop" + randomIndex);
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            // OR-ing the layer's bit leaves the mask unchanged only if that bit is already set.
            // For example, a mask of 0b0100 and layer 2 gives 1 << 2 = 0b0100, so the values
            // compare equal.
            if (detectSpecialCollisionLayerMask == (detectSpecialCollisionLayerMask | 1 << collision.collider.gameObject.layer))
            {
                collision.GetContacts(contacts);
                contactPoint = contacts[0];
                // Turning off the collider stops further hits from this drop until `Initialize`
                // turns it on again.
                boxCollider2D.enabled = false;
                if (OnDropCollision != null)
                {
                    OnDropCollision(this, true, contactPoint.point);
                }
            }
            else if (detectNormalCollisionLayerMask == (detectNormalCollisionLayerMask | 1 << collision.collider.gameObject.layer))
            {
                collision.GetContacts(contacts);
                contactPoint = contacts[0];
                boxCollider2D.enabled = false;
                if (OnDropCollision != null)
                {
                    OnDropCollision(this, false, contactPoint.point);
                }
            }
        }

        private void OnTriggerEnter2D(Collider2D collider)
        {
            if (detectSpecialCollisionLayerMask == (detectSpecialCollisionLayerMask | 1 << collider.gameObject.layer))
            {
                boxCollider2D.enabled = false;
                if (OnDropCollision != null)
                {
                    // Triggers provide no contact data, so the drop's own position stands in as
                    // the splash point.
                    OnDropCollision(this, true, transform.position);
                }
            }
            else if (detectTriggerCollisionLayerMask == (detectTriggerCollisionLayerMask | 1 << collider.gameObject.layer))
            {
                boxCollider2D.enabled = false;
                if (OnDropCollision != null)
                {
                    OnDropCollision(this, false, transform.position);
                }
            }
        }
    }
}
