/*
 * Moves a platform through a list of waypoints in FixedUpdate, snaps each step to the pixel grid
 * and passes its speed to every callback that has attached. Initialize subscribes to the optional
 * vision trigger. SaveState then records the start point, and ResetState restores the waypoint
 * list, position and flags. Nothing moves until ActivateState or SetNewMovementPoint sets
 * isActive. MoveToObjective walks targetPositions and calls NextObjective at each waypoint, which
 * loops, reverses or ends the trip according to platformType. Riders read velocity through the
 * IPlatformable getters, which fall back to earlier values when the current one is zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gamelogic.Extensions;
using ObveRio.Creator.Extensions;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace ObveRio.Creator
{
    /// <summary>
    /// Awake fetches this component without a null check, so the attribute keeps it present.
    /// </summary>
    [RequireComponent(typeof(PixelPerfectRigidbody2D))]
    public class MovingPlatform : SGMonoBehaviour,
        IResettable,
        IPlatformable,
        IMovableCollider
    {
        [SerializeField] protected PlatformTypes platformType;
        [SerializeField] protected bool autoStart;
        /// <summary>
        /// startOnAttach starts an active platform when something attaches; stopOnDetach stops it
        /// when the last attached object leaves.
        /// </summary>
        [SerializeField] private bool startOnAttach;
        [SerializeField] private bool stopOnDetach;

        /// <summary>
        /// Only read in Detach, and ReturnToStart does nothing unless platformType is Once.
        /// </summary>
        [SerializeField, Title("Only on Type: 'Once'")]
        protected bool returnOnDetach;

        /// <summary>
        /// When the option is off the platform has no waypoints of its own and only moves to points
        /// given through SetNewMovementPointWithTime or SetNewMovementPointWithSpeed.
        /// </summary>
        [SerializeField] private OptionalTransformList movementPositionList;
        [SerializeField] private float movementSpeed;
        [SerializeField] private OptionalOnTrigger2DAction visionField;
        [SerializeField] private UnityEvent onMovementEnd;
        [SerializeField] private BoxCollider2D boxCollider2D;
        private PixelPerfectRigidbody2D rigidBody2D;

        private int currentMovementPositionIndex;
        /// <summary>
        /// Working copy of the waypoints. PingPong and ReturnToStart reverse it in place and
        /// SetNewMovementPoint replaces it, while ResetPositions rebuilds it.
        /// </summary>
        private List<Vector3> targetPositions;
        private Vector3 savedStartingPosition;
        /// <summary>
        /// Sub-pixel movement carried from one step to the next, so slow speeds still add up to
        /// whole pixels.
        /// </summary>
        private Vector3 pixelPerfectRemainder;

        private Vector2 currentSpeed;
        /// <summary>
        /// Velocity that would reach the current target in one fixed step, not the distance
        /// actually moved.
        /// </summary>
        private Vector2 movableColliderVelocity;
        private Vector2 movableColliderPreviousVelocity;
        private bool isUsingSavedVelocity;

        public bool IsMoving { get; set; }
        /// <summary>
        /// Compares against the working list, so after a reversal the "last" point is the reversed
        /// end; Last throws on an empty list.
        /// </summary>
        public bool IsAtLastTargetPosition => transform.position == targetPositions.Last();
        /// <summary>
        /// Gates all of FixedUpdate; IsMoving only decides whether an active platform takes a step.
        /// </summary>
        private bool isActive;
        private bool movingOnReverse;
        /// <summary>
        /// Attach calls minus Detach calls; detach behaviour runs only when it returns to zero.
        /// </summary>
        protected int objectsAttached;

        private Action<Vector2, IPlatformable, bool> onMoveAttachedObjects;

        private void Awake()
        {
            rigidBody2D = GetComponent<PixelPerfectRigidbody2D>();

            if (boxCollider2D == null)
            {
                boxCollider2D = GetComponent<BoxCollider2D>();
            }

            isActive = false;
        }

        public void Initialize()
        {
            if (visionField.UseValue)
            {
                visionField.Value.OnTriggerEnter += TriggerEnterHandler;
                visionField.Value.OnTriggerExit += TriggerExitHandler;
            }

            // SaveState must run first, because ResetState moves the platform to
            // savedStartingPosition.
            SaveState();
            ResetState();
        }

        private void FixedUpdate()
        {
            if (!isActive) { return; }

            // Riders still get a call every active step, with zero speed while the platform is
            // stopped.
            currentSpeed = IsMoving ? MoveToObjective() : Vector2.zero;
            MoveAttachedObjects(currentSpeed);

            if (movementPositionList.UseValue && targetPositions.Count > 0)
            {
                // Example: a target 0.1 units away with fixedDeltaTime 0.02 gives 5 units per
                // second, whatever movementSpeed is.
                movableColliderVelocity = (Vector2) (targetPositions[currentMovementPositionIndex] - transform.position) / Time.fixedDeltaTime;

                if (!isUsingSavedVelocity)
                {
                    movableColliderPreviousVelocity = movableColliderVelocity;
                }
            }
        }

        #region State Handling

        /// <summary>
        /// With a waypoint list the start is the first waypoint, not the current position, so
        /// ResetState puts the platform onto its path.
        /// </summary>
        public void SaveState()
        {
            //If has saved position list, use that instead of saving position
            savedStartingPosition = movementPositionList.UseValue ?
                movementPositionList.Value[0].position :
                transform.position;
        }

        public virtual void ResetState()
        {
            rigidBody2D.IsUsingPixelPerfect = true;
            currentMovementPositionIndex = 0;
            // Rebuilding the list undoes any reversal and any point set by SetNewMovementPoint.
            ResetPositions();
            transform.position = savedStartingPosition;
            pixelPerfectRemainder = Vector3.zero;
            currentSpeed = Vector3.zero;
            // Drops riders without calling them and without running stopOnDetach or
            // returnOnDetach.
            DetachAll();
            IsMoving = autoStart;
            // Stays inactive even with autoStart; ActivateState must follow before FixedUpdate
            // does anything.
            isActive = false;
            movingOnReverse = false;

            // IsMoving is already true here, but this still runs the virtual start hook, and only
            // when waypoints are in use.
            if (autoStart && movementPositionList.UseValue)
            {
                StartMovingPlatform();
            }
        }

        private void ResetPositions()
        {
            // Takes a fresh snapshot of the transforms' positions on every call. An empty list
            // makes MoveToObjective return zero.
            targetPositions = movementPositionList.UseValue ?
                movementPositionList.Value.Select(
                    movementPosition =>
                        movementPosition.position).ToList(
                ) :
                new List<Vector3>();
        }

        public void ActivateState()
        {
            isActive = true;
        }

        #endregion

        #region Interface Methods

        #region IMovableCollider Implementation

        public Collider2D GetCollider2D()
        {
            // When the box is merged into a CompositeCollider2D, the composite is the shape other
            // colliders touch.
            return boxCollider2D.usedByComposite ? boxCollider2D.composite : boxCollider2D;
        }
        
        public void Attach(Action<Vector2, IPlatformable, bool> onMove, GameObject gameObject)
        {
            // Callbacks register even while inactive, but only an active platform starts on attach
            // or sends speed.
            onMoveAttachedObjects += onMove;
            objectsAttached++;
            if (!isActive) { return; }
            
            if (startOnAttach && !IsMoving && targetPositions.Count != 0)
            {
                StartMovingPlatform();
            }

            // Sends the current speed at once, so the new rider moves with the platform this step.
            MoveAttachedObjects(currentSpeed);
        }

        public void Detach(Action<Vector2, IPlatformable, bool> onMove, GameObject gameObject)
        {
            onMoveAttachedObjects -= onMove;
            objectsAttached--;
            // Only the last object to leave triggers stop or return. With both flags set,
            // ReturnToStart finds the platform stopped and ends movement instead of reversing.
            if (objectsAttached != 0) { return; }
            
            if (stopOnDetach)
            {
                StopMovingPlatform();
            }

            if (returnOnDetach)
            {
                ReturnToStart();
            }
        }

        public void DetachAll()
        {
            onMoveAttachedObjects = null;
            objectsAttached = 0;
        }
        
        #endregion

        #region IMovingPlatform Implementation

        protected virtual void StartMovingPlatform()
        {
            IsMoving = true;
        }

        protected virtual void StopMovingPlatform()
        {
            IsMoving = false;
            // Fires on every stop, including the end of a Once trip and a ReturnToStart issued
            // while stopped.
            onMovementEnd.Invoke();
        }

        private Vector2 MoveToObjective()
        {
            var origin = transform.position;
            if (targetPositions.Count == 0) { return Vector2.zero; }

            //If has already reached its objective, change objective
            if (origin == targetPositions[currentMovementPositionIndex])
            {
                NextObjective();
                // NextObjective clears isActive when a Once trip ends at the last waypoint, so no
                // step is taken.
                if (!isActive) { return Vector2.zero; }
            }

            //Move towards objective
            Vector3 lerpedPosition = Vector3.MoveTowards(origin, targetPositions[currentMovementPositionIndex],
                movementSpeed * Time.fixedDeltaTime);

            //Pixel perfect position
            Vector3 newPosition = lerpedPosition - origin + pixelPerfectRemainder;
            // The part of the step that Module leaves over is kept for later; only the rest is
            // added to origin and snapped to screen pixels.
            pixelPerfectRemainder = newPosition.Module(Settings<PixelPerfect>.Instance.PixelSize);
            // The returned speed is the snapped displacement over fixedDeltaTime, so riders follow
            // the whole-pixel movement, not the raw MoveTowards step.
            lerpedPosition =
                Settings<PixelPerfect>.Instance.WorldPositionToScreenPixel(
                    origin + (newPosition - pixelPerfectRemainder));

            //Move to pixelPerfect Position
            rigidBody2D.MovePosition(lerpedPosition);

            //Return speed
            return (Vector2) (lerpedPosition - origin) / Time.fixedDeltaTime;
        }

        private void NextObjective()
        {
            //If has velocity, keep the last used velocity briefly before changing index
            if (movableColliderVelocity != Vector2.zero)
            {
                // Freezes movableColliderPreviousVelocity for one fixed step, so riders still read
                // the velocity from before the turn.
                StartCoroutine(SaveLastUsedVelocity());
            }

            //If still have positions to go to
            if (currentMovementPositionIndex < targetPositions.Count - 1)
            {
                currentMovementPositionIndex++;
            } //Else set to first position
            else
            {
                currentMovementPositionIndex = 0;

                switch (platformType)
                {
                    case PlatformTypes.Loop:
                        break;
                    case PlatformTypes.PingPong:
                        // Example: ending at C on A, B, C, the list becomes C, B, A. Index 0 is C,
                        // the current position, so the next step advances straight to B.
                        targetPositions.Reverse();
                        break;
                    case PlatformTypes.Once:
                        StopMovingPlatform();
                        // Restores the original order, so a trip reversed by ReturnToStart is
                        // checked against the original last waypoint.
                        ResetPositions();

                        if (movementPositionList.UseValue &&
                            transform.position != targetPositions[targetPositions.Count - 1])
                        {
                            // Not being at the final waypoint means a return trip has reached the
                            // start, so the platform stays active.
                            currentMovementPositionIndex = 0;
                            movingOnReverse = false;
                        }
                        else
                        {
                            // After a completed forward trip, or with no waypoint list,
                            // FixedUpdate and start on attach stay off until ActivateState or
                            // SetNewMovementPoint.
                            isActive = false;
                        }

                        break;
                }
            }
        }

        private void ReturnToStart()
        {
            if (platformType != PlatformTypes.Once) { return; }
            // movingOnReverse is cleared when a return trip ends, so each trip reverses at most
            // once.
            if (movingOnReverse) { return; }

            if (!IsMoving)
            {
                StopMovingPlatform();
                return;
            }

            // Maps the current target to the waypoint just left, in the reversed list. Example: A,
            // B, C, D heading to index 2 (C) becomes D, C, B, A with index min(4 - 2, 3) = 2,
            // which is B.
            currentMovementPositionIndex = Mathf.Min(targetPositions.Count - currentMovementPositionIndex,
                targetPositions.Count - 1);
            targetPositions.Reverse();
            movingOnReverse = true;
        }

        private IEnumerator SaveLastUsedVelocity()
        {
            isUsingSavedVelocity = true;
            // Waits one fixedDeltaTime of scaled time.
            yield return new WaitForSeconds(Time.fixedDeltaTime);
            isUsingSavedVelocity = false;
        }

        public void AddMovementEndListener(Action listener)
        {
            // Adds a runtime listener; RemoveAllListeners in ClearMovementEndListeners leaves
            // inspector-set listeners in place.
            onMovementEnd.AddListener(listener.Invoke);
        }

        public void ClearMovementEndListeners()
        {
            onMovementEnd.RemoveAllListeners();
        }

        public void SetNewMovementPointWithTime(Vector3 targetPosition, float time, bool autoStartMovement = true)
        {
            // 3 units in 1.5 seconds gives speed 2. A time of zero gives infinite speed, or NaN
            // when already at the target.
            var speed = Vector3.Distance(targetPosition, transform.position) / time;
            SetNewMovementPoint(targetPosition, speed, autoStartMovement);
        }

        public void SetNewMovementPointWithSpeed(Vector3 targetPosition, float speed, bool autoStartMovement = true)
        {
            SetNewMovementPoint(targetPosition, speed, autoStartMovement);
        }

        private void SetNewMovementPoint(Vector3 targetPosition, float speed, bool autoStartMovement)
        {
            // Activates even a platform that ResetState left inactive, and replaces the whole
            // waypoint list with the single point.
            isActive = true;
            movementSpeed = speed;
            currentMovementPositionIndex = 0;
            targetPositions = new List<Vector3> { targetPosition };

            if (!IsMoving)
            {
                // && binds tighter than ||, so this starts when asked, or when startOnAttach is
                // set and something is already attached.
                if (autoStartMovement || startOnAttach && objectsAttached > 0)
                {
                    StartMovingPlatform();
                }
            }
        }

        #endregion

        #region Handler Methods

        private void TriggerEnterHandler()
        {
            // Only sets IsMoving; an inactive platform stays still.
            if (IsMoving) { return; }
            StartMovingPlatform();
        }

        private void TriggerExitHandler()
        {
        }

        private void MoveAttachedObjects(Vector2 speed, bool isUsingPixelPerfect = true)
        {
            if (onMoveAttachedObjects == null) { return; }
            onMoveAttachedObjects(speed, this, isUsingPixelPerfect);
        }

        public virtual float GetDistanceToCharacter(Vector3 characterPosition, Collider2D characterCollider)
        {
            // Horizontal distance between the platform's pivot and the character's position.
            return Math.Abs(transform.position.x - characterPosition.x);
        }

        #endregion

        #endregion

        #region IPlatformable Implementation

        public bool GetPixelPerfectStatus()
        {
            return true;
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public Vector2 GetObjectVelocity()
        {
            // A zero current velocity, as just after reaching a target, falls back to the previous
            // one.
            return movableColliderVelocity == Vector2.zero ? movableColliderPreviousVelocity : movableColliderVelocity;
        }

        public Vector2 GetObjectPreviousVelocity()
        {
            return movableColliderPreviousVelocity == Vector2.zero ? currentSpeed : movableColliderPreviousVelocity;
        }

        public Collider2D GetObjectCollider()
        {
            // Returns the box itself even when GetCollider2D would return its composite.
            return boxCollider2D;
        }

        public Vector3 GetPosition()
        {
            return transform.position;
        }

        #endregion
    }
}
