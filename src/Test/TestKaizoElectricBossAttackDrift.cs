/*
 * Runs a boss attack that reappears from the side opposite the player and drifts across the arena
 * repeatedly. It can only be picked while the boss is blinked out. AttackRequirement chooses the
 * spawn, blink-out, landing and final points from the player's side and stores them in fields.
 * DoAttack and SlowDown then read those fields, so AttackRequirement must run first. DoAttack runs
 * three drift passes from spawnPoint to blinkPoint, resetting to spawnPoint after each one, and
 * hands off to SlowDown. SlowDown drifts to landingPoint, flips, backs up to finalPoint, clears
 * IsBlinkedOut and calls OnAttackFinished.
 */
using DigitalRuby.Tween;
using Gamelogic.Extensions;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestKaizoElectricBossAttackDrift : TestBossAttack
    {
        /// <summary>
        /// Of the nine points, only x is used for movement. Spawn positions take their y from the
        /// boss's DefaultPosition.
        /// </summary>
        [SerializeField] private Vector3 leftPoint;
        [SerializeField] private Vector3 leftSpawnPoint;
        [SerializeField] private Vector3 leftBlinkOutPoint;
        [SerializeField] private Vector3 leftLandingPoint;
        [SerializeField] private Vector3 centerPoint;
        [SerializeField] private Vector3 rightPoint;
        [SerializeField] private Vector3 rightSpawnPoint;
        [SerializeField] private Vector3 rightLandingPoint;
        [SerializeField] private Vector3 rightBlinkOutPoint;
        [SerializeField] private float firstDriftTime;
        [SerializeField] private float secondDriftTime;
        [SerializeField] private float thirdDriftTime;
        [SerializeField] private float lastDriftTime;
        [SerializeField] private float stopTime;
        [SerializeField] private bool showGizmos;

        /// <summary>
        /// These four are set by AttackRequirement and read by the rest of the attack, so they
        /// describe one side for the whole attack.
        /// </summary>
        private Vector3 spawnPoint;
        private Vector3 blinkPoint;
        private Vector3 landingPoint;
        private Vector3 finalPoint;

        public override bool AttackPrerequisites()
        {
            return boss.IsBlinkedOut;
        }

        public override void AttackRequirement()
        {
            // A player standing exactly at centerPoint.x counts as left, so the boss then spawns
            // on the left.
            if (player.transform.position.x > centerPoint.x)
            {
                spawnPoint = rightSpawnPoint;
                // The boss spawns on the right and drifts left, so it blinks out at the left point
                // and lands on the left side.
                blinkPoint = leftBlinkOutPoint;
                landingPoint = leftLandingPoint;
                finalPoint = leftPoint;
                boss.FlipLeft();
            }
            else
            {
                spawnPoint = leftSpawnPoint;
                blinkPoint = rightBlinkOutPoint;
                landingPoint = rightLandingPoint;
                finalPoint = rightPoint;
                boss.FlipRight();
            }

            // The boss becomes visible at the spawn point, at ground height, before any drift
            // starts.
            boss.PixelPerfectTransform.Position = spawnPoint.WithY(boss.DefaultPosition.y);
            boss.BossAnimator.ShowSprite();
            DoAttack();
        }

        public override void DoAttack()
        {
            boss.BossAnimator.PlayBlinkDrift(() =>
            {
                boss.BossAnimator.PlayDrift();
                // Each pass starts from wherever the boss is, which is spawnPoint after each
                // reset. The three passes differ only in duration: firstDriftTime, secondDriftTime
                // and thirdDriftTime.
                currentTween = TweenFactory.Tween(null, boss.Position.x, blinkPoint.x, firstDriftTime, TweenScaleFunctions.Linear, (progress) =>
                {
                    boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
                }, (completion) =>
                {
                    boss.BossAnimator.PlayBlinkDriftReversed(() =>
                    {
                        // After the blink-out animation, the boss is put back at the spawn side,
                        // so the next pass crosses the arena again.
                        boss.PixelPerfectTransform.Position = spawnPoint.WithY(boss.DefaultPosition.y);
                        boss.BossAnimator.PlayBlinkedOut();
                        boss.BossAnimator.PlayBlinkDrift(() =>
                        {
                            boss.BossAnimator.PlayDrift();
                            currentTween = TweenFactory.Tween(null, boss.Position.x, blinkPoint.x, secondDriftTime, TweenScaleFunctions.Linear, (progress) =>
                            {
                                boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
                            }, (completion2) =>
                            {
                                boss.BossAnimator.PlayBlinkDriftReversed(() =>
                                {
                                    boss.PixelPerfectTransform.Position = spawnPoint.WithY(boss.DefaultPosition.y);
                                    boss.BossAnimator.PlayBlinkedOut();
                                    boss.BossAnimator.PlayBlinkDrift(() =>
                                    {
                                        boss.BossAnimator.PlayDrift();
                                        currentTween = TweenFactory.Tween(null, boss.Position.x, blinkPoint.x, thirdDriftTime, TweenScaleFunctions.Linear, (progress) =>
                                        {
                                            boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
                                        }, (completion3) =>
                                        {
                                            boss.BossAnimator.PlayBlinkDriftReversed(() =>
                                            {
                                                boss.PixelPerfectTransform.Position = spawnPoint.WithY(boss.DefaultPosition.y);
                                                // After three passes, control moves to the slower
                                                // final approach.
                                                SlowDown();
                                            });
                                        });
                                    });
                                });
                            });
                        });
                    });
                });
            });
        }

        private void SlowDown()
        {
            boss.BossAnimator.PlayBlinkedOut();
            boss.BossAnimator.PlayBlinkDrift(() =>
            {
                boss.BossAnimator.PlayDrift();
                // This tween starts from spawnPoint.x instead of the current position. The two
                // match, because the boss was just reset there.
                currentTween = TweenFactory.Tween(null, spawnPoint.x, landingPoint.x, lastDriftTime, TweenScaleFunctions.Linear, (progress) =>
                {
                    boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
                }, (completion) =>
                {
                    // The flip before PlayBackDrift makes the boss face back across the arena
                    // while it slides on to finalPoint.
                    boss.Flip();
                    boss.BossAnimator.PlayBackDrift();
                    currentTween = TweenFactory.Tween(null, boss.Position.x, finalPoint.x, stopTime, TweenScaleFunctions.Linear, (progress) =>
                    {
                        boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
                    }, (completion2) =>
                    {
                        // Idle waits for the reversed pre-jump animation, but OnAttackFinished is
                        // called right away in the same callback.
                        boss.BossAnimator.PlayPreJumpReversed(() =>
                        {
                            boss.BossAnimator.PlayIdle();
                        });
                        // Clearing the flag makes this attack unavailable through
                        // AttackPrerequisites until something sets it again.
                        boss.IsBlinkedOut = false;
                        OnAttackFinished();
                    });
                });
            });
        }
    }
}
