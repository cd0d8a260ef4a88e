/*
 * Trigger volume that sends its configured boundary edges to the camera when a collider on the
 * chosen layers enters it. ApplyNumericBoundaries and GetNumericBoundaryData build the same
 * NumericBoundariesData. The first passes it to camera2D.SetNumericBoundaries with this component
 * as the source key; the second returns it to the caller. A transition time survives only when
 * useBorderTransition and useDefaultTransitions are both true; otherwise it is 0, which the camera
 * applies instantly.
 */
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.LinkedMask;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    [RequireComponent(typeof(PixelPerfectTransform), typeof(PixelPerfectBoxCollider2D))]
    public class TestPixelPerfectCamera2DNumericBoundaries : SGMonoBehaviour
    {
        #region Public Properties
        /// <summary>
        /// Gets the Transform component of this GameObject.
        /// </summary>
        public PixelPerfectTransform Transform
        {
            get
            {
                if (transform == null)
                {
                    transform = GetComponent<PixelPerfectTransform>();
                }

                return transform;
            }
        }

        public PixelPerfectBoxCollider2D BoxCollider2D
        {
            get
            {
                if (boxCollider2D == null)
                {
                    boxCollider2D = GetComponent<PixelPerfectBoxCollider2D>();
                }

                return boxCollider2D;
            }
        }
        #endregion

        #region Serialized Fields
        [Header("Elements")]
        [SerializeField]
        [WarningIfNull("Set the main Camera.")]
        private TestPixelPerfectCamera2D camera2D;
        [SerializeField]
        private LayerMask detectForTriggerLayerMask;

        /// <summary>
        /// World-space edges; the camera insets them by half its own size before clamping.
        /// </summary>
        [Header("Position")]
        [SerializeField]
        [ReadOnly]
        private float topBoundary;
        [SerializeField]
        [ReadOnly]
        private float bottomBoundary;
        [SerializeField]
        [ReadOnly]
        private float leftBoundary;
        [SerializeField]
        [ReadOnly]
        private float rightBoundary;

        [Header("Transition")]
        [SerializeField]
        private bool useBorderTransition;
        /// <summary>
        /// When set, the camera tweens each edge starting from its current position instead of from
        /// its previous limit.
        /// </summary>
        [SerializeField]
        private bool useCameraBorders;
        [SerializeField]
        private float topTransitionTime;
        [SerializeField]
        private float bottomTransitionTime;
        [SerializeField]
        private float leftTransitionTime;
        [SerializeField]
        private float rightTransitionTime;
        #endregion
        
        private PixelPerfectTransform transform;
        private PixelPerfectBoxCollider2D boxCollider2D;

        private void Awake()
        {
            transform = GetComponent<PixelPerfectTransform>();
            boxCollider2D = GetComponent<PixelPerfectBoxCollider2D>();
        }

        private void OnTriggerEnter2D(Collider2D collider)
        {
            // Tests the collider's layer bit against the mask. Example: layer 8 is bit 256; if the
            // mask lacks that bit, the entry is ignored.
            if ((detectForTriggerLayerMask & (1 << collider.gameObject.layer)) == 0)
            {
                return;
            }

            // The camera ignores this call if this volume is already its current boundary source,
            // so staying in or re-entering the volume has no effect.
            ApplyNumericBoundaries();
        }

        /// <summary>
        /// Passing false applies the limits instantly, even when useBorderTransition is set.
        /// </summary>
        public void ApplyNumericBoundaries(bool useDefaultTransitions = true)
        {
            float defaultTopTransitionTime = (useDefaultTransitions ? topTransitionTime : 0);
            float defaultBottomTransitionTime = (useDefaultTransitions ? bottomTransitionTime : 0);
            float defaultLeftTransitionTime = (useDefaultTransitions ? leftTransitionTime : 0);
            float defaultRightTransitionTime = (useDefaultTransitions ? rightTransitionTime : 0);

            NumericBoundariesData data = new NumericBoundariesData
            {
                topBoundary = topBoundary,
                bottomBoundary = bottomBoundary,
                leftBoundary = leftBoundary,
                rightBoundary = rightBoundary,
                useCameraBorders = useCameraBorders,
                topTransitionTime = (useBorderTransition ? defaultTopTransitionTime : 0),
                bottomTransitionTime = (useBorderTransition ? defaultBottomTransitionTime : 0),
                leftTransitionTime = (useBorderTransition ? defaultLeftTransitionTime : 0),
                rightTransitionTime = (useBorderTransition ? defaultRightTransitionTime : 0)
            };

            camera2D.SetNumericBoundaries(this, data);
        }

        /// <summary>
        /// Builds the same data as ApplyNumericBoundaries, without touching the camera.
        /// </summary>
        public NumericBoundariesData GetNumericBoundaryData(bool useDefaultTransitions = true)
        {
            float defaultTopTransitionTime = (useDefaultTransitions ? topTransitionTime : 0);
            float defaultBottomTransitionTime = (useDefaultTransitions ? bottomTransitionTime : 0);
            float defaultLeftTransitionTime = (useDefaultTransitions ? leftTransitionTime : 0);
            float defaultRightTransitionTime = (useDefaultTransitions ? rightTransitionTime : 0);

            NumericBoundariesData data = new NumericBoundariesData
            {
                topBoundary = topBoundary,
                bottomBoundary = bottomBoundary,
                leftBoundary = leftBoundary,
                rightBoundary = rightBoundary,
                useCameraBorders = useCameraBorders,
                topTransitionTime = (useBorderTransition ? defaultTopTransitionTime : 0),
                bottomTransitionTime = (useBorderTransition ? defaultBottomTransitionTime : 0),
                leftTransitionTime = (useBorderTransition ? defaultLeftTransitionTime : 0),
                rightTransitionTime = (useBorderTransition ? defaultRightTransitionTime : 0)
            };

            return data;
        }
    }
}
