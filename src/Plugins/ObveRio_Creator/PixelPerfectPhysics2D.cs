/*
 * Moves a box-shaped character on a pixel grid once per fixed step, without relying on the physics
 * engine's collision response. Each PixelPerfectFixedUpdate call first refreshes four ray fans
 * (up, right, down, left) to derive contact flags such as ground, roof, walls, inclinations,
 * slope, stairs and ice. It then resolves overlaps by nudging the transform one pixel and
 * re-running the whole step. Otherwise it builds a velocity from input, momentum, gravity, queued
 * forces and moving-platform velocity, caps it, snaps it to pixel positions, clips it against the
 * nearest cast hit and writes it to the rigidbody. Moving platforms feed their velocity back
 * through MoveFromPlatformHandler, which they receive on attach. Initialize or ResetPhysics has to
 * run before the first step, because VelocityHits and slopeRaycastDistance are set up there.
 */
using System;
using Gamelogic.Extensions;
using ObveRio.Creator.Extensions;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Debug = UnityEngine.Debug;
using Gamelogic.Extensions.Algorithms;


namespace ObveRio.Creator
{
    using CE = ColliderExtensions;
    using PP = Settings<PixelPerfect>;
    using static PhysicsExtensions;

    [RequireComponent(typeof(PixelPerfectRigidbody2D))]
    public class PixelPerfectPhysics2D : SGMonoBehaviour
    {
        [Header("Configuration")]
        [Title("Gravity")]
        [SerializeField] private float gravity = 0;
        /// <summary>
        /// Cap on the length of TotalVelocity, applied only while no moving platform is attached.
        /// With the default 0, any non-zero velocity off platforms is scaled down to zero.
        /// </summary>
        [SerializeField, NonNegative] private float maxVelocity = 0;
        /// <summary>
        /// Amount by which the horizontal momentum moves toward zero each step while not grounded.
        /// </summary>
        [SerializeField, NonNegative] private float horizontalAirDrag = 0;
        /// <summary>
        /// Amount by which the horizontal momentum moves toward zero each grounded step on terrain
        /// that is not ice.
        /// </summary>
        [SerializeField, NonNegative] private float horizontalGroundFriction = 0;
        [Title("Forces")]
        [SerializeField, Positive] private float fallGravityMultiplier = 0;
        /// <summary>
        /// Extra gravity factor used while rising without IsHoldingForce once externalForceTimer
        /// has run out, which shortens a rise that is released early.
        /// </summary>
        [SerializeField, Positive] private float interruptedForceGravityMultiplier = 0;
        [Title("Slope")]
        [SerializeField, Positive] private float slopeAcceleration = 0;
        /// <summary>
        /// Seconds added to the current time for externalForceTimer on every slope step, which
        /// suspends friction and the interrupted-force gravity for that long after leaving the
        /// slope.
        /// </summary>
        [SerializeField, NonNegative] private float slopeMomentumTimer = 0;
        /// <summary>
        /// Upper bound on the length of momentumVelocity gained on slopes.
        /// </summary>
        [SerializeField, NonNegative] private float maxSlopeMomentum = 0;
        /// <summary>
        /// Slope angle in degrees that is passed to the slope checks. It also sets how far the
        /// diagonal corner probes reach (see Initialize).
        /// </summary>
        [SerializeField, NonNegative] private float minSlopeAngle = 0;
        /// <summary>
        /// Derived in Initialize and shown read-only in the inspector. It is the reach of the
        /// diagonal inclination probes and of the slope casts.
        /// </summary>
        [SerializeField, ReadOnly] private float slopeRaycastDistance = 0;
        [Title("Ice")]
        [SerializeField] private float iceInputRate = 0;
        /// <summary>
        /// Friction that replaces horizontalGroundFriction while grounded on ice.
        /// </summary>
        [SerializeField] private float iceFriction = 0;
        /// <summary>
        /// Layers that count as ice. Only ice under the down fan with no other collision layer
        /// makes IsInIceTerrain true.
        /// </summary>
        [SerializeField] private LayerMask iceLayerMask = default;
        [Title("Detection")]
        [SerializeField] private LayerMask detectForCollisionLayerMask = default;
        /// <summary>
        /// Layers that CheckForMovingPlatform tests before it looks for IPlatformable components
        /// under the character.
        /// </summary>
        [SerializeField] private LayerMask detectMovingObjectLayerMask = default;
        [Header("Elements")]
        [Title("Collider")]
        [SerializeField] private PixelPerfectRigidbody2D rigidBody2D = default;
        [SerializeField] private PixelPerfectBoxCollider2D boxCollider2D = default;
        [Title("Raycasts")]
        [SerializeField] private PixelPerfectRaycast2D raycast2DUp = default;
        [SerializeField] private PixelPerfectRaycast2D raycast2DRight = default;
        [SerializeField] private PixelPerfectRaycast2D raycast2DDown = default;
        [SerializeField] private PixelPerfectRaycast2D raycast2DLeft = default;

        /// <summary>
        /// Platforms under the down fan that have this character attached. Detaching replaces the
        /// list instead of clearing it, so a list obtained earlier through MovingPlatforms is not
        /// updated.
        /// </summary>
        private List<IPlatformable> movingPlatforms = new List<IPlatformable>();
        /// <summary>
        /// Cleared by DisableRaycasts. While false, CallEvents raises nothing.
        /// </summary>
        private bool isRaycastingEnable;
        /// <summary>
        /// Taken from QueueForce. When true, SetForce replaces momentum or vertical velocity with
        /// the force instead of adding to it.
        /// </summary>
        private bool isExternalForceOverrideVelocity;
        /// <summary>
        /// Pixel snapping mode that SetVelocityLimits and the platform handler push to the
        /// rigidbody. Inclinations, slanted hits and platforms can switch it off, and
        /// DetachFromPlatform switches it back on.
        /// </summary>
        private bool isUsingPixelPerfect;

        /// <summary>
        /// Gravity and jump component of the velocity, kept apart from input and momentum so that
        /// grounding and roofs can zero it on its own.
        /// </summary>
        private float verticalVelocity;
        /// <summary>
        /// Velocity last reported by the closest platform. It is zeroed when platforms are detached
        /// or removed.
        /// </summary>
        private Vector2 movingPlatformVelocity;
        /// <summary>
        /// Carried velocity from forces and slopes. Friction, walls and roofs act on it.
        /// </summary>
        private Vector2 momentumVelocity;
        /// <summary>
        /// Force queued by QueueForce. SetForce turns it into velocity on the next step and then
        /// clears it.
        /// </summary>
        private Vector2 externalForce;
        private Vector2 totalForce;
        /// <summary>
        /// Velocity that the last clipped velocity cast produced. SetCurrentPhysicsState reuses it
        /// on the platform-test path instead of rebuilding the velocity.
        /// </summary>
        private Vector2 adjustedVelocity;
        /// <summary>
        /// Time after which friction and the interrupted-force gravity apply again. It is set by
        /// QueueForce and by slope movement.
        /// </summary>
        private float externalForceTimer;
        /// <summary>
        /// Sub-pixel part of the movement that snapping dropped. It is added back next step so slow
        /// speeds still move, one whole pixel at a time. It is cleared when velocity is zero or a
        /// hit rebuilds the velocity.
        /// </summary>
        private Vector3 pixelPerfectRemainder;

        #region Overlap

        /// <summary>
        /// Bit flags for the sides whose rays start inside a collider. Any combination can be
        /// stored, and all four bits together mean the box is enclosed.
        /// </summary>
        [Flags]
        private enum OverlapDirection
        {
            None  = 0,
            Up    = 1,
            Down  = 2,
            Left  = 4,
            Right = 8,
        }

        /// <summary>
        /// Platformables registered from outside through AddOtherPlatformable, not through the
        /// ground test. They take part in choosing the closest platform but are not ignored by the
        /// velocity casts.
        /// </summary>
        private List<IPlatformable> otherPlatformables = new List<IPlatformable>();
        /// <summary>
        /// Set true at the start of each step. MoveFromPlatformHandler clears it after writing
        /// physics state, so the end of the step does not write the velocity and raise events a
        /// second time.
        /// </summary>
        private bool singlePhysicCallTestFlag = true;
        /// <summary>
        /// Reset each step. While true, MoveFromPlatformHandler ignores platform movement.
        /// </summary>
        private bool isLandingOnPlatform = false;
        /// <summary>
        /// Zero-distance hit counts per side from CheckOverlap. GetOutOfOverlapDirection compares
        /// them to find the side that is most deeply overlapped.
        /// </summary>
        private int overlapUpHits;
        private int overlapDownHits;
        private int overlapLeftHits;
        private int overlapRightHits;
        private OverlapDirection overlapDirection;
        /// <summary>
        /// Value of overlapDirection when every side overlaps. CheckOverlap treats it as crushed if
        /// nothing around is moving.
        /// </summary>
        private const OverlapDirection AllOverlapDirections = OverlapDirection.Up | OverlapDirection.Down | OverlapDirection.Left | OverlapDirection.Right;

        #endregion

