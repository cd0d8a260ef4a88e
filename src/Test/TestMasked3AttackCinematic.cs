/*
 * Runs a scripted boss attack that either misses or turns into a cutscene ending in the player's
 * death. DoAttack plays the charge animations, ChargeAndAttack spawns a center rock and two side
 * rocks that keep spawning outward, and CheckForAttackMiss ends the attack if no rock hits before
 * a deadline. The attackLanded flag is shared by these paths: a hit or the deadline sets it, which
 * stops both the outward spreading and the miss check. On a hit, OnPlayerHitted swaps the player
 * for a dummy, moves the boss and passes control through nested tween and animation callbacks to
 * FinalAttackAnimations, which ends with SilentDeath.
 */
using System.Collections;
using DigitalRuby.Tween;
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ObveRio.LinkedMask.Test
{
    public class TestMasked3AttackCinematic : TestBossAttack
    {
        [Header("Position")]
        [SerializeField] private Vector3 leftAttackLimit;
        [SerializeField] private Vector3 rightAttackLimit;
        [SerializeField] private Vector3 centerPosition;
        [SerializeField] private Vector3 cinematicPrefabPosition;
        
        [Header("Attack")]
        [SerializeField] private float chargeTime;
        [SerializeField] private TestMasked3AttacksAnimator attackAnimationPrefab;
        [SerializeField] private float attackParticleDistance;
        [SerializeField] private float particleHeight;
        [SerializeField] private float waitForMissAttackTime;

        [Header("Cinematic Animation")]
        [SerializeField] private TestPixelPerfectCamera2DNumericBoundaries centerCinematicBoundery;
        [SerializeField] private TestPixelPerfectCamera2DNumericBoundaries topCinematicBoundery;
        [SerializeField] private SpriteAnimator cinematicAttackPrefab;
        [SerializeField] private PixelPerfectTransform playerDummy;
        [SerializeField] private TestMasked3AttacksAnimator effectsAnimatorPrefab;
        [SerializeField] private SpriteAnimator specialEffectPrefab;
        
        [Header("Effects")]
        [SerializeField] private Vector2 dustLocalPosition;
        [SerializeField] private Vector2 specialEffectLocalPosition;
        
        [Header("Mask Fall")]
        [SerializeField] private TestPropDebris maskFallPropPrefab;
        [SerializeField] private float maskFallForce;
        [SerializeField] private Vector2 maskForceDirection;
        
        [Header("Animation Timers")]
        [SerializeField] private float endChargeAttackTime;
        [SerializeField] private float movePlayerTime;
        [SerializeField] private float movePlayerHeight;
        [SerializeField] private float moveBossTime;
        [SerializeField] private float loopTime;
        [SerializeField] private float cameraHeight;
        [SerializeField] private float cameraUpTime;
        [SerializeField] private float cameraDownTime;
        [SerializeField] private float waitForFullSpeedTime;
        [SerializeField] private float waitForDeathTime;
        [SerializeField] private float afterDeathTime;
        [SerializeField] private float finalTime;

        [Header("Slow Down")]
        [SerializeField] private float beforeSlowDownTime;
        [SerializeField] private float slowDownTime;
        [SerializeField] private float slowDownTimeScale;

        /// <summary>
        /// Set by a hit or by the miss deadline; once true, side rocks stop spawning neighbours and
        /// the miss loop exits.
        /// </summary>
        private bool attackLanded;
        /// <summary>
        /// Absolute deadline in Time.time seconds after which an attack that has not landed counts
        /// as a miss.
        /// </summary>
        private float missAttackTimer;
        private float pixelRemainder;
        
        public override bool AttackPrerequisites()
        {
            return true;
        }

        public override void AttackRequirement()
        {
            DoAttack();
        }

        public override void DoAttack()
        {
            // Cleared at the start of each run, because both a hit and a miss leave it true.
            attackLanded = false;
            boss.MakeInvulnerable();
            // The charge loop starts only when the pre-charge clip completes, and the timed
            // coroutine starts at the same moment, so chargeTime counts from the start of the
            // loop.
            boss.BossAnimator.PlayAttack5PreCharging(() =>
            {
                boss.BossAnimator.PlayAttack5ChargingLoop();
                attackCoroutines.Add(StartCoroutine(ChargeAndAttack()));
            });
        }

        private IEnumerator ChargeAndAttack()
        {
            yield return new WaitForSeconds(chargeTime);
            boss.BossAnimator.PlayAttack5ChargingPullback(() => { boss.BossAnimator.PlayIdle(); });

            yield return new WaitForSeconds(endChargeAttackTime);
            // The deadline is set before the rocks spawn, so waitForMissAttackTime must cover the
            // time the rocks need to reach the player; e.g. at Time.time 10 with
            // waitForMissAttackTime 3, a miss is declared at 13.
            missAttackTimer = Time.time + waitForMissAttackTime;
            attackCoroutines.Add(StartCoroutine(CheckForAttackMiss()));
            
            SpriteAnimator specialEffect =
                Instantiate(specialEffectPrefab,
                    boss.transform.position + specialEffectLocalPosition.To3DXY(), Quaternion.identity);
            specialEffect.PlayOnce("Idle", () => { Destroy(specialEffect.gameObject); });
            attackEffects.Add(specialEffect.gameObject);
            
            // Rocks line up on the player's current x at a fixed height; the center rock gets
            // direction 0 so it never spreads, while each side rock carries a signed step that
            // InstantiateParticle repeats.
            Vector3 centerParticlePosition = player.transform.position.WithY(particleHeight);
            InstantiateParticle(centerParticlePosition, 0);

            Vector3 leftParticlePosition = centerParticlePosition.WithIncX(-attackParticleDistance);
            InstantiateParticle(leftParticlePosition, -attackParticleDistance);

            Vector3 rightParticlePosition = centerParticlePosition.WithIncX(attackParticleDistance);
            InstantiateParticle(rightParticlePosition, attackParticleDistance);
        }

        private IEnumerator CheckForAttackMiss()
        {
            while (!attackLanded)
            {
                // Checked once per frame; on expiry the boss loses invulnerability and
                // attackLanded is set, so this loop and any further rock spreading stop.
                if (missAttackTimer <= Time.time)
                {
                    boss.StopInvulnerable();
                    OnAttackFinished();
                    attackLanded = true;    
                    break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Subscribed to every rock's OnAttackHit. The real player is deactivated and a dummy at
        /// the same spot stands in for the cutscene. The steps run strictly in order through
        /// completion callbacks: the dummy rises over movePlayerTime and is destroyed, the boss
        /// runs to centerPosition.x, the boss is deactivated, and the cinematic prefab plays
        /// CinematicIntro and then InMidPosition before FinalAttackAnimations starts.
        /// </summary>
        private void OnPlayerHitted()
        {
            attackLanded = true;
            InstantiateMaskFall();
            
            PixelPerfectTransform hitPlayer =
                Instantiate(playerDummy, player.transform.position, Quaternion.identity);
            attackEffects.Add(hitPlayer.gameObject);
            
            player.ChangeStateToCinematic();
            player.enabled = false;
            player.gameObject.SetActive(false);
            Vector2 hitPlayerPosition = hitPlayer.transform.position;
            
            attackCoroutines.Add(StartCoroutine(SlowDown()));
            
            currentTween = TweenFactory.Tween(null, hitPlayerPosition.y, hitPlayerPosition.y + movePlayerHeight, movePlayerTime, TweenScaleFunctions.Linear, progress =>
            {
                hitPlayer.Position = hitPlayer.Position.WithY(progress.CurrentValue);
            }, completion =>
                {
                    Destroy(hitPlayer.gameObject);
                    boss.LookAtPosition(centerPosition);
                    Vector3 bossInitialPosition = boss.transform.position;
                    boss.BossAnimator.PlayRun();
                    // currentTween is reassigned here, so it refers to whichever movement stage is
                    // running.
                    currentTween = TweenFactory.Tween(null, bossInitialPosition.x, centerPosition.x, moveBossTime, TweenScaleFunctions.Linear, progress =>
                    {
                        boss.PixelPerfectTransform.Position =
                            boss.PixelPerfectTransform.Position.WithX(progress.CurrentValue);
                    }, completion2 =>
                    {
                        boss.BossAnimator.PlayIdle();
                        boss.gameObject.gameObject.SetActive(false);
                        SpriteAnimator cinematicAttack =
                            Instantiate(cinematicAttackPrefab, cinematicPrefabPosition, Quaternion.identity);
                        attackEffects.Add(cinematicAttack.gameObject);
                        cinematicAttack.PlayOnce("CinematicIntro", () =>
                        {
                            cinematicAttack.PlayOnce("InMidPosition", () =>
                            {
                                attackCoroutines.Add(StartCoroutine(FinalAttackAnimations(cinematicAttack)));
                            });
                        });
                    });
                });
        }
        
        /// <summary>
        /// The waits use real time, so the slow-down lasts slowDownTime no matter how low the scale
        /// is; e.g. slowDownTimeScale 0.2 for 1 s lets game time advance only 0.2 s. The scale that
        /// was in effect before is restored, and then the camera switches to the center cinematic
        /// boundaries.
        /// </summary>
        private IEnumerator SlowDown()
        {
            yield return new WaitForSecondsRealtime(beforeSlowDownTime);
            float defaultTimeScale = Time.timeScale;
            Time.timeScale = slowDownTimeScale;
            yield return new WaitForSecondsRealtime(slowDownTime);
            Time.timeScale = defaultTimeScale;
            
            ApplyNumericBoundaries(centerCinematicBoundery);
        }

        private void InstantiateMaskFall()
        {
            // No debris is spawned when no mask is equipped.
            if (player.PlayerStatus.ReadOnlyPlayerStatusData.EquippedMask == TowerMask.None)
            {
                return;
            }
            Vector2 playerPosition = player.transform.position;
            TestPropDebris maskInstance = Instantiate(maskFallPropPrefab, player.transform.position, Quaternion.identity);
            // The debris is pushed along maskForceDirection, normalized by the Creator vector
            // extension and scaled by maskFallForce.
            maskInstance.GetComponent<Rigidbody2D>().AddForce(maskFallForce * ObveRio.Creator.Extensions.VectorExtensions.Normalized(maskForceDirection, 4));
            maskInstance.GetComponent<SpriteAnimator>().Play("Idle");
        }

        /// <summary>
        /// Each rock plays Rock1; when that clip ends, a side rock spawns the next one
        /// particleDirection further out, unless the attack has landed or the new x falls outside
        /// the limits. E.g. center x 0, distance 2, limits -5 to 5: left rocks appear at -2 and -4,
        /// and -6 is rejected. Every rock deals 0 damage, is not destroyed on hit and is tracked in
        /// attackEffects.
        /// </summary>
        private void InstantiateParticle(Vector3 position, float particleDirection)
        {
            TestMasked3AttacksAnimator particle = Instantiate(attackAnimationPrefab, position,
                Quaternion.identity);
            particle.Initialize(0, false);
            attackEffects.Add(particle.gameObject);
            particle.OnAttackHit += OnPlayerHitted;
            particle.PlayRock1(() =>
            {
                if (particleDirection == 0 || attackLanded)
                {
                    return;
                }
                Vector3 newPosition = position.WithIncX(particleDirection);
                if (newPosition.x <= rightAttackLimit.x && newPosition.x >= leftAttackLimit.x)
                {
                    InstantiateParticle(newPosition, particleDirection);
                }
            });
        }
        
        /// <summary>
        /// All waits here use scaled game time, so any time scale still in effect lengthens them.
        /// The stages are: Loop for loopTime, camera to the top boundaries, FastLoop after
        /// cameraUpTime plus waitForFullSpeedTime, PlayerDeath for its own clip length, camera back
        /// to center, AttackFinish then EndIdle, and SilentDeath after cameraDownTime plus
        /// finalTime.
        /// </summary>
        private IEnumerator FinalAttackAnimations(SpriteAnimator finalAttackAnimator)
        {
            finalAttackAnimator.Play("Loop");
            yield return new WaitForSeconds(loopTime);
            
            PixelPerfectTransform cameraTransform = mainCamera.Transform;
            float cameraInitialPosition = cameraTransform.Position.y;
            float finalCameraPosition = cameraInitialPosition + cameraHeight;

            ApplyNumericBoundaries(topCinematicBoundery);
            yield return new WaitForSeconds(cameraUpTime + waitForFullSpeedTime);
            
            finalAttackAnimator.Play("FastLoop");
            yield return new WaitForSeconds(waitForDeathTime);
            
            finalAttackAnimator.PlayOnce("PlayerDeath");
            
            yield return new WaitForSeconds(finalAttackAnimator.GetAnimationDuration("PlayerDeath"));

            ApplyNumericBoundaries(centerCinematicBoundery);
            
            yield return new WaitForSeconds(afterDeathTime);
            
            finalAttackAnimator.PlayOnce("AttackFinish", () =>
            {
                finalAttackAnimator.Play("EndIdle");
            });
            
            yield return new WaitForSeconds(cameraDownTime + finalTime);
            player.SilentDeath();
        }

        /// <summary>
        /// Hands the camera the boundary object together with the numeric data it returns when
        /// asked with true.
        /// </summary>
        public void ApplyNumericBoundaries(TestPixelPerfectCamera2DNumericBoundaries cinematicBoundery,
            bool useDefaultTransitions = true)
        {
            mainCamera.SetNumericBoundaries(cinematicBoundery, cinematicBoundery.GetNumericBoundaryData(true));
        }
    }
}
