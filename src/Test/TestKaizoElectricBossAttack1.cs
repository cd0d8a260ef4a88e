/*
 * Runs the boss's first attack: move to the nearer of two fixed arena points, then play the
 * Attack1 strike. AttackPrerequisites gates the attack on the boss's x position. AttackRequirement
 * picks a high jump when the boss already faces the target and a back jump otherwise. Each
 * movement is a chain of TweenFactory tweens whose completion handlers start the next stage, and
 * the active tween is stored in currentTween. Every path ends in DoAttack, which returns the boss
 * to idle and calls OnAttackFinished when the strike completes.
 */
using UnityEngine;

using DigitalRuby.Tween;

using ObveRio.Creator;
using Gamelogic.Extensions;

namespace ObveRio.LinkedMask.Test
{
    public class TestKaizoElectricBossAttack1 : TestBossAttack
    {
        [Header("Setup")]
        [SerializeField] private Vector3 leftPoint;
        [SerializeField] private Vector3 leftLandingPoint;
        [SerializeField] private Vector3 rightPoint;
        [SerializeField] private Vector3 rightLandingPoint;
        /// <summary>
        /// Sampled with the tween's progress from 0 to 1 and multiplied by the jump height to give
        /// the height above the starting y.
        /// </summary>
        [SerializeField] private AnimationCurve jumpAnimationCurve;
        [Header("High Jump")]
        [SerializeField, NonNegative] private float highJumpTime;
        [SerializeField, NonNegative] private float highJumpDriftTime;
        [SerializeField, NonNegative] private float highJumpHeight;
        [Header("Back Jump")]
        [SerializeField, NonNegative] private float backJumpTime;
        [SerializeField, NonNegative] private float backJumpDriftTime;
        [SerializeField, NonNegative] private float backJumpHeight;
        [Header("On Editor")]
        [SerializeField] private bool showGizmos;

        private float currentHorizontalSpeed;
        /// <summary>
        /// Duration of the drift after a high jump, computed in the landing handler just before the
        /// drift tween is built.
        /// </summary>
        private float totalDriftTime;

        public override bool AttackPrerequisites()
        {
            // Uses exact float comparison, so standing precisely on an attack point always
            // qualifies. Otherwise the boss must be within the landing points, inclusive. For
            // example, with landing x at -5 and 5, a boss at 6 gives false unless 6 equals an
            // attack point's x.
            if(boss.Position.x == leftPoint.x || boss.Position.x == rightPoint.x) return true;

            if(boss.Position.x > rightLandingPoint.x || boss.Position.x < leftLandingPoint.x) return false;

            return true;
        }