        public LayerMask DetectForCollisionLayerMask => detectForCollisionLayerMask;
        public PixelPerfectBoxCollider2D BoxCollider2D => boxCollider2D;
        public PixelPerfectRaycast2D Raycast2DUp => raycast2DUp;
        public PixelPerfectRaycast2D Raycast2DRight => raycast2DRight;
        public PixelPerfectRaycast2D Raycast2DDown => raycast2DDown;
        public PixelPerfectRaycast2D Raycast2DLeft => raycast2DLeft;
        /// <summary>
        /// The requested horizontal speed after the ice ramp. On inclinations InputMovement may
        /// rewrite it along the slope, and blocking may zero it.
        /// </summary>
        public float HorizontalInputVelocity { get; private set; }
        public float VerticalInputVelocity { get; private set; }
        /// <summary>
        /// Multiplier on gravity in FallWithGravity. ResetPhysics sets it back to 1.
        /// </summary>
        public float GravityScale { get; set; }
        public float FrictionScale { get; set; }
        public Vector2 ExternalForce => externalForce;
        /// <summary>
        /// Final velocity of the last step, which is written to the rigidbody after capping,
        /// snapping and clipping.
        /// </summary>
        public Vector2 TotalVelocity { get; private set; }
        /// <summary>
        /// Momentum, platform and vertical velocity without input, captured before clipping.
        /// Landing on a slope and the last-resort overlap push-back read it.
        /// </summary>
        public Vector2 VelocityBeforeAdjustment { get; private set; }
        /// <summary>
        /// Hits from the last velocity cast, keeping only actual hits.
        /// </summary>
        public List<RaycastHit2D> VelocityHits { get; private set; }
        public SGRaycastHit2D ClosestVelocityHit { get; private set; }
        /// <summary>
        /// While true, rising is not cut short by interruptedForceGravityMultiplier.
        /// </summary>
        public bool IsHoldingForce { get; set; }
        public bool IsGrounded { get; private set; }
        public bool IsAtEdgeLeft { get; private set; }
        public bool IsAtEdgeRight { get; private set; }
        public bool IsRoofed { get; private set; }
        public bool IsFalling { get; private set; }
        public bool IsLeftWallBlocked { get; private set; }
        public bool IsRightWallBlocked { get; private set; }
        public bool IsInLeftInclinationUp { get; private set; }
        public bool IsInLeftInclinationDown { get; private set; }
        public bool IsInRightInclinationUp { get; private set; }
        public bool IsInRightInclinationDown { get; private set; }
        public bool IsInLeftInclinedRoof { get; private set; }
        public bool IsInRightInclinedRoof { get; private set; }
        public bool IsInSlope { get; private set; }
        public bool IsInStairs { get; private set; }
        public bool IsInInclination => IsInSlope || IsInStairs;
        public bool IsInFlatGround { get; private set; }
        public bool IsInIceTerrain { get; private set; }
        public List<IPlatformable> MovingPlatforms => movingPlatforms;

        /// <summary>
        /// These events are raised from state rather than from transitions, so most of them fire on
        /// every step their condition holds.
        /// </summary>
        public event Action OnGrounded;
        public event Action OnOverEdge;
        public event Action OnFall;
        public event Action OnJump;
        public event Action OnMovedByPlatform;
        public event Action OnHitRoof;
        public event Action OnCrushed;
        public event Action OnSlope;
        public event Action OnHitWall;

        /// <summary>
        /// Sets up the diagonal probe reach from minSlopeAngle. It is tan(angle) × (down rays - 1)
        /// × pixel size, which is how far such a slope drops across the fan, plus 1.5 pixels of
        /// margin. For example, 45°, 16 rays and pixel 0.0625 give 1 × 15 × 0.0625 + 0.09375 =
        /// 1.03125.
        /// </summary>
        public void Initialize()
        {
            ResetPhysics();

            // At 90° the tangent grows without bound, so the reach is reduced to the margin alone.
            if (minSlopeAngle == 90)
            {
                slopeRaycastDistance = 0;
            }
            else
            {
                slopeRaycastDistance = Mathf.Tan(Mathf.Deg2Rad * minSlopeAngle) * (raycast2DDown.NumberOfPixels - 1) * PP.Instance.PixelSize;
            }

            slopeRaycastDistance += PP.Instance.PixelSize * 1.5f;
        }

        /// <summary>
        /// Restores every flag, velocity and list to its starting value and turns the rays back on.
        /// </summary>
        public void ResetPhysics()
        {
            boxCollider2D.Enable();
            HorizontalInputVelocity = 0;
            VerticalInputVelocity = 0;
            GravityScale = 1;
            FrictionScale = 1;
            TotalVelocity = Vector2.zero;
            adjustedVelocity = Vector2.zero;
            VelocityBeforeAdjustment = Vector2.zero;
            // A fresh list is needed before the first step because the velocity casts call Clear
            // on it.
            VelocityHits = new List<RaycastHit2D>();
            ClosestVelocityHit = default(SGRaycastHit2D);
            IsHoldingForce = false;
            IsGrounded = false;
            IsAtEdgeLeft = false;
            IsAtEdgeRight = false;
            IsRoofed = false;
            IsFalling = false;
            IsLeftWallBlocked = false;
            IsRightWallBlocked = false;
            IsInLeftInclinationUp = false;
            IsInLeftInclinationDown = false;
            IsInRightInclinationUp = false;
            IsInRightInclinationDown = false;
            IsInLeftInclinedRoof = false;
            IsInRightInclinedRoof = false;
            IsInSlope = false;
            IsInStairs = false;
            isExternalForceOverrideVelocity = true;
            isLandingOnPlatform = false;
            isUsingPixelPerfect = true;
            rigidBody2D.IsUsingPixelPerfect = isUsingPixelPerfect;
            EnableRaycasts();
            verticalVelocity = 0;
            movingPlatformVelocity = Vector2.zero;
            momentumVelocity = Vector2.zero;
            externalForce = Vector2.zero;
            totalForce = Vector2.zero;
            externalForceTimer = 0;
            pixelPerfectRemainder = Vector3.zero;
            overlapDirection = OverlapDirection.None;
            // DetachFromPlatform walks movingPlatforms to unregister the handler, so it has to run
            // before that list is replaced below.
            DetachFromPlatform();
            movingPlatforms = new List<IPlatformable>();
            otherPlatformables = new List<IPlatformable>();
        }

        /// <summary>
        /// Sensing runs before movement. The roof check comes first because
        /// RaycastCheckInclinations ORs the inclined roofs into IsRoofed, and the slope check reads
        /// IsGrounded and the inclination flags set just before it. Input is stored after sensing
        /// because the ice ramp reads IsInIceTerrain.
        /// </summary>
        public void PixelPerfectFixedUpdate(float horizontalInputVelocity, float verticalInputVelocity = 0)
        {
            // Cleared so that a platform callback during this step rebuilds the full velocity
            // until the velocity cast has clipped it.
            platformTest = false;
            singlePhysicCallTestFlag = true;
            isLandingOnPlatform = false;
            ResetRaycasts();
            RaycastCheckRoof();
            RaycastCheckWalls();
            RaycastCheckGround();
            RaycastCheckInclinations();
            RaycastCheckSlopeAndStairs();
            SetHorizontalInputVelocity(horizontalInputVelocity);
            VerticalInputVelocity = verticalInputVelocity;

            // When an overlap is resolved, the nudge has already re-run this whole method at the
            // new position, so this pass ends here.
            if (CheckOverlap())
            {
                return;
            }

            // Blocks input against contacts, then applies gravity and roof, then friction and
            // momentum blocking, then updates platform attachment from the down hits.
            InputMovement();
            VerticalMovement();
            HorizontalMovement();
            CheckPlatforms();

            // False when the platform handler already computed and wrote the velocity during this
            // step.
            if (singlePhysicCallTestFlag)
            {
                SetCurrentPhysicsState(false);
                CallEvents();
            }

            DebugOnConsole();
        }

        /// <summary>
        /// On ice the stored value approaches the requested one by at most iceInputRate per step.
        /// For example, going from 0 to 5 at rate 0.5 takes ten steps. Elsewhere it is taken as is.
        /// </summary>
        private void SetHorizontalInputVelocity(float horizontalInputVelocity)
        {
            if (IsInIceTerrain)
            {
                HorizontalInputVelocity = Mathf.MoveTowards(HorizontalInputVelocity, horizontalInputVelocity, iceInputRate);
            }
            else
            {
                HorizontalInputVelocity = horizontalInputVelocity;
            }
        }

        /// <summary>
        /// Rebuilds the ray origins from the current transform, which also drops any offset left by
        /// CheckRaycastOnPosition in the previous step.
        /// </summary>
        private void ResetRaycasts()
        {
            raycast2DUp.CalculateRaysPositions();
            raycast2DDown.CalculateRaysPositions();
            raycast2DLeft.CalculateRaysPositions();
            raycast2DRight.CalculateRaysPositions();
        }

        /// <summary>
        /// With platformTest the clipped velocity from this step's cast is reused and only the
        /// platform velocity is added. Otherwise the velocity is rebuilt from its parts. When
        /// setCurrentForces is false, the queued force waits for a later step. Capping, casting and
        /// the write to the rigidbody always follow.
        /// </summary>
        private void SetCurrentPhysicsState(bool platformTest = false, bool setCurrentForces = true)
        {
            if (platformTest)
            {
                TotalVelocity = adjustedVelocity + movingPlatformVelocity;
                IsFalling = TotalVelocity.y < 0 && !IsGrounded;
            }
            else
            {
                SetVelocity();
            }

            if (setCurrentForces)
            {
                SetForce();
            }

            SetVelocityLimits();
        }

        /// <summary>
        /// Sums input, momentum, platform and vertical velocity. IsFalling is set only when not
        /// grounded and moving downward.
        /// </summary>
        private void SetVelocity()
        {
            TotalVelocity = Vector2.right * HorizontalInputVelocity +
                            Vector2.up * VerticalInputVelocity +
                            momentumVelocity +
                            movingPlatformVelocity +
                            Vector2.up * verticalVelocity;
            IsFalling = TotalVelocity.y < 0 && !IsGrounded;
        }

