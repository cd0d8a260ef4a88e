/*
 * Runs a flying enemy that sleeps until a collider enters its vision field, then drops, hovers and
 * flies off in the player's direction. DetectPlayerHandler records the player and the drop target
 * and calls WakeUp; the wake-up tween's completion starts HoldPosition, which calls StartFlying
 * after waitTime. StartFlying uses upward raycasts to look for a level ceiling ahead. If it finds
 * one it selects FlyToPoint, a quadratic Bezier flight to that spot; if not, it selects
 * FlyToIninity, an endless horizontal flight. While isFlying is set, FixedUpdate runs the chosen
 * currentState each fixed step. currentTween and dudeCoroutines hold the running motion, so stun,
 * hit, death and reset can pause or stop it.
 */
using DigitalRuby.Tween;
using Gamelogic.Extensions;
using ObveRio.Creator;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestFlyFlyDude : TestEnemy, IHittable
    {
        [Header("FlyFlyDude Elements")]
        [SerializeField] private OnTrigger2DAction visionField = default;
        [SerializeField] private PixelPerfectBoxCollider2D visionFieldCollider = default;
        [SerializeField] private OnTrigger2DAction attackField = default;
        [SerializeField] private PixelPerfectBoxCollider2D attackCollider = default;
        [SerializeField] private InteractiveJumpableTrigger jumpTrigger = default;
        [SerializeField] private PixelPerfectTransform pixelTransform = default;

        [Header("FlyFlyDude Data")]
        [SerializeField] private bool isFlyStraightMode = default;
        [SerializeField] private float timeBetweenAttacks = default;
        [NonNegative]
        [SerializeField] private int attackDamage = default;
        [NonNegative]
        [SerializeField] private int wakeUpFallPixelDistance = default;
        [SerializeField] private AnimationCurve wakeUpAnimationCurve;
        [NonNegative]
        [SerializeField] private float waitTime = default;
        [NonNegative]
        [SerializeField] private int startingFlyingDistance = default;
        [NonNegative]
        [SerializeField] private int maxFlyingDistance = default;
        [SerializeField] private float lookForRoofDistance = default;
        [SerializeField] private float raycastPositionDistance = default;
        [SerializeField] private int lookForCollisionTries = default;
        [SerializeField] private int jumpDamage = default;
        [SerializeField] private float bezierCurvePointDistance = default;
        [SerializeField] private float totalFlyTime = default;
        [SerializeField] private LayerMask detectForCollisionLayerMask;
        [SerializeField] private float landingDistanceFromRoof = default;
        [Header("Default Fly")]
        [SerializeField] private float defaultFlightHeight = default;
        [SerializeField] private AnimationCurve defaultFlightCurve = default;
        [SerializeField] private float defaultMovementSpeed = default;
        [SerializeField] private float defaultAnimationTime = default;

        /// <summary>
        /// isActive blocks new detections while the enemy is awake; isEndAnimationPlaying marks
        /// that the landing animation has started during FlyToPoint.
        /// </summary>
        private bool isActive;
        private bool isFlying;
        private bool isEndAnimationPlaying;

        private FloatTween currentTween;

        private List<Coroutine> dudeCoroutines;

        //Movement Data
        private Vector3 wakeUpFinalPosition;
        private Vector3 flyFinalPosition;
        private Vector3 bezierCurvePoint;
        private Vector3 lookingDirection;
        private float currentFlyTime;

        //PlayerTransform
        private Transform playerTransform;

        //Control Test Data
        private delegate void CurrentState();

        /// <summary>
        /// Movement step for the current flight, called from FixedUpdate; it is null while the
        /// enemy is not flying.
        /// </summary>
        private CurrentState currentState;

        /// <summary>
        /// Upward raycast results from the collider's left and right edges, shared by StartFlying,
        /// ShouldKeepLookingUp and CanLandOnPosition.
        /// </summary>
        private RaycastHit2D leftHit;
        private RaycastHit2D rightHit;

        #region Main Overriden Methods

        public override void InitializeInternalData()
        {
            jumpTrigger.OnJumpFromTop += TakeJumpDamageHandler;
            visionField.OnTriggerEnter += DetectPlayerHandler;
            attackField.OnTriggerEnter += HitPlayerHandler;

            dudeCoroutines = new List<Coroutine>();

            OnEnemyKilled += DeathHandler;
            OnEnemyHitted += RecoverFromHitHandler;
            OnRecoveredFromStun += RecoverFromStun;
        }

        public override void ResetInternalData()
        {
            animator.PlayIdle();
            isActive = false;
            isFlying = false;
            isEndAnimationPlaying = false;
            visionFieldCollider.Enable();
            attackCollider.Enable();
            // Cleared together with isFlying so FixedUpdate does not call a null delegate after a
            // reset.
            currentState = null;

            transform.position = initialPosition;
            StopCoroutinesAndTween();
        }

        private void StopCoroutinesAndTween()
        {
            if(currentTween != null)
            {
                // Stopping with DoNotModify does not apply the tween's end value, so the reset
                // position set above stays.
                currentTween.Stop(TweenStopBehavior.DoNotModify);
                currentTween = null;
            }

            foreach (var coroutines in dudeCoroutines)
            {
                StopCoroutine(coroutines);
            } 
        }

        public override void SaveInternalData()
        {
        }
        #endregion

        #region IHittable Methods

        public void Bounce()
        {
        }

        public void Bounce(Vector2 forceDirection, float forceValue, float forceTimer, bool isResetBlink = false, bool isOverrideVelocity = true)
        {
        }

        public void FullDamage()
        {
            // FullDamage kills outright and runs the death cleanup directly.
            TakeDamage(maxHP);
            DeathHandler();
        }

        public Vector3 GetCharacterPosition()
        {
            return transform.position;
        }

        public CharacterTypes GetCharacterType()
        {
            return CharacterTypes.FlyFlyDude;
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public bool IsAlive()
        {
            return isAlive;
        }

        public void Push(Vector2 forceDirection, float forceValue, float forceTime)
        {
        }

        public void Stun(float stunDuration)
        {
            // Pausing freezes a wake-up or straight-flight tween midway; FixedUpdate also skips
            // the flight state while the enemy is stunned.
            if(currentTween != null)
            {
                currentTween.Pause();
            }
            GetStunned(stunDuration);
        }

        public void RecoverFromStun()
        {
            if(currentTween != null)
            {
                currentTween.Resume();
            }

            // Still mid-flight, so the fly animation resumes. Otherwise, if the enemy is asleep or
            // landing, the wake-up animation plays with false and then settles to idle.
            if (currentState != null && !isEndAnimationPlaying)
            {
                animator.PlayFly();
                return;
            }

            if (!isActive || isEndAnimationPlaying)
            {
                animator.PlayWakeUp(false,
                    delegate
                    {
                        animator.PlayIdle();
                    }
                );
            }
        }

        public void StopAllMovement()
        {
        }

        public TestCharacterHitState TakeDamage(int damage, Vector3 attackerPosition)
        {
            // Any damage amount goes through FullDamage, so the result is KilledAdversary unless
            // the enemy survives it.
            FullDamage();

            return isAlive ? TestCharacterHitState.BlockedByAdversary : TestCharacterHitState.KilledAdversary;
        }
        #endregion

        #region Movement Methods

        private void WakeUp()
        {
            //Play Wake Up
            animator.PlayWakeUp(true);

            // The drop distance is given in pixels: 8 pixels with a pixel size of 0.0625 gives 0.5
            // units.
            var wakeUpDistance = wakeUpFallPixelDistance * Settings<PixelPerfect>.Instance.PixelSize;
            Vector3 wakeUpPosition = transform.position;

            // Runs from 0 to 1 over the wake-up animation's length and sets y to the start y plus
            // the curve value times the drop distance, so the final height depends on the curve.
            currentTween = TweenFactory.Tween(null, 0f, 1f, animator.GetAnimationTimeLength(EnemyAnimations.WakeUp), TweenScaleFunctions.Linear,
                (progress) =>
                {
                    pixelTransform.Position = pixelTransform.Position.WithY(wakeUpPosition.y 
                        + (wakeUpAnimationCurve.Evaluate(progress.CurrentValue) * wakeUpDistance));
                },
                (completion) =>
                {
                    animator.PlayFly();
                    // Stored so death or reset can stop the hover before the flight starts.
                    dudeCoroutines.Add(StartCoroutine(HoldPosition()));
                    isActive = true;
                }
            );
        }

        private IEnumerator HoldPosition()
        {
            yield return new WaitForSeconds(waitTime);
            while (isStunned)
            {
                yield return null;
            }
            StartFlying();
        }

        private void StartFlying()
        {
            // Half the collider width, used to place one ray at each edge of the collider.
            var raycastCenter = enemyCollider.Bounds.extents.x;
            var currentPosition = transform.position.WithIncY(-raycastPositionDistance);

            LookAtPlayer();
            animator.PlayFly();

            if (!isFlyStraightMode)
            {
                //Find a spot in the Air that doesn´t have a collider above it´s head
                for (float i = startingFlyingDistance; i <= maxFlyingDistance; i += Settings<PixelPerfect>.Instance.PixelSize)
                {
                    // Candidate spots step one pixel at a time, from startingFlyingDistance to
                    // maxFlyingDistance ahead in the looking direction, starting
                    // raycastPositionDistance below the current position.
                    var raycastPosition = currentPosition.WithIncX(i * lookingDirection.x);

                    var counter = 0;
                    // While a ray starts inside a collider, the origin rises one unit per try and
                    // the ray shortens by the same amount, so every try reaches the same top
                    // height.
                    do
                    {
                        leftHit = Physics2D.Raycast(raycastPosition.WithIncX(-raycastCenter).WithIncY(counter), Vector2.up, lookForRoofDistance - counter, (int)detectForCollisionLayerMask);
                        rightHit = Physics2D.Raycast(raycastPosition.WithIncX(raycastCenter).WithIncY(counter), Vector2.up, lookForRoofDistance - counter, (int)detectForCollisionLayerMask);
                        counter++;
                    }
                    while (ShouldKeepLookingUp(counter));

                    if (CanLandOnPosition())
                    {
                        // The landing spot sits under the middle of the ceiling hit,
                        // landingDistanceFromRoof below it.
                        flyFinalPosition = leftHit.point.WithIncX(raycastCenter).WithIncY(-landingDistanceFromRoof);
                        // This reduces to flyFinalPosition moved down by bezierCurvePointDistance:
                        // with a destination of (5, 3) and a distance of 2, the control point is
                        // (5, 1), straight below the spot.
                        bezierCurvePoint = wakeUpFinalPosition + (flyFinalPosition - wakeUpFinalPosition).WithIncY(-bezierCurvePointDistance);
                        currentFlyTime = 0f;
                        isFlying = true;
                        isEndAnimationPlaying = false;
                        currentState = FlyToPoint;
                        return;
                    }
                    //Player hit a ramp, try to fly a little longer
                    if (lookingDirection.x > 0 && rightHit && rightHit.distance == 0 || (lookingDirection.x < 0 && leftHit && leftHit.distance == 0))
                    {
                        i += enemyCollider.Bounds.size.x;
                    }
                }
            }

            //Couldn't find a spot, so it will try to fly in a straight path
            currentState = FlyToIninity;
            isFlying = true;
            // The tween drives only the height, from wakeUpFinalPosition.y plus the curve value
            // times defaultFlightHeight. FlyToIninity moves x every fixed step with no end, and y
            // keeps the tween's last value.
            currentTween = TweenFactory.Tween(null, 0f, 1f, defaultAnimationTime, TweenScaleFunctions.Linear,
                (progress) =>
                {
                    pixelTransform.Position = pixelTransform.Position.WithY(wakeUpFinalPosition.y
                        + (defaultFlightCurve.Evaluate(progress.CurrentValue) * defaultFlightHeight));
                },
                (completion) =>
                {
                }
            );
        }

        private bool ShouldKeepLookingUp(int counter)
        {
            if (counter > lookForCollisionTries)
            {
                return false;
            }

            if (!leftHit || !rightHit)
            {
                return false;
            }

            // The climb continues only while both rays hit and at least one of them starts inside
            // a collider; a miss or two clean hits stop it.
            if (leftHit.distance == 0 || rightHit.distance == 0)
            {
                return true;
            }

            return false;
        }

        private void LookAtPlayer()
        {
            if (!playerTransform)
            {
                return;
            }

            // Faces the player's side; at equal x the current forward is kept as the looking
            // direction.
            if (transform.position.x > playerTransform.position.x)
            {
                forward = Vector3.left;
                animator.UnFlip();
                lookingDirection = Vector3.left;
            }
            else if (transform.position.x < playerTransform.position.x)
            {
                lookingDirection = Vector3.right;
                forward = Vector3.right;
                animator.Flip();
            }
            else
            {
                lookingDirection = forward;
            }
        }

        [InspectorButton]
        private void FlipEnemy()
        {
            if(forward == Vector2.left)
            {
                forward = Vector2.right;
                animator.Flip();
            }
            else
            {
                forward = Vector2.left;
                animator.UnFlip();
            }
        }

        private bool CanLandOnPosition()
        {
            // Landing needs a ceiling above both edges, neither ray starting inside a collider,
            // and equal hit distances, so the ceiling is level across the collider's width.
            if (!leftHit || !rightHit)
            {
                return false;
            }

            if (leftHit.distance == 0 || rightHit.distance == 0)
            {
                return false;
            }

            if (leftHit.distance != rightHit.distance)
            {
                return false;
            }

            return true;
        }

        private void ActivateVisionField()
        {
            visionFieldCollider.Enable();
        }
        #endregion

        #region InputVoids

        private void FixedUpdate()
        {
            if (!isFlying || isStunned)
            {
                return;
            }
            currentState();
        }

        private void FlyToPoint()
        {
            // The clamp makes the final step land exactly on totalFlyTime, so the end check below
            // matches even when the accumulated time overshoots.
            if (currentFlyTime > totalFlyTime)
            {
                currentFlyTime = totalFlyTime;
            }
            // This is the De Casteljau form of a quadratic Bezier. At t = 0.5 with start (0,0),
            // control (4,-2) and end (4,2), the two lerps give (2,-1) and (4,0), and the point is
            // (3,-0.5).
            var xb_yc = Vector3.Lerp(wakeUpFinalPosition, bezierCurvePoint, currentFlyTime / totalFlyTime);
            var yc_zb = Vector3.Lerp(bezierCurvePoint, flyFinalPosition, currentFlyTime / totalFlyTime);

            var xbzb = Vector3.Lerp(xb_yc, yc_zb, currentFlyTime / totalFlyTime);

            pixelTransform.Position = xbzb;   

            // The landing animation starts once, when the remaining time is no longer than the
            // wake-up animation.
            if(totalFlyTime - currentFlyTime <= animator.GetAnimationTimeLength(EnemyAnimations.WakeUp) && !isEndAnimationPlaying)
            {
                animator.PlayWakeUp(false,
                    delegate
                    {
                        animator.PlayIdle();
                    }
                );

                isEndAnimationPlaying = true;
            }    

            if (currentFlyTime == totalFlyTime)
            {
                isFlying = false;
                isActive = false;
                currentState = null;
                // The vision field comes back only after timeBetweenAttacks, so the enemy cannot
                // wake again at once; the call is stored in the base class's enemyCoroutine list.
                enemyCoroutine.Add(Invoke(ActivateVisionField, timeBetweenAttacks));        
            }

            currentFlyTime += Time.fixedDeltaTime;
        }

        private void FlyToIninity()
        {
            pixelTransform.Position = pixelTransform.Position.WithIncX(defaultMovementSpeed * Time.fixedDeltaTime * lookingDirection.x);
        }
        #endregion

        #region EventHandlers

        private bool TakeJumpDamageHandler(IHittable character, bool isHittingOthers, bool isSpinning)
        {
            // Returns false when the enemy is dead, so the caller sees the jump as not handled.
            if (!isAlive)
            {
                return false;
            }

            character.Bounce();

            // While the enemy is in its hit state the jumper still bounces, but no damage is
            // taken.
            if (wasHitted)
            {
                return true;
            }

            if (isSpinning)
            {
                FullDamage();
            }
            else
            {
                TakeDamage(jumpDamage);
            }

            return true;
        }

        private void DetectPlayerHandler()
        {
            if(this.isActive)
            {
                return;
            }
            // Disabled so further entries do not restart the wake-up; ActivateVisionField turns it
            // back on after a flight.
            visionFieldCollider.Disable();

            this.playerTransform = visionField.ObjectCollider.transform;
            // Recorded before WakeUp; it is the start point of the Bezier flight and the base
            // height of the straight flight.
            wakeUpFinalPosition = transform.position.WithIncY(-(wakeUpFallPixelDistance * Settings<PixelPerfect>.Instance.PixelSize));
            WakeUp();
        }

        private void DeathHandler()
        {
            StopCoroutinesAndTween();
            attackCollider.Disable();
            isFlying = false;
        }

        private void RecoverFromHitHandler()
        {
            if (currentState != null)
            {
                // Waits for the hit animation, then goes back to flying or to the wake-up and idle
                // sequence, the same choice RecoverFromStun makes.
                dudeCoroutines.Add(Invoke(()=>
                {
                    animator.PlayFly();
                }, animator.GetAnimationTimeLength(EnemyAnimations.Hitted)));
                return;
            }

            if (!isActive || isEndAnimationPlaying)
            {
                dudeCoroutines.Add(Invoke(()=> 
                {
                    animator.PlayWakeUp(false,
                    delegate
                    {
                        animator.PlayIdle();
                    }
                    );
                },animator.GetAnimationTimeLength(EnemyAnimations.Hitted)));
            }
        }

        private void HitPlayerHandler()
        {
            if (!isAlive || wasHitted)
            {
                return;
            }
            var hitCharacter = attackField.ObjectCollider.GetComponentInParent<IHittable>();
            hitCharacter.TakeDamage(attackDamage, transform.position);
        }
        #endregion
    }
}
