/*
 * Runs a boss attack that puts the boss at rightPoint, charges, and throws, then branches on
 * whether attackTrigger fired during the throw. To get the boss into place, BlinkOut jumps back
 * and BlinkIn drifts it in, and both end in DoAttack, which starts ChargeAttack. ChargeAttack
 * enables attackCollider only after the charge. If the trigger fires, PlayFinalAttack swaps the
 * player for a dummy and starts a cutscene in FinalAttackAnimations. Otherwise AttackFail runs and
 * reports the end through OnAttackFinished. The two branches share only attackLanded: the trigger
 * handler sets it, and the throw callback checks it so that only one of them runs.
 */
using DigitalRuby.Tween;
using Gamelogic.Extensions;
using System.Collections;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// The trigger handler is subscribed once in Awake, so every later trigger enter from
    /// attackTrigger runs PlayFinalAttack.
    /// </summary>
    public class TestKaizoElectricBossAttackCinematic : TestBossAttack
    {
        [SerializeField] private Vector3 cameraPosition;
        [SerializeField] private float cameraMovementSpeed;
        [SerializeField] private Vector3 rightPoint;
        [SerializeField] private Vector3 playerCinematicPosition;
        [SerializeField] private BoxCollider2D attackCollider;
        [SerializeField] private Creator.OnTrigger2DAction attackTrigger;
        [SerializeField] private Vector3 cinematicPrefabPosition;
        [SerializeField] private Creator.PixelPerfectTransform playerDummy;
        [SerializeField] private float backgroundSlowdownScale;
        [SerializeField] private float backgroundSpeedUpScale;

        [Header("Animations")]
        [SerializeField] private Creator.SpriteAnimator cinematicAttackPrefab;
        [SerializeField] private Creator.SpriteAnimator joJoCameraEffectAnimator;

        [Header("Attack Timers")]
        [SerializeField] private float chargingTime;
        [SerializeField] private float movePlayerTime;
        [SerializeField] private float failTime;
        [SerializeField] private float slowDownTime;
        [SerializeField] private float normalAttackTime;
        [SerializeField] private float fullSpeedAttackTime;

        [Header("Blink Out Setup")]
        [SerializeField] private Vector2Int backJumpPixelDistance;
        [SerializeField] private float backJumpTime;

        [Header("Blink In Setup")]
        [SerializeField] private Vector3 spawnPoint;
        [SerializeField] private Vector3 stopPoint;
        [SerializeField] private float driftTime;
        [SerializeField] private float stopTime;

        [Header("Mask Fall Prop")]
        [SerializeField] private TestPropDebris maskFallPropPrefab;
        [SerializeField] private float maskFallForce;
        [SerializeField] private Vector2 maskForceDirection;

        /// <summary>
        /// Set by PlayFinalAttack and read by the throw callback; only Awake sets it back to false.
        /// </summary>
        private bool attackLanded;

        private void Awake()
        {
            attackTrigger.OnTriggerEnter += PlayFinalAttack;
            attackLanded = false;
            joJoCameraEffectAnimator.VisualSpriteAnimatorImplementation.Hide();
        }

        /// <summary>
        /// This attack has no prerequisite of its own, so it can always be picked.
        /// </summary>
        public override bool AttackPrerequisites()
        {
            return true;
        }

        public override void AttackRequirement()
        {
            // The exact float match on x means the boss only skips repositioning when it already
            // stands exactly at rightPoint.x.
            if (boss.Position.x == rightPoint.x)
            {
                DoAttack();
            }
            else if (boss.IsBlinkedOut)
            {
                BlinkIn();
            }
            else
            {
                BlinkOut();
            }
        }

        private void BlinkOut()
        {
            Vector3 startingPosition = boss.Position;
            // Moves against the boss's facing by a distance given in pixels and converted to world
            // units. Say Forward.x is 1, backJumpPixelDistance is (10, 5) and PixelSize is 0.0625:
            // the target is 0.625 units behind and 0.3125 units above the start.
            Vector2 objective = new Vector2(boss.Position.x - boss.Forward.x * backJumpPixelDistance.x * Creator.Settings<Creator.PixelPerfect>.Instance.PixelSize, 
                startingPosition.y + backJumpPixelDistance.y * Creator.Settings<Creator.PixelPerfect>.Instance.PixelSize);

            boss.BossAnimator.PlayPreJump(() =>
            {
                boss.BossAnimator.PlayBackJump();
                // x is tweened and y is lerped with the same progress fraction, so the jump
                // follows a straight diagonal over backJumpTime.
                currentTween = TweenFactory.Tween(null, boss.Position.x, objective.x, backJumpTime, TweenScaleFunctions.Linear, (progress) =>
                {
                    float yDelta = Mathf.Lerp(startingPosition.y, objective.y, progress.CurrentProgress);
                    boss.PixelPerfectTransform.Position = new Vector3(progress.CurrentValue, yDelta, 0);
                }, (completion) =>
                {
                    // The reversed blink animation hides the jump, and its completion chains
                    // straight into BlinkIn.
                    boss.BossAnimator.PlayBlinkBackJumpReversed(BlinkIn);
                });
            });
        }

        private void BlinkIn()
        {
            // Only y is taken from DefaultPosition, so the drift always runs at ground height,
            // whatever height the back jump ended at.
            boss.PixelPerfectTransform.Position = spawnPoint.WithY(boss.DefaultPosition.y);
            boss.FlipRight();
            boss.BossAnimator.ShowSprite();
            boss.BossAnimator.PlayBlinkedOut();
            boss.BossAnimator.PlayBlinkDrift(() =>
            {
                boss.BossAnimator.PlayDrift();
                // The first leg runs from spawnPoint to stopPoint. After a flip, the second leg
                // slides back to rightPoint over stopTime.
                currentTween = TweenFactory.Tween(null, boss.Position.x, stopPoint.x, driftTime, TweenScaleFunctions.Linear, (progress) =>
                {
                    boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
                }, (completion) =>
                {
                    boss.Flip();
                    boss.BossAnimator.PlayBackDrift();
                    currentTween = TweenFactory.Tween(null, boss.Position.x, rightPoint.x, stopTime, TweenScaleFunctions.Linear, (progress) =>
                    {
                        boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
                    }, (completion2) =>
                    {
                        // The idle animation waits for the reversed pre-jump, but DoAttack is
                        // called right away in the same callback, so the attack animation is
                        // requested while the pre-jump plays.
                        boss.BossAnimator.PlayPreJumpReversed(() =>
                        {
                            boss.BossAnimator.PlayIdle();
                        });
                        boss.IsBlinkedOut = false;
                        DoAttack();
                    });
                });
            });
        }

        public override void DoAttack()
        {
            boss.BossAnimator.PlayAttack5(() =>
            {
                // The coroutine handle goes into attackCoroutines, together with the others this
                // attack starts.
                attackCoroutines.Add(StartCoroutine(ChargeAttack()));
            });
        }

        private IEnumerator ChargeAttack()
        {
            Creator.GlobalSingleton<GameMaster>.Instance.AudioManager.PlayElectricKaizoBossAttackCinematicCharging(boss.AudioPoint);
            boss.BossAnimator.PlayAttack5ChargingLoop();
            // The boss stays invulnerable from the charge until the throw ends without a hit. If
            // the throw lands, this file never calls StopInvulnerable.
            boss.MakeInvulnerable();
            yield return new WaitForSeconds(chargingTime);
            // The collider is only live from the end of the charge, which is measured in scaled
            // time, until the throw animation completes. A trigger can only happen inside that
            // window.
            attackCollider.enabled = true;
            boss.BossAnimator.PlayAttack5Throw(() =>
            {
                // If PlayFinalAttack already ran, the cinematic has taken over, and the fail path
                // must not start as well.
                if (attackLanded)
                {
                    return;
                }
                boss.StopInvulnerable();
                attackCollider.enabled = false;
                attackCoroutines.Add(StartCoroutine(AttackFail()));
            });
        }

        private IEnumerator AttackFail()
        {
            boss.BossAnimator.PlayAttack5Fail(null);
            // This wait uses scaled time, unlike the realtime waits of the cinematic.
            yield return new WaitForSeconds(failTime);
            boss.BossAnimator.PlayAttack5Pullback(() =>
            {
                boss.BossAnimator.PlayIdle();
                // This is the only place in this file where the attack reports it has finished;
                // the hit path ends with the player's death instead.
                OnAttackFinished();
            });
        }

        private void PlayFinalAttack()
        {
            // The collider is disabled first, so further trigger enters cannot run this again
            // during the same throw.
            attackCollider.enabled = false;
            attackLanded = true;
            InstantiateMaskFall();
            // A dummy takes the player's place on screen. The real player is put in its cinematic
            // state, disabled and deactivated, so it no longer moves or collides.
            Creator.PixelPerfectTransform hitPlayer = Instantiate(playerDummy, player.transform.position, Quaternion.identity);
            attackEffects.Add(hitPlayer.gameObject);
            player.ChangeStateToCinematic();
            player.enabled = false;
            player.gameObject.SetActive(false);

            Vector3 playerStartingPosition = hitPlayer.transform.position;
            // The dummy moves in a straight line from where it was hit to playerCinematicPosition:
            // x is tweened and y is lerped with the same progress.
            currentTween = TweenFactory.Tween(null, playerStartingPosition.x, playerCinematicPosition.x, movePlayerTime, TweenScaleFunctions.Linear, (progress) =>
            {
                hitPlayer.Position = new Vector3(progress.CurrentValue, Mathf.Lerp(playerStartingPosition.y, playerCinematicPosition.y, progress.CurrentProgress), 0);
            }, (completion) =>
            {
                Destroy(hitPlayer.gameObject);
                // The boss is hidden, because the cinematic prefab draws the rest of the scene.
                boss.gameObject.gameObject.SetActive(false);

                Creator.SpriteAnimator cinematicAttack = Instantiate(cinematicAttackPrefab, cinematicPrefabPosition, Quaternion.identity);
                attackEffects.Add(cinematicAttack.gameObject);
                // The looping part of the cinematic only starts once the one-shot "Cinematic" clip
                // completes.
                cinematicAttack.PlayOnce("Cinematic", () =>
                {
                    attackCoroutines.Add(StartCoroutine(FinalAttackAnimations(cinematicAttack)));
                }, true);
            });
        }

        private IEnumerator FinalAttackAnimations(Creator.SpriteAnimator cinematicAttack)
        {
            // The current time scale is kept so it can be restored between the slowed and sped-up
            // phases.
            float defaultTimeScale = Time.timeScale;
            // With the world slowed, the waits below use unscaled time, so their durations are
            // real seconds whatever the time scale is.
            Time.timeScale = backgroundSlowdownScale;
            cinematicAttack.PlayInPause = true;
            cinematicAttack.Play("Loop");
            // Every object in otherObjects is deactivated for the rest of the cinematic.
            otherObjects.ForEach((otherObject) =>
            {
                otherObject.SetActive(false);
            });
            // The camera pan and the slowed loop last slowDownTime real seconds before the hit
            // plays.
            yield return StartCoroutine(CenterCamera(slowDownTime));
            Creator.GlobalSingleton<GameMaster>.Instance.AudioManager.PlayElectricKaizoBossAttackCinematicHitting(boss.transform);
            cinematicAttack.Play("Attack");
            Time.timeScale = defaultTimeScale;
            yield return new WaitForSecondsRealtime(normalAttackTime);
            cinematicAttack.Play("FullSpeed");
            joJoCameraEffectAnimator.VisualSpriteAnimatorImplementation.Show();
            joJoCameraEffectAnimator.Play("FullSpeed");
            // The FullSpeed phase scales time up, and the overlay effect is shown only for this
            // phase.
            Time.timeScale = backgroundSpeedUpScale;
            yield return new WaitForSecondsRealtime(fullSpeedAttackTime);
            Time.timeScale = defaultTimeScale;
            joJoCameraEffectAnimator.VisualSpriteAnimatorImplementation.Hide();
            joJoCameraEffectAnimator.Stop();

            // SilentDeath runs when the one-shot "End" clip completes. The time scale is set to
            // the slowdown value after End starts, so End plays over a slowed background.
            cinematicAttack.PlayOnce("End", player.SilentDeath);
            Time.timeScale = backgroundSlowdownScale;
        }

        private IEnumerator CenterCamera(float realTimeDuration)
        {
            // The deadline is in unscaled time, so this lasts realTimeDuration real seconds even
            // with timeScale changed.
            float timeLimit = Time.unscaledTime + realTimeDuration;
            Camera mainCamera = Camera.main;
            // An unsnapped position is tracked apart from the camera, so the pixel snapping on
            // each frame never feeds back into the movement.
            Vector3 realCameraPosition = mainCamera.transform.position;
            // The loop ends on time, not on arrival. With cameraMovementSpeed 2 and a duration of
            // 1.5 seconds, the camera moves at most 3 units, and it stops short if cameraPosition
            // is farther away.
            while (Time.unscaledTime < timeLimit)
            {
                realCameraPosition = Vector3.MoveTowards(realCameraPosition, cameraPosition, cameraMovementSpeed * Time.unscaledDeltaTime);
                mainCamera.transform.position = Creator.Settings<Creator.PixelPerfect>.Instance.WorldPositionToScreenPixel(realCameraPosition);
                yield return new WaitForSecondsRealtime(Time.unscaledDeltaTime);
            }
        }

        private void InstantiateMaskFall()
        {
            // Without an equipped mask, there is nothing to knock off.
            if (player.PlayerStatus.ReadOnlyPlayerStatusData.EquippedMask == TowerMask.None)
            {
                return;
            }

            TestPropDebris tempDebris = Instantiate(maskFallPropPrefab, player.transform.position, Quaternion.identity);
            // The push is maskFallForce along maskForceDirection after that direction is
            // normalized.
            tempDebris.GetComponent<Rigidbody2D>().AddForce(maskFallForce * Creator.Extensions.VectorExtensions.Normalized(maskForceDirection, 4));
            tempDebris.GetComponent<Creator.SpriteAnimator>().Play("Idle");
        }
    }
}
