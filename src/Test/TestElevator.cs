/*
 * Runs a button-driven elevator that carries the player between two points. Initialize wires the
 * button and death triggers, computes the start and target positions and resets the elevator, and
 * ActivateState then arms the button. An accepted press makes the player immortal and blocks input
 * with an empty callback section. It then sends the moving platform toward targetPosition and
 * enables the death pit on the side it travels toward. On arrival a short curve-driven tween
 * settles the platform, start and target swap so the next press travels back, input and mortality
 * are restored, and OnDestinationReached fires; while moving, Update re-evaluates which chain
 * links show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DigitalRuby.Tween;
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using ObveRio.Creator.InputConfiguration;
using UnityEngine;
using UnityEngine.Events;

namespace ObveRio.LinkedMask.Test
{
    public class TestElevator : SGMonoBehaviour, IResettable
    {
        [Header("Elements")]
        [SerializeField] private SpriteAnimator animator;
        [SerializeField] private OnTrigger2DAction buttonTrigger;
        [SerializeField] private MovingPlatform movingPlatform;

        [Header("Elevator Configuration")]
        [SerializeField] private Transform elevatorTransform;
        [SerializeField] private Transform elevatorBaseTransform;
        [SerializeField] private Transform targetTransform;
        [SerializeField] private float platformSpeed;

        [SerializeField] private BoxCollider2D deathPitDownCollider;
        [SerializeField] private OnTrigger2DAction bottomDeathTrigger;
        [SerializeField] private BoxCollider2D deathPitUpCollider;
        [SerializeField] private OnTrigger2DAction topDeathTrigger;
        [SerializeField] private PixelPerfectBoxCollider2D buttonCollider;

        [Header("Chain Configuration")]
        [SerializeField] private Sprite evenLinkSprite;
        [SerializeField] private Sprite oddLinkSprite;
        [SerializeField] private Transform fixtureTransform;
        [SerializeField] private Transform linkChainRoot;
        [SerializeField] private TestChainLink linkPrefab;

        /// <summary>
        /// Read-only in the inspector and filled ahead of time; CheckChainPositions only toggles
        /// the visibility of these links and never creates or removes any.
        /// </summary>
        [SerializeField, ReadOnly] private List<TestChainLink> chainLinks;

        [Header("Button Configuration")]
        [SerializeField] private SpriteAnimator buttonSpriteAnimator;
        /// <summary>
        /// When true, the first accepted press sets isAlreadyUsed, so later presses still animate
        /// and play sound but never move the platform until ResetState.
        /// </summary>
        [SerializeField] private bool isSingleUse;

        [Header("Stop animation")]
        [SerializeField] private AnimationCurve stopAnimationCurve;
        [SerializeField] private float stopAnimationDuration;
        /// <summary>
        /// Vertical distance scaled by the stop curve's output and added to targetPosition during
        /// the settle tween after arrival.
        /// </summary>
        [SerializeField] private float stopMovementOffset;

        [Header("Audio Points")]
        [SerializeField] private Transform buttonAudioPoint;
        [SerializeField] private Transform platformAudioPoint;
        [SerializeField] private Transform fixtureAudioPoint;

        public event Action OnButtonUsed;
        public event Action OnDestinationReached;

        /// <summary>
        /// Computed once in CalculatePositions; ResetState copies them back into the working pair,
        /// undoing any swaps made by earlier trips.
        /// </summary>
        private Vector3 originalStartingPosition;
        private Vector3 originalTargetPosition;
        
        /// <summary>
        /// Swapped after every arrival, so targetPosition always names the end the next press
        /// travels to.
        /// </summary>
        private Vector3 startingPosition;
        private Vector3 targetPosition;
        private bool isAlreadyUsed;
        private bool isActive;
        /// <summary>
        /// Captured on press and used by the tween completion to clear immortality; ResetState sets
        /// it back to null.
        /// </summary>
        private Player player;
        /// <summary>
        /// Rebuilt from scratch each time a death trigger hits a composite collider.
        /// </summary>
        private List<Pair<PixelPerfectBoxCollider2D, Bounds>> hittablesPair;

        /// <summary>
        /// Each call adds another subscription to every trigger, so it runs once per elevator.
        /// CalculatePositions must precede ResetState, which moves the transform to
        /// originalStartingPosition.
        /// </summary>
        public void Initialize()
        {
            movingPlatform.Initialize();
            
            buttonTrigger.OnTriggerEnter += ButtonUsedHandler;
            buttonTrigger.OnTriggerExit += ButtonLeaveHandler;

            bottomDeathTrigger.OnTriggerEnter += () => TriggerEnterHandler(bottomDeathTrigger);
            topDeathTrigger.OnTriggerEnter += () => TriggerEnterHandler(topDeathTrigger);

            CalculatePositions();

            SaveState();
            ResetState();

            // ResetState leaves isActive untouched, so this keeps presses ignored until
            // ActivateState.
            isActive = false;
        }

        private void CalculatePositions()
        {
            originalStartingPosition = elevatorTransform.position;
            // Target is chosen so the base, not the elevator pivot, lands on targetTransform:
            // elevator at (0,5), base at (0,4) gives offset (0,1); a target marker at (0,-10)
            // yields (0,-9).
            Vector3 transformOffset = originalStartingPosition - elevatorBaseTransform.position;
            originalTargetPosition = targetTransform.position + transformOffset;
            startingPosition = originalStartingPosition;
            targetPosition = originalTargetPosition;
        }

        public void SaveState()
        {
        }

        public void ResetState()
        {
            elevatorTransform.transform.position = originalStartingPosition;
            startingPosition = originalStartingPosition;
            targetPosition = originalTargetPosition;

            CheckChainPositions();

            animator.Play(clipName: "Stopped");
            buttonSpriteAnimator.PlayOnce(clipName: "Idle", onComplete: null);
            // The button collider stays off after a reset until ActivateState enables it again.
            buttonCollider.Disable();
            movingPlatform.IsMoving = false;

            deathPitDownCollider.enabled = false;
            deathPitUpCollider.enabled = false;
            isAlreadyUsed = false;
            player = null;
            
            movingPlatform.ActivateState();
        }

        public void ActivateState()
        {
            isActive = true;
            buttonCollider.Enable();
        }

        private void CheckChainPositions()
        {
            foreach (TestChainLink chainLink in chainLinks)
            {
                // Only links strictly below the fixture are shown; a link exactly at the fixture's
                // height is hidden.
                if (chainLink.transform.Position.y < fixtureTransform.position.y)
                {
                    chainLink.Show();
                }
                else
                {
                    chainLink.Hide();
                }
            }
        }

        private void Update()
        {
            // Chain visibility only changes while the platform moves, so idle frames skip the
            // per-link check.
            if (!movingPlatform.IsMoving) return;

            CheckChainPositions();
        }

        private void ButtonUsedHandler()
        {
            if (movingPlatform.IsMoving || !isActive) return;

            buttonSpriteAnimator.PlayOnce(clipName: "Pressed", onComplete: null);
            GameMaster.Instance.AudioManager.PlayButtonUseSound(buttonAudioPoint);

            // Pressed feedback plays even for a spent single-use button; only the trip itself is
            // skipped.
            if (isAlreadyUsed) return;
            if (isSingleUse) isAlreadyUsed = true;
            
            // The entering collider must sit under a Player, since player is dereferenced here and
            // again in the tween completion.
            player = buttonTrigger.ObjectCollider.GetComponentInParent<Player>();
            player.IsInmortal = true;
            player.CloseRadialMenu();
            // The empty handler swallows all input until RemoveCallbackSection runs when the trip
            // finishes.
            GameMaster.Instance.InputController.CreateCallbackSection((InputData inputData) => { });
            
            movingPlatform.SetNewMovementPointWithSpeed(targetPosition, platformSpeed);
            // Cleared in TargetReachedHandler, so the listener fires once per trip instead of
            // piling up across presses.
            movingPlatform.AddMovementEndListener(TargetReachedHandler);
            animator.Play(clipName: "Moving");
            GameMaster.Instance.AudioManager.PlayElevatorChainMovementSound(fixtureAudioPoint);

            // Only the pit on the travel side is armed; if the target height equals the current
            // one, neither is.
            if (targetPosition.y < elevatorTransform.position.y) deathPitDownCollider.enabled = true;
            if (targetPosition.y > elevatorTransform.position.y) deathPitUpCollider.enabled = true;

            
            OnButtonUsed?.Invoke();
        }

        private void ButtonLeaveHandler()
        {
            buttonSpriteAnimator.PlayOnce(clipName: "Idle", onComplete: null);
            GameMaster.Instance.AudioManager.PlayButtonUseSound(buttonAudioPoint);
        }

        private void TargetReachedHandler()
        {
            movingPlatform.ClearMovementEndListeners();

            // Both pits stay armed during the settle tween, until the completion callback turns
            // them off.
            deathPitDownCollider.enabled = true;
            deathPitUpCollider.enabled = true;
            
            animator.Play(clipName: "Stopped");

            // Drives t from 0 to 1 linearly over stopAnimationDuration; each step re-targets the
            // platform to targetPosition plus curve(t) × stopMovementOffset upward.
            TweenFactory.Tween(key: null, start: 0, end: 1f, duration: stopAnimationDuration, TweenScaleFunctions.Linear,
                (ITween<float> progress) =>
                {
                    var evaluationOffset = stopAnimationCurve.Evaluate(progress.CurrentValue);
                    var offsetVector = evaluationOffset * stopMovementOffset * Vector3.up + targetPosition;
                    // Speed is one tile times 100 per fixed step: a tile of 0.16 with a fixed step
                    // of 0.02 gives 800 units per second, so each new point is reached within a
                    // step.
                    movingPlatform.SetNewMovementPointWithSpeed(offsetVector, Settings<PixelPerfect>.Instance.TileSize * 100f / Time.fixedDeltaTime);
                }, (ITween<float> completion) =>
                {
                    // Swap ends so the next press returns the elevator; two trips leave the pair
                    // as it started.
                    Vector3 auxPosition = targetPosition;
                    targetPosition = startingPosition;
                    startingPosition = auxPosition;

                    deathPitDownCollider.enabled = false;
                    deathPitUpCollider.enabled = false;
                    
                    // Restores input only after the settle animation, so the player cannot act
                    // while the platform still bobs.
                    GameMaster.Instance.InputController.RemoveCallbackSection();
                    player.IsInmortal = false;

                    GameMaster.Instance.AudioManager.PlayElevatorReachPositionSound(platformAudioPoint);
                    
                    OnDestinationReached?.Invoke();
                    
                });
        }

        private void TriggerEnterHandler(OnTrigger2DAction elevatorTrigger)
        {
            Collider2D elevatorCollider2D = elevatorTrigger.ObjectCollider;

            // For a composite collider, each enabled pixel-perfect sub-box is tested separately,
            // so only the pieces actually overlapping the trigger take damage, not the whole
            // object.
            if (elevatorCollider2D is CompositeCollider2D)
            {
                hittablesPair =
                    new List<Pair<PixelPerfectBoxCollider2D, Bounds>>();

                IEnumerable<PixelPerfectBoxCollider2D> subColliders = elevatorCollider2D
                    .GetComponentsInChildren<PixelPerfectBoxCollider2D>(false)
                    .Where((PixelPerfectBoxCollider2D pixelPerfectBoxCollider2D) => pixelPerfectBoxCollider2D
                        .UnityBoxCollider2D.enabled == true);

                // Each box's bounds are rebuilt from its pixel size times the pixel unit, centered
                // on its current bounds center: a 16×8-pixel box with a 0.01 unit is 0.16×0.08.
                IEnumerable<Pair<PixelPerfectBoxCollider2D, Bounds>> subItemsPair =
                    subColliders
                        .Select(pixelPerfectBoxCollider2D =>
                            new Pair<PixelPerfectBoxCollider2D, Bounds>(pixelPerfectBoxCollider2D,
                                new Bounds(pixelPerfectBoxCollider2D.Bounds.center,
                                    pixelPerfectBoxCollider2D.PixelSize.ToVector2() *
                                    Settings<PixelPerfect>.Instance.PixelSize)));
                
                hittablesPair = subItemsPair
                    .Where(
                        pair =>
                            pair.Element2.Intersects(elevatorTrigger.Collider2D.bounds))
                    .ToList();
                
                // Damage is applied to each overlapping sub-box's own IHittable; boxes without one
                // are skipped.
                foreach (Pair<PixelPerfectBoxCollider2D, Bounds> pair in hittablesPair)
                {
                    IHittable hittable = pair.Element1.GetComponent<IHittable>();
                    if (hittable != null) hittable.FullDamage();
                }
            }
            else
            {
                IHittable hittable = elevatorCollider2D.GetComponentInParent<IHittable>();
                if (hittable != null) hittable.FullDamage();
            }

            // Toggling the trigger collider makes any collider still overlapping register as a
            // fresh enter, so it can be hit again.
            elevatorTrigger.Collider2D.enabled = false;
            elevatorTrigger.Collider2D.enabled = true;
        }
    }
}
