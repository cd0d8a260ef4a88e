/*
 * Runs the boss's second attack from the blinked-out state: reappear on the player's side of the
 * arena, dash across, crouch, jump and blink out again. AttackRequirement picks one of two
 * mirrored sets of points. DoAttack then chains three tweens, and each completion handler starts
 * the next stage.
 */
using UnityEngine;

using DigitalRuby.Tween;

using ObveRio.Creator;
using Gamelogic.Extensions;

namespace ObveRio.LinkedMask.Test
{
    public class TestKaizoElectricBossAttack2 : TestBossAttack
    {
        [SerializeField] private Vector3 leftPoint;
        [SerializeField] private Vector3 leftSlowDownPoint;
        [SerializeField] private Vector3 leftJumpPoint;
        [SerializeField] private Vector3 leftBlinkPoint;
        [SerializeField] private Vector3 centerPoint;
        [SerializeField] private Vector3 rightPoint;
        [SerializeField] private Vector3 rightSlowDownPoint;
        [SerializeField] private Vector3 rightJumpPoint;
        [SerializeField] private Vector3 rightBlinkPoint;
        [SerializeField] private float driftTime;
        [SerializeField] private float slowDownTime;
        [SerializeField] private float jumpTime;
        [SerializeField] private bool showGizmos;

        /// <summary>
        /// Set in AttackRequirement for the chosen side and read by DoAttack's tweens.
        /// </summary>
        private Vector3 jumpPoint;
        private Vector3 spawnPoint;
        private Vector3 blinkPoint;
        private Vector3 slowDownPoint;

        public override bool AttackPrerequisites()
        {
            // The attack runs only while the boss is blinked out. DoAttack sets the flag back to
            // true, so this attack can follow itself.
            return boss.IsBlinkedOut;
        }

        public override void AttackRequirement()
        {
            // A player right of the centre x makes the boss spawn on the right, face left and head
            // for the left-side points. For example, player x 3 with centre x 0 gives the right
            // spawn; an equal x falls to the left spawn.
            if(player.transform.position.x > centerPoint.x)
            {
                spawnPoint = rightPoint;
                jumpPoint = leftJumpPoint;
                blinkPoint = leftBlinkPoint;
                slowDownPoint = leftSlowDownPoint;

                boss.FlipLeft();
            }
            else
            {
                spawnPoint = leftPoint;
                jumpPoint = rightJumpPoint;
                blinkPoint = rightBlinkPoint;
                slowDownPoint = rightSlowDownPoint;

                boss.FlipRight();
            }

            boss.PixelPerfectTransform.Position = spawnPoint.WithY(boss.DefaultPosition.y);

            boss.BossAnimator.ShowSprite();
            boss.BossAnimator.PlayBlinkAttack2(DoAttack);
        }

        public override void DoAttack()
        {
            boss.BossAnimator.PlayAttack2();

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossAttack2(boss.AudioPoint);

            currentTween = TweenFactory.Tween(null, boss.Position.x, slowDownPoint.x, driftTime, TweenScaleFunctions.Linear,
                progress =>
                {
                    boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
                },
                completion =>
                {
                    boss.BossAnimator.PlayPreJump();

                    currentTween = TweenFactory.Tween(null, boss.Position.x, jumpPoint.x, slowDownTime, TweenScaleFunctions.Linear,
                        progress =>
                        {
                            boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
                        },
                        completion2 =>
                        {
                            boss.BossAnimator.PlayJump();

                            GameMaster.Instance.AudioManager.PlayElectricKaizoBossJump(boss.AudioPoint);

                            currentTween = TweenFactory.Tween(null, boss.Position.x, blinkPoint.x, jumpTime, TweenScaleFunctions.Linear,
                                progress =>
                                {
                                    // Height ramps linearly from the default height to the blink
                                    // point's y as x travels, rather than following an arc.
                                    float newYPos = Mathf.Lerp(boss.DefaultPosition.y, blinkPoint.y, progress.CurrentProgress);

                                    boss.PixelPerfectTransform.Position = new Vector3(progress.CurrentValue, newYPos, 0);
                                },
                                completion3 =>
                                {
                                    boss.BossAnimator.PlayBlinkJumpReversed(() =>
                                    {
                                        OnAttackFinished();

                                        boss.BossAnimator.HideSprite();
                                    });

                                    // The flag is set when the jump ends, before the reversed
                                    // blink clip finishes. When that clip ends, OnAttackFinished
                                    // runs before HideSprite.
                                    boss.IsBlinkedOut = true;
                                });
                        });
                });
        }
    }
}
