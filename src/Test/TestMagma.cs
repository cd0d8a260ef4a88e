/*
 * Pushes a spring object away when it enters the magma's trigger. The TestMagmaSpring in the
 * entering collider's parents is bounced with the configured direction, force and time. A small
 * explosion plays at the point of that collider's bounds closest to the magma. Initialize must be
 * called to attach the handler.
 */
using DigitalRuby.Tween;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestMagma : MonoBehaviour
    {
        [SerializeField] private OnTrigger2DAction springTrigger;
        [SerializeField] private Vector2 pushDirection;
        [SerializeField] private float pushForce;
        [SerializeField] private float pushForceTime;

        public void Initialize()
        {
            springTrigger.OnTriggerEnter += PushPlayerHandler;
        }

        private void PushPlayerHandler()
        {
            TestMagmaSpring testMagmaSpring = springTrigger.ObjectCollider.GetComponentInParent<TestMagmaSpring>();
            testMagmaSpring.Bounce(pushDirection.Normalized(4), pushForce, pushForceTime);

            Vector3 startPosition = springTrigger.ObjectCollider.bounds.ClosestPoint(transform.position);
            GameMaster.Instance.VisualEffectsController.PlaySmallExplosionAnimation(startPosition);
        }
    }
}
