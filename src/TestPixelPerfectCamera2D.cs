/*
 * Moves a pixel-perfect camera every LateUpdate toward a target, adding a horizontal forward-focus
 * offset in the direction the target moves, and clamps it inside four numeric boundaries. Awake
 * caches the transform and the camera size in world units. Initialize then seeds the tracking
 * state and sets isInitialized, which gates all movement. SetNumericBoundaries tweens each
 * boundary edge toward a new limit. Every position change goes through SetPosition, and
 * OnPostMoveUpdate fires after each move so other objects can follow the camera.
 */
using System;
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    [RequireComponent(typeof(Camera), typeof(PixelPerfectTransform))]
    public class TestPixelPerfectCamera2D : SGMonoBehaviour
    {
        #region Public Properties
        /// <summary>
        /// Gets the Transform component of this GameObject.
        /// </summary>
        public PixelPerfectTransform Transform
        {
            // Fetches the component lazily when the getter runs before Awake has cached it.
            get
            {
                if (transform == null)
                {
                    transform = GetComponent<PixelPerfectTransform>();
                }

                return transform;
            }
        }

        /// <summary>
        /// Gets or sets whether the Camera can follow the Target position or not.
        /// </summary>
        public bool IsFollowingTarget { get; set; }
        #endregion

        #region Serialized Fields
        [Header("Elements")]
        [SerializeField]
        [WarningIfNull("Set a Camera target.")]
        private Transform cameraTarget;
        [Header("ForwardFocus")]
        [SerializeField]
        private float duration;
        [SerializeField]
        private float minimumDistance;
        /// <summary>
        /// leftFocus and rightFocus are fractions of the camera width added ahead of the target
        /// when it moves left or right.
        /// </summary>
        [SerializeField]
        [ReadOnly]
        private float leftFocus;
        [SerializeField]
        [ReadOnly]
        private float rightFocus;
        /// <summary>
        /// These hold limits for the camera centre, already inset by half the camera size from the
        /// edges supplied in SetNumericBoundaries.
        /// </summary>
        [Header("Numeric Boundaries")]
        [SerializeField]
        [ReadOnly]
        private float topPositionBoundary;
        [SerializeField]
        [ReadOnly]
        private float bottomPositionBoundary;
        [SerializeField]
        [ReadOnly]
        private float leftPositionBoundary;
        [SerializeField]
        [ReadOnly]
        private float rightPositionBoundary;
        /// <summary>
        /// The boundary source applied last; SetNumericBoundaries ignores a repeat call from the
        /// same source.
        /// </summary>
        [SerializeField]
        [ReadOnly]
        private TestPixelPerfectCamera2DNumericBoundaries currentTriggerBoundary;
        [Header("General Configuration")]
        [SerializeField]
        private bool centerTargetOnStart;
        [SerializeField]
        private bool ignoreTimeScale;
        [SerializeField]
        private float fixedZPosition = -10f;
        #endregion

        #region Events
        public event Action<float> OnPostMoveUpdate;
        #endregion
        
        /// <summary>
        /// Shadows the inherited Component.transform, so every use of transform in this class means
        /// the PixelPerfectTransform.
        /// </summary>
        private PixelPerfectTransform transform;

        private Vector3 cameraDimensions;
        private Vector3 lastTargetPosition;
        /// <summary>
        /// Holds the sign of the target's last horizontal movement; compared with
        /// lastTargetDirection to detect a reversal.
        /// </summary>
        private int currentTargetDirection;
        private int lastTargetDirection;
        /// <summary>
        /// timeProgression minus startTime is the elapsed time that drives the focus interpolation.
        /// </summary>
        private float startTime;
        private float timeProgression;

        /// <summary>
        /// realCameraPosition accumulates each applied step; lastCameraPosition stores what the
        /// transform reports afterwards, and SetPosition measures the next step from it.
        /// </summary>
        private Vector3 realCameraPosition;
        private Vector3 lastCameraPosition;
        private Vector3 distance;

        private DigitalRuby.Tween.FloatTween topBoundaryTween;
        private DigitalRuby.Tween.FloatTween bottomBoundaryTween;
        private DigitalRuby.Tween.FloatTween leftBoundaryTween;
        private DigitalRuby.Tween.FloatTween rightBoundaryTween;

        private bool isInitialized;

        private void Awake()
        {
            transform = GetComponent<PixelPerfectTransform>();

            isInitialized = false;

            // The camera's width and height in world units, from the pixel resolution times the
            // pixel size.
            cameraDimensions = (Vector3)(Settings<PixelPerfect>.Instance.Resolution * Settings<PixelPerfect>.Instance.PixelSize);
        }

        public void Initialize()
        {
            lastTargetPosition = cameraTarget.position;
            currentTargetDirection = 1;
            lastTargetDirection = currentTargetDirection;

            // Both values start equal, so the first interpolation starts at 0.
            startTime = (ignoreTimeScale ? Time.unscaledTime : Time.time);
            timeProgression = (ignoreTimeScale ? Time.unscaledTime : Time.time);

            distance = Vector3.zero;

            realCameraPosition = transform.Position;
            lastCameraPosition = realCameraPosition;

            SetPosition(centerTargetOnStart ? lastTargetPosition : realCameraPosition);

            topBoundaryTween = null;
            bottomBoundaryTween = null;
            leftBoundaryTween = null;
            rightBoundaryTween = null;

            IsFollowingTarget = true;
            isInitialized = true;
        }

        private void LateUpdate()
        {
            if (!isInitialized)
            {
                return;
            }

            Move(
                    (ignoreTimeScale ? Time.unscaledTime : Time.time), 
                    (ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime)
                );
        }

        private void Move(float time, float deltaTime)
        {
            // When not following, the camera's own position is used as the target and the delta is
            // zero, so it only re-clamps in place.
            Vector3 targetPosition = IsFollowingTarget ? cameraTarget.position : transform.Position;

            Vector3 targetDelta = IsFollowingTarget ? targetPosition - lastTargetPosition : Vector3.zero;

            // Updated even when not following, so resuming follow does not treat the gap as one
            // large movement.
            lastTargetPosition = cameraTarget.position;

            // Without horizontal movement, x stays where the camera is and only y tracks the
            // target.
            if (targetDelta.x == 0)
            {
                targetPosition = transform.Position.WithY(targetPosition.y);
            }
            else
            {
                currentTargetDirection = SGMathf.Sign(targetDelta.x);

                // Moving the same way extends the interpolation. A reversal restarts it from 0, so
                // the focus swings over again.
                if (currentTargetDirection == lastTargetDirection)
                {
                    timeProgression += deltaTime;
                }
                else
                {
                    startTime = time;
                    timeProgression = time;
                }

                lastTargetDirection = currentTargetDirection;

                float focus = SGMathf.IsNonNegative(currentTargetDirection) ? rightFocus : leftFocus;
                // Example: a camera width of 320, a rightFocus of 0.2 and a direction of +1 give
                // an offset of +64 ahead of the target.
                float focusOffset = currentTargetDirection * cameraDimensions.x * focus;

                targetPosition.x += focusOffset;
                targetPosition.z = fixedZPosition;

                // Example: with duration 0.5 and 0.25 seconds elapsed the value is 0.5, halfway
                // from the current x to the focused x. Above 1, the branch below is skipped and
                // the focused position is used directly.
                float interpolationDelta = (timeProgression - startTime) / duration;

                if (interpolationDelta <= 1)
                {
                    Vector3 Pos = transform.Position.WithY(targetPosition.y);
                    Vector3 transformPos = Vector3.Lerp(Pos, targetPosition, interpolationDelta);

                    float positionDelta = Pos.x - targetPosition.x;
                    float finalPosDelta = transformPos.x - Pos.x;

                    // When the camera is already within minimumDistance of the goal, the lerp is
                    // skipped and the timing is set so that the next same-direction frame exceeds
                    // 1 and uses the goal directly.
                    if (Mathf.Abs(positionDelta) <= minimumDistance)
                    {
                        startTime = 0;
                        timeProgression = duration;
                    }
                    else
                    {
                        // Raises a nonzero step smaller than minimumDistance to exactly that size.
                        // Example: a step of 0.3 with minimumDistance 1 becomes 1 in the same
                        // direction.
                        if (finalPosDelta != 0 && Mathf.Abs(finalPosDelta) <= minimumDistance)
                        {
                            transformPos = Pos.WithIncX(SGMathf.Sign(finalPosDelta) * minimumDistance);
                        }

                        targetPosition = transformPos;
                    }
                }
            }

            SetPosition(targetPosition);

            OnPostMoveUpdate?.Invoke(deltaTime);
        }

        private void SetPosition(Vector3 newCameraPosition)
        {
            // z is always forced to fixedZPosition, whatever the caller passes.
            newCameraPosition = new Vector3(
                    Mathf.Clamp(newCameraPosition.x, leftPositionBoundary, rightPositionBoundary),
                    Mathf.Clamp(newCameraPosition.y, bottomPositionBoundary, topPositionBoundary),
                    fixedZPosition
                );

            // The clamped position is applied as a delta from the position last reported by the
            // transform.
            distance = newCameraPosition - lastCameraPosition;
            realCameraPosition += distance;

            transform.Position = realCameraPosition;
            lastCameraPosition = transform.Position;
        }

        /// <summary>
        /// Invoking the event with 0 lets listeners such as parallax layers catch up after a jump
        /// without a time step.
        /// </summary>
        public void ResetToTargetPosition()
        {
            SetPosition(cameraTarget.position);
            OnPostMoveUpdate?.Invoke(0);
        }

        public void ForceToPosition(Vector3 newCameraPosition)
        {
            SetPosition(newCameraPosition);
            OnPostMoveUpdate?.Invoke(0);
        }

        public void SetNumericBoundaries(
                TestPixelPerfectCamera2DNumericBoundaries triggerBoundary, 
                NumericBoundariesData numericBoundariesData
            )
        {
            // Re-entering the same trigger leaves any running tweens alone.
            if (currentTriggerBoundary == triggerBoundary)
            {
                return;
            }

            currentTriggerBoundary = triggerBoundary;

            StartTopBoundaryTween(numericBoundariesData);
            StartBottomBoundaryTween(numericBoundariesData);
            StartLeftBoundaryTween(numericBoundariesData);
            StartRightBoundaryTween(numericBoundariesData);
        }

        /// <summary>
        /// Starts from the camera's y when useCameraBorders is set, otherwise from the current
        /// limit. The change is instant when the transition time is 0 or the limit is unchanged.
        /// Example: a topBoundary of 100 with a camera height of 180 gives a limit of 10.
        /// </summary>
        private void StartTopBoundaryTween(NumericBoundariesData numericBoundariesData)
        {
            if (topBoundaryTween != null)
            {
                // DoNotModify stops the old tween where it is, so the boundary keeps its partly
                // tweened value until the new tween or assignment replaces it.
                topBoundaryTween.Stop(DigitalRuby.Tween.TweenStopBehavior.DoNotModify);
                topBoundaryTween = null;
            }

            float transitionTime = numericBoundariesData.topTransitionTime;
            float newTopPositionBoundary = numericBoundariesData.topBoundary - (cameraDimensions.y / 2);
            float smallestCameraTop = numericBoundariesData.useCameraBorders ? transform.Position.y : topPositionBoundary;
            bool usesTransition = transitionTime != 0 && newTopPositionBoundary != topPositionBoundary;

            topBoundaryTween = usesTransition ?
                DigitalRuby.Tween.TweenFactory.Tween(
                        null,
                        smallestCameraTop,
                        newTopPositionBoundary,
                        transitionTime,
                        DigitalRuby.Tween.TweenScaleFunctions.Linear,
                        progress => 
                        { 
                            topPositionBoundary = progress.CurrentValue; 
                        },
                        completion =>
                        {
                            topPositionBoundary = newTopPositionBoundary;
                            topBoundaryTween = null;
                        }
                    ) : null;

            if (!usesTransition)
            {
                topPositionBoundary = newTopPositionBoundary;
                topBoundaryTween = null;
            }
        }

        private void StartBottomBoundaryTween(NumericBoundariesData numericBoundariesData)
        {
            if (bottomBoundaryTween != null)
            {
                bottomBoundaryTween.Stop(DigitalRuby.Tween.TweenStopBehavior.DoNotModify);
                bottomBoundaryTween = null;
            }

            float transitionTime = numericBoundariesData.bottomTransitionTime;
            // The bottom limit adds half the camera height, so the camera's lower edge rests on
            // the boundary.
            float newBottomPositionBoundary = numericBoundariesData.bottomBoundary + (cameraDimensions.y / 2);
            float smallestCameraBottom = numericBoundariesData.useCameraBorders ? transform.Position.y : bottomPositionBoundary;
            bool usesTransition = transitionTime != 0 && newBottomPositionBoundary != bottomPositionBoundary;

            bottomBoundaryTween = usesTransition ?
                DigitalRuby.Tween.TweenFactory.Tween(
                        null,
                        smallestCameraBottom,
                        newBottomPositionBoundary,
                        transitionTime,
                        DigitalRuby.Tween.TweenScaleFunctions.Linear,
                        progress =>
                        {
                            bottomPositionBoundary = progress.CurrentValue;
                        },
                        completion =>
                        {
                            bottomPositionBoundary = newBottomPositionBoundary;
                            bottomBoundaryTween = null;
                        }
                    ) : null;

            if (!usesTransition)
            {
                bottomPositionBoundary = newBottomPositionBoundary;
                bottomBoundaryTween = null;
            }          
        }

        private void StartLeftBoundaryTween(NumericBoundariesData numericBoundariesData)
        {
            if (leftBoundaryTween != null)
            {
                leftBoundaryTween.Stop(DigitalRuby.Tween.TweenStopBehavior.DoNotModify);
                leftBoundaryTween = null;
            }

            float transitionTime = numericBoundariesData.leftTransitionTime;
            // The left limit adds half the camera width; the right limit below subtracts it.
            float newLeftPositionBoundary = numericBoundariesData.leftBoundary + (cameraDimensions.x / 2);
            float smallestCameraLeft = numericBoundariesData.useCameraBorders ? transform.Position.x : leftPositionBoundary;
            bool usesTransition = transitionTime != 0 && newLeftPositionBoundary != leftPositionBoundary;

            leftBoundaryTween = usesTransition ?
                DigitalRuby.Tween.TweenFactory.Tween(
                        null,
                        smallestCameraLeft,
                        newLeftPositionBoundary,
                        transitionTime,
                        DigitalRuby.Tween.TweenScaleFunctions.Linear,
                        progress =>
                        {
                            leftPositionBoundary = progress.CurrentValue;
                        },
                        completion =>
                        {
                            leftPositionBoundary = newLeftPositionBoundary;
                            leftBoundaryTween = null;
                        }
                    ) : null;

            if (!usesTransition)
            {
                leftPositionBoundary = newLeftPositionBoundary;
                leftBoundaryTween = null;
            }
        }

        private void StartRightBoundaryTween(NumericBoundariesData numericBoundariesData)
        {
            if (rightBoundaryTween != null)
            {
                rightBoundaryTween.Stop(DigitalRuby.Tween.TweenStopBehavior.DoNotModify);
                rightBoundaryTween = null;
            }

            float transitionTime = numericBoundariesData.rightTransitionTime;
            // Mirrors the left case: the camera's right edge rests on rightBoundary.
            float newRightPositionBoundary = numericBoundariesData.rightBoundary - (cameraDimensions.x / 2);
            float smallestCameraRight = numericBoundariesData.useCameraBorders ? transform.Position.x : rightPositionBoundary;
            bool usesTransition = transitionTime != 0 && newRightPositionBoundary != rightPositionBoundary;

            rightBoundaryTween = usesTransition ?
                DigitalRuby.Tween.TweenFactory.Tween(
                        null,
                        smallestCameraRight,
                        newRightPositionBoundary,
                        transitionTime,
                        DigitalRuby.Tween.TweenScaleFunctions.Linear,
                        progress =>
                        {
                            rightPositionBoundary = progress.CurrentValue;
                        },
                        completion =>
                        {
                            rightPositionBoundary = newRightPositionBoundary;
                            rightBoundaryTween = null;
                        }
                    ) : null;

            if (!usesTransition)
            {
                rightPositionBoundary = newRightPositionBoundary;
                rightBoundaryTween = null;
            }            
        }
    }
}