        /// <summary>
        /// Turns the queued force into one step of velocity by multiplying by fixedDeltaTime. For
        /// example, a force (0, 500) with step 0.02 gives verticalVelocity 10 when overriding. When
        /// overriding, the matching TotalVelocity component is zeroed first, so input on that axis
        /// is dropped for this step.
        /// </summary>
        private void SetForce()
        {
            var forceToVelocity = externalForce.x * Time.fixedDeltaTime * Vector2.right;

            if (externalForce.x != 0)
            {
                if (isExternalForceOverrideVelocity)
                {
                    momentumVelocity = forceToVelocity;
                    TotalVelocity = TotalVelocity.WithX(0);
                }
                else
                {
                    momentumVelocity += forceToVelocity;
                }

                externalForce = externalForce.WithX(0);
            }

            TotalVelocity += forceToVelocity;

            var forceToVerticalVelocity = externalForce.y * Time.fixedDeltaTime * Vector2.up;

            if (externalForce.y != 0)
            {
                if (isExternalForceOverrideVelocity)
                {
                    verticalVelocity = forceToVerticalVelocity.y;
                    TotalVelocity = TotalVelocity.WithY(0);
                }
                else
                {
                    verticalVelocity += forceToVerticalVelocity.y;
                }

                // Any vertical force ungrounds the character for this step, and an upward one also
                // releases it from platforms.
                IsGrounded = false;
                IsAtEdgeLeft = false;
                IsAtEdgeRight = false;
                IsFalling = externalForce.y <= 0;

                if (externalForce.y > 0)
                {
                    DetachFromPlatform();
                }

                // The vertical force replaces upward or downward momentum, so slope momentum does
                // not stack with a jump.
                momentumVelocity = momentumVelocity.WithY(0);
                externalForce = externalForce.WithY(0);
            }

            TotalVelocity += forceToVerticalVelocity;

            externalForce = Vector2.zero;
        }

        /// <summary>
        /// Off platforms the velocity is capped and clipped against the single nearest hit. On
        /// platforms the cast collects every hit and ignores the platform colliders, so the
        /// character is not stopped by what it is riding, and the maxVelocity cap is skipped.
        /// </summary>
        private void SetVelocityLimits()
        {
            if (movingPlatforms.IsEmpty())
            {
                VelocityBeforeAdjustment = momentumVelocity + movingPlatformVelocity + Vector2.up * verticalVelocity;

                if (TotalVelocity.magnitude > maxVelocity)
                {
                    TotalVelocity *= maxVelocity / TotalVelocity.magnitude;
                    // VelocityBeforeAdjustment is scaled to length maxVelocity on its own, not by
                    // the ratio applied to TotalVelocity.
                    VelocityBeforeAdjustment *= maxVelocity / VelocityBeforeAdjustment.magnitude;
                }

                RaycastCheckVelocityDirection();
            }
            else
            {
                // Snapping follows the closest platform. GetClosestMovingPlatform needs at least
                // one entry, which this branch guarantees.
                isUsingPixelPerfect = GetMovingPlatformPixelPerfectStatus();

                var ignoreColliders2D = movingPlatforms.Select((IPlatformable platformable) => platformable.GetCollider2D())
                                                       .ToArray();

                // If every platform collider is null, no cast is made and the unclipped velocity
                // goes straight to the rigidbody.
                if (ignoreColliders2D.All((Collider2D collider) => collider == null))
                {
                    L.Method(movingPlatforms.Count);
                    L.Method("ignore colliders all null");
                }
                else
                {
                    RaycastAllCheckVelocityDirection(ignoreColliders2D);
                }
            }

            // The casts above read rigidBody2D.IsUsingPixelPerfect, which is the value from the
            // previous write. Changes made to isUsingPixelPerfect during this step reach the
            // rigidbody only here.
            rigidBody2D.IsUsingPixelPerfect = isUsingPixelPerfect;
            rigidBody2D.Velocity = TotalVelocity;
        }

        /// <summary>
        /// Set by RaycastCheckVelocityDirection once it has clipped the velocity.
        /// MoveFromPlatformHandler passes it on so a platform callback after clipping keeps
        /// adjustedVelocity.
        /// </summary>
        private bool platformTest;

        /// <summary>
        /// Raises events from the current flags on every step they hold. OnJump fires whenever the
        /// character is airborne and not falling, and OnHitRoof additionally needs upward rigidbody
        /// velocity and hits on both end rays of the up fan.
        /// </summary>
        private void CallEvents()
        {
            if (!isRaycastingEnable)
            {
                return;
            }

            if (IsFalling)
            {
                OnFall?.Invoke();
            }

            if (IsGrounded)
            {
                OnGrounded?.Invoke();
            }

            if (IsAtEdgeLeft || IsAtEdgeRight)
            {
                OnOverEdge?.Invoke();
            }

            if (!IsFalling && !IsGrounded)
            {
                OnJump?.Invoke();
            }

            if (OnHitRoof != null && IsRoofed)
            {
                if (rigidBody2D.Velocity.y > 0 && raycast2DUp.Hits.First() && raycast2DUp.Hits.Last())
                {
                    OnHitRoof.Invoke();
                }
            }

            if (IsRightWallBlocked || IsLeftWallBlocked)
            {
                OnHitWall?.Invoke();
            }
        }

        private void RaycastCheckRoof()
        {
            IsRoofed = raycast2DUp.RaycastCheck(detectForCollisionLayerMask, 0, false, true);
        }

        private void RaycastCheckWalls()
        {
            IsLeftWallBlocked  = LeftWallCheck();
            IsRightWallBlocked = RightWallCheck();
        }

        /// <summary>
        /// A left hit counts as a wall only when IsFlatSurface accepts it against Vector2.right,
        /// the normal of a vertical wall on that side. Sloped surfaces therefore leave
        /// IsLeftWallBlocked false.
        /// </summary>
        private bool LeftWallCheck()
        {
            var checkWall = raycast2DLeft.RaycastCheck(detectForCollisionLayerMask, 0, false, true);
            return checkWall && raycast2DLeft.IsFlatSurface(Vector2.right);
        }

        /// <summary>
        /// Mirror of LeftWallCheck, tested against Vector2.left for the right side.
        /// </summary>
        private bool RightWallCheck()
        {
            var checkWall = raycast2DRight.RaycastCheck(detectForCollisionLayerMask, 0, false, true);
            return checkWall && raycast2DRight.IsFlatSurface(Vector2.left);
        }

        /// <summary>
        /// The ground cast is given the corner rays of the side fans, right index 0 and the last
        /// left index, which the inclination probes below pair with the down fan's ends.
        /// </summary>
        private void RaycastCheckGround()
        {
            IsGrounded =
                raycast2DDown.RoundEdgeRaycastCheck(detectForCollisionLayerMask,
                                                                raycast2DRight.Hits[0],
                                                                raycast2DLeft.Hits[raycast2DLeft.NumberOfPixels - 1],
                                                                0, false);
            IsInFlatGround = raycast2DDown.IsFlatSurface(Vector2.up);
            // Ice only when the down hits include ice and no other collision layer. When the ice
            // layers are part of the collision mask, the subtraction just removes their bits. For
            // example, 0b0111 - 0b0100 = 0b0011.
            IsInIceTerrain = raycast2DDown.IsCollidingWithLayerMask(iceLayerMask) && 
                             !raycast2DDown.IsCollidingWithLayerMask(detectForCollisionLayerMask - iceLayerMask);
        }

        /// <summary>
        /// Probes diagonally from each lower corner for slanted ground. The angle between the hit
        /// normal and Vector2.right picks the case. At the left corner a normal (0.707, 0.707)
        /// gives 45°, which is left inclination up, while (-0.707, 0.707) gives 135°, which is left
        /// inclination down. The right corner uses the opposite ranges.
        /// </summary>
        private void RaycastCheckInclinations()
        {
            var hit1 = raycast2DDown.GetRoundedDiagonalRaycastHit2D(detectForCollisionLayerMask, raycast2DDown.NumberOfPixels - 1, raycast2DLeft.Hits[raycast2DLeft.NumberOfPixels - 1],
                                     slopeRaycastDistance, false);
            var isInLeftInclinationUp = RaycastCheckInclination(0f, 90f, hit1);
            var isInLeftInclinationDown = RaycastCheckInclination(90f, 180f, hit1);
            IsInLeftInclinationUp = isInLeftInclinationUp;
            IsInLeftInclinationDown = isInLeftInclinationDown;
            var hit2 = raycast2DDown.GetRoundedDiagonalRaycastHit2D(detectForCollisionLayerMask, 0, raycast2DRight.Hits[0], slopeRaycastDistance, false);
            var isInRightInclinationUp = RaycastCheckInclination(90f, 180f, hit2);
            var isInRightInclinationDown = RaycastCheckInclination(0f, 90f, hit2);
            IsInRightInclinationUp = isInRightInclinationUp;
            IsInRightInclinationDown = isInRightInclinationDown;
            // Each edge flag is set whenever either probe on that side finds an inclined surface.
            IsAtEdgeLeft = IsInLeftInclinationUp || IsInLeftInclinationDown;
            IsAtEdgeRight = IsInRightInclinationUp || IsInRightInclinationDown;

            // The cross product's z equals -normal.y, so z > 0 means the surface faces downward.
            // For example, a top-left hit with normal (0.707, -0.707) has angle 45° and z 0.707,
            // which makes it a left inclined roof.
            IsInLeftInclinedRoof =
                RaycastCheckInclination(0, 90, raycast2DLeft.Hits.First()) &&
                Vector3.Cross(raycast2DLeft.Hits.First().Normal, Vector2.right).z > 0;

            IsInRightInclinedRoof =
                RaycastCheckInclination(90, 180, raycast2DRight.Hits.Last()) &&
                Vector3.Cross(raycast2DRight.Hits.Last().Normal, Vector2.right).z > 0;

            // Inclined roofs also count as a roof, so upward velocity and input are blocked under
            // them as well.
            IsRoofed = IsRoofed || IsInLeftInclinedRoof || IsInRightInclinedRoof;
        }

        /// <summary>
        /// Missing hits are skipped through the hit's bool conversion. Angles come from
        /// Vector2.Angle, which is unsigned and lies between 0 and 180.
        /// </summary>
        private bool RaycastCheckInclination(float minAngle, float maxAngle, params SGRaycastHit2D[] raycastHits)
        {
            return raycastHits.Any(hit => hit && SGMathf.IsInRange(Vector2.Angle(hit.Normal, Vector2.right), minAngle, maxAngle, true));
        }

