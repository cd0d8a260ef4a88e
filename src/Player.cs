/*
 * Drives the playable character with a PlayerStateMachine that has start, update, fixed-update and
 * stop callbacks for each PlayerState. Input handlers, plus the physics, status and radial-menu
 * events wired up in Initialize, feed that machine. The handlers and state callbacks write
 * CurrentHorizontalAxis and currentVerticalAxis, and FixedUpdate passes both to PlayerMovement
 * before the state's fixed callback runs, so these two axes are the shared channel into movement.
 * Most states swap the registered input handler when they start and restore InputUpdateHandler
 * when they stop. Call Initialize first; ActivateState then turns on gameplay input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gamelogic.Extensions;
using DigitalRuby.Tween;
using Rewired;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using ObveRio.Creator.InputConfiguration;
using ObveRio.Creator.ThirdPartyExtension;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using VectorExtensions = Gamelogic.Extensions.VectorExtensions;

namespace ObveRio.LinkedMask
{
    /// <summary>
    /// Implements IHittable through TakeDamage, Push, Bounce and the character queries near the
    /// end, and IResettable through SaveState and ResetState. Scene objects such as raid cores,
    /// ladders, pipes, sticky roofs and jumpables reach the character through the public methods
    /// and events below.
    /// </summary>
    public class Player : SGMonoBehaviour, IHittable, IResettable
    {
        [Header("Elements")]
        [SerializeField] private PlayerMovement playerMovement;
        [SerializeField] private PlayerStatus playerStatus;
        /// <summary>
        /// Position handed to the positional sound calls, so sounds play from the character.
        /// </summary>
        [SerializeField] private Transform audioPoint;

        [Header("Animation")] 
        [SerializeField] private PlayerAnimator animator;
        /// <summary>
        /// Source of the dependency data the state machine is built from in Initialize.
        /// </summary>
        [SerializeField] private PlayerStateDependencyData playerStateDependencyData;
        
        /// <summary>
        /// Layers probed by the upward and downward interactive raycasts while jumping and falling;
        /// interactiveMaxResults caps the hits gathered per ray.
        /// </summary>
        [Header("Interactive Elements")] 
        [SerializeField] private LayerMask interactiveJumpLayerMask;
        [SerializeField] private int interactiveMaxResults;
        /// <summary>
        /// World-unit tolerances for sorting a hit in DetectInteractiveInterface: a hit counts as
        /// bottom, top or side when its point lies within the matching tolerance of that edge of
        /// the collider's bounds.
        /// </summary>
        [SerializeField, Positive] private float hitFromBottomDetectionTolerance;
        [SerializeField, Positive] private float hitFromTopDetectionTolerance;
        [SerializeField, Positive] private float hitFromSideDetectionTolerance;

        [Header("Raid Elements")] 
        [SerializeField] private SpriteAnimator raidTrailPrefab;
        [SerializeField] private SpriteAnimator raidCirclePrefab;
        [SerializeField] private SpriteAnimator raidInputsPrefab;
        
        /// <summary>
        /// Pixel insets, used both as raycast indices and as lengths, that set which rays the
        /// ladder checks probe; Initialize turns them into the climb ray lengths.
        /// </summary>
        [Header("Climb Elements")] 
        [SerializeField, NonNegative] private int topPixelsLimit;
        [SerializeField, NonNegative] private int horizontalPixelLimit;
        [SerializeField, NonNegative] private int lowerPixelsLimit;
        [SerializeField] private LayerMask climbLayerMask;
        /// <summary>
        /// Seconds after a fresh vertical press during which holding the direction keeps retrying
        /// the ladder grab.
        /// </summary>
        [SerializeField] private float climbBufferTime;
        
        /// <summary>
        /// Seconds after PipeStop before CheckToEnterHorizontalPipe or CheckToEnterVerticalPipe
        /// will accept another entry.
        /// </summary>
        [Header("Pipe Elements")]
        [SerializeField] private float pipeAccessCooldown;
        
        [Header("Slope Elements")]
        [SerializeField] private float timeBetweenSlopeAnimations;
        [SerializeField] private int slopeAnimationPixelDistance;

        /// <summary>
        /// Upward force and duration queued by DoPose; the four waits below pace the pose, the
        /// dialog and the return to play in StopStageIntroJumpHandler and
        /// RequestStageIntroCinematicDialogHandler.
        /// </summary>
        [Header("Stage Intro Configuration")] 
        [SerializeField] private float stageIntroJumpForce;
        [SerializeField] private float stageIntroJumpForceTime;
        [SerializeField] private float waitTimeBeforePose;
        [SerializeField] private float waitTimeBeforeDialog;
        [SerializeField] private float waitTimeDuringPose;
        [SerializeField] private float waitTimeAfterPose;

        [Header("Visual Effects")]
        [SerializeField] private PlayerDeadVisualEffect deathEffectPrefab;
        [SerializeField] private VisualEffect jumpEffectPrefab;
        [SerializeField] private VisualEffect jumpRunEffectPrefab;
        [SerializeField] private VisualEffect spinHitEffectPrefab;
        [SerializeField] private VisualEffect doubleJumpAnimationPrefab;
        [SerializeField] private VisualEffect blinkAnimationPrefab;
        [SerializeField] private VisualEffect poseShineEffectPrefab;
        [SerializeField] private VisualEffect hitCeiling1EffectPrefab;
        [SerializeField] private VisualEffect hitCeiling2EffectPrefab;
        [SerializeField] private SpriteAnimator hitCeilingRockEffectPrefab;
        [SerializeField] private SpriteAnimator slopeEffectPrefab;
        [SerializeField] private SpriteAnimator maskChangeParticle;

        /// <summary>
        /// Length in seconds of the post-hit flicker and the number of visibility toggles per
        /// second during it; see InvincibilityFlicker.
        /// </summary>
        [Header("Invincibility Damage")]
        [SerializeField] private float invincibilityDuration;
        [SerializeField] private float flickersPerSecond;
        
        /// <summary>
        /// Chance, from 0 to 1, that hitting a ceiling also drops rocks; the fields below bound how
        /// many rocks fall, their delay, their lifetime and their sideways spread.
        /// </summary>
        [Header("Hit Roof Elements")]
        [SerializeField, Range(0, 1)] private float fallRocksProbability;
        [SerializeField] private float maxNumberOfRocks;
        [SerializeField] private float maxTimeToFall;
        [SerializeField] private float minFallTime;
        [SerializeField] private float maxFallTime;
        [SerializeField] private float maxHorizontalDiference;
        
        /// <summary>
        /// Multiplier applied to the horizontal axis while Mask1 is equipped, plus the offsets and
        /// intervals of its trail effects. The offsets are set up for a right-facing character and
        /// their x is negated when facing left.
        /// </summary>
        [Header("Mask 1: Fire Run")]
        [SerializeField] private float fireRunMovementSpeedScale;
        [SerializeField] private VisualEffect fireRunStartEffectPrefab;
        [SerializeField] private Vector3 fireRunStartPosition;
        [SerializeField] private VisualEffect fireRunEffectPrefab;
        [SerializeField] private Vector3 fireRunPosition;
        [SerializeField] private float fireEffectTime;
        [SerializeField] private TestParticleWithPhysics fireParticlePrefab;
        [SerializeField] private float fireParticleTime;
        [SerializeField] private Vector3 fireParticlePosition;
        [SerializeField] private float fireParticlePositionRange;

        [Header("Mask 3: Wall Grab")] 
        [SerializeField] private SpriteAnimator wallGrabVisualEffectPrefab;
        /// <summary>
        /// Clip names played on the wall grab effect and on the wall particles spawned every
        /// wallParticleTime seconds.
        /// </summary>
        [SerializeField] private string wallGrabAnimationName;
        [SerializeField] private string wallParticleAnimationName;
        [SerializeField] private float wallParticleTime;
        [SerializeField] private int wallGrabAnimationPixelDistance; // Pixel distance from center of the player to the start of a wall
        
        /// <summary>
        /// Seconds of invulnerability granted once the Mask4 charge completes.
        /// </summary>
        [Header("Mask 4: Invulnerable")]
        [SerializeField] private float invulnerableTime;
        [SerializeField] private TestMask4Animation mask4ChargeAnimator;
        
        /// <summary>
        /// Sticky roof speed used when the character arrives with no horizontal velocity, and the
        /// factor applied to the arriving velocity otherwise.
        /// </summary>
        [Header("Sticky Roofs")]
        [SerializeField] private float defaultStickyRoofSpeed;
        [SerializeField] private float stickyRoofMovementSpeedScale;

        [Header("Electric Sword")]
        [SerializeField] private TestElectricSwordBarrier electricBarrierPrefab;
        /// <summary>
        /// Seconds the electric barrier lasts after each activation; ActivateBarrier restarts the
        /// countdown.
        /// </summary>
        [SerializeField] private float electricBarrierTime;

        [Header("Magma Spring")]
        [SerializeField] private TestMagmaSpring magmaSpringPrefab;
        /// <summary>
        /// Seconds between magma spring trail spawns. effectsPoolsRoot is handed to the spring, and
        /// its children are destroyed when the state ends.
        /// </summary>
        [SerializeField] private float magmaSpringTrailTime;
        [SerializeField] private GameObject effectsPoolsRoot;
        
        [Header("Radial Menu")]
        [SerializeField] private TestRadialMenu radialMenu;
        
        /// <summary>
        /// Stick magnitude below which controller axes read as zero; at or above it they snap to -1
        /// or 1.
        /// </summary>
        [Header("Controller")]
        [SerializeField, Range(0.0f, 1.0f)]
        private float controllerDeadZone;
        
        /// <summary>
        /// Horizontal offsets for the Mask5 particles, split into forward and backward sets and
        /// into top and bottom sets, plus the spawn interval and drift speed.
        /// </summary>
        [Header("Mask 5: Feather Fall")]
        [SerializeField] private float forwardFeatherFallParticleDistance;
        [SerializeField] private float backwardFeatherFallParticleDistance;
        [SerializeField] private float forwardTopFeatherFallParticleDistance;
        [SerializeField] private float backwardTopFeatherFallParticleDistance;
        [SerializeField] private float featherFallParticleTime;
        [SerializeField] private float mask5ParticlesMovementSpeed;
        
        /// <summary>
        /// Built in Initialize and null until then; Update and FixedUpdate check for null before
        /// doing anything.
        /// </summary>
        private PlayerStateMachine state;
        /// <summary>
        /// The last* fields hold previous raw axis values that FixedAxis compares against to tell
        /// whether a digital axis is rising or falling.
        /// </summary>
        private float lastHorizontalAxis;
        private float lastFixedHorizontalAxis;
        private float currentVerticalAxis;
        private float lastVerticalAxis;
        private float raidHorizontalInputAxis;
        private float raidVerticalInputAxis;
        private float pipeCooldownTimer;
        private float slopeAnimationTimer;
        private float climbBufferTimer;
        /// <summary>
        /// Ray lengths for the ladder checks, computed once in Initialize from the box size and the
        /// pixel limits.
        /// </summary>
        private float climbRaycastHorizontalLength;
        private float climbDownRaycastLength;
        private float climbUpRaycastLength;
        private float fireEffectTimer;
        private float fireParticleTimer;
        private float electricBarrierTimer;
        private float magmaSpringTrailTimer;
        private float wallParticleTimer;
        private float featherFallParticleTimer;
        /// <summary>
        /// Highest ray index of the up and left raycasts (NumberOfPixels - 1), used as the far end
        /// when picking which ray to probe.
        /// </summary>
        private int verticalNumberOfPixels;
        private int horizontalNumberOfPixels;
        /// <summary>
        /// Direction of the current raid; zero outside raids.
        /// </summary>
        private Vector2 raidDirection;
        /// <summary>
        /// Pipe data recorded by TouchingPipeEntranceHandler and the magma pipe calls and cleared
        /// when the pipe is left. pipeDirection also decides which entrance a leave event belongs
        /// to.
        /// </summary>
        private Vector2 pipeDirection;
        private Collider2D pipeCollider;
        private Vector3 pipePosition;
        private Vector3 pipeFinalPosition;
        private Vector3 magmaSpringNextPosition;
        private bool isAtPipeEntrance;
        private bool isLeavingPipe;
        private bool isExitOnlyPipe;
        /// <summary>
        /// Set both by the damage flicker and by the Mask4 invulnerability. While it is set,
        /// TakeDamage returns Immune, Push is ignored and a new Mask4 charge cannot start.
        /// </summary>
        private bool isInvincible;
        private bool isButtonSpinning;
        private bool isGroundedSoundActive;
        private bool isMagmaSpring;
        /// <summary>
        /// True while the character is being moved toward magmaSpringNextPosition during the magma
        /// pipe entry.
        /// </summary>
        private bool isMovingOTowardsMagmaSpringPipe;
        /// <summary>
        /// Results of the most recent ladder edge probes in CheckIfLadderMovementIsBlocked.
        /// </summary>
        private bool movementLimitHitFromLeft;
        private bool movementLimitHitFromRight;
        private bool colliderLimitHitFromLeft;
        private bool colliderLimitHitFromRight;
        /// <summary>
        /// One-shot flags set by the gameplay input handler when grounded movement starts or stops,
        /// and consumed by GroundedUpdate.
        /// </summary>
        private bool playFireStart;
        private bool playFireStop;
        private bool isMask4AnimationsOn;
        /// <summary>
        /// Set when the Mask4 charge begins and cleared by input or by leaving the ground; the
        /// charge callback reads it to decide whether to continue.
        /// </summary>
        private bool noMovement;
        /// <summary>
        /// False until ActivateState; while false, mask change particles are skipped.
        /// </summary>
        private bool isActive;

        /// <summary>
        /// Spawned raid visuals; ResetState destroys whatever remains and clears the lists.
        /// </summary>
        private SpriteAnimator raidTrail;
        private List<SpriteAnimator> raidMovementInput;
        private List<SpriteAnimator> raidMovementCircle;
        private List<SpriteAnimator> mask4Flames;

        /// <summary>
        /// Ladders currently touching the character, kept by AddLadder and RemoveLadder whether or
        /// not it is climbing.
        /// </summary>
        private List<TestLadder> ladders;
        /// <summary>
        /// Raid cores whose input area the character is in; RemoveRaidCore clears IsInRaidInputArea
        /// once this list is empty.
        /// </summary>
        private List<TestRaidCore> raidCores;

        private TestElectricSwordBarrier electricBarrier;
        private TestMagmaSpring magmaSpring;

        private Stage currentStage;
        private Coroutine mask4InvulnerableCoroutine;
        /// <summary>
        /// Reset to true by ResetState; DisablePauseDialog and EnablePauseDialog toggle it.
        /// </summary>
        private bool isPauseEnable;

        /// <summary>
        /// The roof being followed, the waypoint on it being moved toward, and the signed
        /// horizontal speed along it; the sign gives the travel direction.
        /// </summary>
        private TestStickyRoof currentStickyRoof;
        private Vector3 nextStickyRoofPosition;
        private float stickyRoofHorizontalVelocity;

        /// <summary>
        /// Created on the first wall grab, then shown and hidden rather than recreated.
        /// </summary>
        private SpriteAnimator wallGrabEffect;

        public PlayerMovement PlayerMovement => playerMovement;
        public PlayerStatus PlayerStatus => playerStatus;
        public PlayerState CurrentState => state.CurrentState;
        /// <summary>
        /// Set during pipes and cinematics. While it is set, TakeDamage returns Immune and
        /// FullDamage does nothing.
        /// </summary>
        public bool IsInmortal { get; set; }
        /// <summary>
        /// Set by FlipGraphics and FlipPlayer to Vector2.left or Vector2.right, together with the
        /// sprite and weapon flip.
        /// </summary>
        public Vector2 LookingDirection { get; private set; }
        /// <summary>
        /// InitializeRaid clears it. While it is true, RaidFixedUpdate lets a buffered
        /// perpendicular input shift the raid.
        /// </summary>
        public bool CanMoveOnRaid { get; set; }
        public bool IsInRaidInputArea { get; set; }
        /// <summary>
        /// Horizontal axis handed to PlayerMovement on each fixed step. It is usually -1, 0 or 1,
        /// but it is scaled by fireRunMovementSpeedScale with Mask1, and DoPose, the sticky roof
        /// and external callers set other values.
        /// </summary>
        public float CurrentHorizontalAxis { get; private set; }
        public PlayerAnimator Animator => animator;
        public event Action OnReleaseJumpButton;
        public event Action OnStageIntroComplete;
        public event Action OnDead;
        public event Action OnButtonUpPressed;
        public event Action OnButtonSpin;
        public event Action<float> OnReleaseHorizontalInput;

        /// <summary>
        /// Must run once before the character does anything. It builds the state machine,
        /// subscribes to each event source, allocates the lists and derives the ladder ray lengths.
        /// It ends by saving and resetting, so the starting status becomes the restore point.
        /// </summary>
        public void Initialize()
        {
            animator.Initialize();
            
            // Each AddState supplies a start, update, fixed-update and stop callback in that
            // order, with null where a state needs none; Dead has only a start callback.
            state = new PlayerStateMachine(playerStateDependencyData.GetPlayerStateDependency());
            state.AddState(PlayerState.Grounded, GroundedStart, GroundedUpdate, null, GroundedStop);
            state.AddState(PlayerState.Jumping, JumpStart, null, JumpFixedUpdate, null);
            state.AddState(PlayerState.Falling, FallingStart, null, FallingFixedUpdate, null);
            state.AddState(PlayerState.Raiding, RaidStart, RaidUpdate, RaidFixedUpdate, RaidStop);
            state.AddState(PlayerState.Climbing, ClimbStart, ClimbUpdate, null, ClimbStop);
            state.AddState(PlayerState.OnPipe, PipeStart, null, PipeFixedUpdate, PipeStop);
            state.AddState(PlayerState.Dead, DeadStart);
            state.AddState(PlayerState.Cinematic, CinematicStart, null, null, CinematicStop);
            state.AddState(PlayerState.ButtonSpinning, ButtonSpinStart, ButtonSpinUpdate, null, ButtonSpinStop);
            state.AddState(PlayerState.WallGrab, WallGrabStart, WallGrabUpdate, WallGrabFixedUpdate, WallGrabStop);
            state.AddState(PlayerState.FeatherFalling, FeatherFallStart, FeatherFallUpdate, FeatherFallFixedUpdate, FeatherFallStop);
            state.AddState(PlayerState.StickyRoof, StickyRoofStart, StickyRoofUpdate, null, StickyRoofStop);
            state.AddState(PlayerState.MagmaSpring, MagmaSpringStart, MagmaSpringUpdate, MagmaSpringFixedUpdate, MagmaSpringStop);
            state.Initialize();

            playerMovement.Initialize();
            // Physics events drive most state changes; the handlers below filter them so that
            // states such as climbing or pipes are not interrupted.
            playerMovement.PixelPhysics2D.OnGrounded += ChangeToGroundedHandler;
            playerMovement.PixelPhysics2D.OnFall += ChangeToFallingHandler;
            playerMovement.PixelPhysics2D.OnJump += ChangeToJumpingHandler;
            playerMovement.PixelPhysics2D.OnHitRoof += HitRoofHandler;
            playerMovement.PixelPhysics2D.OnCrushed += FullDamage;
            playerMovement.PixelPhysics2D.OnSlope += InstantiateSlopeAnimations;
            playerMovement.OnJump += JumpHandler;
            PlayerMovement.OnWallJump += WallJumpHandler;

            playerStatus.Initialize(animator);
            playerStatus.OnEmptyHealth += ChangeToDeadHandler;
            playerStatus.OnLoseHealth += DamageReceivedHandler;
            playerStatus.OnBarrierActivated += ActivateBarrier;
            playerStatus.OnEquipMask += PlayMaskChangeAnimation;

            radialMenu.Initialize();
            radialMenu.onCloseMenu += RadialMenuCloseHandler;

            mask4ChargeAnimator.Initialize(invulnerableTime);
            
            raidMovementCircle = new List<SpriteAnimator>();
            raidMovementInput = new List<SpriteAnimator>();
            mask4Flames = new List<SpriteAnimator>();
            raidCores = new List<TestRaidCore>();
            ladders = new List<TestLadder>();

            // Subtracting one turns the ray count into the index of the last ray.
            verticalNumberOfPixels = playerMovement.PixelPhysics2D.Raycast2DUp.NumberOfPixels - 1;
            horizontalNumberOfPixels = playerMovement.PixelPhysics2D.Raycast2DLeft.NumberOfPixels - 1;
            // Example with a pixel size of 0.0625: a box 1.0 wide and horizontalPixelLimit 4 give
            // 1.0 - 4 * 0.0625 = 0.75 for the horizontal ladder rays, and topPixelsLimit 3 gives a
            // down ray of 0.1875.
            climbRaycastHorizontalLength = playerMovement.PixelPhysics2D.BoxCollider2D.Bounds.size.x - horizontalPixelLimit * Settings<PixelPerfect>.Instance.PixelSize;
            climbDownRaycastLength = topPixelsLimit * Settings<PixelPerfect>.Instance.PixelSize;
            // The up length is counted from the left raycast's last index: (rays - 1 -
            // lowerPixelsLimit) pixels.
            climbUpRaycastLength = (horizontalNumberOfPixels - lowerPixelsLimit) * Settings<PixelPerfect>.Instance.PixelSize;

            isActive = false;
            
            // Saving before resetting makes ResetState restore the status as it stood at
            // initialization.
            SaveState();
            ResetState();
        }

        /// <summary>
        /// Only the status is snapshotted; ResetState rebuilds everything else from defaults and
        /// from the saved equipped mask.
        /// </summary>
        public void SaveState()
        {
            playerStatus.SaveState();
        }

        /// <summary>
        /// Returns the character to its starting point. It restores the saved status, hides the
        /// menus and mask effects, zeroes the axes, timers and flags, and destroys the raid,
        /// barrier, flame and magma spring objects. It then rebuilds the sprites, the state machine
        /// and the movement from the saved equipped mask.
        /// </summary>
        public void ResetState()
        {
            playerStatus.ResetState();
            radialMenu.HideRadialMenu();
            mask4ChargeAnimator.HideAll();
            maskChangeParticle.VisualSpriteAnimatorImplementation.Hide();
            
            LookingDirection = Vector3.right;
            CanMoveOnRaid = false;
            IsInRaidInputArea = false;
            CurrentHorizontalAxis = 0;
            lastHorizontalAxis = 0;
            currentVerticalAxis = 0;
            lastVerticalAxis = 0;
            raidHorizontalInputAxis = 0;
            raidVerticalInputAxis = 0;
            pipeCooldownTimer = 0.0f;
            slopeAnimationTimer = 0.0f;
            climbBufferTimer = 0.0f;
            electricBarrierTimer = 0.0f;
            magmaSpringTrailTimer = 0.0f;
            wallParticleTimer = 0.0f;
            lastFixedHorizontalAxis = 0;

            // The fire particle timer starts a full interval ahead, so the first Mask1 particle
            // after a reset waits fireParticleTime.
            fireParticleTimer = Time.time + fireParticleTime;
            
            raidDirection = Vector2.zero;
            pipeDirection = Vector2.zero;
            pipeCollider = null;
            pipePosition = Vector3.zero;
            pipeFinalPosition = Vector2.zero;
            magmaSpringNextPosition = Vector3.zero;
  
            isAtPipeEntrance = false;
            isLeavingPipe = false;
            isExitOnlyPipe = false;
            isInvincible = false;
            isButtonSpinning = false;
            IsInmortal = false;

            playFireStart = false;
            playFireStop = false;
            isMagmaSpring = false;
            isMovingOTowardsMagmaSpringPipe = false;
            isMask4AnimationsOn = false;

            if (raidTrail != null)
            {
                Destroy(raidTrail.gameObject);
            }
            raidTrail = null;

            // The Where filters skip entries Unity already reports as destroyed, because
            // DestroyRaidMovementInput and DestroyRaidMovementCircle destroy effects without
            // removing them from the lists.
            foreach (var circle in raidMovementCircle.Where(circle => circle != null))
            {
                Destroy(circle.gameObject);
            }
            raidMovementCircle.Clear();

            foreach (var circle in raidMovementInput.Where(circle => circle != null))
            {
                Destroy(circle.gameObject);
            }
            raidMovementInput.Clear();

            if (electricBarrier != null)
            {
                Destroy(electricBarrier.gameObject);
            }
            
            ladders.Clear();

            foreach (var flame in mask4Flames.Where(flame => flame != null))
            {
                Destroy(flame.gameObject);
            }
            mask4Flames.Clear();

            if (mask4InvulnerableCoroutine != null)
            {
                StopCoroutine(mask4InvulnerableCoroutine);
            }
            mask4InvulnerableCoroutine = null;

            if (magmaSpring != null)
            {
                Destroy(magmaSpring.gameObject);
            }

            if (wallGrabEffect != null)
            {
                wallGrabEffect.VisualSpriteAnimatorImplementation.Hide();
            }

            // Stage.Intro is only a default; DoPose overwrites it with the stage being introduced.
            currentStage = Stage.Intro;

            currentStickyRoof = null;
            nextStickyRoofPosition = Vector3.zero;
            stickyRoofHorizontalVelocity = 0;
            
            // The sprite set, state machine and movement are rebuilt from the restored status, so
            // this must come after playerStatus.ResetState at the top.
            var saveData = playerStatus.ReadOnlyPlayerStatusData;

            ShowPlayer();
            animator.UnFlip();
            
            animator.ChangeSpriteDataToMask(saveData.EquippedMask);
            state.ResetPlayerStateMachine();
            playerMovement.ResetPlayerMovement(saveData.EquippedMask);

            isPauseEnable = true;
        }

        /// <summary>
        /// Switches the character on after a reset. It registers InputUpdateHandler under the
        /// GamePlay section, cycles the collider off and on (the same step used when
        /// invulnerability ends), allows mask change particles and activates the status.
        /// </summary>
        public void ActivateState()
        {
            GameMaster.Instance.InputController.CreateCallbackSection(InputGameMode.GamePlay.ToString(), InputUpdateHandler);
            playerMovement.PixelPhysics2D.BoxCollider2D.Disable();
            playerMovement.PixelPhysics2D.BoxCollider2D.Enable();
            isActive = true;
            playerStatus.ActivateState();
        }
        
        /// <summary>
        /// Ignored while climbing or in a pipe, so touching ground does not end those states.
        /// </summary>
        private void ChangeToGroundedHandler()
        {
            if (playerMovement.IsClimbing || playerMovement.IsOnPipes)
            {
                return;
            }
            
            state.ChangeToGrounded();
        }

        /// <summary>
        /// Ignored in states that keep the character off the ground on purpose. With Mask5 equipped
        /// and the jump still held (IsHoldingForce), a fall becomes a feather fall instead.
        /// </summary>
        private void ChangeToFallingHandler()
        {
            if (playerMovement.IsRaiding || playerMovement.IsClimbing || playerMovement.IsOnPipes || playerMovement.IsWallGrabed || playerMovement.IsInStickyRoof)
            {
                return;
            }

            if (playerMovement.EquippedMask == TowerMask.Mask5 && playerMovement.PixelPhysics2D.IsHoldingForce)
            {
                state.ChangeToFeatherFall();
            }
            else
            {
                state.ChangeToFalling();
            }            
        }

        /// <summary>
        /// Ignored while raiding, climbing, in pipes or on a sticky roof, where the physics jump
        /// event must not change state.
        /// </summary>
        private void ChangeToJumpingHandler()
        {
            if (playerMovement.IsRaiding ||
                playerMovement.IsClimbing ||
                playerMovement.IsOnPipes ||
                playerMovement.IsInStickyRoof)
            {
                return;
            }
            
            state.ChangeToJumping();
        }

        private void ChangeToDeadHandler()
        {
            state.ChangeToDead();
        }

        /// <summary>
        /// Entry points for scene objects; the state machine then runs the matching start callback.
        /// </summary>
        public void ChangeToButtonSpinning()
        {
            state.ChangeToButtonSpinning();
        }

        public void ChangeToMagmaSpring()
        {
            state.ChangeToMagmaSpring();
        }

        /// <summary>
        /// Lets callers mute the landing sound.
        /// </summary>
        public void SetGroundedSoundActive(bool isSoundActive)
        {
            isGroundedSoundActive = isSoundActive;
        }

        private void GroundedStart()
        {
            // When muted, the method returns before fireEffectTimer is restarted, so the next
            // Mask1 walk effect can appear at once.
            if (!isGroundedSoundActive)
            {
                return;
            }

            GameMaster.Instance.AudioManager.PlayPlayerGroundedSound(audioPoint);
            fireEffectTimer = Time.time + fireEffectTime;
        }

        /// <summary>
        /// Chooses the ground animation each frame and runs the Mask1 fire effects and the Mask4
        /// charge. On ice the character can slide with zero input, so a zero axis there counts as
        /// idle even while velocity remains.
        /// </summary>
        private void GroundedUpdate()
        {
            if (playerMovement.PixelPhysics2D.IsInSlope)
            {
                animator.PlaySlide();
            }
            else
            {
                if (playerMovement.PixelPhysics2D.HorizontalInputVelocity == 0 || (playerMovement.PixelPhysics2D.IsInIceTerrain && CurrentHorizontalAxis == 0))
                {
                    animator.PlayIdle();

                    // playFireStop is armed by InputUpdateHandler when input drops to zero while
                    // moving, and is consumed here once the idle branch runs.
                    if (playFireStop && playerStatus.ReadOnlyPlayerStatusData.EquippedMask == TowerMask.Mask1)
                    {
                        InstantiateFireStopEffect();
                    }
                }
                else
                {
                    animator.PlayWalk();

                    if (playerStatus.ReadOnlyPlayerStatusData.EquippedMask == TowerMask.Mask1 && CurrentHorizontalAxis != 0)
                    {
                        if (playFireStart)
                        {
                            InstantiateFireStartEffect();
                        }

                        // Walk fire effects repeat every fireEffectTime seconds while running with
                        // input held.
                        if (fireEffectTimer < Time.time)
                        {
                            InstantiateFireWalkEffect();
                        }
                    }
                }

                // Standing with no input and Mask4 equipped starts the charge; any input, or
                // another mask, cancels a charge in progress.
                if (playerMovement.EquippedMask == TowerMask.Mask4 && playerMovement.NoInput)
                {
                    if (!mask4ChargeAnimator.IsCharging)
                    {
                        StartMask4Animations();
                    }
                }
                else
                {
                    if (mask4ChargeAnimator.IsCharging)
                    {
                        mask4ChargeAnimator.DeCharge();
                        isMask4AnimationsOn = false;
                    }
                }

                // Input clears noMovement, so a pending Mask4 particle callback in
                // StartMask4Animations will not begin charging.
                if (!playerMovement.NoInput)
                {
                    noMovement = false;
                }
            }
        }

        /// <summary>
        /// Leaving the ground drops a running Mask4 charge and the pending no-movement flag.
        /// </summary>
        private void GroundedStop()
        {
            if (mask4ChargeAnimator.IsCharging)
            {
                mask4ChargeAnimator.DeCharge();
                isMask4AnimationsOn = false;
            }
            
            noMovement = false;
        }

        private void InstantiateFireWalkEffect()
        {
            // fireRunPosition is set up for facing right, and its x is negated otherwise: (0.5,
            // 0.2, 0) becomes (-0.5, 0.2, 0).
            Vector3 instantiationPosition = LookingDirection.x > 0 ? fireRunPosition : VectorExtensions.WithX(fireRunPosition, -fireRunPosition.x);
            var visualEffect = Instantiate(fireRunEffectPrefab, transform.position + instantiationPosition, Quaternion.identity);
            fireEffectTimer = Time.time + fireEffectTime;
        }

        /// <summary>
        /// Called each frame from Update while Mask1 is equipped. It is throttled by
        /// fireParticleTimer and skipped while the character is motionless. Each particle gets a
        /// random jitter of up to fireParticlePositionRange on both axes and is launched opposite
        /// to the facing direction.
        /// </summary>
        private void InstantiateFireParticleEffect()
        {
            if (fireParticleTimer > Time.time || playerMovement.PixelPhysics2D.TotalVelocity == Vector2.zero)
            {
                return;
            }
            
            // The random index is appended to the clip name, choosing one of the numbered
            // Mask1Particle clips.
            int index = SGRandom.Range(1, 3);
            float xRange = SGRandom.Range(-fireParticlePositionRange, fireParticlePositionRange);
            float yRange = SGRandom.Range(-fireParticlePositionRange, fireParticlePositionRange);

            Vector3 instantiationPosition = LookingDirection.x > 0 ? fireParticlePosition : VectorExtensions.WithX(fireParticlePosition, -fireParticlePosition.x);
            instantiationPosition = instantiationPosition.WithIncX(xRange).WithIncY(yRange);

            var particle = Instantiate(fireParticlePrefab, transform.position + instantiationPosition, Quaternion.identity);
            particle.Initialize(-LookingDirection, "Mask1Particle" + index, true);
            fireParticleTimer = Time.time + fireParticleTime;
        }

        /// <summary>
        /// Plays once for each start of movement, because playFireStart is cleared at the end; the
        /// effect is flipped when the axis points left.
        /// </summary>
        private void InstantiateFireStartEffect()
        {
            Vector3 instantiationPosition = LookingDirection.x > 0 ? fireRunStartPosition : VectorExtensions.WithX(fireRunStartPosition, -fireRunStartPosition.x);
            var visualEffect = Instantiate(fireRunStartEffectPrefab, transform.position + instantiationPosition, Quaternion.identity);
            
            if (CurrentHorizontalAxis < 0)
            {
                visualEffect.Flip();
            }
            
            playFireStart = false;
        }

        /// <summary>
        /// Uses the opposite offset side from InstantiateFireStartEffect for the same facing: the
        /// offset is negated, and the sprite flipped, when facing right.
        /// </summary>
        private void InstantiateFireStopEffect()
        {
            Vector3 instantiationPosition = LookingDirection.x < 0 ? fireRunStartPosition : VectorExtensions.WithX(fireRunStartPosition, -fireRunStartPosition.x);
            var visualEffect = Instantiate(fireRunStartEffectPrefab, transform.position + instantiationPosition, Quaternion.identity);
            
            if (LookingDirection.x > 0)
            {
                visualEffect.Flip();
            }

            playFireStop = false;
        }

        /// <summary>
        /// A two-stage Mask4 charge: a particle animation, then mask4ChargeAnimator.Charge, then
        /// invulnerability. isMask4AnimationsOn stops the sequence from restarting every frame, and
        /// an active invincibility blocks it.
        /// </summary>
        private void StartMask4Animations()
        {
            if (isMask4AnimationsOn || isInvincible)
            {
                return;
            }

            isMask4AnimationsOn = true;
            noMovement = true;

            GameMaster.Instance.VisualEffectsController.PlayMask4ParticleAnimation(animator.BottomPosition.position, () =>
            {
                // noMovement is rechecked after the particle animation because input during the
                // animation clears it; in that case the charge is dropped.
                if (noMovement)
                {
                    mask4ChargeAnimator.Charge(() =>
                    {
                        isMask4AnimationsOn = false;
                        StartMaskInvulnerable();
                    });
                }
                else
                {
                    isMask4AnimationsOn = false;
                }
            });
        }

        /// <summary>
        /// The guard keeps invulnerability from stacking on an existing flicker or invulnerability.
        /// The stored coroutine lets ResetState cancel the pending stop.
        /// </summary>
        private void StartMaskInvulnerable()
        {
            if (isInvincible)
            {
                return;
            }

            isInvincible = true;
            playerMovement.IsInvulnerable = true;
            mask4InvulnerableCoroutine = Invoke(StopMaskInvulnerable, invulnerableTime);
        }

        /// <summary>
        /// Clears both invulnerability flags, then cycles the collider as ActivateState and the end
        /// of the flicker do.
        /// </summary>
        private void StopMaskInvulnerable()
        {
            isInvincible = false;
            PlayerMovement.IsInvulnerable = false;
            playerMovement.PixelPhysics2D.BoxCollider2D.Disable();
            playerMovement.PixelPhysics2D.BoxCollider2D.Enable();
        }

        /// <summary>
        /// Also called directly by JumpInput and WallJumpHandler after a wall jump to refresh the
        /// animation.
        /// </summary>
        private void JumpStart()
        {
            if (playerMovement.IsSpinning)
            {
                animator.PlaySpin();
            }
            else
            {
                animator.PlayJump();
            }
        }

        /// <summary>
        /// Probes upward for interactive objects on each physics step. The probe velocity is at
        /// least one ray distance per step, RayDistance / fixedDeltaTime upward: a RayDistance of
        /// 0.1 with a 0.02 s step gives 5 units/s. A faster pre-adjustment velocity replaces it, so
        /// the probe covers at least the distance actually moved.
        /// </summary>
        private void JumpFixedUpdate()
        {
            var raycastDirection = playerMovement.PixelPhysics2D.Raycast2DUp.RayDistance / Time.fixedDeltaTime * Vector2.up;

            if (playerMovement.PixelPhysics2D.VelocityBeforeAdjustment.magnitude > raycastDirection.magnitude)
            {
                raycastDirection = playerMovement.PixelPhysics2D.VelocityBeforeAdjustment;
            }

            var hitCollection = playerMovement.PixelPhysics2D.Raycast2DUp.RaycastAllInVelocityDirection(raycastDirection, interactiveJumpLayerMask, true, interactiveMaxResults);
            
            // While rising, only bottom hits (the undersides of objects) and side hits are
            // classified.
            DetectInteractiveInterface(hitCollection, true, false);
        }

        private void FallingStart()
        {
            if (playerMovement.IsSpinning)
            {
                animator.PlaySpinFall();
            }
            else
            {
                animator.PlayFall();
            }
        }
        
        /// <summary>
        /// The downward counterpart of JumpFixedUpdate: it casts from the bottom rays and
        /// classifies top hits and side hits, which is where landing on an IJumpable from above
        /// reaches JumpedFromTop.
        /// </summary>
        private void FallingFixedUpdate()
        {
            var raycastDirection = playerMovement.PixelPhysics2D.Raycast2DUp.RayDistance / Time.fixedDeltaTime * Vector2.down;

            if (playerMovement.PixelPhysics2D.VelocityBeforeAdjustment.magnitude > raycastDirection.magnitude)
            {
                raycastDirection = playerMovement.PixelPhysics2D.VelocityBeforeAdjustment;
            }

            var hitCollection = playerMovement.PixelPhysics2D.Raycast2DDown.RaycastAllInVelocityDirection(raycastDirection, interactiveJumpLayerMask, true, interactiveMaxResults);
            
            DetectInteractiveInterface(hitCollection, false, true);
        }

        /// <summary>
        /// Starts a raid, or restarts one already running. The raid sound plays only when not
        /// already raiding. The offset puts the character's center, not its pivot, on the given
        /// point: with the pivot at y 2.0 and the center at 2.5 the offset is -0.5, so the pivot
        /// lands 0.5 below position.y.
        /// </summary>
        public void InitializeRaid(Vector3 position, Vector3 direction)
        {
            if (state.CurrentState != PlayerState.Raiding)
            {
                GameMaster.Instance.AudioManager.PlayRaidingSound(audioPoint);
            }
            
            Vector3 raidPosition = position + Vector3.zero.WithY(transform.position.y - animator.CenterPosition.position.y);
            playerMovement.PixelPhysics2D.SetTo(raidPosition);
            CanMoveOnRaid = false;
            raidDirection = direction;
            // Axes are cleared so leftover walking input does not carry into the raid;
            // RaidFixedUpdate then sets them from raidDirection.
            CurrentHorizontalAxis = 0;
            currentVerticalAxis = 0;
            AddRaidTrail();
            state.ChangeToRaiding();
        }

        /// <summary>
        /// Accepts only cores whose direction equals the current normalized velocity; other cores
        /// are ignored both on entry and on exit. Each accepted core adds one input prompt.
        /// </summary>
        public void AddRaidCore(TestRaidCore core)
        {
            if(core.CoreDirection != playerMovement.PixelPhysics2D.TotalVelocity.Normalized())
            {
                return;
            }

            IsInRaidInputArea = true;
            raidCores.Add(core);
            InstantiateRaidMovementInputs();
        }

        public void RemoveRaidCore(TestRaidCore core)
        {
            if(core.CoreDirection != playerMovement.PixelPhysics2D.TotalVelocity.Normalized())
            {
                return;
            }

            // One prompt is removed per core, and the buffered raid inputs are dropped so that
            // leaving an area cannot trigger a late shift.
            raidCores.Remove(core);
            DestroyRaidMovementInput();

            raidHorizontalInputAxis = 0;
            raidVerticalInputAxis = 0;

            if(!raidCores.Any())
            {
                IsInRaidInputArea = false;
            }
        }

        /// <summary>
        /// A horizontal raid shows the vertical prompt and a vertical raid the horizontal one,
        /// matching the perpendicular shift that RaidFixedUpdate applies.
        /// </summary>
        public void InstantiateRaidMovementInputs()
        {
            var raidMovementInputEffect = Instantiate(raidInputsPrefab, gameObject, animator.CenterPosition.localPosition, Quaternion.identity);

            if (raidDirection.x != 0)
            {
                raidMovementInputEffect.Play("Vertical");
            }
            else
            {
                raidMovementInputEffect.Play("Horizontal");
            }
            
            raidMovementInput.Add(raidMovementInputEffect);
        }

        public void InstantiateRaidMovementCircle(TestRaidCore core)
        {
            if (core.CoreDirection != playerMovement.PixelPhysics2D.TotalVelocity.Normalized())
            {
                return;
            }
            
            var raidMovementCircleEffect = Instantiate(raidCirclePrefab, gameObject, animator.CenterPosition.localPosition, Quaternion.identity);
            raidMovementCircleEffect.Play("Circle");
            raidMovementCircle.Add(raidMovementCircleEffect);
        }

        /// <summary>
        /// Destroys the first live prompt but leaves its list entry; the null filters skip that
        /// entry once Unity reports it destroyed, and ResetState clears the list.
        /// </summary>
        public void DestroyRaidMovementInput()
        {
            if(!raidMovementInput.Any(inputEffect => inputEffect != null))
            {
                return;
            }

            var effect = raidMovementInput.First(inputEffect => inputEffect != null);
            Destroy(effect.gameObject);
        }

        public void DestroyRaidMovementCircle()
        {
            if(!raidMovementCircle.Any(circle => circle != null))
            {
                return;
            }

            var effect = raidMovementCircle.First(circle => circle != null);
            Destroy(effect.gameObject);
        }

        /// <summary>
        /// Replaces any existing trail. Vertical raids rotate the trail 90 degrees, and negative
        /// directions (left or down) flip it.
        /// </summary>
        private void AddRaidTrail()
        {
            DestroyTrail();

            var trailRotation = Quaternion.identity;
            
            if (raidDirection.x == 0)
            {
                trailRotation = Quaternion.Euler(0, 0, 90);
            }
            
            raidTrail = Instantiate(raidTrailPrefab, animator.CenterPosition.position, trailRotation, transform);
            raidTrail.Play("RaidTrail");
            
            if (raidDirection.x < 0 || raidDirection.y < 0)
            {
                raidTrail.Flip();
            }
        }

        private void DestroyTrail()
        {
            if (raidTrail == null)
            {
                return;
            }
            
            Destroy(raidTrail.gameObject);
            raidTrail = null;
        }

        /// <summary>
        /// Swaps in the raid sprites and the raid input handler and closes the radial menu, so only
        /// the two axes and pause are read during a raid.
        /// </summary>
        private void RaidStart()
        {
            animator.ChangeSpriteDataToRaid();
            PlayerMovement.Raid();
            CloseRadialMenu();
            GameMaster.Instance.InputController.RemoveCallbackSection();
            GameMaster.Instance.InputController.CreateCallbackSection(RaidInputUpdateHandler);
        }

        private void RaidUpdate()
        {
            if (raidDirection.x != 0)
            {
                animator.PlayRaidHorizontal();
            }
            else if (raidDirection.y > 0)
            {
                animator.PlayRaidUp();
            }
            else
            {
                animator.PlayRaidDown();
            }
        }

        /// <summary>
        /// Touching ground, roof or either wall during a raid calls FullDamage, which IsInmortal
        /// can still block. With CanMoveOnRaid set, a buffered input shifts the raid perpendicular
        /// to its direction: vertical input for horizontal raids, horizontal input for vertical
        /// ones. The buffer is zeroed after use, so each press moves once.
        /// </summary>
        private void RaidFixedUpdate()
        {
            if (playerMovement.PixelPhysics2D.IsGrounded || playerMovement.PixelPhysics2D.IsRoofed ||
                playerMovement.PixelPhysics2D.IsLeftWallBlocked || playerMovement.PixelPhysics2D.IsRightWallBlocked)
            {
                FullDamage();
                return;
            }

            if (CanMoveOnRaid)
            {
                Vector2 direction = raidDirection.y == 0
                    ? raidVerticalInputAxis * Vector2.up
                    : raidHorizontalInputAxis * Vector2.right;

                if (direction != Vector2.zero)
                {
                    GameMaster.Instance.AudioManager.PlayRaidStartSound(audioPoint);
                    playerMovement.MoveOnRaid(direction, raidDirection);
                    raidVerticalInputAxis = 0;
                    raidHorizontalInputAxis = 0;
                }
            }

            // The axes mirror raidDirection, so movement keeps receiving the raid direction and
            // FlipGraphics faces along it.
            CurrentHorizontalAxis = raidDirection.x;
            currentVerticalAxis = raidDirection.y;
        }

        /// <summary>
        /// Ignored unless currently raiding.
        /// </summary>
        public void FinalizeRaid()
        {
            if (state.CurrentState != PlayerState.Raiding)
            {
                return;
            }
            
            GameMaster.Instance.AudioManager.PlayRaidEndSound(audioPoint);
            playerMovement.EndRaid(raidDirection);
        }

        /// <summary>
        /// Restores the equipped mask's sprites, which EquipMask skips while raiding, and restores
        /// gameplay input.
        /// </summary>
        private void RaidStop()
        {
            raidDirection = Vector2.zero;
            CurrentHorizontalAxis = 0;
            currentVerticalAxis = 0;
            DestroyTrail();
            animator.ChangeSpriteDataToMask(playerStatus.ReadOnlyPlayerStatusData.EquippedMask);
            GameMaster.Instance.InputController.RemoveCallbackSection();
            GameMaster.Instance.InputController.CreateCallbackSection(InputUpdateHandler);
        }

        /// <summary>
        /// Registers every touching ladder as a platform for the physics, then switches to the
        /// ladder input handler; AddLadder registers ladders that arrive mid-climb.
        /// </summary>
        private void ClimbStart()
        {   
            currentVerticalAxis = 0;
            ladders.ForEach(ladder => playerMovement.PixelPhysics2D.AddOtherPlatformable(ladder));
            PlayerMovement.Climb();
            GameMaster.Instance.InputController.RemoveCallbackSection();
            GameMaster.Instance.InputController.CreateCallbackSection(ClimbInputUpdateHandler);
        }

        private void ClimbUpdate()
        {
            if (CurrentHorizontalAxis != 0 || currentVerticalAxis != 0)
            {
                animator.PlayClimbing();
            }
            else
            {
                animator.PlayClimbingIdle();
            }
        }

        private void ClimbStop()
        {
            // Gravity is restored here, so every way out of climbing returns normal gravity.
            playerMovement.PixelPhysics2D.GravityScale = 1;
            playerMovement.IsClimbing = false;
            currentVerticalAxis = 0;
            ladders.ForEach(ladder => playerMovement.PixelPhysics2D.RemoveOtherPlatformable(ladder));
            GameMaster.Instance.InputController.RemoveCallbackSection();
            GameMaster.Instance.InputController.CreateCallbackSection(InputUpdateHandler);
        }

        /// <summary>
        /// Ladders are always recorded, but they are registered with the physics only while
        /// climbing.
        /// </summary>
        public void AddLadder(TestLadder ladder)
        {
            ladders.Add(ladder);

            if (state.CurrentState != PlayerState.Climbing)
            {
                return;
            }
            
            playerMovement.PixelPhysics2D.AddOtherPlatformable(ladder);
        }

        /// <summary>
        /// When the last ladder leaves during a climb, IsClimbing is cleared, and
        /// ChangeToGroundedHandler and ChangeToFallingHandler stop ignoring physics events.
        /// </summary>
        public void RemoveLadder(TestLadder ladder)
        {
            ladders.Remove(ladder);
            playerMovement.PixelPhysics2D.RemoveOtherPlatformable(ladder);

            if (state.CurrentState == PlayerState.Climbing && ladders.Count == 0)
            {
                playerMovement.IsClimbing = false;
            }
        }

        /// <summary>
        /// Stops all motion and switches to a reduced input handler covering the horizontal axis,
        /// jump, the spin button, pause and mask cycling.
        /// </summary>
        private void ButtonSpinStart()
        {
            GameMaster.Instance.InputController.RemoveCallbackSection();
            GameMaster.Instance.InputController.CreateCallbackSection(ButtonSpinInputUpdateHandler);
            StopAllMovement();
            animator.PlayIdle();
        }

        /// <summary>
        /// While the spin animation plays (isButtonSpinning), idle and walk are not requested, so
        /// they do not cut it off.
        /// </summary>
        private void ButtonSpinUpdate()
        {
            if (isButtonSpinning)
            {
                return;
            }

            if (playerMovement.PixelPhysics2D.HorizontalInputVelocity == 0)
            {
                animator.PlayIdle();
            }
            else
            {
                animator.PlayWalk();
            }
        }

        /// <summary>
        /// Clears the spin flag in case the state ends before the spin animation's callback runs,
        /// then restores gameplay input.
        /// </summary>
        private void ButtonSpinStop()
        {
            isButtonSpinning = false;
            GameMaster.Instance.InputController.RemoveCallbackSection();
            GameMaster.Instance.InputController.CreateCallbackSection(InputUpdateHandler);
        }

        /// <summary>
        /// Input is replaced by the empty handler and damage is ignored until CinematicStop.
        /// </summary>
        private void CinematicStart()
        {
            GameMaster.Instance.InputController.RemoveCallbackSection();
            GameMaster.Instance.InputController.CreateCallbackSection(EmptyInputUpdateHandler);
            CloseRadialMenu();
            IsInmortal = true;
        }

        private void CinematicStop()
        {
            IsInmortal = false;
        }
        
        /// <summary>
        /// Called by a pipe entrance on contact. Outside a pipe it records the entrance so the
        /// input checks can enter it. Inside a pipe the same contact means the exit was reached, so
        /// the character is shown and PipeFixedUpdate moves it to finalPosition.
        /// </summary>
        public void TouchingPipeEntranceHandler(Vector2 direction, Vector3 pipeEntryPosition, Vector3 finalPosition, Collider2D newPipeCollider, bool isExitOnly)
        {
            pipeDirection = direction;
            isAtPipeEntrance = true;
            pipeCollider = newPipeCollider;
            pipePosition = pipeEntryPosition;
            isExitOnlyPipe = isExitOnly;

            if (state.CurrentState != PlayerState.OnPipe)
            {
                return;
            }

            ShowPlayer();
            isLeavingPipe = true;
            pipeFinalPosition = finalPosition;
            currentVerticalAxis = 0;
            CurrentHorizontalAxis = 0;
        }

        /// <summary>
        /// Ignored unless the direction matches the recorded entrance, so leaving one end does not
        /// clear data set by another. Inside a pipe, leaving the entrance hides the character as it
        /// goes in; outside, the pipe data is cleared.
        /// </summary>
        public void LeavingPipeEntranceHandler(Vector2 direction)
        {
            if (pipeDirection != direction)
            {
                return;
            }

            if (state.CurrentState == PlayerState.OnPipe)
            {
                HidePlayer();
            }
            else
            {
                pipeDirection = Vector2.zero;
                pipePosition = Vector3.zero;
                pipeFinalPosition = Vector3.zero;
                isAtPipeEntrance = false;
                isLeavingPipe = false;
                pipeCollider = null;
                ShowPlayer();
            }
        }

        /// <summary>
        /// At a corner the character snaps to the corner point and takes whichever of the two
        /// directions is not the way back. Example: travelling right (1, 0) into a corner with
        /// direction1 (-1, 0) and direction2 (0, 1), pipeDirection equals -direction1, so the new
        /// direction is (0, 1).
        /// </summary>
        public void ChangePipeDirectionHandler(Vector2 direction1, Vector2 direction2, Vector3 cornerPosition)
        {
            if (state.CurrentState != PlayerState.OnPipe)
            {
                return;
            }
            
            playerMovement.PixelPhysics2D.SetTo(cornerPosition);

            pipeDirection = pipeDirection == -direction1 ? direction2 : direction1;
            CurrentHorizontalAxis = 0;
            currentVerticalAxis = 0;
        }

        /// <summary>
        /// Makes the character immortal, hands the pipe collider to movement and blocks input; pipe
        /// travel is then driven by pipeDirection in PipeFixedUpdate.
        /// </summary>
        private void PipeStart()
        {
            currentVerticalAxis = 0;
            CurrentHorizontalAxis = 0;
            IsInmortal = true;
            
            playerMovement.MoveOnPipe(pipeCollider);
            CloseRadialMenu();

            GameMaster.Instance.AudioManager.PlayPipeEnterSound(audioPoint);
            
            GameMaster.Instance.InputController.RemoveCallbackSection();
            GameMaster.Instance.InputController.CreateCallbackSection(EmptyInputUpdateHandler);
        }

        /// <summary>
        /// Runs after MovementFixedUpdate in FixedUpdate, so the axes set here move the character
        /// on the next step. While leaving, the axes stay zero and MoveToPipeFinalPosition pulls
        /// the character to the exit point; arrival, tested with Unity's Vector3 == and its tiny
        /// tolerance, calls LeavePipe. Exit-only pipes also forget their data and show the
        /// character.
        /// </summary>
        private void PipeFixedUpdate()
        {
            if (isLeavingPipe)
            {
                CurrentHorizontalAxis = 0;
                currentVerticalAxis = 0;

                if (transform.position == pipeFinalPosition)
                {
                    playerMovement.LeavePipe(pipeCollider);
                    isLeavingPipe = false;

                    if (isExitOnlyPipe)
                    {
                        pipeDirection = Vector2.zero;
                        pipePosition = Vector3.zero;
                        pipeFinalPosition = Vector3.zero;
                        isAtPipeEntrance = false;
                        isLeavingPipe = false;
                        pipeCollider = null;
                        
                        ShowPlayer();
                    }
                }
                
                playerMovement.MoveToPipeFinalPosition(pipeFinalPosition);
            }
            else
            {
                CurrentHorizontalAxis = pipeDirection.x;
                currentVerticalAxis = pipeDirection.y;
            }
        }

        /// <summary>
        /// Starts the pipe cooldown, so the entrance just used cannot be re-entered at once.
        /// </summary>
        private void PipeStop()
        {
            CurrentHorizontalAxis = 0;
            currentVerticalAxis = 0;
            IsInmortal = false;
            pipeCooldownTimer = Time.time + pipeAccessCooldown;

            GameMaster.Instance.AudioManager.PlayPipeExitSound(audioPoint);
            
            GameMaster.Instance.InputController.RemoveCallbackSection();
            GameMaster.Instance.InputController.CreateCallbackSection(InputUpdateHandler);
        }

        /// <summary>
        /// Shuts the character down: empty input, hidden, no collider or raycasts, detached from
        /// platforms, and raid prompts, menu, barrier and magma spring removed. OnDead is raised
        /// when the death effect reports its OnDestroy, not at once.
        /// </summary>
        private void DeadStart()
        {
            GameMaster.Instance.InputController.ChangeInputGameMode(InputGameMode.GamePlay.ToString());
            GameMaster.Instance.InputController.CreateCallbackSection(EmptyInputUpdateHandler);
            HidePlayer();
            playerMovement.PixelPhysics2D.BoxCollider2D.Disable();
            PlayerMovement.PixelPhysics2D.DisableRaycasts();
            PlayerMovement.PixelPhysics2D.DetachFromPlatform();
            StopAllMovement();
            DestroyRaidMovementCircle();
            DestroyRaidMovementInput();
            CloseRadialMenu();

            if (electricBarrier != null)
            {
                Destroy(electricBarrier.gameObject);
            }

            if (magmaSpring != null)
            {
                Destroy(magmaSpring.gameObject);
            }
            
            GameMaster.Instance.AudioManager.PlayDeathEffectSound(audioPoint);
            
            var deathEffect = Instantiate(deathEffectPrefab, animator.CenterPosition.position, Quaternion.identity);
            deathEffect.Initialize(playerMovement.PixelPhysics2D.IsGrounded);
            deathEffect.OnDestroy += () =>
            {
                OnDead?.Invoke();                
            };
        }

        /// <summary>
        /// Raises OnDead immediately, without changing state, playing a sound or spawning the death
        /// effect.
        /// </summary>
        public void SilentDeath()
        {
            OnDead?.Invoke();
        }

        /// <summary>
        /// The wall grab effect sits at the character's bottom point, pushed
        /// wallGrabAnimationPixelDistance pixels toward the blocked side: with a pixel size of
        /// 0.0625 and 4 pixels the offset is 0.25, negated on the left.
        /// </summary>
        private void WallGrabStart()
        {
            playerMovement.WallGrab();
            animator.PlayWallGrab();

            float distance = wallGrabAnimationPixelDistance * Settings<PixelPerfect>.Instance.PixelSize;

            if (wallGrabEffect == null)
            {
                wallGrabEffect = Instantiate(wallGrabVisualEffectPrefab, gameObject, animator.BottomPosition.localPosition, Quaternion.identity);
                wallGrabEffect.Play(wallGrabAnimationName);
            }
            else
            {
                wallGrabEffect.VisualSpriteAnimatorImplementation.Show();
            }
            
            if (playerMovement.PixelPhysics2D.IsLeftWallBlocked)
            {
                wallGrabEffect.UnFlip();
                wallGrabEffect.transform.localPosition = wallGrabEffect.transform.localPosition.WithX(-distance);
            }
            else
            {
                wallGrabEffect.Flip();
                wallGrabEffect.transform.localPosition = wallGrabEffect.transform.localPosition.WithX(distance);
            }
        }
        
        /// <summary>
        /// Spawns a Mask3 particle at the top corner on the wall side every wallParticleTime
        /// seconds.
        /// </summary>
        private void WallGrabUpdate()
        {
            if (wallParticleTimer > Time.time)
            {
                return;
            }
            
            wallParticleTimer = Time.time + wallParticleTime;

            var topPosition = playerMovement.PixelPhysics2D.IsLeftWallBlocked
                ? animator.TopLeftPosition
                : animator.TopRightPosition;
            GameMaster.Instance.VisualEffectsController.PlayMask3ParticleAnimation(topPosition.position,
                wallParticleAnimationName);
        }

        /// <summary>
        /// Clearing IsWallGrabed ends the grab on movement's side. It happens when neither wall is
        /// blocked, on a slope, or once Mask3 is no longer equipped.
        /// </summary>
        private void WallGrabFixedUpdate()
        {
            if ((!playerMovement.PixelPhysics2D.IsLeftWallBlocked && !playerMovement.PixelPhysics2D.IsRightWallBlocked)
                || playerMovement.PixelPhysics2D.IsInSlope
                || playerMovement.EquippedMask != TowerMask.Mask3)
            {
                playerMovement.IsWallGrabed = false;
            }
        }

        /// <summary>
        /// Restores gravity, starts the wall jump coyote time through movement and hides the reused
        /// effect.
        /// </summary>
        private void WallGrabStop()
        {
            playerMovement.PixelPhysics2D.GravityScale = 1;
            playerMovement.SetWallJumpCoyoteTime();
            playerMovement.IsWallGrabed = false;
            wallGrabEffect.VisualSpriteAnimatorImplementation.Hide();
        }

        /// <summary>
        /// Hands the feather fall to movement and picks the spin or normal fall animation.
        /// </summary>
        private void FeatherFallStart()
        {
            playerMovement.FeatherFall();

            if (playerMovement.IsSpinning)
            {
                animator.PlaySpinFall();
            }
            else
            {
                animator.PlayFall();
            }
        }

        /// <summary>
        /// Every featherFallParticleTime seconds, emits four Mask5 particles: two rising from above
        /// and two drifting sideways from under the character. The sign of horizontal velocity
        /// chooses the forward or backward offset set; zero velocity uses the backward set for all
        /// four.
        /// </summary>
        private void FeatherFallUpdate()
        {
            if (featherFallParticleTimer > Time.time)
            {
                return;
            }

            featherFallParticleTimer = Time.time + featherFallParticleTime;
            
            bool isMovingRight = playerMovement.PixelPhysics2D.TotalVelocity.x > 0;
            bool isMovingLeft = playerMovement.PixelPhysics2D.TotalVelocity.x < 0;

            var topPosition = isMovingRight ? animator.TopPosition.position.WithIncX(forwardTopFeatherFallParticleDistance) : transform.position.WithIncX(backwardTopFeatherFallParticleDistance);
            string topAnimationName = "Particle" + SGRandom.Range(1, 5);
            
            var topBackWardPosition = isMovingLeft ? animator.TopPosition.position.WithIncX(-forwardTopFeatherFallParticleDistance) : transform.position.WithIncX(-backwardTopFeatherFallParticleDistance);
            string topBackwardAnimationName = "Particle" + SGRandom.Range(1, 5);
            
            var bottomPosition = isMovingRight ? animator.UnderPlayerPosition.position.WithIncX(forwardFeatherFallParticleDistance) : animator.UnderPlayerPosition.position.WithIncX(backwardFeatherFallParticleDistance);
            string bottomAnimationName = "Particle" + SGRandom.Range(1, 5);

            var bottomBackwardPosition = isMovingLeft ? animator.UnderPlayerPosition.position.WithIncX(-forwardFeatherFallParticleDistance) : animator.UnderPlayerPosition.position.WithIncX(-backwardFeatherFallParticleDistance);
            string bottomBackwardAnimationName = "Particle" + SGRandom.Range(1, 5);
            
            GameMaster.Instance.VisualEffectsController.PlayMask5ParticleAnimation(topPosition, topAnimationName, Vector2.up, mask5ParticlesMovementSpeed);
            GameMaster.Instance.VisualEffectsController.PlayMask5ParticleAnimation(topBackWardPosition, topBackwardAnimationName, Vector2.up, mask5ParticlesMovementSpeed);
            
            GameMaster.Instance.VisualEffectsController.PlayMask5ParticleAnimation(bottomPosition, bottomAnimationName, Vector2.right, mask5ParticlesMovementSpeed);
            GameMaster.Instance.VisualEffectsController.PlayMask5ParticleAnimation(bottomBackwardPosition, bottomBackwardAnimationName, Vector2.left, mask5ParticlesMovementSpeed);
        }

        /// <summary>
        /// The same downward probe as FallingFixedUpdate, so top contacts still register during a
        /// feather fall.
        /// </summary>
        private void FeatherFallFixedUpdate()
        {
            var raycastDirection = playerMovement.PixelPhysics2D.Raycast2DUp.RayDistance / Time.fixedDeltaTime * Vector2.down;

            if (playerMovement.PixelPhysics2D.VelocityBeforeAdjustment.magnitude > raycastDirection.magnitude)
            {
                raycastDirection = playerMovement.PixelPhysics2D.VelocityBeforeAdjustment;
            }

            var hitCollection = playerMovement.PixelPhysics2D.Raycast2DDown.RaycastAllInVelocityDirection(raycastDirection, interactiveJumpLayerMask, true, interactiveMaxResults);
            
            DetectInteractiveInterface(hitCollection, false, true);
        }

        /// <summary>
        /// Gravity goes back to its default through movement.
        /// </summary>
        private void FeatherFallStop()
        {
            playerMovement.ResetGravityScale();
        }

        /// <summary>
        /// Called by a sticky roof on contact. The character attaches only while the jump is held
        /// and it is not already on a roof.
        /// </summary>
        public void StickToRoof(TestStickyRoof stickyRoof)
        {
            if (!playerMovement.PixelPhysics2D.IsHoldingForce || playerMovement.IsInStickyRoof)
            {
                return;
            }

            currentStickyRoof = stickyRoof;
            state.ChangeToStickyRoof();
        }

        /// <summary>
        /// Snaps y to the roof, converts the arriving velocity into a roof speed, stops physics
        /// motion and subscribes to wall hits for turning around; StickyRoofStop unsubscribes.
        /// </summary>
        private void StickyRoofStart()
        {
            GameMaster.Instance.InputController.RemoveCallbackSection();
            GameMaster.Instance.InputController.CreateCallbackSection(StickyRoofInputUpdateHandler);
            transform.position = transform.position.WithY(currentStickyRoof.GetRoofHeight(transform.position));
            CurrentHorizontalAxis = 0;
            currentVerticalAxis = 0;
            
            float velocity = PlayerMovement.PixelPhysics2D.TotalVelocity.x;
            // Arriving at 4 units/s with stickyRoofMovementSpeedScale 0.5 gives 2; arriving at 0
            // while facing left with defaultStickyRoofSpeed 3 gives -3.
            stickyRoofHorizontalVelocity = velocity == 0 ? LookingDirection.x * defaultStickyRoofSpeed : velocity * stickyRoofMovementSpeedScale;
            bool isSpinning = PlayerMovement.IsSpinning;
            playerMovement.StopAllMovement();
            playerMovement.StickToRoof(isSpinning);
            GetNextStickyRoofPosition();

            PlayerMovement.PixelPhysics2D.OnHitWall += StickyRoofWallHitHandler;
        }

        /// <summary>
        /// Asks the roof for the next waypoint from the current position in the direction of the
        /// signed speed.
        /// </summary>
        private void GetNextStickyRoofPosition()
        {
            nextStickyRoofPosition = currentStickyRoof.GetNextObjective(transform.position, stickyRoofHorizontalVelocity);
        }

        /// <summary>
        /// Follows the roof waypoint by waypoint through the axes rather than by moving the
        /// transform, except when the next step would overshoot, in which case it snaps onto the
        /// waypoint. Releasing the jump, or reaching a waypoint past which the roof gives no
        /// further point, calls LeaveStickyRoof in the travel direction.
        /// </summary>
        private void StickyRoofUpdate()
        {
            if (!playerMovement.PixelPhysics2D.IsHoldingForce)
            {
                playerMovement.LeaveStickyRoof(stickyRoofHorizontalVelocity, stickyRoofHorizontalVelocity > 0 ? Vector2.right : Vector2.left);
            }

            if (transform.position.x == nextStickyRoofPosition.x)
            {
                GetNextStickyRoofPosition();
            
                if (transform.position.x == nextStickyRoofPosition.x)
                {
                    playerMovement.LeaveStickyRoof(stickyRoofHorizontalVelocity, stickyRoofHorizontalVelocity > 0 ? Vector2.right : Vector2.left);
                }
            }

            // Level segment: the character moves horizontally at the roof speed. The overshoot
            // test uses one fixed step: at speed 2 with a 0.02 s step the next x is 0.04 ahead,
            // and if that passes the waypoint the character is placed on it.
            if (transform.position.y == nextStickyRoofPosition.y)
            {
                Vector3 nextPosition = transform.position + Vector3.right * stickyRoofHorizontalVelocity * Time.fixedDeltaTime;
                
                if ((stickyRoofHorizontalVelocity > 0 && nextPosition.x > nextStickyRoofPosition.x) ||
                    (stickyRoofHorizontalVelocity < 0 && nextPosition.x < nextStickyRoofPosition.x))
                {
                    transform.position = nextStickyRoofPosition;
                    CurrentHorizontalAxis = 0;
                }
                else
                {
                    CurrentHorizontalAxis = stickyRoofHorizontalVelocity;
                }
                
                currentVerticalAxis = 0;
            }
            else
            {
                // Sloped segment: the normalized direction times the signed speed points at the
                // waypoint. From (0, 0) to (-3, 4) at speed -2, the direction is (3, -4) / 5 =
                // (0.6, -0.8) and the axes become (-1.2, 1.6).
                Vector3 direction = stickyRoofHorizontalVelocity > 0 ? (nextStickyRoofPosition - transform.position).Normalized() : (transform.position - nextStickyRoofPosition).Normalized();
                Vector3 nextPosition = transform.position + Vector3.right * stickyRoofHorizontalVelocity * Time.fixedDeltaTime;

                if ((stickyRoofHorizontalVelocity > 0 && nextPosition.x > nextStickyRoofPosition.x) ||
                    (stickyRoofHorizontalVelocity < 0 && nextPosition.x < nextStickyRoofPosition.x))
                {
                    transform.position = nextStickyRoofPosition;
                    CurrentHorizontalAxis = 0;
                }
                else
                {
                    CurrentHorizontalAxis = direction.x * stickyRoofHorizontalVelocity;
                    currentVerticalAxis = direction.y * stickyRoofHorizontalVelocity;
                }
            }
        }

        /// <summary>
        /// Returns true when the waypoint is level with or behind the current x in the direction
        /// the horizontal axis points, and false for a zero axis.
        /// </summary>
        private bool CheckIfLeaveStickyRoof()
        {
            if (CurrentHorizontalAxis > 0)
            {
                if (nextStickyRoofPosition.x <= transform.position.x)
                {
                    return true;
                }
            }

            if (CurrentHorizontalAxis < 0)
            {
                if (nextStickyRoofPosition.x >= transform.position.x)
                {
                    return true;
                }
            }

            return false;
        }

        private void StickyRoofStop()
        {
            PlayerMovement.PixelPhysics2D.OnHitWall -= StickyRoofWallHitHandler;

            GameMaster.Instance.InputController.RemoveCallbackSection();
            GameMaster.Instance.InputController.CreateCallbackSection(InputUpdateHandler);
        }

        /// <summary>
        /// Only a wall on the side being travelled toward reverses the speed; the waypoint is then
        /// fetched again for the new direction.
        /// </summary>
        private void StickyRoofWallHitHandler()
        {
            if ((stickyRoofHorizontalVelocity > 0 && PlayerMovement.PixelPhysics2D.IsRightWallBlocked) ||
                (stickyRoofHorizontalVelocity < 0 && PlayerMovement.PixelPhysics2D.IsLeftWallBlocked))
            {
                stickyRoofHorizontalVelocity = -stickyRoofHorizontalVelocity;
                GetNextStickyRoofPosition();
            }
        }

        /// <summary>
        /// Begins the magma pipe entry: input off, movement put into its pipe animation state, and
        /// MagmaSpringFixedUpdate set to move toward initialPosition. finalPosition becomes the
        /// second target after the start animation.
        /// </summary>
        public void EnterMagmaPipe(Vector3 initialPosition, Vector3 finalPosition, Vector2 pipeDirection, Collider2D newPipeCollider)
        {
            GameMaster.Instance.InputController.RemoveCallbackSection();
            GameMaster.Instance.InputController.CreateCallbackSection(EmptyInputUpdateHandler);
            playerMovement.StartMagmaPipeAnimationState(newPipeCollider);
            isMovingOTowardsMagmaSpringPipe = true;
            
            pipeCollider = newPipeCollider;
            this.pipeDirection = pipeDirection;
            magmaSpringNextPosition = initialPosition;
            pipeFinalPosition = finalPosition;
        }

        /// <summary>
        /// Marks the exit so MagmaSpringFixedUpdate moves the character to finalPosition and then
        /// hands control back.
        /// </summary>
        public void ExitMagmaPipe(Vector3 finalPosition, Collider2D newPipeCollider)
        {
            pipeCollider = newPipeCollider;
            isLeavingPipe = true;
            pipeFinalPosition = finalPosition;
            currentVerticalAxis = 0;
            CurrentHorizontalAxis = 0;
        }

        /// <summary>
        /// Spawns the magma spring as a child at the character's origin and forwards its bounces to
        /// Bounce and its death to the dead state. It disables the collider and input; magma spring
        /// input is enabled after the exit animation, and gameplay input returns in
        /// MagmaSpringStop.
        /// </summary>
        private void MagmaSpringStart()
        {
            magmaSpring = Instantiate(magmaSpringPrefab, gameObject);
            magmaSpring.transform.localPosition = Vector3.zero;    
            magmaSpring.Initialize(effectsPoolsRoot);
            // While isMagmaSpring is set, TakeDamage sends any hit that is not immune straight to
            // the dead state.
            magmaSpring.OnMagmaBounce += (forceDirection, forceValue, forceTimer, isResetBlink) =>
            {
                Bounce(forceDirection, forceValue, forceTimer, isResetBlink);
            };
            magmaSpring.OnDeath += ChangeToDeadHandler;
            isMagmaSpring = true;
            playerMovement.PixelPhysics2D.BoxCollider2D.Disable();
            magmaSpringTrailTimer = Time.time + magmaSpringTrailTime;
            
            CloseRadialMenu();
            GameMaster.Instance.InputController.RemoveCallbackSection();
            GameMaster.Instance.InputController.CreateCallbackSection(EmptyInputUpdateHandler);
        }

        /// <summary>
        /// Spawns a trail every magmaSpringTrailTime seconds, passing the current velocity.
        /// </summary>
        private void MagmaSpringUpdate()
        {
            if (magmaSpringTrailTimer > Time.time)
            {
                return;
            }
            
            magmaSpringTrailTimer = Time.time + magmaSpringTrailTime;
            magmaSpring.InstantiateTrail(playerMovement.PixelPhysics2D.TotalVelocity);
        }

        /// <summary>
        /// Scripted movement phases; with neither flag set, the physics runs freely. Entry: move to
        /// magmaSpringNextPosition; on arrival a large spring plays its start animation and then
        /// targets pipeFinalPosition, while a small spring switches to OnPipe. Exit: move to
        /// pipeFinalPosition, then play the idle animation and hand control to
        /// MagmaSpringInputUpdateHandler.
        /// </summary>
        private void MagmaSpringFixedUpdate()
        {
            if (!isLeavingPipe && !isMovingOTowardsMagmaSpringPipe)
            {
                return;
            }
            
            CurrentHorizontalAxis = 0;
            currentVerticalAxis = 0;

            if (isLeavingPipe)
            {
                if (transform.position == pipeFinalPosition)
                {
                    isLeavingPipe = false;
                    magmaSpring.ChangeToIdleAnimation(() =>
                    {
                        playerMovement.StartMagmaSpring(pipeCollider);
                        GameMaster.Instance.InputController.RemoveCallbackSection();
                        GameMaster.Instance.InputController.CreateCallbackSection(MagmaSpringInputUpdateHandler);
                    });
                }

                playerMovement.MoveToPipeFinalPosition(pipeFinalPosition);   
            }

            if (isMovingOTowardsMagmaSpringPipe)
            {
                // Arrival is tested with Vector3 ==, so the move call must bring the position to
                // the target for this branch to run.
                if (transform.position == magmaSpringNextPosition)
                {
                    isMovingOTowardsMagmaSpringPipe = false;
                    
                    if (!magmaSpring.IsSmallAnimation)
                    {
                        magmaSpring.ChangeToStartAnimation(() =>
                        {
                            magmaSpringNextPosition = pipeFinalPosition;
                            isMovingOTowardsMagmaSpringPipe = true;
                        });
                    }
                    else
                    {
                        state.ChangeToOnPipe();
                    }
                }

                playerMovement.MoveToPipeFinalPosition(magmaSpringNextPosition);   
            }
        }

        /// <summary>
        /// Destroys the spring and every pooled effect under effectsPoolsRoot, re-enables the
        /// collider and restores gameplay input.
        /// </summary>
        private void MagmaSpringStop()
        {
            isMagmaSpring = false;
            
            if (magmaSpring != null)
            {
                Destroy(magmaSpring.gameObject);
            }
            effectsPoolsRoot.transform.DestroyChildren();
            playerMovement.PixelPhysics2D.BoxCollider2D.Enable();
            
            GameMaster.Instance.InputController.RemoveCallbackSection();
            GameMaster.Instance.InputController.CreateCallbackSection(InputUpdateHandler);
        }

        /// <summary>
        /// The weapon is shown together with the sprite.
        /// </summary>
        private void ShowPlayer()
        {
            animator.ShowSprite();
            playerStatus.ShowWeapon(false);
        }

        /// <summary>
        /// Besides hiding the sprite and weapon, destroys any Mask4 flames and replaces the list.
        /// </summary>
        private void HidePlayer()
        {
            animator.HideSprite();
            playerStatus.HideWeapon();
            
            foreach (var flame in mask4Flames)
            {
                if (flame != null)
                {
                    Destroy(flame.gameObject);
                }
            }
            
            mask4Flames = new List<SpriteAnimator>();
        }

        /// <summary>
        /// Per-frame work is skipped before Initialize and after death. The order is Mask1
        /// particles, barrier expiry, stamina restoration, then the state's update callback.
        /// </summary>
        private void Update()
        {
            if (state == null)
            {
                return;
            }

            if (state.HasState && state.CurrentState == PlayerState.Dead)
            {
                return;
            }

            if (playerStatus.ReadOnlyPlayerStatusData.EquippedMask == TowerMask.Mask1)
            {
                InstantiateFireParticleEffect();
            }

            DeactivateBarrierWithTime();
            playerStatus.RestoreStamina();
            state.Update();
        }

        /// <summary>
        /// Movement consumes the axes first; then the state's fixed callback runs and may set the
        /// axes for the next step; then the facing is updated from the resulting axis.
        /// </summary>
        private void FixedUpdate()
        {
            if (state == null)
            {
                return;
            }

            if (state.HasState && state.CurrentState == PlayerState.Dead)
            {
                return;
            }
            
            playerMovement.MovementFixedUpdate(CurrentHorizontalAxis, currentVerticalAxis);
            state.FixedUpdate();
            FlipGraphics();
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so each test reads (axis sign and off a slope) or (on
        /// a slope inclined that way). On slopes the incline decides the facing regardless of
        /// input; with a zero axis off a slope the facing is left unchanged.
        /// </summary>
        private void FlipGraphics()
        {
            if (CurrentHorizontalAxis < 0 && !playerMovement.PixelPhysics2D.IsInSlope ||
                (playerMovement.PixelPhysics2D.IsInRightInclinationUp && playerMovement.PixelPhysics2D.IsInSlope))
            {
                LookingDirection = Vector2.left;
                animator.Flip();
                playerStatus.FlipWeapon();
            }
            else if (CurrentHorizontalAxis > 0 && !playerMovement.PixelPhysics2D.IsInSlope ||
                     (playerMovement.PixelPhysics2D.IsInLeftInclinationUp && playerMovement.PixelPhysics2D.IsInSlope))
            {
                LookingDirection = Vector2.right;
                animator.UnFlip();
                playerStatus.UnFlipWeapon();
            }
        }

        /// <summary>
        /// Toggles facing, keeping LookingDirection, the sprite and the weapon in step.
        /// </summary>
        public void FlipPlayer()
        {
            if (LookingDirection == Vector2.right)
            {
                LookingDirection = Vector2.left;
                animator.Flip();
                playerStatus.FlipWeapon();
            }
            else
            {
                LookingDirection = Vector2.right;
                animator.UnFlip();
                playerStatus.UnFlipWeapon();
            }
        }

        /// <summary>
        /// Skipped until ActivateState, so mask equips during initialization and reset show no
        /// particle.
        /// </summary>
        private void PlayMaskChangeAnimation(TowerMask mask)
        {
            if (!isActive)
            {
                return;
            }
             
            maskChangeParticle.VisualSpriteAnimatorImplementation.Show();
            maskChangeParticle.PlayFromIndex("Particle", 0, () =>
            {
                maskChangeParticle.VisualSpriteAnimatorImplementation.Hide();
            });
        }

        /// <summary>
        /// Sorts the raycast hits into top, bottom and side contacts and lets each IJumpable
        /// collider react. Hits are flattened, failed results are dropped, and duplicates per
        /// collider are removed, keeping the first hit.
        /// </summary>
        private void DetectInteractiveInterface(IEnumerable<SGRaycastHit2D[]> hitCollection, bool checkBottomDetection, bool checkTopDetection)
        {
            var hitList = hitCollection.SelectMany(hits => hits).Where(hit => hit).ToList();

            if (!hitList.Any())
            {
                return;
            }
            
            var uniqueHitList = hitList.GroupBy(hit => hit.Collider).Select(hit => hit.First());
            var topHitList = new List<SGRaycastHit2D>();
            var bottomHitList = new List<SGRaycastHit2D>();
            var sideHitList = new List<SGRaycastHit2D>();

            foreach (var hit in uniqueHitList)
            {
                var bounds = hit.Collider.bounds;

                var point = hit.Point;

                // Top is tested first, so a hit close to both a top edge and a side edge counts as
                // top. A top hit needs an upward normal and a point within tolerance of
                // bounds.max.y: with the top at 3.0 and a tolerance of 0.05, a point at 2.97
                // qualifies.
                if (checkTopDetection)
                {
                    float topY = bounds.max.y;
                    bool isTopHit = hit.Normal == Vector2.up && Math.Abs(point.y - topY) < hitFromTopDetectionTolerance;
            
                    if (isTopHit)
                    {
                        topHitList.Add(hit);
                        continue;
                    }
                }

                if (checkBottomDetection)
                {
                    float bottomY = bounds.min.y;

                    bool isBottomHit = hit.Normal == Vector2.down && Math.Abs(point.y - bottomY) < hitFromBottomDetectionTolerance;
            
                    if (isBottomHit)
                    {
                        bottomHitList.Add(hit);
                        continue;
                    }
                }
                
                // Side hits need no normal check; the point only has to lie within tolerance of
                // the left or right bound. A hit matching no category is dropped.
                float leftX = bounds.min.x;
                float rightX = bounds.max.x;
                
                bool isSideHit = Math.Abs(point.x - leftX) < hitFromSideDetectionTolerance || Math.Abs(point.x - rightX) < hitFromSideDetectionTolerance;
                
                if (isSideHit)
                {
                    sideHitList.Add(hit);
                    continue;
                }
            }
            
            bool isSpinning = playerMovement.IsSpinning;
            
            if (topHitList.Any())
            {
                bool isJumpable = false;
                
                foreach (var hit in topHitList)
                {
                    var jumpable = hit.Collider.GetComponent<IJumpable>();

                    if (jumpable == null)
                    {
                        continue;
                    }

                    // True when the physics recorded a closest velocity hit and that hit belongs
                    // to a different collider.
                    bool isInClosestVelocityHit = PlayerMovement.PixelPhysics2D.ClosestVelocityHit && PlayerMovement.PixelPhysics2D.ClosestVelocityHit.Collider != hit.Collider;
                    
                    if (!jumpable.JumpedFromTop(this, isInClosestVelocityHit, isSpinning))
                    {
                        continue;
                    }

                    isJumpable = true;
                }

                // When any jumpable accepts, velocity is overwritten so the next step stops half a
                // pixel short of the contact. Distance 0.5, half pixel 0.03125 and a 0.02 s step
                // give 0.46875 / 0.02 = 23.4375 units/s along the current direction of travel. The
                // physics closest hit is used in preference to the nearest top hit when present.
                if (isJumpable)
                {
                    if (isSpinning)
                    {
                        Instantiate(spinHitEffectPrefab, animator.BottomPosition.position, Quaternion.identity);
                    }
                    
                    var closestHitPoint = PlayerMovement.PixelPhysics2D.ClosestVelocityHit ? PlayerMovement.PixelPhysics2D.ClosestVelocityHit.UnityRaycastHit2D : topHitList.Aggregate((hit1, hit2) => hit1.Distance < hit2.Distance ? hit1 : hit2).UnityRaycastHit2D;
                    float distance = closestHitPoint.distance - Settings<PixelPerfect>.Instance.HalfPixelSize;
                    var velocity = distance / Time.fixedDeltaTime * playerMovement.PixelPhysics2D.TotalVelocity.Normalized();
                    
                    playerMovement.PixelPhysics2D.ForceUpdateVelocity(velocity);
                }
            }

            if (bottomHitList.Any())
            {
                bool isJumpable = false;
                
                foreach (var hit in bottomHitList)
                {
                    var jumpable = hit.Collider.GetComponent<IJumpable>();

                    if (jumpable == null)
                    {
                        continue;
                    }

                    bool isInClosestVelocityHit = PlayerMovement.PixelPhysics2D.ClosestVelocityHit && PlayerMovement.PixelPhysics2D.ClosestVelocityHit.Collider != hit.Collider;
                    
                    if (!jumpable.JumpedFromBelow(this, isInClosestVelocityHit, isSpinning))
                    {
                        continue;
                    }

                    isJumpable = true;
                }

                // The same velocity clamp as for top hits, without the spin effect.
                if (isJumpable)
                {
                    var closestHitPoint = PlayerMovement.PixelPhysics2D.ClosestVelocityHit ? PlayerMovement.PixelPhysics2D.ClosestVelocityHit.UnityRaycastHit2D : bottomHitList.Aggregate((hit1, hit2) => hit1.Distance < hit2.Distance ? hit1 : hit2).UnityRaycastHit2D;
                    float distance = closestHitPoint.distance - Settings<PixelPerfect>.Instance.HalfPixelSize;
                    var velocity = distance / Time.fixedDeltaTime * playerMovement.PixelPhysics2D.TotalVelocity.Normalized();

                    playerMovement.PixelPhysics2D.ForceUpdateVelocity(velocity);
                }
            }
            
            if (sideHitList.Any())
            {
                bool isJumpable = false;

                foreach (var hit in sideHitList)
                {
                    var jumpable = hit.Collider.GetComponent<IJumpable>();

                    if (jumpable == null)
                    {
                        continue;
                    }

                    bool isInClosestVelocityHit = PlayerMovement.PixelPhysics2D.ClosestVelocityHit && PlayerMovement.PixelPhysics2D.ClosestVelocityHit.Collider != hit.Collider;
                    
                    if (!jumpable.JumpedFromSides(this, isInClosestVelocityHit, isSpinning, checkBottomDetection, checkTopDetection))
                    {
                        continue;
                    }
                    
                    isJumpable = true;
                }
                
                // Side contacts can spawn the spin effect, but velocity is left alone.
                if (isJumpable && isSpinning)
                {
                    Instantiate(spinHitEffectPrefab, animator.BottomPosition.position, Quaternion.identity);
                }
            }
        }

        /// <summary>
        /// Applies changes made in the pause dialog. Health moves by the difference: pause health 5
        /// with current health 3 calls GainHealth(2, false), and a lower pause value passes a
        /// negative amount. The weapon flip is reapplied to match facing, and the sound effects
        /// paused in OpenPauseDialog resume.
        /// </summary>
        private void ApplyPauseDataHandler(PlayerStatusData pausePlayerStatusData)
        {
            playerStatus.EquipWeapon(pausePlayerStatusData.EquippedWeapon);
            EquipMask(pausePlayerStatusData.EquippedMask);
            playerStatus.GainHealth(pausePlayerStatusData.CurrentHealth - playerStatus.CurrentHealth, false);
            playerStatus.UpdateSubTank(pausePlayerStatusData.SubTankEnergyA, pausePlayerStatusData.SubTankEnergyB);

            if (LookingDirection == Vector2.right)
            {
                playerStatus.UnFlipWeapon();
            }
            else
            {
                playerStatus.FlipWeapon();
            }
            
            GameMaster.Instance.AudioManager.ResumeAllSoundEffects();
        }

        /// <summary>
        /// Starts the stage intro: a queued upward force plus a horizontal axis of 2 launch the
        /// character, and the next landing triggers StopStageIntroJumpHandler.
        /// </summary>
        public void DoPose(Stage stage)
        {
            currentStage = stage;
            playerMovement.PixelPhysics2D.QueueForce(Vector2.up, stageIntroJumpForce, stageIntroJumpForceTime);
            CurrentHorizontalAxis = 2;
            playerMovement.PixelPhysics2D.OnGrounded += StopStageIntroJumpHandler;
        }

        /// <summary>
        /// Unsubscribes first so later landings do not replay the pose. After waitTimeBeforePose
        /// the character enters the cinematic state held in place with no raycasts and no gravity,
        /// and the shine effect's OnDestroy continues the sequence.
        /// </summary>
        private void StopStageIntroJumpHandler()
        {
            playerMovement.PixelPhysics2D.OnGrounded -= StopStageIntroJumpHandler;
            StopAllMovement();
            
            TweenFactoryExtension.Delay(null, waitTimeBeforePose, completion =>
            {
                state.ChangeToCinematic();
                PlayerMovement.PixelPhysics2D.DisableRaycasts();
                PlayerMovement.PixelPhysics2D.GravityScale = 0;
                animator.PlayPoseStillFrame(currentStage);

                var poseShineEffect = Instantiate(poseShineEffectPrefab, animator.CenterPosition.position,
                    Quaternion.identity);
                GameMaster.Instance.AudioManager.PlayPoiseShineEffectSound(audioPoint);
                poseShineEffect.OnDestroy += RequestStageIntroCinematicDialogHandler;
            });
        }

        /// <summary>
        /// Timeline after the shine: wait waitTimeBeforeDialog, open the intro dialog, wait
        /// waitTimeDuringPose, close it and play the pose, wait waitTimeAfterPose, then restore
        /// raycasts and gravity, return to Grounded and raise OnStageIntroComplete. Waits of 0.5, 2
        /// and 1 seconds put the return 3.5 s after the shine.
        /// </summary>
        private void RequestStageIntroCinematicDialogHandler()
        {
            TweenFactoryExtension.Delay(null, waitTimeBeforeDialog, delayForDialogCompletion =>
            {
                var dialog = GameMaster.Instance.DialogsManager.RequestStageIntroCinematicDialog(InputGameMode.Default);
                dialog.Initialize(currentStage);

                TweenFactoryExtension.Delay(null, waitTimeDuringPose, delayForPoseCompletion =>
                {
                    dialog.CloseDialog();
                    animator.PlayPose(currentStage);

                    TweenFactoryExtension.Delay(null, waitTimeAfterPose, delayForAfterPoseCompletion =>
                    {
                        PlayerMovement.PixelPhysics2D.EnableRaycasts();
                        PlayerMovement.PixelPhysics2D.GravityScale = 1;
                        state.ChangeToGrounded();
                        OnStageIntroComplete();
                    });
                });
            });
        }

        /// <summary>
        /// Freezes the character in the cinematic state without raycasts or gravity;
        /// EndHardCheckpointAnimation undoes both and returns to Grounded.
        /// </summary>
        public void StartHardCheckpointAnimation()
        {
            state.ChangeToCinematic();
            StopAllMovement();
            PlayerMovement.PixelPhysics2D.DisableRaycasts();
            PlayerMovement.PixelPhysics2D.GravityScale = 0;
            animator.PlayShrine();
        }

        /// <summary>
        /// Counterpart of StartHardCheckpointAnimation.
        /// </summary>
        public void EndHardCheckpointAnimation()
        {
            PlayerMovement.PixelPhysics2D.EnableRaycasts();
            PlayerMovement.PixelPhysics2D.GravityScale = 1;
            state.ChangeToGrounded();
        }

        /// <summary>
        /// Lets outside code launch the character with its own force and steer it with a fixed
        /// axis.
        /// </summary>
        public void JumpWithForceAndAxis(float horizontalAxis, float jumpForce, float jumpTime)
        {
            playerMovement.PixelPhysics2D.QueueForce(Vector2.up, jumpForce, jumpTime);
            CurrentHorizontalAxis = horizontalAxis;
        }

        /// <summary>
        /// No flicker when the health value passed is zero or below; the empty-health event sends
        /// the character to the dead state instead.
        /// </summary>
        private void DamageReceivedHandler(int health)
        {
            if (health <= 0)
            {
                return;
            }
            
            InvincibilityFlicker();
        }

        /// <summary>
        /// Makes the character invincible and toggles the sprite for invincibilityDuration seconds.
        /// The linear tween runs from 0 to invincibilityDuration over that many seconds, so
        /// CurrentValue is the elapsed time. Each crossed threshold toggles the sprite and raises
        /// the threshold by 1 / flickersPerSecond; at 10 per second the toggles fall at 0.1, 0.2,
        /// 0.3 s, one at most per tween update.
        /// </summary>
        private void InvincibilityFlicker()
        {
            isInvincible = true;
            animator.HideSprite();

            float flickerFrequency = 1f / flickersPerSecond;

            TweenFactory.Tween(null, 0, invincibilityDuration, invincibilityDuration, TweenScaleFunctions.Linear, progress =>
            {
                if (playerStatus.CurrentHealth <= 0)
                {
                    return;
                }
                
                if (progress.CurrentValue < flickerFrequency)
                {
                    return;
                }

                flickerFrequency += 1f / flickersPerSecond;

                if (animator.IsShowingSprite)
                {
                    animator.HideSprite();
                }
                else
                {
                    animator.ShowSprite();
                }
            }, completion =>
            {
                // If the character died during the flicker, invincibility and the sprite are left
                // as they are.
                if (playerStatus.CurrentHealth <= 0)
                {
                    return;
                }
                
                isInvincible = false;
                animator.ShowSprite();
                playerMovement.PixelPhysics2D.BoxCollider2D.Disable();
                playerMovement.PixelPhysics2D.BoxCollider2D.Enable();
            });
        }

        /// <summary>
        /// Each activation pushes the expiry time out; the barrier object is created once and
        /// reused while it exists.
        /// </summary>
        private void ActivateBarrier()
        {
            electricBarrierTimer = Time.time + electricBarrierTime;

            if (electricBarrier != null)
            {
                return;
            }
            
            electricBarrier = Instantiate(electricBarrierPrefab, gameObject, animator.CenterPosition.localPosition, Quaternion.identity);
            electricBarrier.Initialize(electricBarrierTimer);
        }

        /// <summary>
        /// Runs when the barrier absorbs a hit: the status loses the barrier, the character gets
        /// the post-hit flicker, and the object's own Destroy receives invincibilityDuration.
        /// </summary>
        private void DeactivateBarrier()
        {
            playerStatus.DeactivateBarrier();
            InvincibilityFlicker();
            DestroyBarrier();
        }

        private void DestroyBarrier()
        {
            if (electricBarrier != null)
            {
                electricBarrier.Destroy(invincibilityDuration);
            }
            
            electricBarrier = null;
        }

        /// <summary>
        /// Checked every frame from Update; expiry here clears the barrier in the status.
        /// </summary>
        private void DeactivateBarrierWithTime()
        {
            if (!playerStatus.IsBarrierProtected)
            {
                return;
            }
            
            if (electricBarrierTimer <= Time.time)
            {
                playerStatus.DeactivateBarrier();
            }
        }

        /// <summary>
        /// The new weapon gets the flip that matches the current facing.
        /// </summary>
        public void UnlockWeapon(PlayerWeapon playerWeapon)
        {
            playerStatus.UnlockWeapon(playerWeapon);

            if (LookingDirection == Vector2.right)
            {
                playerStatus.UnFlipWeapon();
            }
            else
            {
                playerStatus.FlipWeapon();
            }
        }

        public void UnlockMask(TowerMask towerMask)
        {
            playerStatus.UnlockMask(towerMask);
            EquipMask(towerMask);
        }

        /// <summary>
        /// Movement and status receive the new mask at once. The sprite swap waits while raiding,
        /// because the raid sprites are in use, and RaidStop applies it.
        /// </summary>
        private void EquipMask(TowerMask towerMask)
        {
            playerMovement.EquipMask(towerMask);
            playerStatus.EquipMask(towerMask);

            if (!PlayerMovement.IsRaiding)
            {
                animator.ChangeSpriteDataToMask(towerMask);
            }
        }

        public void UnequipMask()
        {
            playerMovement.EquipMask(TowerMask.None);
            playerStatus.EquipMask(TowerMask.None);
            animator.ChangeSpriteDataToMask(TowerMask.None);
        }

        public CharacterTypes GetCharacterType()
        {
            return CharacterTypes.Player;
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public Vector3 GetCharacterPosition()
        {
            return transform.position;
        }

        public bool IsAlive()
        {
            return playerStatus.CurrentHealth > 0;
        }

        /// <summary>
        /// The order of checks matters. Invincibility or immortality makes the hit Immune; in the
        /// magma spring any other hit kills outright; an active barrier absorbs the hit and reports
        /// Block. Otherwise health drops by damage and the hit effect plays at the box point
        /// nearest the attacker.
        /// </summary>
        public TestCharacterHitState TakeDamage(int damage, Vector3 attackerPosition)
        {
            if (isInvincible || IsInmortal)
            {
                return TestCharacterHitState.Immune;
            }

            if (isMagmaSpring)
            {
                state.ChangeToDead();
                return TestCharacterHitState.Hit;
            }
            
            if (playerStatus.IsBarrierProtected)
            {
                DeactivateBarrier();

                var closestPoint = playerMovement.PixelPhysics2D.BoxCollider2D.Bounds.ClosestPoint(attackerPosition);
                GameMaster.Instance.VisualEffectsController.PlayBlockedHitAnimation(closestPoint);
                return TestCharacterHitState.Block;
            }

            var effectPosition = playerMovement.PixelPhysics2D.BoxCollider2D.Bounds.ClosestPoint(attackerPosition);
            GameMaster.Instance.VisualEffectsController.PlayPlayerHitAnimation(effectPosition);

            playerStatus.LoseHealth(damage);
            return TestCharacterHitState.Hit;
        }

        /// <summary>
        /// Used for crushes and raid collisions. Only IsInmortal stops it; the flicker's
        /// invincibility does not.
        /// </summary>
        public void FullDamage()
        {
            if (IsInmortal)
            {
                return;
            }
            
            playerStatus.LoseAllHealth();
        }

        /// <summary>
        /// Bounce off a jumpable, choosing the spin or normal bounce to match the current jump.
        /// </summary>
        public void Bounce()
        {
            if (playerMovement.IsSpinning)
            {
                playerMovement.SpinJumpBounce();
            }
            else
            {
                playerMovement.JumpBounce();
            }
        }

        /// <summary>
        /// Forwards an arbitrary force to movement; the magma spring's bounces arrive here.
        /// </summary>
        public void Bounce(Vector2 forceDirection, float forceValue, float forceTimer, bool isResetBlink = false, bool isOverrideVelocity = true)
        {
            playerMovement.AddForce(forceDirection, forceValue, forceTimer, isResetBlink, isOverrideVelocity);
        }

        /// <summary>
        /// A Bounce that is refused while invincible or immortal.
        /// </summary>
        public void Push(Vector2 forceDirection, float forceValue, float forceTime)
        {
            if (isInvincible || IsInmortal)
            {
                return;
            }
            
            Bounce(forceDirection, forceValue, forceTime);
        }

        public void Stun(float stunDuration)
        {
            
        }

        /// <summary>
        /// Clears the axes fed to movement as well as the raw and raid axis memories, so FixedAxis
        /// and the raid buffer start fresh.
        /// </summary>
        public void StopAllMovement()
        {
            CurrentHorizontalAxis = 0;
            lastHorizontalAxis = 0;
            currentVerticalAxis = 0;
            lastVerticalAxis = 0;
            raidHorizontalInputAxis = 0;
            raidVerticalInputAxis = 0;
            playerMovement.StopAllMovement();
        }

        /// <summary>
        /// Lets outside code drive both axes directly.
        /// </summary>
        public void ExternalInput(float horizontalInput, float verticalInput)
        {
            CurrentHorizontalAxis = horizontalInput;
            currentVerticalAxis = verticalInput;
        }

        /// <summary>
        /// Gameplay input, dispatched by action id. Keyboard and D-Pad axes go through FixedAxis;
        /// other controllers snap through the dead zone.
        /// </summary>
        private void InputUpdateHandler(InputData data)
        {
            switch (data.ActionNameId)
            {
                case 0:
                    if (data.ControllerType == ControllerType.Keyboard.ToString() || data.ElementIdentifierName.Contains("D-Pad"))
                    {
                        HorizontalAxisUpdate(data.Axis);
                    }
                    else
                    {
                        HorizontalAxisControllerUpdate(data.Axis);
                    }

                    // Scaling happens after the axis update, so with Mask1 the axis can exceed 1:
                    // a scale of 1.5 turns 1 into 1.5.
                    if (playerStatus.ReadOnlyPlayerStatusData.EquippedMask == TowerMask.Mask1)
                    {
                        CurrentHorizontalAxis *= fireRunMovementSpeedScale;
                    }

                    // While grounded, starting from rest arms the fire start effect and stopping
                    // while moving arms the stop effect; GroundedUpdate plays them.
                    if (playerMovement.PixelPhysics2D.IsGrounded)
                    {
                        if (playerMovement.PixelPhysics2D.HorizontalInputVelocity == 0 && CurrentHorizontalAxis != 0)
                        {
                            playFireStart = true;
                        }

                        if (playerMovement.PixelPhysics2D.HorizontalInputVelocity != 0 && CurrentHorizontalAxis == 0)
                        {
                            playFireStop = true;
                        }
                    }

                    CheckToEnterHorizontalPipe();
                    CheckToGrabWall();
                    break;
                
                case 1:
                    if (data.ControllerType == ControllerType.Keyboard.ToString() || data.ElementIdentifierName.Contains("D-Pad"))
                    {
                        VerticalAxisUpdate(data.Axis);
                    }
                    else
                    {
                        VerticalAxisControllerUpdate(data.Axis);
                    }
                    
                    // A fresh press opens the climb buffer window, and hold events inside it keep
                    // retrying the ladder grab, so a press made just before reaching a ladder
                    // still counts.
                    if (data.ButtonDown)
                    {
                        climbBufferTimer = Time.time + climbBufferTime;
                        
                        if (data.Axis > 0)
                        {
                            OnButtonUpPressed?.Invoke();
                        }
                    }

                    if (data.ButtonHold && climbBufferTimer > Time.time)
                    {
                        CheckIfCanGrabLadder();
                    }
                    
                    CheckToEnterVerticalPipe();
                    // The vertical axis lives only inside this callback: it is zeroed here, so
                    // MovementFixedUpdate gets no vertical input from this handler.
                    currentVerticalAxis = 0;
                    break;
                
                case 5:
                    JumpInput(data, false);
                    break;
                
                case 6:
                    JumpInput(data, true);
                    break;
                
                // The blink is tried only with a horizontal axis held. The effect appears at the
                // pre-blink position captured above and is flipped when facing left.
                case 7:
                    if (data.ButtonDown)
                    {
                        var effectPosition = transform.position;

                        if (CurrentHorizontalAxis != 0 && playerMovement.Blink(LookingDirection))
                        {
                            var blinkAnimation = Instantiate(blinkAnimationPrefab, effectPosition, Quaternion.identity);
                            GameMaster.Instance.AudioManager.PlayPlayerBlinkSound(audioPoint);

                            if (LookingDirection.x < 0)
                            {
                                blinkAnimation.Flip();
                            }
                        }
                    }

                    break;
                
                case 8:
                    OpenPauseDialog(data);
                    break;
                
                case 9:
                    if (data.ButtonDown)
                    {
                        playerStatus.UseWeapon();
                    }
                    break;
                
                // A press opens the radial menu and a release closes it with the choice; ids 13
                // and 12 differ only in whether the mask menu or the weapon menu is shown.
                case 13:
                    if(data.ButtonDown && !radialMenu.IsOpen)
                    {
                        OpenRadialMenu(true);
                    }
                    else if (data.ButtonUp && radialMenu.IsOpen)
                    {
                        radialMenu.CloseMenu(true);
                    }
                    break;
                
                case 12:
                    if(data.ButtonDown && !radialMenu.IsOpen)
                    {
                        OpenRadialMenu(false);
                    }
                    else if (data.ButtonUp && radialMenu.IsOpen)
                    {
                        radialMenu.CloseMenu(false);
                    }
                    break;
                
                // Right stick values go straight to the radial menu.
                case 11:
                    radialMenu.HorizontalRightStick = data.Axis;
                    break;
                
                case 10:
                    radialMenu.VerticalRightStick = data.Axis;
                    break;
                
                case 16:
                    if (data.ButtonDown)
                    {
                        ChangeMask(true);
                    }
                    break;
                
                case 17:
                    if (data.ButtonDown)
                    {
                        ChangeMask(false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Cycles through the owned masks with an empty slot past each end. Ignored while the
        /// radial menu is open or when no masks are owned.
        /// </summary>
        private void ChangeMask(bool nextMask)
        {
            if (radialMenu.IsOpen)
            {
                return;
            }

            var masks = playerStatus.ReadOnlyPlayerStatusData.Masks;

            if (masks.Count == 0)
            {
                return;
            }
            
            var mask = playerMovement.EquippedMask;
            // With masks [A, B, C]: B next gives index 2 (C); C next gives 3, which equals Count
            // and unequips; None next gives A; None previous gives C; A previous gives -1 and
            // unequips.
            int index = mask != TowerMask.None ? masks.IndexOf(mask) + (nextMask ? 1 : -1) : nextMask ? 0 : masks.Count - 1 ;

            if (index == masks.Count || index == -1)
            {
                EquipMask(TowerMask.None);
            }
            else
            {
                EquipMask(masks[index]);
            }
        }

        private void OpenRadialMenu(bool isMaskMenu)
        {
            var equippedWeapon = playerStatus.ReadOnlyPlayerStatusData.EquippedWeapon;
            var equippedMask = playerStatus.ReadOnlyPlayerStatusData.EquippedMask;
            var playerWeapons = playerStatus.ReadOnlyPlayerStatusData.Weapons;
            var playerMasks = playerStatus.ReadOnlyPlayerStatusData.Masks;
                
            radialMenu.OpenMenu(equippedWeapon, equippedMask, playerWeapons, playerMasks, isMaskMenu);
        }

        /// <summary>
        /// Applies the menu choice unless changes are not allowed or the character is dead, raiding
        /// or in a pipe. Choosing the mask already worn does nothing; a new weapon gets the flip
        /// that matches facing.
        /// </summary>
        private void RadialMenuCloseHandler(bool isMaskSelection, TowerMask newMask, PlayerWeapon newWeapon, bool canChange)
        {
            if (!canChange
                || !IsAlive()
                || PlayerMovement.IsRaiding
                || PlayerMovement.IsOnPipes)
            {
                return;
            }

            if (isMaskSelection)
            {
                if (newMask == playerMovement.EquippedMask)
                {
                    return;
                }
                
                EquipMask(newMask);
            }
            else
            {
                playerStatus.EquipWeapon(newWeapon);

                if (LookingDirection == Vector2.left)
                {
                    playerStatus.FlipWeapon();
                }
                else
                {
                    playerStatus.UnFlipWeapon();
                }                
            }
        }

        public void CloseRadialMenu()
        {
            if (radialMenu.IsOpen)
            {
                radialMenu.HideRadialMenu();
            }
        }

        /// <summary>
        /// Opens only on a press while enabled, force-closing the radial menu first. Changes come
        /// back through ApplyPauseDataHandler, which also resumes the sounds paused here.
        /// </summary>
        private void OpenPauseDialog(InputData data)
        {
            if (!isPauseEnable)
            {
                return;
            }
            
            if (!data.ButtonDown)
            {
                return;
            }

            if (radialMenu.IsOpen)
            {
                radialMenu.ForceCloseMenu();
            }
            
            var dialog = GameMaster.Instance.DialogsManager.RequestPauseDialog(InputGameMode.GamePlay);
            dialog.Initialize(playerStatus.ReadOnlyPlayerStatusData);
            dialog.OnPauseClose += ApplyPauseDataHandler;
            dialog.PlayerOpen();
            GameMaster.Instance.AudioManager.PauseAllSoundEffects();
        }

        /// <summary>
        /// Lets other systems block the pause dialog; ResetState turns it back on.
        /// </summary>
        public void DisablePauseDialog()
        {
            isPauseEnable = false;
        }

        public void EnablePauseDialog()
        {
            isPauseEnable = true;
        }

        /// <summary>
        /// Fills the raid input buffer read by RaidFixedUpdate, but only inside a raid core area;
        /// outside one the buffer is zeroed. Keyboard and D-Pad set the buffer only on a press
        /// edge, so holding a key gives one shift, while controllers snap through the dead zone on
        /// every update.
        /// </summary>
        private void RaidInputUpdateHandler(InputData data)
        {
            switch (data.ActionNameId)
            {
                case 0:
                    if (IsInRaidInputArea)
                    {
                        if (data.ControllerType == ControllerType.Keyboard.ToString() || data.ElementIdentifierName.Contains("D-Pad"))
                        {
                            if (data.ButtonDown || data.NegativeButtonDown)
                            {
                                raidHorizontalInputAxis = FixedAxis(data.Axis, lastHorizontalAxis);
                            }
                        }
                        else
                        {
                            float value = Mathf.Abs(data.Axis);
                            raidHorizontalInputAxis = value >= controllerDeadZone ? data.Axis / value : 0;
                        }                        
                    }
                    else
                    {
                        raidHorizontalInputAxis = 0;
                    }
                    
                    // The raw value is stored even outside input areas, so FixedAxis compares
                    // against the latest reading.
                    lastHorizontalAxis = data.Axis;
                    break;
                
                case 1:
                    if (IsInRaidInputArea)
                    {
                        if (data.ControllerType == ControllerType.Keyboard.ToString() || data.ElementIdentifierName.Contains("D-Pad"))
                        {
                            if (data.ButtonDown || data.NegativeButtonDown)
                            {
                                raidVerticalInputAxis = FixedAxis(data.Axis, lastVerticalAxis);
                            }
                        }
                        else
                        {
                            float value = Mathf.Abs(data.Axis);
                            raidVerticalInputAxis = value >= controllerDeadZone ? data.Axis / value : 0;
                        }
                    }
                    else
                    {
                        raidVerticalInputAxis = 0;
                    }
                    lastVerticalAxis = data.Axis;
                    break;
                
                case 8:
                    OpenPauseDialog(data);
                    break;
            }
        }

        /// <summary>
        /// Ladder input: an axis is zeroed when the ray probes say the move would leave the ladder.
        /// Unlike gameplay input, the vertical axis is kept, so it drives movement.
        /// </summary>
        private void ClimbInputUpdateHandler(InputData data)
        {
            switch (data.ActionNameId)
            {
                case 0:
                    if (data.ControllerType == ControllerType.Keyboard.ToString() || data.ElementIdentifierName.Contains("D-Pad"))
                    {
                        HorizontalAxisUpdate(data.Axis);
                    }
                    else
                    {
                        HorizontalAxisControllerUpdate(data.Axis);
                    }

                    if (CheckIfLadderMovementIsBlocked(CurrentHorizontalAxis, 0))
                    {
                        CurrentHorizontalAxis = 0;
                    }
                    
                    // Checked on horizontal updates using the vertical axis kept from the last
                    // vertical update: holding down while grounded ends the climb.
                    if (playerMovement.PixelPhysics2D.IsGrounded && currentVerticalAxis < 0)
                    {
                        playerMovement.IsClimbing = false;
                    }
                    break;
                
                case 1:
                    if (data.ControllerType == ControllerType.Keyboard.ToString() || data.ElementIdentifierName.Contains("D-Pad"))
                    {
                        VerticalAxisUpdate(data.Axis);
                    }
                    else
                    {
                        VerticalAxisControllerUpdate(data.Axis);
                    }
                    
                    if (CheckIfLadderMovementIsBlocked(0, currentVerticalAxis))
                    {
                        currentVerticalAxis = 0;
                    }
                    break;
                
                case 5:
                    JumpInput(data, false);
                    break;
                
                case 6:
                    JumpInput(data, true);
                    break;
                
                case 9:
                    if (data.ButtonDown)
                    {
                        playerStatus.UseWeapon();
                    }
                    break;
                
                case 8:
                    OpenPauseDialog(data);
                    break;
                
                case 13:
                    if(data.ButtonDown && !radialMenu.IsOpen)
                    {
                        OpenRadialMenu(true);
                    }
                    else if (data.ButtonUp && radialMenu.IsOpen)
                    {
                        radialMenu.CloseMenu(true);
                    }
                    break;
                
                case 12:
                    if(data.ButtonDown && !radialMenu.IsOpen)
                    {
                        OpenRadialMenu(false);
                    }
                    else if (data.ButtonUp && radialMenu.IsOpen)
                    {
                        radialMenu.CloseMenu(false);
                    }
                    break;
                
                case 11:
                    radialMenu.HorizontalRightStick = data.Axis;
                    break;
                
                case 10:
                    radialMenu.VerticalRightStick = data.Axis;
                    break;
                
                case 16:
                    if (data.ButtonDown)
                    {
                        ChangeMask(true);
                    }
                    break;
                
                case 17:
                    if (data.ButtonDown)
                    {
                        ChangeMask(false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Limited to walking, a normal jump, the spin button, pause and mask cycling while the
        /// button spin state is active.
        /// </summary>
        private void ButtonSpinInputUpdateHandler(InputData data)
        {
            switch (data.ActionNameId)
            {
                case 0:
                    if (data.ControllerType == ControllerType.Keyboard.ToString() || data.ElementIdentifierName.Contains("D-Pad"))
                    {
                        HorizontalAxisUpdate(data.Axis);
                    }
                    else
                    {
                        HorizontalAxisControllerUpdate(data.Axis);
                    }
                    
                    break;

                case 5:
                    JumpInput(data, false);
                    break;

                case 6:
                    ButtonSpinInput(data);
                    break;
                
                case 8:
                    OpenPauseDialog(data);
                    break;
                
                case 16:
                    if (data.ButtonDown)
                    {
                        ChangeMask(true);
                    }
                    break;
                
                case 17:
                    if (data.ButtonDown)
                    {
                        ChangeMask(false);
                    }
                    break;

            }
        }

        /// <summary>
        /// No axis input on sticky roofs. Releasing the jump button that matches the current spin
        /// mode clears IsHoldingForce, which StickyRoofUpdate reads to detach.
        /// </summary>
        private void StickyRoofInputUpdateHandler(InputData data)
        {
            switch (data.ActionNameId)
            {
                case 5:
                    if (data.ButtonUp && !PlayerMovement.IsSpinning)
                    {
                        playerMovement.PixelPhysics2D.IsHoldingForce = false;
                    }
                    
                    break;

                case 6:
                    if (data.ButtonUp && PlayerMovement.IsSpinning)
                    {
                        playerMovement.PixelPhysics2D.IsHoldingForce = false;
                    }
                    
                    break;
                
                case 9:
                    if (data.ButtonDown)
                    {
                        playerStatus.UseWeapon();
                    }
                    break;
                
                case 8:
                    OpenPauseDialog(data);
                    break;
                
                case 13:
                    if(data.ButtonDown && !radialMenu.IsOpen)
                    {
                        OpenRadialMenu(true);
                    }
                    else if (data.ButtonUp && radialMenu.IsOpen)
                    {
                        radialMenu.CloseMenu(true);
                    }
                    break;
                
                case 12:
                    if(data.ButtonDown && !radialMenu.IsOpen)
                    {
                        OpenRadialMenu(false);
                    }
                    else if (data.ButtonUp && radialMenu.IsOpen)
                    {
                        radialMenu.CloseMenu(false);
                    }
                    break;
                
                case 11:
                    radialMenu.HorizontalRightStick = data.Axis;
                    break;
                
                case 10:
                    radialMenu.VerticalRightStick = data.Axis;
                    break;
                
                case 16:
                    if (data.ButtonDown)
                    {
                        ChangeMask(true);
                    }
                    break;
                
                case 17:
                    if (data.ButtonDown)
                    {
                        ChangeMask(false);
                    }
                    break;
            }
        }

        /// <summary>
        /// After the magma spring's exit animation, only the horizontal axis, both jumps and pause
        /// are read.
        /// </summary>
        private void MagmaSpringInputUpdateHandler(InputData data)
        {
            switch (data.ActionNameId)
            {
                case 0:
                    if (data.ControllerType == ControllerType.Keyboard.ToString() || data.ElementIdentifierName.Contains("D-Pad"))
                    {
                        HorizontalAxisUpdate(data.Axis);
                    }
                    else
                    {
                        HorizontalAxisControllerUpdate(data.Axis);
                    }
                    
                    break;
                
                case 5:
                    JumpInput(data, false);
                    break;
                
                case 6:
                    JumpInput(data, true);
                    break;
                
                case 8:
                    OpenPauseDialog(data);
                    break;
            }
        }

        /// <summary>
        /// Registered to block input during cinematics, pipes, death and the magma spring
        /// transitions.
        /// </summary>
        private void EmptyInputUpdateHandler(InputData data)
        {
            
        }

        /// <summary>
        /// Digital path: snaps the axis with FixedAxis against the previous raw value, then stores
        /// the raw value for the next call.
        /// </summary>
        private void HorizontalAxisUpdate(float horizontalAxis)
        {
            lastFixedHorizontalAxis = CurrentHorizontalAxis;
            CurrentHorizontalAxis = FixedAxis(horizontalAxis, lastHorizontalAxis);
            lastHorizontalAxis = horizontalAxis;
        }

        /// <summary>
        /// Analog path: below the dead zone gives 0, otherwise the sign. With a dead zone of 0.2,
        /// -0.5 gives -1 and 0.1 gives 0.
        /// </summary>
        private void HorizontalAxisControllerUpdate(float horizontalAxis)
        {
            float value = Mathf.Abs(horizontalAxis);
            lastHorizontalAxis = CurrentHorizontalAxis;
            lastFixedHorizontalAxis = CurrentHorizontalAxis;
            CurrentHorizontalAxis = value >= controllerDeadZone ? horizontalAxis / value : 0;
        }
        
        private void VerticalAxisUpdate(float verticalAxis)
        {
            currentVerticalAxis = FixedAxis(verticalAxis, lastVerticalAxis);
            lastVerticalAxis = verticalAxis;
        }

        private void VerticalAxisControllerUpdate(float verticalAxis)
        {
            float value = Mathf.Abs(verticalAxis);
            lastVerticalAxis = currentVerticalAxis;
            currentVerticalAxis = value >= controllerDeadZone ? verticalAxis / value : 0;
        }

        /// <summary>
        /// Turns an interpolated digital axis into -1, 0 or 1. Whole values pass through. Otherwise
        /// a positive value moving away from zero, or a negative one moving away from zero, gives 1
        /// or -1, and a value heading back toward zero gives 0. For example 0.1 then 0.3 gives 1,
        /// 0.5 then 0.3 gives 0, -0.1 then -0.3 gives -1, and an unchanged value gives 0.
        /// </summary>
        private float FixedAxis(float actual, float last)
        {
            if(actual  % 1 == 0)
            {
                return actual;
            }

            if(actual - last > 0)
            {
                return actual > 0 ? 1 : 0;
            }

            if(actual - last < 0)
            {
                return actual > 0 ? 0 : -1;
            }

            return 0;
        }

        /// <summary>
        /// On a press, marks the jump as held (even in the magma spring, where nothing else
        /// happens), then tries a wall jump, then a ground or spin jump, then an air jump. The air
        /// jump is tried only when the spin mode matches the button, and its effect shows only if
        /// it succeeds. On release, raises OnReleaseJumpButton and clears the hold.
        /// </summary>
        private void JumpInput(InputData data, bool isSpinJump)
        {
            if (data.ButtonDown)
            {
                playerMovement.PixelPhysics2D.IsHoldingForce = true;
                
                if (isMagmaSpring)
                {
                    return;
                }

                if (PlayerMovement.WallJump(isSpinJump))
                {
                    // A wall jump made while facing the wall turns the character away from it, and
                    // JumpStart refreshes the animation at once.
                    if (((PlayerMovement.PixelPhysics2D.IsLeftWallBlocked && LookingDirection == Vector2.left) || (PlayerMovement.PixelPhysics2D.IsRightWallBlocked && LookingDirection == Vector2.right)))
                    {
                        FlipPlayer();
                    }
                    
                    JumpStart();
                }
                else
                {
                    bool isJump = isSpinJump ? playerMovement.SpinJump() : playerMovement.Jump();

                    if (!isJump && playerMovement.IsSpinning == isSpinJump && playerMovement.AirJump())
                    {
                        Instantiate(doubleJumpAnimationPrefab, animator.BottomPosition.position, Quaternion.identity);
                    }
                }
            }
            
            if (data.ButtonUp)
            {
                OnReleaseJumpButton?.Invoke();
                playerMovement.PixelPhysics2D.IsHoldingForce = false;
            }
        }
        
        /// <summary>
        /// A press starts one spin animation and ignores further presses until the animation's
        /// callback clears isButtonSpinning.
        /// </summary>
        private void ButtonSpinInput(InputData data)
        {
            if (data.ButtonDown)
            {
                if (isButtonSpinning)
                {
                    return;
                }
                
                isButtonSpinning = true;
                OnButtonSpin.Invoke();
                animator.PlaySpinOnce(() =>
                {
                    isButtonSpinning = false;
                });
            }

            if (data.ButtonUp)
            {
                OnReleaseJumpButton?.Invoke();
            }
        }

        /// <summary>
        /// Subscribed to PlayerMovement.OnJump. A sound plays for every jump, but dust effects
        /// appear only for jumps from the ground. A standing jump gets jumpEffectPrefab and a
        /// running one gets the run effect, or the Mask1 fire start effect. On a moving platform
        /// the effect is parented to the closest platform so it moves with it.
        /// </summary>
        private void JumpHandler()
        {
            if (playerMovement.IsSpinning)
            {
                GameMaster.Instance.AudioManager.PlayPlayerSpinSound(audioPoint);
            }
            else
            {
                GameMaster.Instance.AudioManager.PlayPlayerJumpSound(audioPoint);
            }
            
            if (!PlayerMovement.PixelPhysics2D.IsGrounded)
            {
                return;
            }

            if (playerMovement.PixelPhysics2D.TotalVelocity.x == 0)
            {
                var jumpEffect = Instantiate(jumpEffectPrefab, animator.BottomPosition.position, Quaternion.identity);

                if (playerMovement.PixelPhysics2D.MovingPlatforms.Count != 0)
                {
                    jumpEffect.transform.SetParent(playerMovement.PixelPhysics2D.GetClosestMovingPlatform().GetGameObject().transform);
                }
            }
            else
            {
                if (playerStatus.ReadOnlyPlayerStatusData.EquippedMask == TowerMask.Mask1)
                {
                    InstantiateFireStartEffect();
                }
                else
                {
                    var jumpRunEffect = Instantiate(jumpRunEffectPrefab, animator.BottomPosition.position,
                        Quaternion.identity);

                    if (CurrentHorizontalAxis < 0)
                    {
                        jumpRunEffect.Flip();
                    }
                    
                    if (playerMovement.PixelPhysics2D.MovingPlatforms.Count != 0)
                    {
                        jumpRunEffect.transform.SetParent(playerMovement.PixelPhysics2D.GetClosestMovingPlatform().GetGameObject().transform);
                    }
                }
            }
        }

        /// <summary>
        /// Wall jumps bypass JumpHandler, so the animation and sound are handled here.
        /// </summary>
        private void WallJumpHandler()
        {
            JumpStart();
            
            if (playerMovement.IsSpinning)
            {
                GameMaster.Instance.AudioManager.PlayPlayerSpinSound(audioPoint);
            }
            else
            {
                GameMaster.Instance.AudioManager.PlayPlayerJumpSound(audioPoint);
            }
        }

        /// <summary>
        /// A climb starts only when pushing up, touching at least one ladder, and all four ladder
        /// ray probes hit climbLayerMask.
        /// </summary>
        private void CheckIfCanGrabLadder()
        {
            if (currentVerticalAxis <= 0 || !ladders.Any() || !CheckIfInLadderLimits())
            {
                return;
            }

            state.ChangeToClimbing();
        }

        /// <summary>
        /// For one direction of ladder movement, probes climbLayerMask with two inset rays
        /// (movement limits) and two end rays (collider limits) on the sides across that direction.
        /// Vertical movement takes priority when both are given. Both end rays hitting means not
        /// blocked; otherwise a missed inset ray blocks. No movement is never blocked.
        /// </summary>
        private bool CheckIfLadderMovementIsBlocked(float horizontalMovement, float verticalMovement)
        {
            if (horizontalMovement == 0 && verticalMovement == 0)
            {
                return false;
            }
            
            if (verticalMovement < 0)
            {
                movementLimitHitFromLeft = PlayerMovement.PixelPhysics2D.Raycast2DLeft.RaycastCheck(climbLayerMask, horizontalNumberOfPixels - lowerPixelsLimit, -climbRaycastHorizontalLength);
                movementLimitHitFromRight = PlayerMovement.PixelPhysics2D.Raycast2DRight.RaycastCheck(climbLayerMask, lowerPixelsLimit, -climbRaycastHorizontalLength);
                colliderLimitHitFromRight = PlayerMovement.PixelPhysics2D.Raycast2DRight.RaycastCheck(climbLayerMask, 0, -climbRaycastHorizontalLength);
                colliderLimitHitFromLeft = PlayerMovement.PixelPhysics2D.Raycast2DLeft.RaycastCheck(climbLayerMask, horizontalNumberOfPixels, -climbRaycastHorizontalLength);
            }
            else if (verticalMovement > 0)
            {
                movementLimitHitFromLeft = PlayerMovement.PixelPhysics2D.Raycast2DLeft.RaycastCheck(climbLayerMask, topPixelsLimit, -climbRaycastHorizontalLength);
                movementLimitHitFromRight = PlayerMovement.PixelPhysics2D.Raycast2DRight.RaycastCheck(climbLayerMask, horizontalNumberOfPixels - topPixelsLimit, -climbRaycastHorizontalLength);
                colliderLimitHitFromRight = PlayerMovement.PixelPhysics2D.Raycast2DLeft.RaycastCheck(climbLayerMask, 0, -climbRaycastHorizontalLength);
                colliderLimitHitFromLeft = PlayerMovement.PixelPhysics2D.Raycast2DRight.RaycastCheck(climbLayerMask, horizontalNumberOfPixels, -climbRaycastHorizontalLength);
            }
            else if (horizontalMovement < 0)
            {
                movementLimitHitFromLeft = PlayerMovement.PixelPhysics2D.Raycast2DUp.RaycastCheck(climbLayerMask, horizontalPixelLimit, -climbUpRaycastLength);
                movementLimitHitFromRight = PlayerMovement.PixelPhysics2D.Raycast2DDown.RaycastCheck(climbLayerMask, verticalNumberOfPixels - horizontalPixelLimit, -climbDownRaycastLength);
                colliderLimitHitFromRight = PlayerMovement.PixelPhysics2D.Raycast2DUp.RaycastCheck(climbLayerMask, 0, -climbUpRaycastLength);
                colliderLimitHitFromLeft = PlayerMovement.PixelPhysics2D.Raycast2DDown.RaycastCheck(climbLayerMask, verticalNumberOfPixels, -climbDownRaycastLength);
            }
            else if (horizontalMovement > 0)
            {
                movementLimitHitFromLeft = PlayerMovement.PixelPhysics2D.Raycast2DUp.RaycastCheck(climbLayerMask, verticalNumberOfPixels - horizontalPixelLimit, -climbUpRaycastLength);
                movementLimitHitFromRight = PlayerMovement.PixelPhysics2D.Raycast2DDown.RaycastCheck(climbLayerMask, horizontalPixelLimit, -climbDownRaycastLength);
                colliderLimitHitFromRight = PlayerMovement.PixelPhysics2D.Raycast2DUp.RaycastCheck(climbLayerMask, verticalNumberOfPixels, -climbUpRaycastLength);
                colliderLimitHitFromLeft = PlayerMovement.PixelPhysics2D.Raycast2DDown.RaycastCheck(climbLayerMask, 0, -climbDownRaycastLength);
            }
            
            if (colliderLimitHitFromRight && colliderLimitHitFromLeft)
            {
                return false;
            }

            if (!movementLimitHitFromLeft || !movementLimitHitFromRight)
            {
                return true;
            }

            if (!movementLimitHitFromLeft && !movementLimitHitFromRight && !colliderLimitHitFromRight && !colliderLimitHitFromLeft)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when the four inset probes, one per side, all hit climbLayerMask.
        /// </summary>
        private bool CheckIfInLadderLimits()
        {
            bool raycast2DdownCheck = PlayerMovement.PixelPhysics2D.Raycast2DDown.RaycastCheck(climbLayerMask, horizontalPixelLimit, -climbDownRaycastLength);
            bool raycast2DupCheck = PlayerMovement.PixelPhysics2D.Raycast2DUp.RaycastCheck(climbLayerMask, horizontalPixelLimit, -climbUpRaycastLength);
            bool raycast2DLeftCheck = PlayerMovement.PixelPhysics2D.Raycast2DLeft.RaycastCheck(climbLayerMask, horizontalNumberOfPixels - topPixelsLimit, -climbRaycastHorizontalLength);
            bool raycast2DRightCheck = PlayerMovement.PixelPhysics2D.Raycast2DRight.RaycastCheck(climbLayerMask, lowerPixelsLimit, -climbRaycastHorizontalLength);

            return raycast2DdownCheck && raycast2DupCheck && raycast2DLeftCheck && raycast2DRightCheck;
        }

        /// <summary>
        /// Enters a sideways pipe when standing at its entrance, grounded, pushing toward it and
        /// past the cooldown. The character's y is snapped to the entrance first.
        /// </summary>
        private void CheckToEnterHorizontalPipe()
        {
            if (!isAtPipeEntrance || pipeDirection == Vector2.zero || pipeDirection.y != 0 || CurrentHorizontalAxis == 0 || Mathf.Sign(CurrentHorizontalAxis) != Mathf.Sign(pipeDirection.x))
            {
                return;
            }

            if (!playerMovement.PixelPhysics2D.IsGrounded)
            {
                return;
            }

            if (pipeCooldownTimer > Time.time)
            {
                return;
            }

            playerMovement.PixelPhysics2D.SetTo(transform.position.WithY(pipePosition.y));
            state.ChangeToOnPipe();
        }

        /// <summary>
        /// Vertical entry needs the vertical axis to equal the pipe direction exactly (1 or -1
        /// after snapping) but, unlike horizontal entry, no ground contact. The character's x is
        /// snapped to the entrance first.
        /// </summary>
        private void CheckToEnterVerticalPipe()
        {
            if (!isAtPipeEntrance || pipeDirection == Vector2.zero || pipeDirection.x != 0 || currentVerticalAxis != pipeDirection.y)
            {
                return;
            }

            if (pipeDirection.y == 0)
            {
                return;
            }

            if (pipeCooldownTimer > Time.time)
            {
                return;
            }
            
            playerMovement.PixelPhysics2D.SetTo(transform.position.WithX(pipePosition.x));
            state.ChangeToOnPipe();
        }

        /// <summary>
        /// A Mask3 wall grab starts on horizontal input toward a blocked wall while airborne and
        /// off slopes, when movement allows grabbing that wall and the roof on that side is not
        /// inclined.
        /// </summary>
        private void CheckToGrabWall()
        {
            if (playerMovement.EquippedMask != TowerMask.Mask3)
            {
                return;
            }

            if (!playerMovement.IsAirborne)
            {
                return;
            }

            if (CurrentHorizontalAxis == 0)
            {
                return;
            }

            if (playerMovement.PixelPhysics2D.IsInSlope)
            {
                return;
            }

            if (playerMovement.PixelPhysics2D.IsLeftWallBlocked && playerMovement.CanGrabWall(playerMovement.PixelPhysics2D.Raycast2DLeft) && !playerMovement.PixelPhysics2D.IsInLeftInclinedRoof && CurrentHorizontalAxis < 0 ||
                playerMovement.PixelPhysics2D.IsRightWallBlocked && playerMovement.CanGrabWall(playerMovement.PixelPhysics2D.Raycast2DRight) && !playerMovement.PixelPhysics2D.IsInRightInclinedRoof && CurrentHorizontalAxis > 0)
            {
                state.ChangeToWallGrab();
            }
        }

        /// <summary>
        /// Plays one of two ceiling hit effects, then schedules falling rocks when a roll from 0 to
        /// 1 is at or below fallRocksProbability: with 0.3, a roll of 0.25 drops rocks and a roll
        /// of 0.4 does not.
        /// </summary>
        private void HitRoofHandler()
        {
            Vector3 animationPosition = animator.TopPosition.position;

            if (SGRandom.Range(0, 2) == 0)
            {
                Instantiate(hitCeiling1EffectPrefab, animationPosition, Quaternion.identity);
            }
            else
            {
                Instantiate(hitCeiling2EffectPrefab, animationPosition, Quaternion.identity);
            }

            float probability = SGRandom.Range(0f, 1f);

            if (probability > fallRocksProbability)
            {
                return;
            }
            
            // rockAmount is a float and the loop runs while i is below it, so 2.4 spawns three
            // rocks (i = 0, 1, 2). Each rock gets its own delay, lifetime and sideways offset.
            float rockAmount = SGRandom.Range(1, maxNumberOfRocks);

            for (int i = 0; i < rockAmount; ++i)
            {
                float timeToFall = SGRandom.Range(0, maxTimeToFall);
                float rockTimeToDestroy = SGRandom.Range(minFallTime, maxFallTime);
                Vector3 rockPosition = animationPosition.WithX(animationPosition.x +
                                                               SGRandom.Range(-maxHorizontalDiference,
                                                                   maxHorizontalDiference));
                
                Invoke(() =>
                {
                    InstantiateRock(rockPosition, rockTimeToDestroy);    
                }, timeToFall);
            }
        }

        /// <summary>
        /// Rocks are removed on a timer of timeToDestroy seconds rather than when their clip ends.
        /// </summary>
        private void InstantiateRock(Vector3 position, float timeToDestroy)
        {
            var animation = Instantiate(hitCeilingRockEffectPrefab, position, Quaternion.identity);
            animation.Play("Rocks");
            Destroy(animation.gameObject, timeToDestroy);
        }

        /// <summary>
        /// Called on the physics slope event; throttled by timeBetweenSlopeAnimations and skipped
        /// while moving up. The particle sits slopeAnimationPixelDistance pixels from the bottom
        /// point, to the left on left-up inclines, and destroys itself when its clip ends.
        /// </summary>
        private void InstantiateSlopeAnimations()
        {
            if (slopeAnimationTimer > Time.time || playerMovement.PixelPhysics2D.TotalVelocity.y > 0)
            {
                return;
            }
            
            slopeAnimationTimer = Time.time + timeBetweenSlopeAnimations;
            int index = SGRandom.Range(1, 3);
            var effectPosition = animator.BottomPosition.position;

            float distance = slopeAnimationPixelDistance * Settings<PixelPerfect>.Instance.PixelSize;
            
            effectPosition.x += playerMovement.PixelPhysics2D.IsInLeftInclinationUp ? -distance : distance;
            var slopeAnimation = Instantiate(slopeEffectPrefab, effectPosition, Quaternion.identity);
            
            slopeAnimation.Play("Particle" + index, () =>
            {
                Destroy(slopeAnimation.gameObject);
            });
            
            if (playerMovement.PixelPhysics2D.IsInRightInclinationUp)
            {
                slopeAnimation.Flip();
            }
        }

        /// <summary>
        /// Lets outside code freeze control in the cinematic state.
        /// </summary>
        public void ChangeStateToCinematic()
        {
            state.ChangeToCinematic();
        }

        /// <summary>
        /// Passed straight through to movement.
        /// </summary>
        public void ChangeToSpinJump()
        {
            playerMovement.ChangeToSpinJump();
        }
    }
}
