/*
 * Runs a boss attack in stages. The boss picks whichever of two fixed side points is nearer, runs
 * there and skids to a stop if it is farther than maxDistance, then jumps, falls back and fires
 * three strikes spaced along the line toward the other point. Control passes through animator
 * callbacks and tween completions: AttackRequirement leads to DoAttack, sometimes through
 * MoveToPosition first, and the fall tween and ShootPlayer then run side by side until FallDown
 * calls OnAttackFinished. The private fields set in AttackRequirement carry state across these
 * steps: the chosen points, the attack direction and the strike list. Every spawned effect is
 * added to attackEffects and every coroutine to attackCoroutines.
 */
using System.Collections;
using System.Collections.Generic;
using DigitalRuby.Tween;
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestMasked3Attack3OnPosition : TestBossAttack
    {
        #region Serialized Fields

        //  Positions ---------------------------------------------

        [Header("Positions")]
        [SerializeField]
        private Vector3 leftPosition;
        [SerializeField]
        private Vector3 rightPosition;
        /// <summary>
        /// Largest distance from the nearer side point at which the boss attacks in place; beyond
        /// it the boss runs there first.
        /// </summary>
        [SerializeField]
        private float maxDistance;

        //  Jump ---------------------------------------------

        [Header("Jump")]
        [SerializeField]
        private AnimationCurve jumpAnimationCurve;
        [SerializeField]
        private AnimationCurve fallAnimationCurve;
        /// <summary>
        /// Shared scale for both curves: the jump adds jumpAnimationCurve times this to the start
        /// height, and the fall adds fallAnimationCurve times this to the default height.
        /// </summary>
        [SerializeField]
        private float jumpHeight;
        [SerializeField]
        private float jumpTime;
        /// <summary>
        /// Length of the fall tween; ShootPlayer also subtracts its own waits from this to time the
        /// pullback animation.
        /// </summary>
        [SerializeField]
        private float fallTime;

        //  Attack ---------------------------------------------

        [Header("Attack")]
        [SerializeField]
        private int attackDamage;
        /// <summary>
        /// Delay between the start of the fall and the first strike.
        /// </summary>
        [SerializeField]
        private float waitAttackTime;
        [SerializeField]
        private float attackTime;
        /// <summary>
        /// Seconds between alerts and also between strikes, so each alert leads its strike by the
        /// same amount.
        /// </summary>
        [SerializeField]
        private float timeBetweenShots;
        /// <summary>
        /// Horizontal offset of the first and third strikes from the player, scaled by
        /// attackDirection.x.
        /// </summary>
        [SerializeField]
        private float distanceBetweenShots;
        [SerializeField]
        private TestMasked3AttacksAnimator attackAnimatorPrefab;
        [SerializeField]
        private TestKaizoElectricBossAttackEffects alertEffectPrefab;
        [SerializeField]
        private float targetHeight;
        [SerializeField]
        private float attackHeight;
        /// <summary>
        /// How long before the fall tween ends the pullback animation is meant to begin.
        /// </summary>
        [SerializeField]
        private float finalAnimationTime;

        //  Movement ---------------------------------------------

        [Header("Movement")]
        [SerializeField]
        private float minimumDistance;
        [SerializeField]
        private float bossInitialMovementSpeed;
        [SerializeField]
        private float bossMovementSpeed;
        /// <summary>
        /// Speed change applied once per frame while running, not scaled by frame time.
        /// </summary>
        [SerializeField]
        private float movementSpeedDelta;
        /// <summary>
        /// Distance the boss skids past the run target, along its facing direction.
        /// </summary>
        [SerializeField]
        private float breakDistance;
        [SerializeField]
        private float breakTime;

        //  Effects ---------------------------------------------

        [Header("Effects")]
        [SerializeField]
        private Vector3 jumpAnimationLocalPosition;
        [SerializeField]
        private Vector3 fallAnimationLocalPositionLeft;
        [SerializeField]
        private Vector3 fallAnimationLocalPositionRight;
        [SerializeField]
        private Vector3 runDustAnimationLocalPosition;
        [SerializeField]
        private float runDustEffectInitialTime;
        [SerializeField]
        private float timeBetweenDustAnimations;

        //  Break Animation ---------------------------------------------

        [Header("Break Animation")]
        [SerializeField]
        private Vector3 breakAnimationLocalPosition;
        [SerializeField]
        private Vector3 dust5LocalPosition;
        /// <summary>
        /// Maximum jitter, in whole pixels, applied on each axis to every skid dust5 effect.
        /// </summary>
        [SerializeField]
        private int dust5PixelRange;
        /// <summary>
        /// Seconds between skid dust5 spawns, and also the delay before the first one.
        /// </summary>
        [SerializeField]
        private float dust5Time;

        #endregion

        #region Private Fields

        /// <summary>
        /// Nearer of the two side points: the run target and the launch spot.
        /// </summary>
        private Vector3 jumpPosition;
        /// <summary>
        /// The other side point, which the boss faces while attacking.
        /// </summary>
        private Vector3 oppositePosition;
        /// <summary>
        /// Three strike points, recreated empty in AttackRequirement and filled in DoAttack; index
        /// 0 is struck first.
        /// </summary>
        private List<Vector3> attackPositions;
        private float currentMovementSpeed;
        /// <summary>
        /// Time at which the next run dust is due.
        /// </summary>
        private float animationTimer;
        /// <summary>
        /// Unit vector from jumpPosition to oppositePosition; strikes use its x for their offsets
        /// and for flipping.
        /// </summary>
        private Vector3 attackDirection;
        /// <summary>
        /// True while the skid tween runs; BreakingAnimations keeps spawning dust until the tween's
        /// completion sets it false.
        /// </summary>
        private bool isBreaking;

        #endregion

        #region Attack Requirement

        public override bool AttackPrerequisites()
        {
            return !boss.IsBlinkedOut;
        }

        public override void AttackRequirement()
        {
            // A fresh list each time, so DoAttack's three Add calls land at indices 0 to 2.
            attackPositions = new List<Vector3>();

            // Overwrites the serialized points with the boss's default height, so the run ends at
            // floor height.
            leftPosition = leftPosition.WithY(boss.DefaultPosition.y);
            rightPosition = rightPosition.WithY(boss.DefaultPosition.y);

            var bossPosition = boss.transform.position;

            isBreaking = false;

            // Strict comparison: an exact tie picks the left point.
            if (Vector3.Distance(bossPosition, rightPosition) < Vector3.Distance(bossPosition, leftPosition))
            {
                jumpPosition = rightPosition;
                oppositePosition = leftPosition;
            }
            else
            {
                jumpPosition = leftPosition;
                oppositePosition = rightPosition;
            }

            // For example, left at (-5,0,0) and right at (5,0,0) with the boss nearer the right
            // gives (-1,0,0).
            attackDirection = (oppositePosition - jumpPosition).normalized;

            // Close enough to attack in place; otherwise the boss runs first, and MoveToPosition
            // starts DoAttack after the skid.
            if (Vector3.Distance(bossPosition, jumpPosition) <= maxDistance)
            {
                boss.LookAtPosition(oppositePosition);
                DoAttack();
            }
            else
            {
                boss.LookAtPosition(jumpPosition);
                attackCoroutines.Add(StartCoroutine(MoveToPosition()));
            }
        }

        private IEnumerator MoveToPosition()
        {
            boss.LookAtPosition(jumpPosition);
            boss.BossAnimator.PlayRun();

            // Speed starts low and ramps toward bossMovementSpeed by movementSpeedDelta each
            // frame; going from 2 to 8 with a delta of 0.5 takes 12 frames.
            currentMovementSpeed = bossInitialMovementSpeed;
            // The first run dust waits runDustEffectInitialTime; later ones wait
            // timeBetweenDustAnimations.
            animationTimer = Time.time + runDustEffectInitialTime;

            // Vector3.MoveTowards lands exactly on the target once it is within one step, which
            // lets this loop end.
            while (boss.transform.position != jumpPosition)
            {
                boss.transform.position = Vector3.MoveTowards(boss.transform.position, jumpPosition,
                    currentMovementSpeed * Time.deltaTime);

                if (animationTimer <= Time.time)
                {
                    InstantiateRunDustEffect();
                    animationTimer = Time.time + timeBetweenDustAnimations;
                }

                if (currentMovementSpeed != bossMovementSpeed)
                {
                    currentMovementSpeed =
                        Mathf.MoveTowards(currentMovementSpeed, bossMovementSpeed, movementSpeedDelta);
                }

                yield return null;
            }

            // The skid slides breakDistance further along the facing direction, changing only x.
            var initialPosition = boss.transform.position;
            var finalPosition = initialPosition + (boss.Forward * breakDistance).To3DXY();

            boss.BossAnimator.PlayBreak(null);
            isBreaking = true;
            attackCoroutines.Add(StartCoroutine(BreakingAnimations()));

            // The tween moves x only; its completion clears isBreaking, which ends
            // BreakingAnimations, then turns the boss and starts DoAttack.
            currentTween = TweenFactory.Tween(null, initialPosition.x,
                finalPosition.x, breakTime,
                TweenScaleFunctions.Linear, progress =>
                {
                    boss.PixelPerfectTransform.Position =
                        boss.Position.WithX(progress.CurrentValue);
                }, completion2 =>
                {
                    isBreaking = false;
                    boss.LookAtPosition(oppositePosition);
                    DoAttack();
                });
        }

        #endregion

        #region Do Attack

        //  1º - Jump
        //  2º - Return to initial height
        //  3º - Shoot the player 3 times
        public override void DoAttack()
        {
            // The jump rises from the current height, but FallDown lands relative to
            // DefaultPosition.
            var initialHeight = boss.transform.position.y;

            // Strike points are fixed from the player's position at this moment. With
            // attackDirection.x = -1, distanceBetweenShots 2 and the player at x=4, they are x=2,
            // 4 and 6, in that order.
            attackPositions.Add(player.transform.position.WithIncX(distanceBetweenShots * attackDirection.x));
            attackPositions.Add(player.transform.position);
            attackPositions.Add(player.transform.position.WithIncX(-distanceBetweenShots * attackDirection.x));

            // Alerts start immediately, before the jump, with the same spacing as the strikes.
            attackCoroutines.Add(StartCoroutine(SpawnAlerts()));

            boss.BossAnimator.PlayPreJump(() =>
            {
                boss.BossAnimator.PlayJump();
                InstantiateJumpEffect();

                currentTween = TweenFactory.Tween(null, 0f, 1f, jumpTime, TweenScaleFunctions.Linear,
                    progress =>
                    {
                        boss.PixelPerfectTransform.Position =
                            boss.Position.WithY(initialHeight + jumpAnimationCurve.Evaluate(progress.CurrentValue) * jumpHeight);
                    }, completion =>
                    {
                        // After the pre-attack animation, the fall tween and ShootPlayer start
                        // together; their timing is linked through fallTime.
                        boss.BossAnimator.PlayPreAttack3(() =>
                        {
                            FallDown();

                            attackCoroutines.Add(StartCoroutine(ShootPlayer()));
                            boss.BossAnimator.PlayPreAttack3Turn(() => { boss.BossAnimator.PlayAttack3Loop(); });
                        });
                    });
            });
        }

        private IEnumerator SpawnAlerts()
        {
            // Reads indices 0 to 2, which DoAttack adds before starting this coroutine.
            SpawnAlert(attackPositions[0]);
            yield return new WaitForSeconds(timeBetweenShots);

            SpawnAlert(attackPositions[1]);
            yield return new WaitForSeconds(timeBetweenShots);

            SpawnAlert(attackPositions[2]);
        }

        private void FallDown()
        {
            // Lands relative to the default height, so the fall ends fallAnimationCurve's end
            // value times jumpHeight above it.
            var defaultPosition = boss.DefaultPosition.y;

            currentTween = TweenFactory.Tween(null, 0f, 1f, fallTime,
                TweenScaleFunctions.Linear, progress =>
                {
                    boss.PixelPerfectTransform.Position =
                        boss.Position.WithY(defaultPosition +
                                            fallAnimationCurve.Evaluate(progress.CurrentValue) * jumpHeight);
                }, completion =>
                {
                    // The attack ends when the fall completes, not when ShootPlayer does.
                    InstantiateFallEffect(fallAnimationLocalPositionLeft, true);
                    InstantiateFallEffect(fallAnimationLocalPositionRight, false);

                    OnAttackFinished();
                });
        }

        private IEnumerator ShootPlayer()
        {
            yield return new WaitForSeconds(waitAttackTime);

            //  First Shot
            InstantiateAttack(attackPositions[0]);
            yield return new WaitForSeconds(timeBetweenShots);

            //  Second Shot
            InstantiateAttack(attackPositions[1]);
            yield return new WaitForSeconds(timeBetweenShots);

            //  Third Shot
            InstantiateAttack(attackPositions[2]);
            
            //  Wait for animation end
            var finalTime = fallTime - waitAttackTime - (timeBetweenShots * 2) - finalAnimationTime;
            // This wait starts the pullback finalAnimationTime before the fall tween ends. With
            // fallTime 3, waitAttackTime 0.5, timeBetweenShots 0.4 and finalAnimationTime 0.6, the
            // wait is 1.1, so the pullback begins at 0.5 + 0.8 + 1.1 = 2.4 seconds.
            yield return new WaitForSeconds(finalTime);
            
            // The pullback hands back to idle through its completion callback.
            boss.BossAnimator.PlayAttack3Pullback(boss.BossAnimator.PlayIdle);
        }

        private void InstantiateAttack(Vector3 position)
        {
            var instance = Instantiate(attackAnimatorPrefab,
                position, Quaternion.identity);

            instance.Initialize(attackDamage);

            instance.PlayDust1();

            attackEffects.Add(instance.gameObject);

            // Flipped when the attack runs toward positive x.
            if (attackDirection.x > 0) instance.Flip();
        }

        #endregion
        
        #region Attack Effects

        /// <summary>
        /// Shows an alert at a future strike point; the optional callback goes to the alert's
        /// animation, and the callers here pass none.
        /// </summary>
        private void SpawnAlert(Vector3 point, System.Action onAnimationComplete = null)
        {
            var obj = Instantiate(alertEffectPrefab, point, Quaternion.identity);

            attackEffects.Add(obj.gameObject);
            obj.PlayAttack4(onAnimationComplete);
        }

        private void InstantiateJumpEffect()
        {
            // The offset is kept as configured unless the boss faces right; then its x is mirrored
            // (0.5 becomes -0.5) and the effect is flipped to match.
            var jumpLocalEffectPosition = jumpAnimationLocalPosition.WithX(boss.Forward == Vector2.right ? -jumpAnimationLocalPosition.x : jumpAnimationLocalPosition.x);

            var instance = Instantiate(attackAnimatorPrefab,
                boss.transform.position + jumpLocalEffectPosition, Quaternion.identity);

            instance.Initialize(attackDamage);
            instance.PlayDust6();

            if (boss.Forward == Vector2.right) instance.Flip();

            attackEffects.Add(instance.gameObject);
            
            boss.BossAnimator.PlayJump();
        }

        private void InstantiateFallEffect(Vector3 position, bool isLeft)
        {
            // The offset is added without mirroring; each side has its own offset, and the left
            // one is flipped.
            var instance = Instantiate(attackAnimatorPrefab,
                boss.transform.position + position, Quaternion.identity);

            instance.Initialize(attackDamage);
            instance.PlayDust4Once();
            
            if (isLeft) instance.Flip();

            attackEffects.Add(instance.gameObject);
        }

        private IEnumerator BreakingAnimations()
        {
            // The first dust5 waits one full dust5Time.
            var breakAnimationTimer = Time.time + dust5Time;

            // Keeps the configured x when facing left and mirrors it otherwise.
            var dustLocalPosition =
                breakAnimationLocalPosition.WithX(boss.Forward == Vector2.left
                    ? breakAnimationLocalPosition.x
                    : -breakAnimationLocalPosition.x);

            // A continuous dust4 made through SGMonoBehaviour.Instantiate with the boss object and
            // a local offset; it is kept until breaking ends and then destroyed.
            var dust4 = SGMonoBehaviour.Instantiate(attackAnimatorPrefab, boss.gameObject,
                dustLocalPosition, Quaternion.identity);

            // Skid dust is given zero damage.
            dust4.Initialize(0);
            dust4.PlayDust4();
            attackEffects.Add(dust4.gameObject);

            if (boss.Forward == Vector2.right) dust4.Flip();

            while (isBreaking)
            {
                if (breakAnimationTimer <= Time.time)
                {
                    breakAnimationTimer = Time.time + dust5Time;

                    dustLocalPosition =
                        dust5LocalPosition.WithX(boss.Forward == Vector2.left
                            ? dust5LocalPosition.x
                            : -dust5LocalPosition.x);

                    // Jitter is in whole pixels: with dust5PixelRange 2, each axis moves by -2 to
                    // 2 pixel sizes, inclusive.
                    dustLocalPosition.x += SGRandom.RangeIntInclusive(-dust5PixelRange, dust5PixelRange) *
                                           Settings<PixelPerfect>.Instance.PixelSize;
                    dustLocalPosition.y += SGRandom.RangeIntInclusive(-dust5PixelRange, dust5PixelRange) *
                                           Settings<PixelPerfect>.Instance.PixelSize;

                    var position = boss.transform.position + dustLocalPosition;

                    var instance = Instantiate(attackAnimatorPrefab, position, Quaternion.identity);

                    instance.Initialize(0);
                    instance.PlayDust5();

                    attackEffects.Add(instance.gameObject);

                    if (boss.Forward == Vector2.right) instance.Flip();
                }

                yield return null;
            }

            // Removes the continuous dust once the skid tween clears isBreaking.
            Destroy(dust4.gameObject);
        }

        private void InstantiateRunDustEffect()
        {
            // Run dust uses the same mirroring as the skid dust and is given zero damage.
            var dustAnimationLocalPosition =
                runDustAnimationLocalPosition.WithX(boss.Forward == Vector2.left
                    ? runDustAnimationLocalPosition.x
                    : -runDustAnimationLocalPosition.x);

            var position = boss.transform.position + dustAnimationLocalPosition;

            var dust = Instantiate(attackAnimatorPrefab, position, Quaternion.identity);

            dust.Initialize(0);
            dust.PlayDust5();

            attackEffects.Add(dust.gameObject);

            if (boss.Forward == Vector2.right) dust.Flip();
        }

        #endregion
    }
}
