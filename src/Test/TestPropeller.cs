/*
 * Starts an idle loop and, from Initialize on, answers each trigger-stay report of its air stream
 * by bouncing the IHittable found on the staying collider or its parents.
 */
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// A spinning propeller whose air stream bounces every IHittable that stays in it along pushDirection.
    /// </summary>
    public class TestPropeller : SGMonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [Header("Elements")]
        [SerializeField]
        private SpriteAnimator animator;
        [SerializeField]
        private OnTrigger2DAction airStreamTrigger;

        [Header("Configuration")]
        [SerializeField]
        private Vector2 pushDirection;
        [SerializeField]
        private float pushForce;
        [SerializeField]
        private float pushForceTime;

        //**************************************************
        // METHODS
        //**************************************************

        public void Initialize()
        {
            animator.Play("Idle");
            // Each call adds another handler, so Initialize must run once or every stay pushes
            // more than once.
            airStreamTrigger.OnTriggerStay += PushHandler;
        }

        private void PushHandler()
        {
            IHittable hittable = airStreamTrigger.OnStayObjectCollider.GetComponentInParent<IHittable>();

            if (hittable != null)
            {
                // Runs on every stay report, so the force is queued again for as long as the
                // target stays inside.
                hittable.Bounce(pushDirection, pushForce, pushForceTime);
            }
        }
    }
}
