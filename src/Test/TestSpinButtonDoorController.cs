/*
 * Raises a door by spinning a button and lowers it again over time. A landing on the trigger from
 * above puts the player into button spin. Each spin while idle raises spinBuffer by one, up to the
 * number of button clips, and lifts the door half a tile, or a quarter tile on the last step. It
 * also plays clip spinBuffer and drops debris. A state tracker waits for the door move and every
 * animation, then calls DebufferDoor. From a full buffer the door drops straight back; otherwise
 * it lowers one step after debufferTime, repeating until empty. A spin during that wait cancels
 * the lowering.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ObveRio.Creator;
using Gamelogic.Extensions;

namespace ObveRio.LinkedMask.Test
{
    public class TestSpinButtonDoorController : SGMonoBehaviour 
    {
        #region Inspector
        [Header("Elements")]
        [SerializeField] Player player = null;
        [SerializeField] SpriteAnimator spinButton = null;
        [SerializeField] SpriteAnimator spinBottom = null;
        [SerializeField] SpriteAnimator spinChain = null;
        [SerializeField] SpriteAnimator spinChainDoor = null;
        [SerializeField] SpriteAnimator spinChainDoor2 = null;
        [SerializeField] SpriteAnimator spinChainDoor3 = null;
        [SerializeField] InteractiveJumpableTrigger jumpableTrigger = null;
        [SerializeField] TestSpinDoor door = null;
        [SerializeField] PixelPerfectTransform doorTransform = null;
        [SerializeField] Transform doorMoveTarget = null;
        [SerializeField] PixelPerfectBoxCollider2D spinButtonCollider = null;
        [SerializeField] PixelPerfectBoxCollider2D doorCollider = null;
        [SerializeField] EffectsAnimationCollectionData spinButtonEffectData = null;

        [SerializeField] VisualEffect hitCeiling1EffectPrefab = null;
        [SerializeField] VisualEffect hitCeiling2EffectPrefab = null;
        [SerializeField] SpriteAnimator hitCeilingRockEffectPrefab = null;
        [SerializeField] Transform debrisOrigin = null;
        [SerializeField] Transform audioPoint = null;

        [Header("Configuration")]
        [SerializeField] float debufferTime = 0.0f;
        /// <summary>
        /// Used as 1 / speed for door movement and as the animation duration scale, so larger
        /// values move slower; bufferSpeed 2 moves the door 0.5 units per second.
        /// </summary>
        [SerializeField] float bufferSpeed = 0.0f;
        [SerializeField] float debufferSpeed = 0.0f;
        [SerializeField] float instantDebufferSpeed = 0.0f;
        /// <summary>
        /// Divides the duration scale of spinChain and spinChainDoor only; the other animators use
        /// the unmodified scale.
        /// </summary>
        [SerializeField] float chainsSpeedModifier = 0.0f;

        [Header("Debirs Configuration")]
        [SerializeField, Range(0.0f, 1.0f)] float fallRocksProbability = 0.0f;
        /// <summary>
        /// Upper bound of a float roll; the loop runs while i is below it, so a roll of 2.3 spawns
        /// three rocks.
        /// </summary>
        [SerializeField] float maxNumberOfRocks = 0.0f;
        [SerializeField] float maxTimeToFall = 0.0f;
        [SerializeField] float minFallTime = 0.0f;
        [SerializeField] float maxFallTime = 0.0f;
        [SerializeField] float maxHorizontalDiference = 0.0f;

        /// <summary>
        /// How many times the flash clip is queued once the buffer is full.
        /// </summary>
        [SerializeField] int finalFlashes = 0;
        #endregion

        #region Local Declaration
        /// <summary>
        /// True while a raise or lower is in progress; spins are ignored then.
        /// </summary>
        bool isAnimating = false;
        /// <summary>
        /// Current door level, 0 (closed) to clipCount; its value as a string picks the button
        /// clip.
        /// </summary>
        int spinBuffer = 0;
        int clipCount = 0;
        float step = 0.0f;
        float doorSpeed = 0.0f;
        Vector2 doorInitialPosition = Vector2.zero;
        List<string> flashAnimationList = null;

        const int SpinBufferMinimum = 1;

        /// <summary>
        /// Recreated for each door move; its inactive event fires the move's completion callback.
        /// </summary>
        StateTracker<int> animationsStateTracker = null;
        /// <summary>
        /// Held so a new spin can stop a pending periodic lowering.
        /// </summary>
        Coroutine debufferCoroutine = null;
        #endregion

        #region MonoBehaviour
        void Start()
        {
            flashAnimationList = new List<string>();

            // Every entry is the same clip id "6", repeated finalFlashes times.
            for (int i = 0; i < finalFlashes; i++)
            {
                flashAnimationList.Add("6");
            }

            jumpableTrigger.OnJumpFromTop += JumpFromTopHandler;
            player.OnButtonSpin += BufferDoorHandler;
            spinButton.SetEffectsData(spinButtonEffectData, spinButtonCollider.SetSizeAndOffset);
            // Caps spinBuffer; reaching it counts as full and switches lowering to the instant
            // path.
            clipCount = spinButton.SpriteAnimationCollection.CountClips();
            doorInitialPosition = doorTransform.Position;
            spinBuffer = 0;
            isAnimating = false;
            debufferCoroutine = null;
            door.Initialize(doorCollider);
        }
        #endregion

        #region Local Methods
        /// <summary>
        /// Returns true after resetting physics and releasing held force, so the player starts
        /// spinning from rest.
        /// </summary>
        bool JumpFromTopHandler(IHittable character, bool isHittingOthers, bool isSpinning)
        {
            player.StopAllMovement();
            player.PlayerMovement.PixelPhysics2D.ResetPhysics();
            player.PlayerMovement.PixelPhysics2D.IsHoldingForce = false;
            player.ChangeToButtonSpinning();

            return true;
        }

        void BufferDoorHandler()
        {
            if (isAnimating)
            {
                return;
            }

            // At the cap further spins are ignored.
            if (spinBuffer >= clipCount)
            {
                return;
            }

            if (debufferCoroutine != null)
            {
                StopCoroutine(debufferCoroutine);
                debufferCoroutine = null;
            }

            isAnimating = true;
            spinBuffer++;
            spinBuffer = Mathf.Min(spinBuffer, clipCount);
            doorSpeed = 1.0f / bufferSpeed;
            door.SetDoorVelocity(Vector2.up);
            // Rises half a tile per step below the cap and a quarter tile on the step that reaches
            // it. With clipCount 3 and tile size T the total rise is T/2 + T/2 + T/4 = 1.25T.
            doorMoveTarget.position = new Vector2(doorMoveTarget.position.x, spinBuffer < clipCount ? doorMoveTarget.position.y + Settings<PixelPerfect>.Instance.TileSize / 2.0f : doorMoveTarget.position.y + Settings<PixelPerfect>.Instance.TileSize / 4.0f);

            // spinBuffer is already incremented, so the clip played forward is the new level, e.g.
            // 0 to 1 plays "1".
            StartCoroutine(MoveDoor(true, bufferSpeed, DebufferDoor));
        }

        /// <summary>
        /// AnimateDoor and DebrisFall run synchronously before the first yield, so their tokens are
        /// registered together with the move token before any can finish.
        /// </summary>
        IEnumerator MoveDoor(bool playForward, float durationScale, Action onComplete)
        {
            animationsStateTracker = new StateTracker<int>();

            animationsStateTracker.OnStateInactive += onComplete;

            AnimateDoor(playForward, durationScale);
            DebrisFall();

            IStateToken<int> moveDoorToken = animationsStateTracker.StartState(0);

            while (doorTransform.Position != doorMoveTarget.position)
            {
                // MoveTowards never overshoots, so the loop ends exactly on the target.
                step = Time.deltaTime * doorSpeed;
                doorTransform.Position = Vector2.MoveTowards(doorTransform.Position, doorMoveTarget.position, step);

                yield return new WaitForEndOfFrame();
            }

            animationsStateTracker.StopState(moveDoorToken);

            // The closed sound plays only when a move ends back at the position recorded in Start.
            if ((Vector2)doorTransform.Position == doorInitialPosition)
            {
                GlobalSingleton<GameMaster>.Instance.AudioManager.PlaySpinButtonDoorClosedSound(audioPoint);
            }
        }

        private void AnimateDoor(bool playFoward, float durationScale)
        {
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlaySpinButtonSpinSound(audioPoint);

            IStateToken<int> spinButtonToken = animationsStateTracker.StartState(0);
            string animationId = spinBuffer.ToString();
             
            spinButton.PlayOnce(animationId, () =>
            {
                animationsStateTracker.StopState(spinButtonToken);

                // When the buffer is full, a flash sequence is added to the tracker, so completion
                // waits for it too.
                if (spinBuffer >= spinButton.SpriteAnimationCollection.CountClips())
                {
                    IStateToken<int> flashesToken = animationsStateTracker.StartState(0);
                    spinButton.PlaySequenceOnce(flashAnimationList, () =>
                    {
                        GlobalSingleton<GameMaster>.Instance.AudioManager.PlaySpinButtonFlashSound(audioPoint);
                    },
                    () =>
                    {
                        animationsStateTracker.StopState(flashesToken);
                    }, true);
                }
            }, playFoward, durationScale);

            IStateToken<int> spinChainToken = animationsStateTracker.StartState(0);
            spinChain.PlayOnce("Chain", () =>
            {
                animationsStateTracker.StopState(spinChainToken);
            }, playFoward, durationScale/ chainsSpeedModifier);

            IStateToken<int> spinChainDoorToken = animationsStateTracker.StartState(0);
            spinChainDoor.PlayOnce("On", () =>
            {
                animationsStateTracker.StopState(spinChainDoorToken);
            }, playFoward, durationScale/ chainsSpeedModifier);

            IStateToken<int> spinChainDoor2Token = animationsStateTracker.StartState(0);
            spinChainDoor2.PlayOnce("On", () =>
            {
                animationsStateTracker.StopState(spinChainDoor2Token);
            }, playFoward, durationScale);

            IStateToken<int> spinChainDoor3Token = animationsStateTracker.StartState(0);
            spinChainDoor3.PlayOnce("On", () =>
            {
                animationsStateTracker.StopState(spinChainDoor3Token);
            }, playFoward, durationScale);

            IStateToken<int> spinBottomToken = animationsStateTracker.StartState(0);
            spinBottom.PlayOnce("Rotation", () =>
            {
                spinBottom.PlayOnce("Initial");
                animationsStateTracker.StopState(spinBottomToken);
            }, playFoward, durationScale);
        }

        /// <summary>
        /// Clears isAnimating so spins are accepted again, then picks the lowering path; at
        /// spinBuffer 0 nothing more happens.
        /// </summary>
        void DebufferDoor()
        {
            isAnimating = false;

            if (spinBuffer >= SpinBufferMinimum)
            {
                if (spinBuffer == clipCount)
                {
                    DebufferDoorInstantly();
                }
                else
                {
                    debufferCoroutine = StartCoroutine(DebufferDoorPeriodically());
                }
            }
        }

        IEnumerator DebufferDoorPeriodically()
        {
            yield return new WaitForSeconds(debufferTime);

            isAnimating = true;
            doorSpeed = 1.0f / debufferSpeed;
            door.SetDoorVelocity(Vector2.down);
            // Since a full buffer takes the instant path, this always steps down half a tile here.
            doorMoveTarget.position = new Vector2(doorMoveTarget.position.x, spinBuffer < spinButton.SpriteAnimationCollection.CountClips() ? doorMoveTarget.position.y - Settings<PixelPerfect>.Instance.TileSize / 2.0f : doorMoveTarget.position.y - Settings<PixelPerfect>.Instance.TileSize / 4.0f);

            // spinBuffer is lowered only after StartCoroutine, whose synchronous part already
            // chose the clip, so the current level's clip plays backward.
            StartCoroutine(MoveDoor(false, debufferSpeed, DebufferDoor));
            spinBuffer--;
            spinBuffer = Mathf.Max(spinBuffer, 0);
        }

        /// <summary>
        /// From a full buffer with clipCount 3 and tile size T: the buffer goes 3 to 2 and the door
        /// drops 3T/4, then on completion 2 to 1 and it drops T/2, then 1 to 0 and it stops,
        /// totalling 1.25T, matching the rise.
        /// </summary>
        void DebufferDoorInstantly()
        {
            isAnimating = true;
            doorSpeed = 1.0f / instantDebufferSpeed;
            door.SetDoorVelocity(Vector2.down);
            spinBuffer--;
            spinBuffer = Mathf.Max(spinBuffer, 0);
            doorMoveTarget.position = doorMoveTarget.position.WithIncY(-Settings<PixelPerfect>.Instance.TileSize * 3.0f / 4.0f);

            MoveDoorInstantly();
        }

        /// <summary>
        /// Chains itself through the completion callback, lowering one more half tile while the
        /// buffer stays above 0, and clears isAnimating only at the end.
        /// </summary>
        void MoveDoorInstantly()
        {
            StartCoroutine(MoveDoor(false, instantDebufferSpeed, () =>
            {
                spinBuffer--;
                spinBuffer = Mathf.Max(spinBuffer, 0);

                if (spinBuffer > 0)
                {
                    doorMoveTarget.position = doorMoveTarget.position.WithIncY(-Settings<PixelPerfect>.Instance.TileSize / 2.0f);
                    MoveDoorInstantly();
                }
                else
                {
                    isAnimating = false;
                }
            }));
        }


        void DebrisFall()
        {
            Vector3 debrisOriginPosition = debrisOrigin.position;

            // Picks one of the two ceiling-hit effects by a random roll on every door move.
            if (SGRandom.Range(0, 2) == 0)
            {
                Instantiate(hitCeiling1EffectPrefab, debrisOriginPosition, Quaternion.identity);
            }
            else
            {
                Instantiate(hitCeiling2EffectPrefab, debrisOriginPosition, Quaternion.identity);
            }

            float probability = SGRandom.Range(0.0f, 1.0f);

            // Rocks fall only when the roll is at or below fallRocksProbability, so 0 gives no
            // rocks and 1 always gives some.
            if (probability > fallRocksProbability)
            {
                return;
            }

            float rocksAmount = SGRandom.Range(1.0f, maxNumberOfRocks);

            for (int i = 0; i < rocksAmount; i++)
            {
                float timeToFall = SGRandom.Range(0.0f, maxTimeToFall);

                float rockTimeToDestroy = SGRandom.Range(minFallTime, maxFallTime);

                // Each rock gets its own random horizontal offset within ±maxHorizontalDiference,
                // its own delay and its own lifetime.
                Vector3 rockPosition = debrisOriginPosition.WithX(debrisOriginPosition.x + SGRandom.Range(-maxHorizontalDiference, maxHorizontalDiference));

                Invoke(() => {
                    InstantiateRock(rockPosition, rockTimeToDestroy);
                }, timeToFall);
            }
        }

        void InstantiateRock(Vector3 position, float timeToDestroy)
        {
            SpriteAnimator rock = Instantiate(hitCeilingRockEffectPrefab, position, Quaternion.identity);
            rock.Play("Rocks");
            // The rock object is destroyed after the rolled fall time, whether or not its clip has
            // ended.
            Destroy(rock.gameObject, timeToDestroy);
        }
        #endregion
    }
}
