/*
 * A trigger that calls FullDamage on the IHittable found on, or above, any collider that enters
 * from one of the configured layers. Colliders on other layers, and those with no IHittable among
 * their parents, are ignored.
 */
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    public class DeathPit : SGMonoBehaviour
    {
        [SerializeField]
        private LayerMask detectForAttackLayerMask;

        // Helper Properties:
        private Creator.PixelPerfectBoxCollider2D boxCollider2D;

        public Creator.PixelPerfectBoxCollider2D BoxCollider2D
        {
            get
            {
                if (boxCollider2D == null)
                {
                    boxCollider2D = GetComponent<Creator.PixelPerfectBoxCollider2D>();
                }

                return boxCollider2D;
            }
        }

        // Unity's methods:
        private void OnTriggerEnter2D(Collider2D collider)
        {
            // Continues only when the entering layer's bit is already set in the mask, since
            // OR-ing it in then leaves the mask unchanged.
            if (detectForAttackLayerMask != (detectForAttackLayerMask | (1 << collider.gameObject.layer)))
                return;

            // Get component from game object parts:
            IHittable iHittable = collider.GetComponentInParent<IHittable>();

            // If no component found, do nothing:
            if (iHittable == null)
                return;

            // Damage player:
            iHittable.FullDamage();
        }
    }
}
