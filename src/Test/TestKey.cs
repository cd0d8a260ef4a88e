/*
 * A key that trails the player in two layers. The root PixelPerfectTransform walks toward the
 * player at a fixed speed, while the visible key child springs toward a sine-wobbling point offset
 * from the root and is snapped to the screen pixel grid. Initialize either plays a creation
 * animation, going live and raising OnAnimationEnd when it ends, or goes live at once. Update does
 * nothing until the key is live. AnimateUse replays the creation animation, hides the key, runs
 * its callback and destroys the object.
 */
using System;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    [RequireComponent(typeof(PixelPerfectTransform))]
    public class TestKey : SGMonoBehaviour
    {
        [Serializable]
        public struct SinSetup
        {
            public float speed;
            public float magnitude;
        }

        public event Action OnAnimationEnd;

        /// <summary>
        /// Hides the inherited transform, so every transform in this class means this component;
        /// the Unity transform is reached through UnityTransform. Awake must fill it before
        /// FollowPlayer runs.
        /// </summary>
        [HideInInspector]
        public PixelPerfectTransform transform;

        [Header("Elements")]
        [SerializeField] private SpriteAnimator animatorCreation;
        [SerializeField] private SpriteAnimator animatorKey;

        [Header("Configuration")]
        [SerializeField] private float distanceThreshold;
        [SerializeField] private float movementSpeed;
        [SerializeField] private Vector3 offset;
        /// <summary>
        /// If the wobble target moves farther than this from the key sprite, the sprite jumps
        /// straight to it instead of springing.
        /// </summary>
        [SerializeField] private float resetDistance;
        [SerializeField] private SinSetup horizontal;
        [SerializeField] private SinSetup vertical;
        /// <summary>
        /// Spring strength and damping, applied once per frame and not scaled by deltaTime; drag
        /// below 1 damps the motion.
        /// </summary>
        [SerializeField] private float forceFactor;
        [SerializeField] private float dragFactor;

        private Transform player;

        private bool isLive;

        /// <summary>
        /// Unsnapped world position of the key sprite, driven by the spring in MoveInSinePattern.
        /// </summary>
        private Vector3 realPosition;
        private Vector3 velocity;

        /// <summary>
        /// Accumulated root position; lastTransformPosition is what the transform reports after
        /// each write, and movement is measured from that.
        /// </summary>
        private Vector3 realTransformPosition;
        private Vector3 lastTransformPosition;
        private Vector3 distance;

        public bool IsLive
        {
            get { return isLive; }
            set { isLive = value; }
        }

        private void Awake()
        {
            transform = GetComponent<PixelPerfectTransform>();

            realTransformPosition = transform.Position;
            lastTransformPosition = realTransformPosition;
            distance = Vector3.zero;
        }

        public void Initialize(Transform player, bool animateSpawn = true)
        {
            // set player
            this.player = player;

            // stop following the player
            isLive = false;

            // set resition
            realPosition = animatorKey.transform.position;
            velocity = Vector2.zero;

            if (animateSpawn)
            {
                // animate create
                AnimateCreate();
            }
            else
            {
                // play key idle
                animatorKey.Play("Idle");
                // Skipping the animation makes the key follow right away, and OnAnimationEnd is
                // not raised.
                isLive = true;

                // hide create animator
                animatorCreation.VisualSpriteAnimatorImplementation.Hide();
            }
        }

        public void ResetKeyPosition()
        {
            // Only the root moves; the tracking fields and the sprite's spring position keep their
            // values.
            transform.Position = player.transform.position;
        }

        private void AnimateCreate()
        {
            // play create animation
            animatorCreation.PlayOnce("StartCreate", () =>
            {
                // play key
                animatorKey.Play("Idle");

                // play end create animation
                animatorCreation.PlayOnce("EndCreate", () =>
                {
                    // hide game object
                    animatorCreation.VisualSpriteAnimatorImplementation.Hide();

                    // turn game object on
                    isLive = true;

                    // execute callback
                    if (OnAnimationEnd != null) OnAnimationEnd();
                });
            });
        }

        public void AnimateUse(Action onAnimationEnd = null)
        {
            // show creation animator
            animatorCreation.VisualSpriteAnimatorImplementation.Show();

            // play use animation
            animatorCreation.PlayOnce("StartCreate", () =>
            {
                // hide key
                animatorKey.VisualSpriteAnimatorImplementation.Hide();

                // play end create animation
                animatorCreation.PlayOnce("EndCreate", () =>
                {
                    // execute callback
                    if (onAnimationEnd != null) onAnimationEnd();

                    // hide game object
                   animatorCreation.VisualSpriteAnimatorImplementation.Hide();

                   // destroy game object
                   Destroy(gameObject);
                });
            });
        }

        private void Update()
        {
            if (!isLive) return;
            FollowPlayer();
            MoveInSinePattern();
        }

        private void FollowPlayer()
        {
            // if the key is too close, ignore movement
            if (Vector3.Distance(transform.Position, player.position) < distanceThreshold) return;

            // move towards player
            var target = Vector3.MoveTowards(transform.Position, player.position, movementSpeed * Time.deltaTime);
            // The step is measured from the position the transform last reported and added to the
            // accumulator.
            distance = target - lastTransformPosition;
            realTransformPosition += distance;
            transform.Position = realTransformPosition;
            lastTransformPosition = transform.Position;
        }

        private void MoveInSinePattern()
        {
            // calculate target
            var target = transform.UnityTransform.TransformPoint(offset) + 
                         vertical.magnitude * Mathf.Sin(Time.time * vertical.speed) * Vector3.up +
                         horizontal.magnitude * Mathf.Sin(Time.time * horizontal.speed) * Vector3.right;

            // add force based on distance
            if ((target - realPosition).magnitude > resetDistance)
            {
                // Snaps the sprite to the target, so the force added below is zero for this frame.
                realPosition = target;
            } 
            // With forceFactor 0.1 and drag 0.9, a target 1 unit away adds 0.1 to velocity, damped
            // to 0.09, and the sprite moves 0.09.
            velocity += (target - realPosition) * forceFactor;
            velocity *= dragFactor;
            realPosition += velocity;
            animatorKey.transform.position = Settings<PixelPerfect>.Instance.WorldPositionToScreenPixel(realPosition);
        }

        public void ResetKeyAnimatorPosition()
        {
            // Puts the sprite back on the root, but the next live frame rewrites it from
            // realPosition.
            animatorKey.transform.localPosition = Vector3.zero;
        }
    }
}