        /// <summary>
        /// When grounded it tries three slope tests in turn: the fan's own slope test, then the
        /// slope rays on an up-inclination, then the normal of a side ray. When airborne next to an
        /// up-inclination, finding a slope or stairs counts as grounded. Stairs means an angle was
        /// measured but no slope was accepted.
        /// </summary>
        private void RaycastCheckSlopeAndStairs()
        {
            if (IsGrounded)
            {
                IsInSlope = raycast2DDown.IsSlope(
                    minSlopeAngle,
                    slopeRaycastDistance,
                    detectForCollisionLayerMask,
                    rigidBody2D.IsUsingPixelPerfect);

                if (!IsInSlope)
                {
                    if (IsInLeftInclinationUp || IsInRightInclinationUp)
                    {
                        IsInSlope = raycast2DDown.CheckSlopeRaycasts(
                            minSlopeAngle,
                            slopeRaycastDistance,
                            detectForCollisionLayerMask,
                            rigidBody2D.IsUsingPixelPerfect);

                        if (!IsInSlope)
                        {
                            var rightHit = raycast2DRight.GetRaycast(detectForCollisionLayerMask, 0, slopeRaycastDistance, false);
                            var leftHit = raycast2DLeft.GetRaycast(detectForCollisionLayerMask, raycast2DLeft.NumberOfPixels - 1, slopeRaycastDistance, false);

                            // The right ray's normal is preferred. A zero normal means that ray
                            // found nothing.
                            var normal = rightHit.Normal != Vector2.zero ? rightHit.Normal : leftHit.Normal;

                            // Vertical wall normals and missing hits are not used as slope
                            // candidates.
                            if (normal != Vector2.left &&
                                normal != Vector2.right &&
                                normal != Vector2.zero)
                            {
                                IsInSlope = raycast2DDown.UpdateSlopeValues(minSlopeAngle, normal);
                            }
                        }
                    }
                }

                IsInStairs = !IsInSlope && raycast2DDown.SlopeAngle != 0;
            }
            else if (IsInLeftInclinationUp || IsInRightInclinationUp)
            {
                IsInSlope = raycast2DDown.CheckSlopeRaycasts(
                    minSlopeAngle,
                    slopeRaycastDistance,
                    detectForCollisionLayerMask,
                    rigidBody2D.IsUsingPixelPerfect);

                IsInStairs = !IsInSlope && raycast2DDown.SlopeAngle != 0;

                IsGrounded = IsInInclination;
            }
            else
            {
                IsInStairs = false;
                IsInSlope = false;
            }

            if (IsInInclination)
            {
                IsInFlatGround = false;
            }

            // Snapping is switched off on inclinations. Diagonal movement there would not stay on
            // whole pixels.
            isUsingPixelPerfect = !IsInInclination;

            if (IsInSlope)
            {
                // Fires on every call while on a slope, including the extra sensing pass from
                // CheckRaycastOnPosition.
                OnSlope?.Invoke();
            }
        }

        /// <summary>
        /// Direction of the last fan cast in the velocity pass. The horizontal fans are cast after
        /// the vertical ones, so diagonal motion uses the horizontal fan's direction.
        /// </summary>
        private Vector3 velocityRaycastDirection;
        private SGRaycastHit2D TESTclosestHit;
        private bool TestwasHit = false;
        private Vector3 TESTposition;
        /// <summary>
        /// For diagonal motion, the half-pixel gap left before a hit is widened by this factor to
        /// half a pixel's diagonal.
        /// </summary>
        float squaredRootOfTwo = Mathf.Sqrt(2);
        Vector2 TESTvelocty;

        /// <summary>
        /// Empty hit assigned before each search, so ClosestVelocityHit reads as no hit when
        /// nothing is found.
        /// </summary>
        SGRaycastHit2D defaultClosestVelocityHit = default(SGRaycastHit2D);

        /// <summary>
        /// Turns TotalVelocity into a move that fits this step. It snaps the target to a pixel,
        /// removes components pushing into known contacts and casts the fan on each moving side. It
        /// then shortens the move to stop a half pixel (a half-pixel diagonal when moving
        /// diagonally) before the nearest hit and re-senses contacts at the predicted position.
        /// </summary>
        private void RaycastCheckVelocityDirection()
        {
            if (TotalVelocity == Vector2.zero)
            {
                // Clearing the remainder keeps a stale fraction from producing a jump when
                // movement starts again.
                pixelPerfectRemainder = Vector3.zero;
                return;
            }

            TESTposition = transform.position;
            TESTclosestHit = default(SGRaycastHit2D);
            TestwasHit = false;
            
            if (rigidBody2D.IsUsingPixelPerfect)
            {
                // The target includes last step's remainder. The velocity is rebuilt so one step
                // lands exactly on the snapped pixel, and the difference is kept for the next
                // step.
                var position = transform.position + (Vector3)TotalVelocity * Time.fixedDeltaTime + pixelPerfectRemainder;
                var screenPixelPosition = PP.Instance.WorldPositionToScreenPixel(position);
                pixelPerfectRemainder = position - screenPixelPosition;
                TotalVelocity = ((screenPixelPosition - transform.position) / Time.fixedDeltaTime);
            }

            // Contacts known from sensing stop motion into them without needing a cast.
            if ((IsInFlatGround && TotalVelocity.y < 0) || (IsRoofed && TotalVelocity.y > 0) )
            {
                TotalVelocity = TotalVelocity.WithY(0);
            }
            if ((IsLeftWallBlocked && TotalVelocity.x < 0) || (IsRightWallBlocked && TotalVelocity.x > 0))
            {
                TotalVelocity = TotalVelocity.WithX(0);
            }

            TESTvelocty = TotalVelocity;

            VelocityHits.Clear();

            if (TotalVelocity.y > 0)
            {
                var hitsUp = raycast2DUp.RaycastInVelocityDirection(TotalVelocity, detectForCollisionLayerMask, rigidBody2D.IsUsingPixelPerfect, true);
                VelocityHits.AddRange(hitsUp);
                velocityRaycastDirection = raycast2DUp.VelocityRaycastDirection;
            }
            else if (TotalVelocity.y < 0)
            {
                var hitsDown = raycast2DDown.RaycastInVelocityDirection(TotalVelocity, detectForCollisionLayerMask, rigidBody2D.IsUsingPixelPerfect, true);
                VelocityHits.AddRange(hitsDown);
                velocityRaycastDirection = raycast2DDown.VelocityRaycastDirection;
            }

            if (TotalVelocity.x > 0)
            {
                var hitsRight = raycast2DRight.RaycastInVelocityDirection(TotalVelocity, detectForCollisionLayerMask, rigidBody2D.IsUsingPixelPerfect, true);
                VelocityHits.AddRange(hitsRight);
                velocityRaycastDirection = raycast2DRight.VelocityRaycastDirection;
            }
            else if (TotalVelocity.x < 0)
            {
                var hitsLeft = raycast2DLeft.RaycastInVelocityDirection(TotalVelocity, detectForCollisionLayerMask, rigidBody2D.IsUsingPixelPerfect, true);
                VelocityHits.AddRange(hitsLeft);
                velocityRaycastDirection = raycast2DLeft.VelocityRaycastDirection;
            }

            ClosestVelocityHit = defaultClosestVelocityHit;
            // Keeps only actual hits. If none remain, the snapped velocity is used unchanged.
            VelocityHits = VelocityHits.Where(hit => hit).ToList();

            if (!VelocityHits.Any())
            {
                return;
            }

            // Any hit rebuilds the velocity from its distance, so the carried remainder no longer
            // applies.
            pixelPerfectRemainder = Vector3.zero;
            TestwasHit = true;
            var velocityHit = VelocityHits.Aggregate((hit1, hit2) => hit1.distance < hit2.distance ? hit1 : hit2);
            ClosestVelocityHit = new SGRaycastHit2D(velocityHit);
            TESTclosestHit = ClosestVelocityHit;
            var closestVelocityHit = ClosestVelocityHit;

            // Hits closer than half a pixel leave the velocity unclipped and are only logged.
            if (closestVelocityHit.Distance >= PP.Instance.HalfPixelSize)
            {
                var modifier = TotalVelocity.x != 0 && TotalVelocity.y != 0 ? squaredRootOfTwo  : 1;
                var velocity = TotalVelocity;

                // For example, with distance 0.5, half pixel 0.03125 and straight motion, the box
                // moves 0.46875 this step. Divided by step 0.02, that is a velocity of 23.4375.
                TotalVelocity = velocityRaycastDirection *
                                (ClosestVelocityHit.Distance -  PP.Instance.HalfPixelSize * modifier);
                TotalVelocity /= Time.fixedDeltaTime;

                adjustedVelocity = TotalVelocity;

                // In free air and moving diagonally, a hit within one pixel diagonal is treated as
                // a corner. Horizontal motion is dropped and the pass starts over with the
                // remainder already cleared.
                if (rigidBody2D.IsUsingPixelPerfect && !IsInInclination)
                {
                    if (TotalVelocity.x != 0 && TotalVelocity.y != 0 &&
                        ClosestVelocityHit.Distance <= PP.Instance.PixelSize * squaredRootOfTwo &&
                        !IsRoofed && !IsGrounded && !IsLeftWallBlocked && !IsRightWallBlocked)
                    {
                        L.Method("Corner Hit " + ClosestVelocityHit.Distance);
                        TotalVelocity = velocity.WithX(0);
                        RaycastCheckVelocityDirection();
                        return;
                    }
                }
                // Contact flags are recomputed at the clipped next position, and later platform
                // callbacks in this step keep the clipped velocity.
                platformTest = true;
                CheckRaycastOnPosition(transform.position + TotalVelocity.To3DXY() * Time.fixedDeltaTime);
            }
            else
            {
                L.Method("RaycastCheckVelocityDirection - Closest hit less than Half Pixel: " + ClosestVelocityHit.Distance);
            }

            rigidBody2D.ResetPixelRemainder();

            var closestVelocityHitNormal = ClosestVelocityHit.Normal;

            // Axis-aligned hit normals keep pixel snapping.
            if (closestVelocityHitNormal.x == 0 || closestVelocityHitNormal.y == 0)
            {
                return;
            }

            // The angle from up, modulo 90, catches normals so close to an axis that their angle
            // comes out as a multiple of 90. Any other slanted hit turns snapping off.
            var dot = Vector2.Angle(closestVelocityHitNormal, Vector2.up) % 90;

            if (dot == 0)
            {
                return;
            }

            isUsingPixelPerfect = false;
        }