        public override void AttackRequirement()
        {
            // Distances are measured at the default height, so a boss caught mid-air picks the
            // same side as on the ground. The jump arc also starts from that height.
            Vector3 bossPosition = boss.Position.WithY(boss.DefaultPosition.y);

            // The strict < means a tie picks the right side. The landing objective repeats the
            // same test, so it always matches the chosen point.
            Vector3 objective = Vector3.Distance(bossPosition, leftPoint) < Vector3.Distance(bossPosition, rightPoint) ? 
                leftPoint : rightPoint;

            Vector3 landingObjective = Vector3.Distance(bossPosition, leftPoint) < Vector3.Distance(bossPosition, rightPoint) ?
                leftLandingPoint : rightLandingPoint;

            if (bossPosition.x != objective.x)
            {
                // This branch runs when the boss already faces the target and performs the high
                // jump. The else branch runs when it faces away and performs the back jump, which
                // travels toward the same landing point without turning first.
                if ((bossPosition.x < objective.x && boss.Forward == Vector2.right) ||
                    (bossPosition.x > objective.x && boss.Forward == Vector2.left))
                {
                    boss.BossAnimator.PlayPreJump(() =>
                    {
                        currentHorizontalSpeed = Vector3.Distance(bossPosition, objective) / highJumpDriftTime;
                        currentHorizontalSpeed = bossPosition.x < objective.x ? currentHorizontalSpeed : -currentHorizontalSpeed;

                        boss.BossAnimator.PlayJump();

                        GameMaster.Instance.AudioManager.PlayElectricKaizoBossJump(boss.AudioPoint);

                        bool isFalling = false;

                        // The x position moves linearly from the current x to the landing x over
                        // highJumpTime, while the curve supplies the height.
                        currentTween = TweenFactory.Tween(null, boss.Position.x, landingObjective.x, highJumpTime, TweenScaleFunctions.Linear,
                                                                        (progress) =>
                                                                        {
                                                                            // Calcular alturas
                                                                            float newYPos = jumpAnimationCurve.Evaluate(progress.CurrentProgress) * highJumpHeight + bossPosition.y;

                                                                            // The first frame where the new height is below the
                                                                            // current one marks the apex. isFalling ensures the
                                                                            // fall animation and sound trigger only once per
                                                                            // jump.
                                                                            if (!isFalling && newYPos < boss.Position.y)
                                                                            {
                                                                                isFalling = true;

                                                                                boss.BossAnimator.PlayFall();

                                                                                GameMaster.Instance.AudioManager.PlayElectricKaizoBossFallingAttack(boss.AudioPoint);
                                                                            }

                                                                            boss.PixelPerfectTransform.Position = new Vector3(progress.CurrentValue, newYPos, 0);
                                                                        },
                                                                        (completion) =>
                                                                        {
                                                                            // On landing the boss crouches with no callback,
                                                                            // turns around, and then drifts onto the attack
                                                                            // point.
                                                                            boss.BossAnimator.PlayPreJump();

                                                                            boss.Flip();

                                                                            // The drift lasts the configured drift time plus the
                                                                            // PreJump clip, so the slide spans the landing
                                                                            // crouch. For example, a 0.5 s drift and a 0.3 s
                                                                            // clip give 0.8 s.
                                                                            totalDriftTime = highJumpDriftTime + boss.BossAnimator.GetAnimationTotalTime(TestKaizoBossAnimations.PreJump);

                                                                            currentTween = TweenFactory.Tween(null, boss.Position.x, objective.x, totalDriftTime,
                                                                                                    TweenScaleFunctions.Linear,
                                                                                                    (progress) =>
                                                                                                    {
                                                                                                        boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
                                                                                                    },
                                                                                                    onCompletion =>
                                                                                                    {
                                                                                                        DoAttack();
                                                                                                    });
                                                                        });
                    });
                }
                else
                {
                    boss.BossAnimator.PlayPreJump(() =>
                    {
                        currentHorizontalSpeed = Vector3.Distance(bossPosition, objective) / backJumpDriftTime;
                        currentHorizontalSpeed = bossPosition.x < objective.x ? currentHorizontalSpeed : -currentHorizontalSpeed;

                        boss.BossAnimator.PlayBackJump();

                        // Follows the same arc as the high jump but with backJumpHeight and
                        // backJumpTime. There is no fall detection, so BackJump stays on for the
                        // whole arc.
                        currentTween = TweenFactory.Tween(null, boss.Position.x, landingObjective.x, backJumpTime, TweenScaleFunctions.Linear,
                                                                        (progress) =>
                                                                        {
                                                                            // Calcular alturas
                                                                            float newYPos = jumpAnimationCurve.Evaluate(progress.CurrentProgress) * backJumpHeight + bossPosition.y;

                                                                            // Establecer las posiciones
                                                                            boss.PixelPerfectTransform.Position = new Vector3(progress.CurrentValue, newYPos, 0);
                                                                        },
                                                                        (completion) =>
                                                                        {
                                                                            // Unlike the high jump, the boss is not flipped here
                                                                            // before drifting and attacking.
                                                                            boss.BossAnimator.PlayBackDrift();
                                                                            currentTween = TweenFactory.Tween(null, boss.Position.x, objective.x, backJumpDriftTime,
                                                                                                    TweenScaleFunctions.Linear,
                                                                                                    (progress) =>
                                                                                                    {
                                                                                                        boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
                                                                                                    },
                                                                                                    onCompletion =>
                                                                                                    {
                                                                                                        DoAttack();
                                                                                                    });
                                                                        });
                    });
                }
            }
            else
            {
                // The boss is already on the attack point. It flips first when this facing test
                // matches, and both branches strike immediately.
                if ((objective == leftPoint && boss.Forward == Vector2.left) ||
                    (objective == rightPoint && boss.Forward == Vector2.right))
                {
                    boss.Flip();
                    DoAttack();
                }
                else
                    DoAttack();
            }
        }

        public override void DoAttack()
        {
            // The strike runs once, and the double-strike sound starts with it. On completion the
            // boss goes to Idle before OnAttackFinished, so the next attack starts from Idle.
            boss.BossAnimator.PlayAttack1(() =>
            {
                boss.BossAnimator.PlayIdle();
                OnAttackFinished();
            });

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossAttack1Double(boss.AudioPoint);
        }
    }
}
