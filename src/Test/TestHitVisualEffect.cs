using System;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// A reusable effect: plays a clip once, optionally drifting, and reports the end so its owner can
    /// return it to a pool or destroy it.
    /// </summary>
    public class TestHitVisualEffect : SGMonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [Header("Elements")]
        [SerializeField]
        private SpriteAnimator animator;

        private Vector3 velocity;

        //**************************************************
        // EVENTS
        //**************************************************

        public event Action<TestHitVisualEffect> OnAnimationEnd;

        //**************************************************
        // METHODS
        //**************************************************

        public void StartAnimation(string clipName, float durationScale = 1f)
        {
            // Clears drift left over from a previous use. MoveOnDirection has to be called after
            // this to take effect.
            velocity = Vector3.zero;
            animator.PlayOnce(clipName, EndAnimation, true, durationScale);
        }

        public void MoveOnDirection(Vector2 direction, float movementSpeed)
        {
            velocity = direction * movementSpeed;
        }

        private void Update()
        {
            // Velocity is in units per second and stays zero unless set.
            transform.position += velocity * Time.deltaTime;
        }

        private void EndAnimation()
        {
            // Drift stops before the owner is notified, so a pooled instance stays still.
            velocity = Vector3.zero;
            OnAnimationEnd?.Invoke(this);
        }
    }
}