        /// <summary>
        /// Platform version of the velocity pass. It collects every hit per ray and drops hits on
        /// the ignored platform colliders, compared by GameObject. It does not zero velocity
        /// against known contacts, retry corners, store adjustedVelocity or re-sense at the
        /// predicted position.
        /// </summary>
        private void RaycastAllCheckVelocityDirection(params Collider2D[] ignoreColliders2D)
        {
            if (TotalVelocity == Vector2.zero)
            {
                pixelPerfectRemainder = Vector3.zero;
                return;
            }

            if (rigidBody2D.IsUsingPixelPerfect)
            {
                var origin = transform.position;
                var position = origin + (Vector3)TotalVelocity * Time.fixedDeltaTime + pixelPerfectRemainder;
                var screenPixelPosition = PP.Instance.WorldPositionToScreenPixel(position);
                pixelPerfectRemainder = position - screenPixelPosition;
                TotalVelocity = (screenPixelPosition - origin) / Time.fixedDeltaTime;
            }

            VelocityHits.Clear();

            if (TotalVelocity.y > 0)
            {
                var hitsUp = raycast2DUp.RaycastAllInVelocityDirection(TotalVelocity,
                    detectForCollisionLayerMask,
                    rigidBody2D.IsUsingPixelPerfect,
                    2, true);

                var resultsUp = hitsUp.SelectMany(hits => hits.Where(hit => hit &&
                                                                            ignoreColliders2D
                                                                               .All(ignoreCollider =>
                                                                                        ignoreCollider.gameObject !=
                                                                                        hit.Collider.gameObject)));

                VelocityHits.AddRange(resultsUp.Select(hit => hit.UnityRaycastHit2D));
                velocityRaycastDirection = raycast2DUp.VelocityRaycastDirection;
            }
            else if (TotalVelocity.y < 0)
            {
                var hitsDown = raycast2DDown.RaycastAllInVelocityDirection(TotalVelocity,
                    detectForCollisionLayerMask,
                    rigidBody2D.IsUsingPixelPerfect,
                    2, 
                    true);

                var resultsDown = hitsDown.SelectMany(hits => hits.Where(hit => hit &&
                                                                                ignoreColliders2D
                                                                                        .All(ignoreCollider => ignoreCollider.gameObject != hit.Collider.gameObject)));
                
                // Moving down onto something other than the ignored platforms releases the
                // platforms for later steps. The platform velocity already summed into
                // TotalVelocity stays for this step.
                if (resultsDown.Any())
                {
                    DetachFromPlatform();
                }

                VelocityHits.AddRange(resultsDown.Select(hit => hit.UnityRaycastHit2D));

                velocityRaycastDirection = raycast2DDown.VelocityRaycastDirection;
            }

            if (TotalVelocity.x > 0)
            {
                var hitsRight = raycast2DRight.RaycastAllInVelocityDirection(TotalVelocity, detectForCollisionLayerMask, rigidBody2D.IsUsingPixelPerfect, 2, true);
                var resultsRight = hitsRight.SelectMany(hits => hits.Where(hit => hit && ignoreColliders2D.All(ignoreCollider => ignoreCollider.gameObject != hit.Collider.gameObject)));
                VelocityHits.AddRange(resultsRight.Select(hit => hit.UnityRaycastHit2D));

                velocityRaycastDirection = raycast2DRight.VelocityRaycastDirection;
            }
            else if (TotalVelocity.x < 0)
            {
                var hitsLeft = raycast2DLeft.RaycastAllInVelocityDirection(TotalVelocity,
                    detectForCollisionLayerMask,
                    rigidBody2D.IsUsingPixelPerfect,
                    2, 
                    true,
                    true,
                    true);
                
                var resultsLeft = hitsLeft.SelectMany(hits => hits.Where(hit => hit &&
                                                                                ignoreColliders2D
                                                                                    .All(ignoreCollider => ignoreCollider.gameObject != hit.Collider.gameObject)));
                VelocityHits.AddRange(resultsLeft.Select(hit => hit.UnityRaycastHit2D));

                velocityRaycastDirection = raycast2DLeft.VelocityRaycastDirection;
            }

            ClosestVelocityHit = defaultClosestVelocityHit;
            VelocityHits = VelocityHits.Where(hit => hit).ToList();

            if (!VelocityHits.Any())
            {
                return;
            }

            pixelPerfectRemainder = Vector3.zero;
            var velocityHit = VelocityHits.Aggregate((hit1, hit2) => hit1.distance < hit2.distance ? hit1 : hit2);
            ClosestVelocityHit = new SGRaycastHit2D(velocityHit);

            if (ClosestVelocityHit.Distance >= PP.Instance.HalfPixelSize)
            {
                var modifier = TotalVelocity.x != 0 && TotalVelocity.y != 0 ? squaredRootOfTwo : 1;
                TotalVelocity = velocityRaycastDirection *
                                (ClosestVelocityHit.Distance - PP.Instance.HalfPixelSize * modifier);
                TotalVelocity /= Time.fixedDeltaTime;
            }
            else
            {
                L.Method("RaycastAllCheckVelocityDirection - Closest hit less than Half Pixel: " + ClosestVelocityHit.Distance);
            }

            rigidBody2D.ResetPixelRemainder();

            var closestVelocityHitNormal = ClosestVelocityHit.Normal;

            if (closestVelocityHitNormal.x == 0 || closestVelocityHitNormal.y == 0)
            {
                return;
            }

            var dot = Vector2.Angle(closestVelocityHitNormal, Vector2.up) % 90;

            if (dot == 0)
            {
                return;
            }

            isUsingPixelPerfect = false;
        }

        /// <summary>
        /// Casts each fan back across the box. A zero distance marks a ray that starts inside a
        /// collider. The up fan's result gates the others: if it hits nothing at all, the other
        /// sides are not tested. Once an overlap is found, an escape is tried in order: the side
        /// rule, following a moving collider, a per-axis push, and finally stepping back. Each of
        /// these moves one pixel and re-runs the step.
        /// </summary>
        private bool CheckOverlap()
        {
            overlapDirection = OverlapDirection.None;
            var overlapUpRayHits = raycast2DUp.PixelPerfectRaycastWithDistance(Vector3.down, boxCollider2D.Bounds.size.y, detectForCollisionLayerMask)
                                              .Where(hit => hit);

            if (!overlapUpRayHits.Any())
            {
                return false;
            }

            overlapUpHits = overlapUpRayHits.Count(hit => hit.distance == 0);
            overlapDirection |= overlapUpHits != 0 ? OverlapDirection.Up : OverlapDirection.None;

            var overlapDownRayHits = raycast2DDown.PixelPerfectRaycastWithDistance(Vector3.up, boxCollider2D.Bounds.size.y, detectForCollisionLayerMask)
                                                  .Where(hit => hit);

            overlapDownHits = overlapDownRayHits.Count(hit => hit.distance == 0);
            overlapDirection |= overlapDownHits != 0 ? OverlapDirection.Down : OverlapDirection.None;

            var overlapLeftRayHits = raycast2DLeft.PixelPerfectRaycastWithDistance(Vector3.right, boxCollider2D.Bounds.size.x, detectForCollisionLayerMask)
                                                  .Where(hit => hit);

            overlapLeftHits = overlapLeftRayHits.Count(hit => hit.distance == 0);
            overlapDirection |= overlapLeftHits != 0 ? OverlapDirection.Left : OverlapDirection.None;

            var overlapRightRayHits = raycast2DRight.PixelPerfectRaycastWithDistance(Vector3.left, boxCollider2D.Bounds.size.x, detectForCollisionLayerMask)
                                                    .Where(hit => hit);

            overlapRightHits = overlapRightRayHits.Count(hit => hit.distance == 0);
            overlapDirection |= overlapRightHits != 0 ? OverlapDirection.Right : OverlapDirection.None;

            if (overlapDirection == OverlapDirection.None)
            {
                return false;
            }

            var overlapRayHits = overlapUpRayHits.Concat(overlapDownRayHits).Concat(overlapLeftRayHits).Concat(overlapRightRayHits);

            // Collects the distinct overlapping colliders that carry IMovableCollider, so their
            // motion can be followed.
            var list = overlapRayHits.GroupBy(hit => hit.collider)
                                     .Select(group => group.Key.GetComponent<IMovableCollider>())
                                     .Where(collider => collider != null)
                                     .ToList();


            // Enclosed on all four sides with nothing moving counts as crushed, even when no
            // movable collider is present.
            if (!list.Any(collider => collider.GetObjectVelocity() != Vector2.zero) &&
                overlapDirection == AllOverlapDirections)
            {
                OnCrushed?.Invoke();
                return true;
            }

            var direction = GetOutOfOverlapDirection();

            // Being pushed down while a platform carries the character upward counts as crushed.
            if (movingPlatformVelocity.y > 0 && direction == Vector3.down)
            {
                OnCrushed?.Invoke();
                return true;
            }

            if (direction != Vector3.zero && !IsDirectionBlocked(direction))
            {
                MoveCharacterAndCallFixedUpdate(direction.Normalized(4) * PP.Instance.PixelSize);
                return true;
            }

            if (list.Count > 0)
            {
                foreach (var physicComponent in list)
                {
                    var overlapPhysicObjectVelocity = physicComponent.GetObjectVelocity().Normalized(4);

                    // Only purely horizontal or purely vertical mover velocities are followed. For
                    // example, (1, 0) passes, while (0.7, 0.7) and (0, 0) are skipped.
                    if ((overlapPhysicObjectVelocity.x == 0) == (overlapPhysicObjectVelocity.y == 0))
                    {
                        continue;
                    }

                    if (!IsDirectionBlocked(overlapPhysicObjectVelocity))
                    {
                        MoveCharacterAndCallFixedUpdate(overlapPhysicObjectVelocity * PP.Instance.PixelSize);
                        return true;
                    }

                    // Blocked in the mover's direction by something other than the mover means the
                    // character is pinched between them.
                    if (IsDirectionBlocked(physicComponent.GetObjectCollider(), overlapPhysicObjectVelocity))
                    {
                        OnCrushed?.Invoke();
                        return true;
                    }

                    // A single mover is followed even when the contact flags report that side as
                    // blocked, since the block can be the mover itself.
                    if (list.Count == 1)
                    {
                        MoveCharacterAndCallFixedUpdate(overlapPhysicObjectVelocity * PP.Instance.PixelSize);
                        return true;
                    }
                }
            }

            direction = PushCharacter2();

            if (direction == Vector3.zero)
            {
                OnCrushed?.Invoke();
                L.Method("PushCharacter returned :" + Vector3.zero);
                return true;
            }

            if (!IsDirectionBlocked(direction))
            {
                MoveCharacterAndCallFixedUpdate(direction);
                return true;
            }

            // Last resort: one pixel back against each non-zero component of the pre-adjustment
            // velocity. For example, (3, -2) gives (-pixel, +pixel).
            var x = VelocityBeforeAdjustment.x != 0
                ? -Mathf.Sign(VelocityBeforeAdjustment.x) * PP.Instance.PixelSize
                : 0;

            var y = VelocityBeforeAdjustment.y != 0
                ? -Mathf.Sign(VelocityBeforeAdjustment.y) * PP.Instance.PixelSize
                : 0;

            direction = new Vector3(x, y);

            L.Method("Go back on velocity direction:" + direction);
            MoveCharacterAndCallFixedUpdate(direction);
            
            return true;
        }

