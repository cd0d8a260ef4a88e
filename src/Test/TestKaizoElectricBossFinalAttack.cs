/*
 * Drives a boss's final attack as one long callback chain. Each animation or tween completion
 * starts the next step, and delayed steps go through Invoke into attackCoroutines. The boss jumps
 * back or is already blinked out, then blinks through five spawn points while the background goes
 * dark with random thunder flashes. After that it floats up and charges an effect that follows the
 * player, then plays the moves named in attackList one at a time. The chain ends with a ray aimed
 * at the player and a background fade back to normal. Shared state (chargedAttack, thunders,
 * currentThunderAnimation, currentTween) carries values between these asynchronous steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// World-space anchor points are set in the inspector; distances marked "pixel" are converted
    /// to world units by multiplying with PixelPerfect's PixelSize.
    /// </summary>
    public class TestKaizoElectricBossFinalAttack : TestBossAttack
    {
        [SerializeField]
        private Vector3 leftPoint;
        [SerializeField]
        private Vector3 leftLandingPoint;
        [SerializeField]
        private Vector3 centerPoint;
        [SerializeField]
        private Vector3 rightPoint;
        [SerializeField]
        private Vector3 rightLandingPoint;
        [SerializeField]
        private Vector3 topPoint;
        [SerializeField]
        private Vector3 topFinalAttackEffectPoint;
        [SerializeField]
        private Vector3 slowDownPoint;
        [SerializeField]
        private TestKaizoElectricBossAnimator bossDummyPrefab;
        [SerializeField]
        private AnimationCurve jumpAnimationCurve;
        [SerializeField]
        private TestKaizoElectricBossAttackEffects attackEffectPrefab;
        [SerializeField]
        private TestKaizoBossFinalAttackRay rayAttack;
        [SerializeField]
        private float rayheight;
        [SerializeField]
        private bool showGizmos;

        [Header("Spawn Points")]
        [SerializeField]
        private Vector3 leftSpawnPointTop;
        [SerializeField]
        private Vector3 leftSpawnPointBottom;
        [SerializeField]
        private Vector3 rightSpawnPointTop;
        [SerializeField]
        private Vector3 rightSpawnPointBottom;
        /// <summary>
        /// Playback scale applied to the boss's own blink animations during the spawn sequence; the
        /// dummy copies always play at scale 1.
        /// </summary>
        [SerializeField]
        private float blinksAnimationScale;

        [Header("Blink Out Setup")]
        [SerializeField]
        private Vector2Int backJumpPixelDistance;
        [SerializeField]
        private float backJumpTime;

        [Header("Blink In Setup")]
        [SerializeField]
        private float spawnDelay;
        [SerializeField]
        private float blinkInDriftTime;
        [SerializeField]
        private float blinkInSlowDownTime;

        [Header("Float Setup")]
        [SerializeField]
        private float floatUpTime;
        [SerializeField]
        private float floatIdleTime;

        [Header("Background Setup")]
        [SerializeField]
        private float maxTimeBetweenThunders;

        [Header("Attack Timers")]
        [SerializeField]
        private float beforeChargeTime;
        [SerializeField]
        private float chargeTime;
        [SerializeField]
        private float chargedAttackFollowDelay;
        [SerializeField]
        private float attack1Time;
        [SerializeField]
        private float attack2Time;
        [SerializeField]
        private float attack3Time;
        [SerializeField]
        private float attack4Time;
        [SerializeField]
        private float attack5Time;
        [SerializeField]
        private float attack6Time;

        [Header("Attack Rays")]
        [SerializeField]
        private Vector2Int pixelRayAttackPosition;
        /// <summary>
        /// Horizontal spacing in pixels between consecutive rays in SpawnRaysForward and
        /// SpawnRaysBackward.
        /// </summary>
        [SerializeField]
        private int pixelRayDistance;
        [SerializeField]
        private float rayMovementSpeed;
        [SerializeField]
        private float timeBetweenRays;
        /// <summary>
        /// Seconds of drift between two rays dropped behind a drifting boss.
        /// </summary>
        [SerializeField]
        private float rayDrifTime;

        [Header("Final Attack End")]
        [SerializeField]
        private float finalBackJumpTime;
        [SerializeField]
        private float finalBackJumpheight;
        [SerializeField]
        private float finalSlowDownTime;

        [Header("Attacks Order")]
        [SerializeField]
        private List<ElectricBossFinalAttacks> attackList;

        /// <summary>
        /// Names of the four thunder-flash background animations, filled by FadeBackgroundToBlack
        /// and read by PlayBackgroundThunders.
        /// </summary>
        private string[] thunders;

        /// <summary>
        /// Charged effect created in ChargeAttack; it stays alive through every queued move and is
        /// destroyed at the end of AttackFinal.
        /// </summary>
        private TestKaizoElectricBossAttackEffects chargedAttack;

        /// <summary>
        /// Latest pending step of the thunder loop, kept so the final ray's callback can stop it.
        /// </summary>
        private Coroutine currentThunderAnimation;

        /// <summary>
        /// Has no condition, so the attack may always start.
        /// </summary>
        public override bool AttackPrerequisites()
        {
            return true;
        }

        /// <summary>
        /// A boss that is already blinked out skips the back jump and goes straight into the blink
        /// sequence.
        /// </summary>
        public override void AttackRequirement()
        {
            if (boss.IsBlinkedOut)
            {
                PlayBlinkingAnimation();
            }
            else
            {
                BlinkOut();
            }
        }

        /// <summary>
        /// Jumps back and up before vanishing. The target is computed once from the starting
        /// position. Example: Forward (1,0), backJumpPixelDistance (8,4) and PixelSize 0.0625 give
        /// a target 0.5 units behind and 0.25 units above.
        /// </summary>
        private void BlinkOut()
        {
            var startingPosition = boss.Position;
            Vector2 objective = new Vector2(boss.Position.x - boss.Forward.x * backJumpPixelDistance.x * Creator.Settings<Creator.PixelPerfect>.Instance.PixelSize, startingPosition.y + backJumpPixelDistance.y * Creator.Settings<Creator.PixelPerfect>.Instance.PixelSize);

            boss.BossAnimator.PlayPreJump(() =>
            {
                boss.BossAnimator.PlayBackJump();

                // The tween drives x linearly; y is lerped with the same progress, so the path is
                // a straight diagonal.
                currentTween = DigitalRuby.Tween.TweenFactory.Tween(null, boss.Position.x, objective.x, backJumpTime, DigitalRuby.Tween.TweenScaleFunctions.Linear, (progress) =>
                {
                    float yPos = Mathf.Lerp(startingPosition.y, objective.y, progress.CurrentProgress);
                    boss.PixelPerfectTransform.Position = new Vector3(progress.CurrentValue, yPos, 0);
                }, (completion) =>
                {
                    boss.BossAnimator.PlayBlinkBackJumpReversed(() =>
                    {
                        // The blink sequence starts before the sprite is hidden; SpawnBottomLeft
                        // shows it again after spawnDelay.
                        PlayBlinkingAnimation();
                        boss.BossAnimator.HideSprite();
                    });
                });
            });
        }

        /// <summary>
        /// Faces right for the first spawn points and starts the dark background. The first spawn
        /// is delayed by spawnDelay through a coroutine kept in attackCoroutines.
        /// </summary>
        private void PlayBlinkingAnimation()
        {
            boss.FlipRight();

            FadeBackgroundToBlack();

            attackCoroutines.Add(Invoke(SpawnBottomLeft, spawnDelay));
        }

        /// <summary>
        /// The first of five blink stops (bottom left, top left, top, top right, bottom right).
        /// Each stop plays a blink on the boss, then leaves a temporary dummy playing the same
        /// animation with the opposite flag before moving on.
        /// </summary>
        private void SpawnBottomLeft()
        {
            boss.BossAnimator.ShowSprite();

            // Only x comes from the spawn point; y is forced to the boss's ground height.
            boss.PixelPerfectTransform.Position = leftSpawnPointBottom.WithY(boss.DefaultPosition.y);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(boss.AudioPoint);

            boss.BossAnimator.PlayOnceWithScale(TestKaizoBossAnimations.BlinkDrift, true, blinksAnimationScale, () =>
            {
                // The dummy is registered in attackEffects and also destroys itself when its
                // animation ends.
                var bossDummy = Instantiate(bossDummyPrefab, boss.Position, Quaternion.identity);
                attackEffects.Add(bossDummy.gameObject);

                bossDummy.Flip();

                GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(boss.AudioPoint);

                bossDummy.PlayOnceWithScale(TestKaizoBossAnimations.BlinkDrift, false, 1, () =>
                {
                    Destroy(bossDummy.gameObject);
                });

                // The next stop begins as soon as the boss's own blink ends, without waiting for
                // the dummy.
                SpawnTopLeft();
            });
        }

        private void SpawnTopLeft()
        {
            // Uses the full spawn point, y included, because this stop is in the air.
            boss.PixelPerfectTransform.Position = leftSpawnPointTop;

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(boss.AudioPoint);

            boss.BossAnimator.PlayOnceWithScale(TestKaizoBossAnimations.BlinkFall, true, blinksAnimationScale, () =>
            {
                var bossDummy = Instantiate(bossDummyPrefab, boss.Position, Quaternion.identity);
                attackEffects.Add(bossDummy.gameObject);

                bossDummy.Flip();

                GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(boss.AudioPoint);

                bossDummy.PlayOnceWithScale(TestKaizoBossAnimations.BlinkFall, false, 1, () =>
                {
                    Destroy(bossDummy.gameObject);
                });

                SpawnTop();
            });
        }

        /// <summary>
        /// Unlike the side stops, the dummy here is not flipped, and the boss and dummy swap the
        /// animation flag used on the side stops.
        /// </summary>
        private void SpawnTop()
        {
            boss.PixelPerfectTransform.Position = topPoint;

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(boss.AudioPoint);

            boss.BossAnimator.PlayOnceWithScale(TestKaizoBossAnimations.BlinkFinalAttack, false, blinksAnimationScale, () =>
            {
                var bossDummy = Instantiate(bossDummyPrefab, boss.Position, Quaternion.identity);
                attackEffects.Add(bossDummy.gameObject);

                GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(boss.AudioPoint);

                bossDummy.PlayOnceWithScale(TestKaizoBossAnimations.BlinkFinalAttack, true, 1, () =>
                {
                    Destroy(bossDummy.gameObject);
                });

                SpawnTopRight();
            });
        }

        private void SpawnTopRight()
        {
            // From here the boss faces left, so every Forward-based offset and speed that follows
            // is mirrored.
            boss.FlipLeft();
            boss.PixelPerfectTransform.Position = rightSpawnPointTop;

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(boss.AudioPoint);

            boss.BossAnimator.PlayOnceWithScale(TestKaizoBossAnimations.BlinkFall, true, blinksAnimationScale, () =>
            {
                var bossDummy = Instantiate(bossDummyPrefab, boss.Position, Quaternion.identity);
                attackEffects.Add(bossDummy.gameObject);

                GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(boss.AudioPoint);

                bossDummy.PlayOnceWithScale(TestKaizoBossAnimations.BlinkFall, false, 1, () =>
                {
                    Destroy(bossDummy.gameObject);
                });

                SpawnBottomRight();
            });
        }

        /// <summary>
        /// The last stop: drifts from the right ground spawn toward slowDownPoint while dropping
        /// rays that travel opposite to the facing direction. It then fires a forward volley,
        /// slides to the center and starts DoAttack.
        /// </summary>
        private void SpawnBottomRight()
        {
            // Example: pixelRayAttackPosition (10,4), PixelSize 0.0625 and Forward.x -1 give
            // (0.625, 0.25). Subtracting this from the boss position puts the ray 0.625 ahead and
            // 0.25 below.
            var attackPosition = new Vector3(-pixelRayAttackPosition.x * Creator.Settings<Creator.PixelPerfect>.Instance.PixelSize * boss.Forward.x, pixelRayAttackPosition.y * Creator.Settings<Creator.PixelPerfect>.Instance.PixelSize, 0);

            Vector2 attackSpeed = -boss.Forward * rayMovementSpeed;

            boss.PixelPerfectTransform.Position = rightSpawnPointBottom.WithY(boss.DefaultPosition.y);

            boss.BossAnimator.PlayBlinkDrift(() =>
            {
                boss.BossAnimator.PlayDrift();

                // Counts real time between drops. Resetting to zero instead of subtracting means
                // at most one ray per update, and overshoot is lost. Example: rayDrifTime 0.1 at
                // 0.016 s frames drops a ray every 7th frame.
                var rayAttackTimer = 0f;
                currentTween = DigitalRuby.Tween.TweenFactory.Tween(null, boss.Position.x, slowDownPoint.x, blinkInDriftTime, DigitalRuby.Tween.TweenScaleFunctions.Linear, (progress) =>
                {
                    boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);

                    rayAttackTimer += Time.deltaTime;
                    if (rayAttackTimer >= rayDrifTime)
                    {
                        var ray = Instantiate(attackEffectPrefab, boss.Position - attackPosition, Quaternion.identity);
                        attackEffects.Add(ray.gameObject);

                        if (boss.Forward == Vector2.right)
                        {
                            ray.Flip();
                        }

                        ray.PlayAttack3(attackSpeed, null);

                        rayAttackTimer = 0f;
                    }
                }, (completion) =>
                {
                    // If the boss died during the drift, the chain stops here: no volley, no slide
                    // and no DoAttack.
                    if (boss.IsDead)
                    {
                        return;
                    }

                    SpawnRaysForward();

                    boss.BossAnimator.PlayPreJumpReversed(boss.BossAnimator.PlayIdle);
                    // Overwrites currentTween so it always refers to the tween now running.
                    currentTween = DigitalRuby.Tween.TweenFactory.Tween(null, boss.Position.x, centerPoint.x, blinkInSlowDownTime, DigitalRuby.Tween.TweenScaleFunctions.Linear, (progress) =>
                    {
                        boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);

                    }, (completion2) =>
                    {
                        DoAttack();
                    });
                });
            });
        }

        /// <summary>
        /// Makes the boss invulnerable until AttackFinal lifts it, plays the float animation,
        /// raises the boss to topPoint's height, then waits beforeChargeTime before ChargeAttack.
        /// </summary>
        public override void DoAttack()
        {
            boss.MakeInvulnerable();

            boss.BossAnimator.PlayPreFinalAttack(() =>
            {
                boss.BossAnimator.PlayFinalAttackFloating(null);

                currentTween = DigitalRuby.Tween.TweenFactory.Tween(null, boss.Position.y, topPoint.y, floatUpTime, DigitalRuby.Tween.TweenScaleFunctions.Linear, (progress) =>
                {
                    boss.PixelPerfectTransform.Position = boss.Position.WithY(progress.CurrentValue);
                }, (completion) =>
                {
                    attackCoroutines.Add(Invoke(ChargeAttack, beforeChargeTime));
                });
            });
        }

        /// <summary>
        /// Fires a staggered line of rays in front of the boss, all moving forward. The count is
        /// the whole number of world units from the boss to the edge point it faces. Example: boss
        /// x 0 facing right with rightPoint x 5.7 gives 5 rays.
        /// </summary>
        private void SpawnRaysForward()
        {
            var raysAmount = boss.Forward == Vector2.right ? Mathf.FloorToInt(Mathf.Abs(boss.Position.x - rightPoint.x)) : Mathf.FloorToInt(Mathf.Abs(boss.Position.x - leftPoint.x));

            var attackPosition = new Vector3(-pixelRayAttackPosition.x * Creator.Settings<Creator.PixelPerfect>.Instance.PixelSize * boss.Forward.x, pixelRayAttackPosition.y * Creator.Settings<Creator.PixelPerfect>.Instance.PixelSize, 0);

            Vector2 attackSpeed = boss.Forward * rayMovementSpeed;

            for (int i = 0; i < raysAmount; i++)
            {
                // Each ray sits i steps of pixelRayDistance further forward. Example: facing right
                // with attack x -0.625, and 16 pixels at 0.0625 making 1 unit per step: ray 2 gets
                // offset x -2.625 and appears 2.625 ahead of the boss.
                var offset = attackPosition.WithX(attackPosition.x - boss.Forward.x * pixelRayDistance * Creator.Settings<Creator.PixelPerfect>.Instance.PixelSize * i);

                var rayEffect = Instantiate(attackEffectPrefab, boss.Position - offset, Quaternion.identity);
                attackEffects.Add(rayEffect.gameObject);

                if (boss.Forward == Vector2.left)
                {
                    rayEffect.Flip();
                }

                // Ray i starts moving after timeBetweenRays × i, so the line launches from the
                // nearest ray outward.
                attackCoroutines.Add(Invoke(() => rayEffect.PlayAttack3(attackSpeed, null), timeBetweenRays * i));
            }
        }

        /// <summary>
        /// Mirror of SpawnRaysForward: counts units to the edge behind the boss, places rays
        /// further back each step and sends them backward.
        /// </summary>
        private void SpawnRaysBackward()
        {
            var raysAmount = boss.Forward == Vector2.left ? Mathf.FloorToInt(Mathf.Abs(boss.Position.x - rightPoint.x)) : Mathf.FloorToInt(Mathf.Abs(boss.Position.x - leftPoint.x));

            var attackPosition = new Vector3(-pixelRayAttackPosition.x * Creator.Settings<Creator.PixelPerfect>.Instance.PixelSize * boss.Forward.x, pixelRayAttackPosition.y * Creator.Settings<Creator.PixelPerfect>.Instance.PixelSize, 0);

            Vector2 attackSpeed = -boss.Forward * rayMovementSpeed;

            for (int i = 0; i < raysAmount; i++)
            {
                var offset = attackPosition.WithX(attackPosition.x + boss.Forward.x * pixelRayDistance * Creator.Settings<Creator.PixelPerfect>.Instance.PixelSize * i);

                var rayEffect = Instantiate(attackEffectPrefab, boss.Position - offset, Quaternion.identity);
                attackEffects.Add(rayEffect.gameObject);

                if (boss.Forward == Vector2.right)
                {
                    rayEffect.Flip();
                }

                attackCoroutines.Add(Invoke(() => rayEffect.PlayAttack3(attackSpeed, null), timeBetweenRays * i));
            }
        }

        /// <summary>
        /// The boss animation and the effect's rise run in parallel. The effect climbs from the
        /// boss's height to topFinalAttackEffectPoint over chargeTime while the boss stays in
        /// place.
        /// </summary>
        private void ChargeAttack()
        {
            boss.BossAnimator.PlayFinalAttackTransition(() =>
            {
                boss.BossAnimator.PlayFinalAttackIdle(null);

            });

            chargedAttack = Instantiate(attackEffectPrefab, boss.Position, Quaternion.identity);
            attackEffects.Add(chargedAttack.gameObject);
            chargedAttack.PlayPreAttack6();

            currentTween = DigitalRuby.Tween.TweenFactory.Tween(null, boss.Position.y, topFinalAttackEffectPoint.y, chargeTime, DigitalRuby.Tween.TweenScaleFunctions.Linear, (progress) =>
            {
                chargedAttack.PixelTransform.Position = chargedAttack.PixelTransform.Position.WithY(progress.CurrentValue);
            }, (completion) =>
            {
                chargedAttack.PlayAttack6();
                // The effect starts tracking the player only after chargedAttackFollowDelay.
                attackCoroutines.Add(Invoke(() => chargedAttack.FollowObject(player.transform), chargedAttackFollowDelay));

                boss.BossAnimator.PlayBlinkFinalAttack(() =>
                {
                    // The queued moves begin once the boss has blinked away.
                    NextAttack();

                });
            });
        }

        /// <summary>
        /// Plays the first queued move and removes it. Moves 1–5 call back here when done, and
        /// Final ends the chain through AttackFinal. An empty list makes First throw, and any
        /// entries after Final are never reached.
        /// </summary>
        private void NextAttack()
        {
            var nextAttack = attackList.First();
            attackList.Remove(nextAttack);

            switch (nextAttack)
            {
                case ElectricBossFinalAttacks.BotLeftToBotRight:
                    Attack1();
                    break;
                case ElectricBossFinalAttacks.TopLeftToBotRight:
                    Attack2();
                    break;
                case ElectricBossFinalAttacks.BotLeftToTopRight:
                    Attack3();
                    break;
                case ElectricBossFinalAttacks.TopLeftToBlinkCenter:
                    Attack4();
                    break;
                case ElectricBossFinalAttacks.TopLeftToCenterToTopRight:
                    Attack5();
                    break;
                case ElectricBossFinalAttacks.Final:
                    Attack6();
                    break;
            }
        }

        /// <summary>
        /// Drifts along the ground from the left spawn to the right spawn over attack1Time,
        /// dropping a ray behind every rayDrifTime seconds as in SpawnBottomRight.
        /// </summary>
        private void Attack1()
        {
            boss.FlipRight();

            var attackPosition = new Vector3(-pixelRayAttackPosition.x * Creator.Settings<Creator.PixelPerfect>.Instance.PixelSize * boss.Forward.x, pixelRayAttackPosition.y * Creator.Settings<Creator.PixelPerfect>.Instance.PixelSize, 0);

            Vector2 attackSpeed = -boss.Forward * rayMovementSpeed;

            boss.PixelPerfectTransform.Position = leftSpawnPointBottom.WithY(boss.DefaultPosition.y);

            boss.BossAnimator.PlayBlinkDrift(() =>
            {
                boss.BossAnimator.PlayDrift();

                var rayAttackTimer = 0f;
                currentTween = DigitalRuby.Tween.TweenFactory.Tween(null, boss.Position.x, rightSpawnPointBottom.x, attack1Time, DigitalRuby.Tween.TweenScaleFunctions.Linear, (progress) =>
                {
                    boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);

                    rayAttackTimer += Time.deltaTime;
                    if (rayAttackTimer >= rayDrifTime)
                    {
                        var ray = Instantiate(attackEffectPrefab, boss.Position - attackPosition, Quaternion.identity);
                        attackEffects.Add(ray.gameObject);

                        if (boss.Forward == Vector2.right)
                        {
                            ray.Flip();
                        }

                        ray.PlayAttack3(attackSpeed, null);

                        rayAttackTimer = 0f;
                    }
                }, (completion) =>
                {
                    boss.BossAnimator.PlayBlinkDriftReversed(() =>
                    {
                        NextAttack();
                    });
                });
            });
        }

        /// <summary>
        /// Falls diagonally from the top left to the center and fires rays both ways. It then
        /// slides along the ground to the right spawn point and blinks out. Each half takes
        /// attack2Time / 2.
        /// </summary>
        private void Attack2()
        {
            boss.PixelPerfectTransform.Position = leftSpawnPointTop;
            boss.FlipRight();

            boss.BossAnimator.PlayBlinkFall(() =>
            {
                boss.BossAnimator.PlayFall();

                GameMaster.Instance.AudioManager.PlayElectricKaizoBossFallingAttack(boss.AudioPoint);

                currentTween = DigitalRuby.Tween.TweenFactory.Tween(null, boss.Position.x, centerPoint.x, attack2Time / 2, DigitalRuby.Tween.TweenScaleFunctions.Linear, (progress) =>
                {
                    // y is lerped from the spawn height down to ground height on the tween's
                    // progress, so the boss lands exactly at the center.
                    var yPos = Mathf.Lerp(leftSpawnPointTop.y, boss.DefaultPosition.y, progress.CurrentProgress);
                    boss.PixelPerfectTransform.Position = new Vector3(progress.CurrentValue, yPos, 0);
                }, (completion) =>
                {
                    SpawnRaysForward();

                    // The backward volley waits for the pre-blink-out animation, so it launches
                    // after the forward one.
                    boss.BossAnimator.PlayPreBlinkOut(() =>
                    {
                        SpawnRaysBackward();

                        boss.BossAnimator.PlayBlinkOutMovement(null);

                        currentTween = DigitalRuby.Tween.TweenFactory.Tween(null, boss.Position.x, rightSpawnPointBottom.x, attack2Time / 2, DigitalRuby.Tween.TweenScaleFunctions.Linear, (progress) =>
                        {
                            boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
                        }, (completion2) =>
                        {
                            boss.BossAnimator.PlayBlinkOut(() =>
                            {
                                NextAttack();
                            });
                        });
                    });
                });
            });
        }

        /// <summary>
        /// Slides along the ground from the bottom left to the center, fires rays both ways, then
        /// jumps diagonally to the top-right spawn point. Each half takes attack3Time / 2.
        /// </summary>
        private void Attack3()
        {
            boss.PixelPerfectTransform.Position = leftSpawnPointBottom.WithY(boss.DefaultPosition.y);
            boss.FlipRight();

            boss.BossAnimator.PlayBlinkAttack2(() =>
            {
                boss.BossAnimator.PlayAttack2();

                GameMaster.Instance.AudioManager.PlayElectricKaizoBossAttack2(boss.AudioPoint);

                currentTween = DigitalRuby.Tween.TweenFactory.Tween(null, boss.Position.x, centerPoint.x, attack3Time / 2, DigitalRuby.Tween.TweenScaleFunctions.Linear, (progress) =>
                {
                    boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
                }, (completion) =>
                {
                    SpawnRaysForward();

                    boss.BossAnimator.PlayPreJump(() =>
                    {
                        boss.BossAnimator.PlayJump();
                        GameMaster.Instance.AudioManager.PlayElectricKaizoBossJump(boss.AudioPoint);

                        SpawnRaysBackward();

                        currentTween = DigitalRuby.Tween.TweenFactory.Tween(null, boss.Position.x, rightSpawnPointTop.x, attack3Time / 2, DigitalRuby.Tween.TweenScaleFunctions.Linear, (progress) =>
                        {
                            var yPos = Mathf.Lerp(boss.DefaultPosition.y, rightSpawnPointTop.y, progress.CurrentProgress);
                            boss.PixelPerfectTransform.Position = new Vector3(progress.CurrentValue, yPos, 0);
                        }, (onCompletion) =>
                        {
                            boss.BossAnimator.PlayBlinkJumpReversed(() =>
                            {
                                NextAttack();
                            });
                        });
                    });
                });
            });
        }

        /// <summary>
        /// Only a diagonal fall from the top left to the center over attack4Time, then a reversed
        /// blink; it spawns no rays.
        /// </summary>
        private void Attack4()
        {
            boss.PixelPerfectTransform.Position = leftSpawnPointTop;
            boss.FlipRight();

            boss.BossAnimator.PlayBlinkFall(() =>
            {
                boss.BossAnimator.PlayFall();

                GameMaster.Instance.AudioManager.PlayElectricKaizoBossFallingAttack(boss.AudioPoint);

                currentTween = DigitalRuby.Tween.TweenFactory.Tween(null, boss.Position.x, centerPoint.x, attack4Time, DigitalRuby.Tween.TweenScaleFunctions.Linear, (progress) =>
                {
                    var yPos = Mathf.Lerp(leftSpawnPointTop.y, boss.DefaultPosition.y, progress.CurrentProgress);
                    boss.PixelPerfectTransform.Position = new Vector3(progress.CurrentValue, yPos, 0);
                }, (completion) =>
                {
                    boss.BossAnimator.PlayBlinkFallReversed(() =>
                    {
                        NextAttack();
                    });
                });
            });
        }

        /// <summary>
        /// Falls from the top left to the center, fires rays both ways, then jumps to the top
        /// right. Each half takes attack5Time / 2.
        /// </summary>
        private void Attack5()
        {
            boss.PixelPerfectTransform.Position = leftSpawnPointTop;
            boss.FlipRight();

            boss.BossAnimator.PlayBlinkFall(() =>
            {
                boss.BossAnimator.PlayFall();

                GameMaster.Instance.AudioManager.PlayElectricKaizoBossFallingAttack(boss.AudioPoint);

                currentTween = DigitalRuby.Tween.TweenFactory.Tween(null, boss.Position.x, centerPoint.x, attack5Time / 2, DigitalRuby.Tween.TweenScaleFunctions.Linear, (progress) =>
                {
                    var yPos = Mathf.Lerp(leftSpawnPointTop.y, boss.DefaultPosition.y, progress.CurrentProgress);
                    boss.PixelPerfectTransform.Position = new Vector3(progress.CurrentValue, yPos, 0);
                }, (completion) =>
                {
                    SpawnRaysForward();

                    boss.BossAnimator.PlayPreJump(() =>
                    {
                        boss.BossAnimator.PlayJump();
                        GameMaster.Instance.AudioManager.PlayElectricKaizoBossJump(boss.AudioPoint);

                        SpawnRaysBackward();

                        currentTween = DigitalRuby.Tween.TweenFactory.Tween(null, boss.Position.x, rightSpawnPointTop.x, attack5Time / 2, DigitalRuby.Tween.TweenScaleFunctions.Linear, (progress) =>
                        {
                            var yPos = Mathf.Lerp(boss.DefaultPosition.y, rightSpawnPointTop.y, progress.CurrentProgress);
                            boss.PixelPerfectTransform.Position = new Vector3(progress.CurrentValue, yPos, 0);
                        }, (completion2) =>
                        {
                            boss.BossAnimator.PlayBlinkJumpReversed(() =>
                            {
                                NextAttack();
                            });
                        });
                    });
                });
            });
        }

        /// <summary>
        /// Spawns on the side away from the player and falls onto the player's x position. It fires
        /// rays both ways, jumps back to a landing point, slides to the edge point and ends in
        /// AttackFinal.
        /// </summary>
        private void Attack6()
        {
            Vector3 spawnPoint;
            Vector3 landingPoint;
            Vector3 finalPoint;

            // A player right of center makes the boss appear at the top left facing right;
            // otherwise it appears at the top right facing left.
            if (player.transform.position.x > centerPoint.x)
            {
                spawnPoint = leftSpawnPointTop;
                landingPoint = leftLandingPoint;
                finalPoint = leftPoint;

                boss.FlipRight();
            }
            else
            {
                spawnPoint = rightSpawnPointTop;
                landingPoint = rightLandingPoint;
                finalPoint = rightPoint;

                boss.FlipLeft();
            }

            boss.PixelPerfectTransform.Position = spawnPoint;

            boss.BossAnimator.PlayBlinkFall(() =>
            {
                boss.BossAnimator.PlayFall();

                GameMaster.Instance.AudioManager.PlayElectricKaizoBossFallingAttack(boss.AudioPoint);

                // The target x is the player's position when the tween is created; later player
                // movement does not change it.
                currentTween = DigitalRuby.Tween.TweenFactory.Tween(null, boss.Position.x, player.transform.position.x, attack6Time, DigitalRuby.Tween.TweenScaleFunctions.Linear, (progress) =>
                {
                    var yPos = Mathf.Lerp(spawnPoint.y, boss.DefaultPosition.y, progress.CurrentProgress);
                    boss.PixelPerfectTransform.Position = new Vector3(progress.CurrentValue, yPos, 0);
                }, (completion) =>
                {
                    SpawnRaysForward();

                    boss.BossAnimator.PlayPreJump(() =>
                    {
                        boss.BossAnimator.PlayBackJump();

                        currentTween = DigitalRuby.Tween.TweenFactory.Tween(null, boss.Position.x, landingPoint.x, finalBackJumpTime, DigitalRuby.Tween.TweenScaleFunctions.Linear, (progress) =>
                        {
                            // Height follows the curve scaled by finalBackJumpheight above ground.
                            // Example: curve 1 at mid-jump with height 2 puts the boss 2 units up;
                            // the curve's end value sets the landing height.
                            float yPos = jumpAnimationCurve.Evaluate(progress.CurrentProgress) * finalBackJumpheight + boss.DefaultPosition.y;
                            boss.PixelPerfectTransform.Position = new Vector3(progress.CurrentValue, yPos, 0);

                        }, (completion2) =>
                        {
                            // The pre-jump animation and the slide to the edge point start
                            // together; the slide's completion, not the animation, leads to
                            // AttackFinal.
                            boss.BossAnimator.PlayPreJump(() =>
                            {
                                boss.BossAnimator.PlayIdle();
                            });

                            currentTween = DigitalRuby.Tween.TweenFactory.Tween(null, boss.Position.x, finalPoint.x, finalSlowDownTime, DigitalRuby.Tween.TweenScaleFunctions.Linear, (progress) =>
                            {
                                boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
                            }, (completion3) =>
                            {
                                AttackFinal();
                            });
                        });
                    });
                });
            });
        }


        /// <summary>
        /// Marks the player with an alert that follows them. When its animation ends, the closing
        /// ray strikes at the alert's x position. The boss becomes vulnerable and the attack
        /// reports finished right away, while the background only returns to normal when the ray
        /// calls back.
        /// </summary>
        private void AttackFinal()
        {
            boss.BossAnimator.PlayAttack3Hold(null);

            var alert = Instantiate(attackEffectPrefab, player.transform.position, Quaternion.identity);
            attackEffects.Add(alert.gameObject);
            alert.FollowObject(player.transform);


            alert.PlayAttack4(() =>
            {
                boss.BossAnimator.PlayAttack3End(() =>
                {
                    boss.BossAnimator.PlayIdle();
                });

                var rayAttack = Instantiate(this.rayAttack, new Vector3(alert.transform.position.x, rayheight, 0), Quaternion.identity);
                attackEffects.Add(rayAttack.gameObject);

                rayAttack.Initialize(boss.BossAttackDamage, () =>
                {
                    // Stops the pending thunder step so the loop cannot restart the dark flashes
                    // after the fade back.
                    StopCoroutine(currentThunderAnimation);

                    FadeBackgroundToNormal();
                });

                boss.StopInvulnerable();
                OnAttackFinished();
                // The charged effect is removed only here, so it stays alive for the whole attack
                // sequence.
                Destroy(chargedAttack.gameObject);
            });
        }

        /// <summary>
        /// Fades each background, darkens the gear and fills the thunder names. The thunder loop
        /// starts after the fade, timed by the first background's Fading duration, so backgrounds
        /// must not be empty.
        /// </summary>
        private void FadeBackgroundToBlack()
        {
            foreach (var background in backgrounds)
            {
                background.PlayOnce(TestKaizoBossBackgrounds.Fading.ToString(), null, true);
            }

            gear.ChangeToDark();

            thunders = new string[]
            {
                TestKaizoBossBackgrounds.Electric1.ToString(), TestKaizoBossBackgrounds.Electric2.ToString(), TestKaizoBossBackgrounds.Electric3.ToString(), TestKaizoBossBackgrounds.Electric4.ToString()
            };

            attackCoroutines.Add(Invoke(PlayBackgroundThunders, backgrounds.First().GetAnimationDuration(TestKaizoBossBackgrounds.Fading.ToString())));
        }

        /// <summary>
        /// Plays Fading again, then loops Idle on each background once its fade ends.
        /// </summary>
        private void FadeBackgroundToNormal()
        {
            foreach (var background in backgrounds)
            {
                background.PlayOnce(TestKaizoBossBackgrounds.Fading.ToString(), () =>
                {
                    background.Play(TestKaizoBossBackgrounds.Idle.ToString(), null, true);
                });
            }

            gear.ChangeToLight();
        }

        /// <summary>
        /// Loops the electric idle, then schedules one random flash after a random pause. Together
        /// with PlayThunderAnimation this forms an endless loop that alternates idle and flash,
        /// adding one coroutine to attackCoroutines per step.
        /// </summary>
        private void PlayBackgroundThunders()
        {
            foreach (var background in backgrounds)
            {
                background.Play(TestKaizoBossBackgrounds.IdleElectric.ToString(), null, true);
            }

            // The integer Range excludes its upper bound, so the index stays in 0–3; the float
            // Range for the delay can return maxTimeBetweenThunders itself.
            var random = UnityEngine.Random.Range(0, thunders.Length);
            var timeForRandom = UnityEngine.Random.Range(0, maxTimeBetweenThunders);

            currentThunderAnimation = Invoke(() => PlayThunderAnimation(thunders[random]), timeForRandom);

            attackCoroutines.Add(currentThunderAnimation);
        }

        private void PlayThunderAnimation(string animation)
        {
            foreach (var background in backgrounds)
            {
                background.PlayOnce(animation, null, true);
            }

            // Returns to the idle loop after the flash's duration, read from the first background.
            currentThunderAnimation = Invoke(PlayBackgroundThunders, backgrounds.First().GetAnimationDuration(animation));

            attackCoroutines.Add(currentThunderAnimation);
        }

        /// <summary>
        /// Unity stores enum fields by number, so reordering or inserting members changes the
        /// meaning of values already saved in attackList.
        /// </summary>
        [Serializable]
        private enum ElectricBossFinalAttacks
        {
            BotLeftToBotRight,
            TopLeftToBotRight,
            BotLeftToTopRight,
            TopLeftToBlinkCenter,
            TopLeftToCenterToTopRight,
            Final
        }
    }
}
