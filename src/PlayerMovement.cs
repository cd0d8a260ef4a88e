/*
 * Controls the player's movement on top of a PixelPerfectPhysics2D body, turning input axes and
 * ability requests into per-step velocities and queued forces. Initialize subscribes to the body's
 * fall, grounded, jump and wall-hit events, whose handlers update the airborne and ability flags,
 * reset the speed scale and fire buffered jumps. Coyote time and jump buffering are kept as
 * absolute Time.time deadlines, active while the deadline is not earlier than Time.time, and
 * cleared by setting them to 0 or -1. Mask-gated abilities (Mask6 air jump, Mask3 wall jump, Mask2
 * blink) check EquippedMask. States such as raiding, climbing and pipes switch gravity off, and
 * while they are set the handlers ignore fall events.
 */
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using System;
using System.Linq;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    public class PlayerMovement : SGMonoBehaviour
    {
        public float MovementSpeed => movementSpeed;
        public PixelPerfectPhysics2D PixelPhysics2D => physics2D;
        public bool IsClimbing { get; set; }
        public bool IsWallGrabed { get; set; }
        public bool IsInvulnerable { get; set; }
        public bool IsRaiding { get; private set; }
        public bool IsOnPipes { get; private set; }
        public bool IsSpinning { get; private set; }
        public bool IsAirborne { get; private set; }
        public bool IsFeatherFalling { get; private set; }
        public bool IsInStickyRoof { get; private set; }
        public bool NoInput { get; private set; }
        public TowerMask EquippedMask { get; private set; }

        public event Action OnJump;
        public event Action OnWallJump;

        [SerializeField] private PixelPerfectPhysics2D physics2D;

        [Header("Walk")]
        [SerializeField] private float movementSpeed;

        [Header("Jump")]
        [SerializeField] private float jumpForce;
        [SerializeField] private float lowJumpTime;

        [Header("Spin")]
        [SerializeField] private float spinJumpForce;
        [SerializeField] private float lowSpinJumpTime;

        [Header("Jump Buffering")]
        [SerializeField] private int distanceFromGround;
        [SerializeField] private float jumpBufferTimer;

        [Header("Coyote Time")]
        [SerializeField] private float coyoteTimeTimer;

        [Header("Raid")]
        [SerializeField] private float raidMovementSpeedScale;
        [SerializeField] private int pixelDistanceSideOnRaid;
        [SerializeField] private int pixelDistanceForwardOnRaid;
        [SerializeField] private float horizontalRaidForceTime;
        [SerializeField] private float verticalRaidForceTime;

        [Header("Climb")]
        [SerializeField] private float climbingMovementSpeedScale;

        [Header("Pipes")]
        [SerializeField] private float pipesMovementSpeedScale;

        [Header("Mask: Second Jump")]
        [SerializeField] private float secondJumpForce;
        [SerializeField] private float lowSecondJumpTime;

        [Header("Mask: Blink")]
        [SerializeField, NonNegative] private int blinkPixelDistance;
        [SerializeField, NonNegative] private int blinkOffsetPixelDistance;
        [SerializeField, NonNegative] private float blinkFinalSlideForce;
        [SerializeField] private float blinkAnimationTime;

        [Header("Mask: Wall Jump")]
        [SerializeField] private Vector2 wallJumpDirection;
        [SerializeField] private float wallJumpForce;
        [SerializeField] private float wallJumpTime;
        [SerializeField] private float wallGrabGravityScale;
        [SerializeField] private float wallJumpBufferTime;
        [SerializeField] private float wallJumpCoyoteTime;
        [SerializeField] private int wallJumpRayDistance;
        [SerializeField] private LayerMask nonWallGrabTerrainLayerMask;

        [Header("Mask: Feather Fall")]
        [SerializeField] private float floatGravityScale;

        [Header("Sticky Roof Movement")]
        [SerializeField] private float stickyRoofExitForceTime;

        [Header("Magma Pipes")]
        [SerializeField] private float magmaPipesAnimationsMovementSpeedScale;
        [SerializeField] private float magmaSpringGravityScale;
        [SerializeField] private float magmaSpringMovementSpeedScale;

        /// <summary>
        /// Refilled on landing, climbing, raid end, bounces and AddForce with isResetBlink. AirJump
        /// consumes it, allowing one air jump between refills.
        /// </summary>
        private bool canAirJump;
        /// <summary>
        /// Refilled on landing, bounces and AddForce with isResetBlink. Blink clears it on every
        /// attempt, even one that finds no space.
        /// </summary>
        private bool canBlink;

        private float movementSpeedScale;
        /// <summary>
        /// Deadline until which landing replays a buffered ground jump. It is -1 after a reset and
        /// 0 after use.
        /// </summary>
        private float jumpBufferActiveTimeLimit;
        /// <summary>
        /// Deadline until which touching a wall replays a buffered wall jump.
        /// </summary>
        private float wallJumpBufferActiveTimeLimit;
        /// <summary>
        /// Shared by the ground and wall buffers and set by whichever was filled last. It picks a
        /// spin or a plain jump when the buffered jump fires.
        /// </summary>
        private bool isSpinningBuffering;

        /// <summary>
        /// Deadline for jumping after leaving the ground without a jump. It is set once, by the
        /// first fall event that arrives while grounded.
        /// </summary>
        private float coyoteTimeActiveTimeLimit;
        /// <summary>
        /// Deadline set by SetWallJumpCoyoteTime, during which WallJump works without a touching
        /// wall by using lastGrabbedWallDirection.
        /// </summary>
        private float wallJumpCoyoteTimeActiveTimeLimit;

        /// <summary>
        /// Side of the last wall grabbed: Vector2.left or Vector2.right from WallGrab, or zero
        /// after a reset. Only read inside the wall-jump coyote window.
        /// </summary>
        private Vector2 lastGrabbedWallDirection;

        /// <summary>
        /// Must run before any other method: it initializes the physics body, hooks the handlers
        /// below to its events, then resets with no mask. Calling it twice subscribes every handler
        /// twice.
        /// </summary>
        public void Initialize()
        {
            physics2D.Initialize();
            physics2D.OnFall += FallHandler;
            physics2D.OnGrounded += GroundedHandler;
            physics2D.OnJump += JumpHandler;
            physics2D.OnHitWall += WallJumpHandler;
            ResetPlayerMovement(TowerMask.None);
        }

        /// <summary>
        /// Clears all flags and timers, restores the speed scale and the body's physics, and equips
        /// the given mask.
        /// </summary>
        public void ResetPlayerMovement(TowerMask savedMask)
        {
            ResetVariables();
            EquippedMask = savedMask;
            lastGrabbedWallDirection = Vector2.zero;
            ResetMovementSpeedScale();
            physics2D.ResetPhysics();
        }

        private void ResetVariables()
        {
            IsClimbing = false;
            IsRaiding = false;
            IsOnPipes = false;
            IsSpinning = false;
            IsWallGrabed = false;
            IsFeatherFalling = false;
            IsInvulnerable = false;
            IsInStickyRoof = false;

            IsAirborne = false;
            canAirJump = false;
            canBlink = false;

            // Using -1 instead of 0 keeps the buffer expired even when Time.time is 0.
            jumpBufferActiveTimeLimit = -1;
            wallJumpBufferActiveTimeLimit = 0;
            isSpinningBuffering = false;

            coyoteTimeActiveTimeLimit = 0;
            wallJumpCoyoteTimeActiveTimeLimit = 0;
        }

        private void FallHandler()
        {
            // Falls during states that manage their own vertical motion do not count as leaving
            // the ground.
            if (IsClimbing || IsRaiding || IsOnPipes || IsWallGrabed || IsFeatherFalling || IsInStickyRoof)
            {
                return;
            }

            // Only the grounded-to-airborne transition opens the coyote window, so repeated fall
            // events cannot extend it. For example, coyoteTimeTimer 0.1 and a fall at t = 5.0 give
            // a deadline of 5.1, and Jump at 5.05 still succeeds.
            if (!IsAirborne)
            {
                coyoteTimeActiveTimeLimit = Time.time + coyoteTimeTimer;
            }

            IsAirborne = true;
            ResetMovementSpeedScale();
        }

        private void GroundedHandler()
        {
            // Wall grab, feather fall and sticky roof do not block landing here, unlike in
            // FallHandler.
            if (IsClimbing || IsRaiding || IsOnPipes)
            {
                return;
            }

            IsAirborne = false;
            IsSpinning = false;
            canAirJump = true;
            canBlink = true;
            ResetMovementSpeedScale();
            // Landing restores normal gravity, for example after a wall grab or a magma spring.
            physics2D.GravityScale = 1f;
            coyoteTimeActiveTimeLimit = 0f;

            // A jump pressed within jumpBufferTimer before landing fires now. IsAirborne was just
            // cleared, so Jump or SpinJump passes its airborne check and queues the force
            // immediately.
            if (jumpBufferActiveTimeLimit >= Time.time)
            {
                if (isSpinningBuffering)
                {
                    SpinJump();
                }
                else
                {
                    Jump();
                }
                // Cleared after firing so the same press cannot trigger again on a later landing.
                jumpBufferActiveTimeLimit = 0;
            }
        }

        private void JumpHandler()
        {
            // Marks the player airborne on the body's jump event, except in states that manage
            // vertical motion themselves.
            if (IsClimbing || IsRaiding || IsOnPipes || IsInStickyRoof)
            {
                return;
            }

            IsAirborne = true;
            ResetMovementSpeedScale();
        }

        private void WallJumpHandler()
        {
            // Only a wall jump buffered by WallJump within wallJumpBufferTime fires on contact.
            // The buffer is cleared before calling WallJump, so a rejected attempt is not retried
            // on the next hit.
            if (wallJumpBufferActiveTimeLimit < Time.time)
            {
                return;
            }

            wallJumpBufferActiveTimeLimit = 0f;
            WallJump(isSpinningBuffering);
        }


        public void MovementFixedUpdate(float horizontalAxis, float verticalAxis)
        {
            // Called every physics step with raw axes, and the current state's speed scale
            // multiplies both. For example, movementSpeed 5, scale 0.5 and horizontal 1 pass 2.5
            // to the body.
            var scaledMovementSpeed = movementSpeed * movementSpeedScale;
            physics2D.PixelPerfectFixedUpdate(horizontalAxis * scaledMovementSpeed, verticalAxis * scaledMovementSpeed);
            NoInput = horizontalAxis == 0 && verticalAxis == 0;
        }

        /// <summary>
        /// Starts an external push: marks the player airborne, ends climbing and optionally refills
        /// air jump and blink.
        /// </summary>
        public void AddForce(Vector2 forceDirection, float forceValue, float forceTimer, bool isResetBlink = false, bool isOverrideVelocity = true)
        {
            IsAirborne = true;
            IsClimbing = false;
            if (isResetBlink)
            {
                canBlink = true;
                canAirJump = true;
            }

            //clipping prevention
            if (forceDirection.x < 0 && physics2D.IsLeftWallBlocked ||
                forceDirection.x > 0 && physics2D.IsRightWallBlocked)
            {
                // Drops only the blocked component, so the push continues along the open axis; for
                // example, (1, 1) against a right wall becomes (0, 1).
                forceDirection.x = 0;
            }
            if (forceDirection.y > 0 && physics2D.IsRoofed ||
                forceDirection.y < 0 && physics2D.IsGrounded)
            {
                // The same applies vertically: no upward push under a roof and no downward push
                // while grounded.
                forceDirection.y = 0;
            }

            physics2D.QueueForce(forceDirection, forceValue, forceTimer, isOverrideVelocity);
        }

        private void ResetMovementSpeedScale()
        {
            movementSpeedScale = 1;
        }

        /// <summary>
        /// Clears every state flag and timer. Unlike ResetPlayerMovement, it keeps the equipped
        /// mask, speed scale and last grabbed wall.
        /// </summary>
        public void StopAllMovement()
        {
            ResetVariables();
            physics2D.StopAllMovement();
        }

        public void EquipMask(TowerMask towerMask)
        {
            EquippedMask = towerMask;
        }

        public bool Jump()
        {
            // Airborne jumps are allowed only inside the coyote window. Past it, a press close
            // enough above the ground is buffered for GroundedHandler, and the method reports
            // false.
            if (IsAirborne)
            {
                if (coyoteTimeActiveTimeLimit < Time.time)
                {
                    if (physics2D.DetectGround(distanceFromGround))
                    {
                        jumpBufferActiveTimeLimit = Time.time + jumpBufferTimer;
                        isSpinningBuffering = false;
                    }

                    return false;
                }
            }

            coyoteTimeActiveTimeLimit = 0f;
            IsSpinning = false;
            IsClimbing = false;
            IsAirborne = true;
            // On a slope the jump follows the surface normal instead of going straight up. True is
            // returned only when a force was queued.
            physics2D.QueueForce(physics2D.IsInSlope ? physics2D.Raycast2DDown.SlopeNormal : Vector2.up, jumpForce, lowJumpTime);
            OnJump?.Invoke();

            return true;
        }

        /// <summary>
        /// Unconditional jump used for bounces. It skips the coyote and airborne checks, cancels
        /// pending buffers and refills air jump and blink.
        /// </summary>
        public void JumpBounce()
        {
            coyoteTimeActiveTimeLimit = 0f;
            jumpBufferActiveTimeLimit = 0f;
            IsSpinning = false;
            IsClimbing = false;
            canAirJump = true;
            canBlink = true;
            physics2D.QueueForce(Vector2.up, jumpForce, lowJumpTime);
        }

        /// <summary>
        /// Same flow as Jump with spin force and timing. A buffered press here makes the landing
        /// replay a spin jump.
        /// </summary>
        public bool SpinJump()
        {
            if (IsAirborne)
            {
                if (coyoteTimeActiveTimeLimit < Time.time)
                {
                    if (physics2D.DetectGround(distanceFromGround))
                    {
                        jumpBufferActiveTimeLimit = Time.time + jumpBufferTimer;
                        isSpinningBuffering = true;
                    }

                    return false;
                }
            }

            coyoteTimeActiveTimeLimit = 0f;
            IsSpinning = true;
            IsClimbing = false;
            IsAirborne = true;
            physics2D.QueueForce(physics2D.IsInSlope ? physics2D.Raycast2DDown.SlopeNormal : Vector2.up, spinJumpForce, lowSpinJumpTime);
            OnJump?.Invoke();
            return true;
        }

        public void SpinJumpBounce()
        {
            coyoteTimeActiveTimeLimit = 0f;
            jumpBufferActiveTimeLimit = 0f;
            IsSpinning = true;
            IsClimbing = false;
            canAirJump = true;
            canBlink = true;
            physics2D.QueueForce(Vector2.up, spinJumpForce, lowSpinJumpTime);
        }

        public void ChangeToSpinJump()
        {
            IsSpinning = true;
        }

        public bool AirJump()
        {
            if (EquippedMask != TowerMask.Mask6)
            {
                return false;
            }
            if (!IsAirborne)
            {
                return false;
            }
            if (!canAirJump)
            {
                return false;
            }

            // Needs Mask6, being airborne and an unused air jump. It always pushes straight up and
            // clears the coyote and ground buffers so neither fires afterwards.
            coyoteTimeActiveTimeLimit = 0f;
            jumpBufferActiveTimeLimit = 0f;
            IsClimbing = false;
            physics2D.QueueForce(Vector2.up, secondJumpForce, lowSecondJumpTime);
            canAirJump = false;
            return true;
        }

        public bool WallJump(bool isSpinJump)
        {
            if (!IsAirborne)
            {
                return false;
            }
            if (EquippedMask != TowerMask.Mask3)
            {
                return false;
            }
            // Without a wall-coyote window and with no wall touching, the press can only be
            // buffered. A wall within wallJumpRayDistance arms the buffer that WallJumpHandler
            // fires on contact.
            if (wallJumpCoyoteTimeActiveTimeLimit < Time.time &&
                !physics2D.IsLeftWallBlocked && 
                !physics2D.IsRightWallBlocked)
            {
                if (physics2D.DetectWall(wallJumpRayDistance))
                { 
                    wallJumpBufferActiveTimeLimit = Time.time + wallJumpBufferTime;
                    isSpinningBuffering = isSpinJump;
                }

                return false;
            }
            // A touching wall is rejected when it is an inclined roof, or when CanGrabWall finds
            // only hits on layers in nonWallGrabTerrainLayerMask.
            if ((physics2D.IsLeftWallBlocked && (physics2D.IsInLeftInclinedRoof || !CanGrabWall(physics2D.Raycast2DLeft))) ||
                (physics2D.IsRightWallBlocked && (physics2D.IsInRightInclinedRoof || !CanGrabWall(physics2D.Raycast2DRight))))
            {
                return false;
            }

            Vector2 newWallJumpDirection;
            // Inside the coyote window the side comes from the last grab; otherwise it comes from
            // the blocked side. wallJumpDirection is used unchanged off a left wall and mirrored
            // off a right one; for example, (1, 2) becomes (-1, 2).
            if (wallJumpCoyoteTimeActiveTimeLimit > Time.time)
            {
                newWallJumpDirection = lastGrabbedWallDirection == Vector2.left ?
                    wallJumpDirection :
                    wallJumpDirection.WithX(-wallJumpDirection.x);
            }
            else
            {
                newWallJumpDirection = physics2D.IsLeftWallBlocked ?
                                          wallJumpDirection :
                                          wallJumpDirection.WithX(-wallJumpDirection.x);
            }
            
            // Clearing both timers makes this jump use up the coyote window and any buffer.
            wallJumpCoyoteTimeActiveTimeLimit = 0f;
            wallJumpBufferActiveTimeLimit = 0f;
            physics2D.QueueForce(newWallJumpDirection, wallJumpForce, wallJumpTime);
            IsSpinning = isSpinJump;
            OnWallJump?.Invoke();
            return true;
        }

        public void Raid()
        {
            // Enters a raid with zero gravity, the raid speed scale and a stopped body.
            // FallHandler and GroundedHandler ignore events until EndRaid.
            IsRaiding = true;
            IsAirborne = true;
            movementSpeedScale = raidMovementSpeedScale;
            physics2D.GravityScale = 0;
            physics2D.StopAllMovement();
        }

        public void MoveOnRaid(Vector2 stepDirection, Vector2 raidDirection)
        {
            // Offsets are pixel counts turned into world units by the pixel size. The step moves
            // sideways and the forward part advances along the raid, and both are applied to the
            // current position at once.
            var stepModifier = pixelDistanceSideOnRaid * Settings<PixelPerfect>.Instance.PixelSize * stepDirection.Normalized(4).To3DXY();
            var forwardModifier = pixelDistanceForwardOnRaid * Settings<PixelPerfect>.Instance.PixelSize * raidDirection.Normalized(4).To3DXY();

            PixelPhysics2D.SetTo(transform.position + stepModifier + forwardModifier);
        }

        public void EndRaid(Vector2 raidDirection)
        {
            IsRaiding = false;
            canAirJump = true;

            ResetMovementSpeedScale();
            physics2D.GravityScale = 1;
            physics2D.StopAllMovement();
            physics2D.IsHoldingForce = false;

            // Scaled speed divided by the fixed step; for example, raidMovementSpeedScale 2,
            // movementSpeed 3 and fixedDeltaTime 0.02 give 300.
            var forceValue = raidMovementSpeedScale * movementSpeed / Time.fixedDeltaTime; 

            // A purely horizontal raid (y == 0) holds the force for horizontalRaidForceTime, and
            // any other direction for verticalRaidForceTime. AddForce still zeroes components that
            // point into walls.
            AddForce(raidDirection, forceValue, raidDirection.y == 0 ? horizontalRaidForceTime : verticalRaidForceTime);
        }

        public void Climb()
        {
            // Climbing counts as grounded for the handlers: IsAirborne is cleared and an air jump
            // is granted. Gravity is off, and speed uses the climbing scale.
            IsClimbing = true;
            IsAirborne = false;
            canAirJump = true;
            movementSpeedScale = climbingMovementSpeedScale;
            physics2D.GravityScale = 0;
            physics2D.StopAllMovement();
        }

        public void MoveOnPipe(Collider2D pipeCollider)
        {
            IsOnPipes = true;
            IsAirborne = false;
            movementSpeedScale = pipesMovementSpeedScale;
            physics2D.GravityScale = 0;

            // Collision with this pipe and the body's raycasts are both turned off, so LeavePipe
            // must receive the same collider to restore them.
            physics2D.DisableRaycasts();
            physics2D.IgnoreCollision(pipeCollider, true);

            physics2D.StopAllMovement();
        }

        public void LeavePipe(Collider2D pipeCollider)
        {
            IsOnPipes = false;

            physics2D.EnableRaycasts();
            physics2D.IgnoreCollision(pipeCollider, false);

            // Gravity returns to normal, while the speed scale stays at the pipe value until a
            // fall, jump or grounded event resets it.
            physics2D.GravityScale = 1;

            physics2D.StopAllMovement();
        }

        public void StartMagmaPipeAnimationState(Collider2D pipeCollider)
        {
            // Like MoveOnPipe, but leaves IsAirborne as it was and uses the magma animation speed
            // scale.
            IsOnPipes = true;
            physics2D.GravityScale = 0;
            movementSpeedScale = magmaPipesAnimationsMovementSpeedScale;

            physics2D.DisableRaycasts();
            physics2D.IgnoreCollision(pipeCollider, true);

            physics2D.StopAllMovement();
        }

        public void StartMagmaSpring(Collider2D pipeCollider)
        {
            // Clearing IsOnPipes lets the fall, grounded and jump handlers respond again, and
            // collision with the pipe is restored.
            IsOnPipes = false;
            physics2D.IgnoreCollision(pipeCollider, false);

            physics2D.GravityScale = magmaSpringGravityScale;
            movementSpeedScale = magmaSpringMovementSpeedScale;

            physics2D.StopAllMovement();
        }

        public void MoveToPipeFinalPosition(Vector3 finalPosition)
        {
            // Advances by movementSpeed × pipe scale × fixed step per call; for example, 5 × 2 ×
            // 0.02 = 0.2 units.
            physics2D.MoveTowards(finalPosition, movementSpeed * pipesMovementSpeedScale * Time.fixedDeltaTime);
        }

        private bool CheckBlinkSpace(Vector2 boxCollider2DPosition, Vector3 colliderSize, Vector2 blinkDistance)
        {
            var castPosition = boxCollider2DPosition + blinkDistance;
            // A BoxCast with zero direction and zero distance only tests overlap at the shifted
            // position. A true result means the box fits there with nothing on the collision layer
            // mask.
            var hit = Physics2D.BoxCast(castPosition, colliderSize, 0, Vector2.zero, 0, physics2D.DetectForCollisionLayerMask);
            DrawBlinkDetectionSquares(castPosition, colliderSize);
            return !hit;
        }

        public bool Blink(Vector2 direction)
        {
            if (EquippedMask != TowerMask.Mask2)
            {
                return false;
            }
            if (!canBlink)
            {
                return false;
            }

            // The blink is consumed and movement stopped before the search. A blink that finds no
            // space still uses the charge and returns true.
            canBlink = false;
            physics2D.StopAllMovement();

            var colliderSize = physics2D.BoxCollider2D.UnityBoxCollider2D.bounds.size;
            var boxCollider2DPosition = physics2D.BoxCollider2D.transform.position;
            var orginalPixelDetection = blinkPixelDistance * Settings<PixelPerfect>.Instance.PixelSize;

            var offset = transform.position - boxCollider2DPosition; //to position player with boxCollider2D position
            var hasValidSpace = CheckBlinkSpace(boxCollider2DPosition, colliderSize, orginalPixelDetection * direction); //raycast forwards

            // The forward search starts again at the full distance and grows one pixel per try,
            // blinkOffsetPixelDistance + 1 tries in all; for example, 10, 11 and 12 pixels for
            // distance 10 and offset 2.
            if (!hasValidSpace)
            {
                var newForwardPixelDetection = orginalPixelDetection;
                for (int i = 0; i <= blinkOffsetPixelDistance; i++)
                {
                    hasValidSpace = CheckBlinkSpace(boxCollider2DPosition, colliderSize, newForwardPixelDetection * direction); //raycast forwards
                    if (hasValidSpace)
                    {
                        orginalPixelDetection = newForwardPixelDetection;
                        break;
                    }

                    newForwardPixelDetection += Settings<PixelPerfect>.Instance.PixelSize;
                }
            }
            // The backward search then shrinks from the full distance one pixel at a time down to
            // zero; for example, 10, 9, … 0 pixels.
            if (!hasValidSpace)
            {
                var newBackwardPixelDetection = orginalPixelDetection;
                for (int i = 0; i <= blinkPixelDistance; i++)
                {
                    hasValidSpace = CheckBlinkSpace(boxCollider2DPosition, colliderSize, newBackwardPixelDetection * direction); //raycast backwards
                    if (hasValidSpace)
                    {
                        orginalPixelDetection = newBackwardPixelDetection;
                        break;
                    }

                    newBackwardPixelDetection -= Settings<PixelPerfect>.Instance.PixelSize;
                }
            }

            var desiredTeleportPostion = boxCollider2DPosition + orginalPixelDetection * (Vector3)direction;

            if (hasValidSpace)
            {
                // Adding offset back turns the found collider position into the transform
                // position.
                var teleportDestination = desiredTeleportPostion + offset;

                // Raycasts at the destination decide the slide. If a wall is beside the landing
                // spot, the body only teleports, with no follow-up force.
                physics2D.CheckRaycastOnPosition(teleportDestination);
                if (!physics2D.IsLeftWallBlocked && !physics2D.IsRightWallBlocked)
                {
                    physics2D.QueueForce(direction, blinkFinalSlideForce, blinkAnimationTime);
                }
                physics2D.TeleportTo(teleportDestination);
            }

            return true;
        }

        public void WallGrab()
        {
            // Records which wall was grabbed for the coyote wall jump, recording right when
            // neither side is blocked. Gravity becomes wallGrabGravityScale, and FallHandler
            // ignores falls while IsWallGrabed is set.
            IsAirborne = true;
            IsWallGrabed = true;
            lastGrabbedWallDirection = physics2D.IsLeftWallBlocked ?
                Vector2.left :
                Vector2.right;
            physics2D.GravityScale = wallGrabGravityScale;
            physics2D.StopAllMovement();
        }

        public void SetWallJumpCoyoteTime()
        {
            // Opens a window of wallJumpCoyoteTime seconds during which WallJump works away from
            // the wall.
            wallJumpCoyoteTimeActiveTimeLimit = Time.time + wallJumpCoyoteTime;
        }

        public bool CanGrabWall(PixelPerfectRaycast2D raycast)
        {
            // True if any valid hit's layer bit is outside the mask. For example, a hit on layer 8
            // has bit 256 and counts only if the mask lacks that bit. With no hits the result is
            // false.
            return raycast.Hits.Any(hit => hit && ((1 << hit.GameObject.layer) & nonWallGrabTerrainLayerMask) == 0);
        }

        public void FeatherFall()
        {
            // Lowered gravity plus IsFeatherFalling make FallHandler ignore falls until
            // ResetGravityScale.
            physics2D.GravityScale = floatGravityScale;
            IsFeatherFalling = true;
        }

        public void ResetGravityScale()
        {
            physics2D.GravityScale = 1f;
            IsFeatherFalling = false;
        }

        public void StickToRoof(bool spinState)
        {
            IsSpinning = spinState;
            physics2D.GravityScale = 0f;
            IsInStickyRoof = true;
            // Makes the scaled speed exactly 1, so the axis values reach the body unscaled; for
            // example, movementSpeed 5 gives scale 0.2.
            movementSpeedScale = 1 / movementSpeed;
        }

        public void LeaveStickyRoof(float stickyRoofSpeed, Vector2 movementDirection)
        {
            IsInStickyRoof = false;
            IsAirborne = true;
            // ResetGravityScale also clears IsFeatherFalling.
            ResetGravityScale();
            ResetMovementSpeedScale();
            // The absolute speed is divided by the fixed step, pushing along movementDirection for
            // stickyRoofExitForceTime; for example, |-0.1| / 0.02 = 5.
            physics2D.QueueForce(movementDirection, Mathf.Abs(stickyRoofSpeed) / Time.fixedDeltaTime, stickyRoofExitForceTime);
        }

        public void SetMovementSpeedScale(float scale)
        {
            // The value lasts until a fall, jump or grounded event, or another state change,
            // resets the scale.
            this.movementSpeedScale = scale;
        }

        private void DrawBlinkDetectionSquares(Vector3 castPosition, Vector3 colliderSize)
        {
        }
    }
}