        /// <summary>
        /// Moves the transform directly and repeats the whole step. The already processed input is
        /// passed back in, so the ice ramp does not advance again.
        /// </summary>
        private void MoveCharacterAndCallFixedUpdate(Vector3 displacement)
        {
            transform.position += displacement;
            PixelPerfectFixedUpdate(HorizontalInputVelocity, VerticalInputVelocity);
        }
        
        /// <summary>
        /// Counts set bits by clearing the lowest one each pass. For example, 0b1010 becomes
        /// 0b1000, then 0, giving 2.
        /// </summary>
        private int CountOverlapDirections(int enumValue)
        {
            int count = 0;

            while (enumValue != 0)
            {
                enumValue = enumValue & (enumValue - 1);
                count++;
            }

            return count;
        }

        /// <summary>
        /// One overlapped side moves the character away from it, and three sides move it toward the
        /// open side. For two sides, the side with the most zero-distance hits wins, and the &lt;=
        /// comparisons let vertical sides win ties. For example, Left 3 and Down 3 gives up. Four
        /// sides give zero.
        /// </summary>
        private Vector3 GetOutOfOverlapDirection()
        {
            var directionCount = CountOverlapDirections((int)overlapDirection);
            var overlapNot = (OverlapDirection)(AllOverlapDirections & ~overlapDirection);

            if (directionCount == 1)
            {
                return -OverlapDirectionToVector3(overlapDirection);
            }

            if (directionCount == 2 && IsOverlapInOppositeDirections())
            {
                var direction = Vector3.zero;
                var maxOverlap = 0;

                if (OverlapDirectionContains(OverlapDirection.Left) && maxOverlap < overlapLeftHits)
                {
                    maxOverlap = overlapLeftHits;
                    direction = Vector3.right;
                }
                
                if (OverlapDirectionContains(OverlapDirection.Right) && maxOverlap < overlapRightHits)
                {
                    maxOverlap = overlapRightHits;
                    direction = Vector3.left;
                }
                
                if (OverlapDirectionContains(OverlapDirection.Down) && maxOverlap <= overlapDownHits)
                {
                    maxOverlap = overlapDownHits;
                    direction = Vector3.up;
                }
                
                if (OverlapDirectionContains(OverlapDirection.Up) && maxOverlap <= overlapUpHits)
                {
                    maxOverlap = overlapUpHits;
                    direction = Vector3.down;
                }

                return direction;
            }

            if (directionCount == 3)
            {
                return OverlapDirectionToVector3(overlapNot);
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Blocked when that fan has a hit on a collider other than the given one. Only the four
        /// unit axis directions are accepted; anything else throws.
        /// </summary>
        private bool IsDirectionBlocked(Collider2D collider, Vector3 direction)
        {
            if (direction == Vector3.up)
            {
                return raycast2DUp.Hits.Any(hit => hit && hit.Collider != collider);
            }

            if (direction == Vector3.down)
            {
                return raycast2DDown.Hits.Any(hit => hit && hit.Collider != collider);
            }
            
            if (direction == Vector3.left)
            {
                return raycast2DLeft.Hits.Any(hit => hit && hit.Collider != collider);
            }
            
            if (direction == Vector3.right)
            {
                return raycast2DRight.Hits.Any(hit => hit && hit.Collider != collider);
            }

            throw new Exception("IsDirectionBlocked");
        }

        /// <summary>
        /// Reads the sensed contact flags for the four axis directions. Any other direction is
        /// logged and throws.
        /// </summary>
        private bool IsDirectionBlocked(Vector3 direction)
        {
            direction = direction.Normalized(4);

            if (direction == Vector3.up)
            {
                return IsRoofed;
            }

            if (direction == Vector3.down)
            {
                return IsGrounded;
            }

            if (direction == Vector3.left)
            {
                return IsLeftWallBlocked;
            }

            if (direction == Vector3.right)
            {
                return IsRightWallBlocked;
            }

            L.Method("IsDirectionBlocked Direction Error: " + direction.ToString("0.0000"));

            throw new Exception("IsDirectionBlocked");
        }

        /// <summary>
        /// Builds at most one pixel per axis away from an overlapped side, and only when the
        /// opposite side is free. Left is preferred over Right and Down over Up. For example,
        /// Left|Down with both far sides free gives (pixel, pixel).
        /// </summary>
        private Vector3 PushCharacter2()
        {
            var x = 0f;
            var y = 0f;

            if (OverlapDirectionContains(OverlapDirection.Left) && !IsRightWallBlocked)
            {
                x = PP.Instance.PixelSize;
            }
            else if (OverlapDirectionContains(OverlapDirection.Right) && !IsLeftWallBlocked)
            {
                x = -PP.Instance.PixelSize;
            }

            if (OverlapDirectionContains(OverlapDirection.Down) && !IsRoofed)
            {
                y = PP.Instance.PixelSize;
            }
            else if (OverlapDirectionContains(OverlapDirection.Up) && !IsGrounded)
            {
                y = -PP.Instance.PixelSize;
            }

            return new Vector3(x, y);
        }

        /// <summary>
        /// Clears the contact flags and silences CallEvents. IsInFlatGround and IsInIceTerrain keep
        /// their last values.
        /// </summary>
        public void DisableRaycasts()
        {
            isRaycastingEnable = false;
            raycast2DDown.DisableRaycast();
            raycast2DLeft.DisableRaycast();
            raycast2DRight.DisableRaycast();
            raycast2DUp.DisableRaycast();
            IsHoldingForce = false;
            IsGrounded = false;
            IsAtEdgeLeft = false;
            IsAtEdgeRight = false;
            IsRoofed = false;
            IsFalling = false;
            IsLeftWallBlocked = false;
            IsRightWallBlocked = false;
            IsInLeftInclinationUp = false;
            IsInLeftInclinationDown = false;
            IsInRightInclinationUp = false;
            IsInRightInclinationDown = false;
            IsInLeftInclinedRoof = false;
            IsInRightInclinedRoof = false;
            IsInSlope = false;
            IsInStairs = false;
        }

        public void EnableRaycasts()
        {
            isRaycastingEnable = true;
            raycast2DDown.EnableRaycast();
            raycast2DLeft.EnableRaycast();
            raycast2DRight.EnableRaycast();
            raycast2DUp.EnableRaycast();
        }
        
        /// <summary>
        /// The cast takes a velocity, so the pixel distance is turned into the speed that covers it
        /// in one fixed step. For example, 3 pixels of 0.0625 with step 0.02 give 9.375 downward.
        /// Snapping is off for this probe.
        /// </summary>
        public bool DetectGround(int pixelDistance)
        {
			var distance = pixelDistance * PP.Instance.PixelSize;
			var direction = (distance / Time.fixedDeltaTime) * Vector2.down;

			var hits = raycast2DDown.RaycastInVelocityDirection(direction, detectForCollisionLayerMask, false, true);

            return hits.Any(hit => hit);
        }

        /// <summary>
        /// Probes on the side of the current input, counting only hits whose rounded normal has y
        /// 0, that is, vertical walls. With no horizontal input it reports false.
        /// </summary>
        public bool DetectWall(int pixelDistance)
        {
            var distance = pixelDistance * PP.Instance.PixelSize;
            
            if (HorizontalInputVelocity > 0)
            {
                var direction = (distance / Time.fixedDeltaTime) * Vector2.right;

                var hits = raycast2DRight.RaycastInVelocityDirection(direction, detectForCollisionLayerMask, false, true);

                return hits.Any(hit => hit && hit.normal.Round(4).y == 0);
            }

            if (HorizontalInputVelocity < 0)
            {
                var direction = (distance / Time.fixedDeltaTime) * Vector2.left;

                var hits = raycast2DLeft.RaycastInVelocityDirection(direction, detectForCollisionLayerMask, false, true);

                return hits.Any(hit => hit && hit.normal.Round(4).y == 0);
            }

            return false;
        }

        /// <summary>
        /// On inclinations input is first redirected along the slope, then blocked against roof and
        /// walls. On flat ground each axis is blocked against its contacts.
        /// </summary>
        private void InputMovement()
        {
            TransformInputToPerpendicular();

            if (IsInInclination)
            {
                var horizontalVelocity = HorizontalInputVelocity;
                var verticalVelocity = VerticalInputVelocity;

                VerticalInputVelocity = BlockInclinationVerticalVelocity(horizontalVelocity, verticalVelocity);
                HorizontalInputVelocity = BlockInclinationHorizontalVelocity(horizontalVelocity, verticalVelocity);
            }
            else
            {
                VerticalInputVelocity = BlockFlatVerticalVelocity(VerticalInputVelocity);
                HorizontalInputVelocity = BlockFlatHorizontalVelocity(HorizontalInputVelocity);
            }
        }

        /// <summary>
        /// Only up-inclinations redirect input. The direction of travel picks which way along
        /// SlopePerpendicular to go, and the length is the absolute horizontal input.
        /// Down-inclinations leave input unchanged.
        /// </summary>
        private void TransformInputToPerpendicular()
        {
            if (!IsInInclination)
            {
                return;
            }

            var horizontalVelocity = HorizontalInputVelocity;
            var absHorizontalVelocity = Mathf.Abs(HorizontalInputVelocity);

            if ((IsInLeftInclinationUp && horizontalVelocity < 0) || (IsInRightInclinationUp && horizontalVelocity > 0))
            {
                HorizontalInputVelocity = -raycast2DDown.SlopePerpendicular.x * absHorizontalVelocity;
                VerticalInputVelocity = -raycast2DDown.SlopePerpendicular.y * absHorizontalVelocity;
            }
            else if ((IsInLeftInclinationUp && horizontalVelocity > 0) || (IsInRightInclinationUp && horizontalVelocity < 0))
            {
                HorizontalInputVelocity = raycast2DDown.SlopePerpendicular.x * absHorizontalVelocity;
                VerticalInputVelocity = raycast2DDown.SlopePerpendicular.y * absHorizontalVelocity;
            }
        }

        /// <summary>
        /// Climbing under a roof stops the horizontal part too, so the character does not push into
        /// the ceiling along the slope.
        /// </summary>
        private float BlockInclinationHorizontalVelocity(float horizontalVelocity, float verticalVelocity)
        {
            if (IsRoofed && horizontalVelocity != 0 && verticalVelocity > 0)
            {
                return 0;
            }

            return BlockFlatHorizontalVelocity(horizontalVelocity);
        }

        /// <summary>
        /// The vertical part is dropped under a roof while climbing, or when moving into a wall.
        /// Otherwise the slope's vertical component is kept.
        /// </summary>
        private float BlockInclinationVerticalVelocity(float horizontalVelocity, float verticalVelocity)
        {
            if (IsRoofed && horizontalVelocity != 0 && verticalVelocity > 0)
            {
                return 0;
            }

            if (IsLeftWallBlocked && horizontalVelocity < 0 && verticalVelocity != 0)
            {
                return 0;
            }

            if (IsRightWallBlocked && horizontalVelocity > 0 && verticalVelocity != 0)
            {
                return 0;
            }

            return verticalVelocity;
        }

        /// <summary>
        /// Inclined roofs block horizontal motion toward their side in the same way walls do.
        /// </summary>
        private float BlockFlatHorizontalVelocity(float velocity)
        {
            if ((IsLeftWallBlocked || IsInLeftInclinedRoof) && velocity < 0)
            {
                return 0;
            }

            if ((IsRightWallBlocked || IsInRightInclinedRoof) && velocity > 0)
            {
                return 0;
            }

            return velocity;
        }

        /// <summary>
        /// Upward motion stops under any roof, and downward motion stops on the ground.
        /// </summary>
        private float BlockFlatVerticalVelocity(float velocity)
        {
            if ((IsRoofed || IsInLeftInclinedRoof || IsInRightInclinedRoof) && velocity > 0)
            {
                return 0;
            }

            if (IsGrounded && velocity < 0)
            {
                return 0;
            }

            return velocity;
        }

        public void IgnoreCollision(Collider2D collider2D, bool ignore = true)
        {
            Physics2D.IgnoreCollision(boxCollider2D.UnityBoxCollider2D, collider2D, ignore);
        }

        /// <summary>
        /// Replaces any earlier queued force. It becomes velocity on the next step, as force ×
        /// fixedDeltaTime. For example, direction (0, 1), force 500 and step 0.02 give 10 upward.
        /// The timer only delays friction and the interrupted-force gravity.
        /// </summary>
        public void QueueForce(Vector2 direction, float force, float time, bool isOverrideVelocity = true)
        {
            externalForce = direction.Normalized(4) * force;
            externalForceTimer = Time.time + time;
            isExternalForceOverrideVelocity = isOverrideVelocity;
        }

        /// <summary>
        /// Grounded steps drop downward vertical velocity and shape momentum for stairs and slopes.
        /// Airborne steps hand vertical momentum to verticalVelocity and then apply gravity. The
        /// roof check runs in both cases.
        /// </summary>
        private void VerticalMovement()
        {
            if (IsGrounded)
            {
                if (verticalVelocity < 0)
                {
                    verticalVelocity = 0;
                }

                MomentumInStairs();
                MoveInSlope();
                IsFalling = false;
            }
            else
            {
                VerticalMomentumToVelocity();
                FallWithGravity();
            }

            TouchRoof();
        }

        /// <summary>
        /// On stairs, carried momentum is redirected along the stair slope.
        /// </summary>
        private void MomentumInStairs()
        {
            if (!IsInStairs)
            {
                return;
            }

            if (momentumVelocity == Vector2.zero)
            {
                return;
            }

            momentumVelocity = TransformVelocityToPerpendicular(momentumVelocity);
        }

        /// <summary>
        /// On a slope momentum follows the slope, gains slopeAcceleration and is capped. On flat
        /// ground its vertical part is dropped. IsFalling still holds the previous step's value
        /// here, so the first grounded step after a fall projects the landing velocity onto the
        /// slope instead of accelerating.
        /// </summary>
        private void MoveInSlope()
        {
            if (IsInStairs)
            {
                return;
            }

            if (!IsInSlope)
            {
                momentumVelocity = momentumVelocity.WithY(0);
                return;
            }

            var slopePerpendicular = raycast2DDown.SlopePerpendicular;
            var momentumAcceleration = slopePerpendicular * slopeAcceleration;

            if (IsFalling)
            {
                momentumAcceleration = TransformVelocityToPerpendicular(VelocityBeforeAdjustment);
                momentumVelocity = Vector2.zero;
                IsFalling = false;
            }
            else
            {
                momentumVelocity = TransformVelocityToPerpendicular(momentumVelocity);
            }

            momentumVelocity += momentumAcceleration;

            // For example, momentum of length 10 with cap 8 is scaled by 0.8.
            if (momentumVelocity.magnitude > maxSlopeMomentum)
            {
                momentumVelocity *= maxSlopeMomentum / momentumVelocity.magnitude;
            }

            externalForceTimer = Time.time + slopeMomentumTimer;
        }

        /// <summary>
        /// Returns the velocity unchanged when it already lies along the slope. Otherwise the new
        /// length is |x| + |y|, not the Euclidean length, and the sign along SlopePerpendicular
        /// depends on the inclination flags. For example, (0, -3) becomes perpendicular × 3.
        /// </summary>
        private Vector2 TransformVelocityToPerpendicular(Vector2 velocity)
        {
            var slopePerpendicular = raycast2DDown.SlopePerpendicular;

            if ((slopePerpendicular.Abs() == velocity.Normalized(4).Abs()))
            {
                return velocity;
            }

            Vector2 velocityInSlope;

            if (velocity.x == 0 || (IsInRightInclinationUp && velocity.x < 0) || (IsInLeftInclinationUp && velocity.x > 0))
            {
                velocityInSlope = slopePerpendicular * Mathf.Abs(velocity.y);
                velocityInSlope += slopePerpendicular * Mathf.Abs(velocity.x);
            }
            else
            {
                velocityInSlope = slopePerpendicular * -Mathf.Abs(velocity.y * raycast2DDown.SlopeAngleInversePercentage);
                velocityInSlope += slopePerpendicular * -Mathf.Abs(velocity.x);
            }

            return velocityInSlope;
        }

        /// <summary>
        /// Once airborne, vertical slope momentum becomes ordinary vertical velocity, so gravity
        /// acts on it.
        /// </summary>
        private void VerticalMomentumToVelocity()
        {
            if (momentumVelocity.y == 0)
            {
                return;
            }

            verticalVelocity += momentumVelocity.y;
            momentumVelocity = momentumVelocity.WithY(0);
        }

        /// <summary>
        /// For example, with gravity -0.5, scale 1 and fall multiplier 3, a verticalVelocity of -1
        /// becomes -1.5 and then -1.5 + 2 × -0.5 = -2.5, so gravity was applied three times over.
        /// </summary>
        private void FallWithGravity()
        {
            var currentGravity = gravity * GravityScale;
            verticalVelocity += currentGravity;

            if (verticalVelocity < 0)
            {
                verticalVelocity += (fallGravityMultiplier - 1) * currentGravity;
            }
            else if (verticalVelocity > 0 && !IsHoldingForce && externalForceTimer <= Time.fixedTime)
            {
                verticalVelocity += (interruptedForceGravityMultiplier - 1) * currentGravity;
            }
        }

        /// <summary>
        /// Hitting a roof removes upward speed. On inclinations all momentum is dropped so the
        /// character does not slide along the ceiling.
        /// </summary>
        private void TouchRoof()
        {
            if (!IsRoofed)
            {
                return;
            }

            if (verticalVelocity > 0)
            {
                verticalVelocity = 0;
            }

            if (momentumVelocity.y > 0)
            {
                momentumVelocity = IsInInclination ? Vector2.zero : momentumVelocity.WithY(0);
            }
        }

        /// <summary>
        /// Friction is picked by contact: ice friction or ground friction when grounded, air drag
        /// otherwise. Momentum is then blocked against contacts.
        /// </summary>
        private void HorizontalMovement()
        {
            SlowDownWithFriction(IsGrounded ? IsInIceTerrain ? iceFriction : horizontalGroundFriction : horizontalAirDrag);
            BlockMomentum();
        }

        /// <summary>
        /// Skipped on slopes, while the force timer runs, or with no momentum. On stairs the length
        /// shrinks and the direction is kept. For example, (3, 4) with friction 1 becomes (2.4,
        /// 3.2). Elsewhere only x moves toward zero.
        /// </summary>
        private void SlowDownWithFriction(float friction)
        {
            if (IsInSlope)
            {
                return;
            }

            if (externalForceTimer > Time.fixedTime)
            {
                return;
            }

            if (momentumVelocity == Vector2.zero)
            {
                return;
            }

            if (IsInStairs)
            {
                var angularFriction = Mathf.MoveTowards(momentumVelocity.magnitude, 0, friction);
                momentumVelocity *= angularFriction / momentumVelocity.magnitude;
            }
            else if (momentumVelocity.x != 0)
            {
                var xFriction = Mathf.MoveTowards(momentumVelocity.x, 0, friction);
                momentumVelocity = momentumVelocity.WithX(xFriction);
            }
        }

        private void BlockMomentum()
        {
            if (IsGrounded && IsInInclination)
            {
                var currentMomentum = momentumVelocity;

                momentumVelocity = momentumVelocity.WithX(BlockInclinationHorizontalVelocity(currentMomentum.x,
                    currentMomentum.y));

                momentumVelocity = momentumVelocity.WithY(BlockInclinationVerticalVelocity(currentMomentum.x,
                    currentMomentum.y));
            }
            else
            {
                momentumVelocity = momentumVelocity.WithX(BlockFlatHorizontalVelocity(momentumVelocity.x));
            }
        }

        /// <summary>
        /// Zeroes every velocity source and the rigidbody's velocity. Platform attachments stay, so
        /// a later platform callback can add velocity again.
        /// </summary>
        public void StopAllMovement()
        {
            HorizontalInputVelocity = 0;
            VerticalInputVelocity = 0;
            momentumVelocity = Vector2.zero;
            movingPlatformVelocity = Vector2.zero;
            verticalVelocity = 0;
            TotalVelocity = Vector2.zero;
            externalForceTimer = 0;
            externalForce = Vector2.zero;
            totalForce = Vector2.zero;
            rigidBody2D.Velocity = Vector2.zero;
        }

        /// <summary>
        /// Moves both the transform and the rigidbody, unlike SetTo, which moves only the
        /// rigidbody.
        /// </summary>
        public void TeleportTo(Vector3 position)
        {
            transform.position = position;
            rigidBody2D.Position = position;
        }

        public void SetTo(Vector3 position)
        {
            rigidBody2D.Position = position;
        }

        public void MoveTowards(Vector3 target, float delta)
        {
            SetTo(Vector3.MoveTowards(transform.position, target, delta));
        }

        /// <summary>
        /// Skips building the velocity and goes straight to capping, casting and the write to the
        /// rigidbody. The z component is dropped.
        /// </summary>
        public void ForceUpdateVelocity(Vector3 velocity)
        {
            TotalVelocity = velocity;
            SetVelocityLimits();
        }

        /// <summary>
        /// Offsets all four fans to the snapped position and repeats sensing and the platform check
        /// there. The fans stay offset until ResetRaycasts at the start of the next step.
        /// </summary>
        public void CheckRaycastOnPosition(Vector3 position)
        {
            position = PP.Instance.WorldPositionToScreenPixel(position);
            var offset = position - transform.position;

            raycast2DUp.CalculateRaysInPosition(offset);
            raycast2DDown.CalculateRaysInPosition(offset);
            raycast2DLeft.CalculateRaysInPosition(offset);
            raycast2DRight.CalculateRaysInPosition(offset);

            RaycastCheckRoof();
            RaycastCheckWalls();
            RaycastCheckGround();
            RaycastCheckInclinations();
            RaycastCheckSlopeAndStairs();
            CheckPlatforms();
        }

        private void CheckPlatforms()
        {
            if (IsGrounded)
            {
                CheckForMovingPlatform();
            }
            else
            {
                DetachFromPlatform();
            }
        }

        /// <summary>
        /// Compares the platformables under the down fan, one per distinct collider, with the
        /// attached list. New ones get the handler attached and missing ones get it detached.
        /// </summary>
        private void CheckForMovingPlatform()
        {
            if (!raycast2DDown.IsCollidingWithLayerMask(detectMovingObjectLayerMask))
            {
                DetachFromPlatform();
                return;
            }
            
            var detectedPlatformables = raycast2DDown.Hits.Where(hit => hit)
                .GroupBy(hit => hit.Collider)
                .Select(hit => hit.Key)
                .Select(raycast => raycast.GetComponent<IPlatformable>())
                .Where(platformable => platformable != null);

            var platformsToDetach = movingPlatforms.Where(platform => !detectedPlatformables.Contains(platform)).ToList();

            var platformsToAttach = detectedPlatformables.Where(platform => !movingPlatforms.Contains(platform)).ToList();

            foreach (var platformable in platformsToAttach)
            {
                movingPlatforms.Add(platformable);
                platformable.Attach(MoveFromPlatformHandler, gameObject);
            }

            foreach (var platformable in platformsToDetach)
            {
                movingPlatforms.Remove(platformable);
                platformable.Detach(MoveFromPlatformHandler, gameObject);
            }
        }

        /// <summary>
        /// Unregisters the handler from every attached platform, clears the platform velocity and
        /// restores snapping. With nothing attached it changes nothing.
        /// </summary>
        public void DetachFromPlatform()
        {
            if (movingPlatforms.Count == 0)
            {
                return;
            }

            foreach (var movingPlatform in movingPlatforms)
            {
                movingPlatform.Detach(MoveFromPlatformHandler, gameObject);
            }

            movingPlatforms = new List<IPlatformable>();
            movingPlatformVelocity = Vector2.zero;
            isUsingPixelPerfect = true;
        }

        /// <summary>
        /// Looks at both attached and externally added platforms and keeps the nearest, with the
        /// later one winning ties. Aggregate throws on an empty sequence, so at least one platform
        /// must be present.
        /// </summary>
        public IPlatformable GetClosestMovingPlatform()
        {
            var concatPlatforms = movingPlatforms.Concat(otherPlatformables).ToList();

            if (concatPlatforms.Count == 1)
            {
                return concatPlatforms.First();
            }

            var platform = concatPlatforms.Aggregate((platform1, platform2) =>
                platform1.GetDistanceToCharacter(transform.position, boxCollider2D.UnityBoxCollider2D) <
                platform2.GetDistanceToCharacter(transform.position, boxCollider2D.UnityBoxCollider2D)
                    ? platform1
                    : platform2);

            return platform;
        }

        private bool GetMovingPlatformPixelPerfectStatus()
        {
            return GetClosestMovingPlatform().GetPixelPerfectStatus();
        }

        /// <summary>
        /// Attaches the handler without the ground test. The platform stays until
        /// RemoveOtherPlatformable.
        /// </summary>
        public void AddOtherPlatformable(IPlatformable platform)
        {
            otherPlatformables.Add(platform);
            platform.Attach(MoveFromPlatformHandler, gameObject);
        }

        public void RemoveOtherPlatformable(IPlatformable platform)
        {
            otherPlatformables.Remove(platform);
            platform.Detach(MoveFromPlatformHandler, gameObject);
            movingPlatformVelocity = Vector2.zero;
        }

        /// <summary>
        /// Only the closest platform's motion is applied. It sets the platform velocity and
        /// snapping mode, drops momentum, rebuilds the velocity without queued forces and marks
        /// this step as already written.
        /// </summary>
        private void MoveFromPlatformHandler(Vector2 velocity, IPlatformable platform, bool isPlatformUsingPixelPerfect = true)
        {
            if  (GetClosestMovingPlatform() != platform)
            {
                return;
            }

            if (isLandingOnPlatform)
            {
                return;
            }

            movingPlatformVelocity = velocity;
            isUsingPixelPerfect = isPlatformUsingPixelPerfect;
            rigidBody2D.IsUsingPixelPerfect = isUsingPixelPerfect;
            momentumVelocity = Vector2.zero;
            SetCurrentPhysicsState(platformTest, false);
            singlePhysicCallTestFlag = false;

            OnMovedByPlatform?.Invoke();
        }

        private void DebugOnConsole()
        {
        }

        /// <summary>
        /// Accepts only single flags. None and combinations of flags throw.
        /// </summary>
        private Vector3 OverlapDirectionToVector3(OverlapDirection overlap)
        {
            switch (overlap)
            {
                case OverlapDirection.Up:    return Vector3.up;
                case OverlapDirection.Down:  return Vector3.down;
                case OverlapDirection.Left:  return Vector3.left;
                case OverlapDirection.Right: return Vector3.right;
                case OverlapDirection.None:
                default:
                    throw new ArgumentOutOfRangeException(nameof(overlap), overlap, null);
            }
        }

        /// <summary>
        /// True only when every bit of the argument is set in overlapDirection.
        /// </summary>
        private bool OverlapDirectionContains(OverlapDirection overlap)
        {
            return (overlapDirection & overlap) == overlap;
        }

        private bool IsOverlapInOppositeDirections()
        {
            return overlapDirection != (OverlapDirection.Up | OverlapDirection.Down) ||
                   overlapDirection != (OverlapDirection.Left | OverlapDirection.Right);
        }
    }
}
