/*
 * Moves a target transform toward a goal that oscillates around an offset from this object, using
 * a spring-like velocity with drag, and snaps the result to screen pixels each frame. Motion
 * happens only while IsPlaying is true; Initialize and Reset put the target back on this object
 * with zero velocity and leave it stopped.
 */
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.LinkedMask.Test;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    public class MoveInSinPattern : SGMonoBehaviour
    {
        [SerializeField]
        private Transform targetTransform;
        [SerializeField]
        private Vector3 offset;
        [SerializeField]
        private float resetDistance;
        [SerializeField]
        private TestKey.SinSetup horizontal;
        [SerializeField]
        private TestKey.SinSetup vertical;
        [SerializeField]
        private float forceFactor;
        [SerializeField]
        private float dragFactor;
        private Vector3 realPosition;
        private Vector3 velocity;

        public bool IsPlaying { get; set; }

        public void Initialize()
        {
            Reset();
        }

        public void Stop()
        {
            targetTransform.localPosition = Vector3.zero;
            IsPlaying = false;
        }

        public void Reset()
        {
            targetTransform.position = transform.position;
            realPosition = targetTransform.transform.position;
            velocity = Vector2.zero;

            IsPlaying = false;
        }

        private void Update()
        {
            if (!IsPlaying) return;

            // Goal is the offset in this object's local space plus independent sine swings on the
            // vertical and horizontal axes, each with its own magnitude and speed.
            Vector3 moveTowards = transform.TransformPoint(offset) + vertical.magnitude * Mathf.Sin(Time.time * vertical.speed) * Vector3.up +
                horizontal.magnitude * Mathf.Sin(Time.time * horizontal.speed) * Vector3.right;

            // When the goal is farther than resetDistance, the simulated position jumps straight
            // to it instead of springing across the gap.
            if ((moveTowards - realPosition).magnitude > resetDistance)
            {
                realPosition = moveTowards;
            }

            // One spring step per frame, not scaled by frame time: with forceFactor 0.1 and a
            // 2-unit gap, velocity gains 0.2, and a dragFactor of 0.9 then cuts it to 0.18.
            velocity += (moveTowards - realPosition) * forceFactor;
            velocity *= dragFactor;

            realPosition += velocity;

            // realPosition keeps the unrounded value, so pixel snapping is applied only to what is
            // shown and never builds up in the simulation.
            targetTransform.position = Settings<PixelPerfect>.Instance.WorldPositionToScreenPixel(realPosition);
        }
    }
}
