/*
 * Runs a grid-strike attack from the blinked-out state: it picks strike points, flashes an alert
 * at each in turn, then brings the boss back across the arena and strikes every point twice before
 * a last strike aimed at the player. AttackRequirement chooses the points and the side-dependent
 * spawn, drift and final positions, schedules the alerts, and schedules DoAttack after them.
 * DoAttack reveals the boss and chains a blink animation and two x tweens. Its last callback
 * schedules the strikes and PlayFinalAttack, whose animation callbacks end in OnAttackFinished.
 * selectedPoints is shared by both phases, so its order fixes the order of alerts and strikes.
 */
using DigitalRuby.Tween;

using Gamelogic.Extensions;

using ObveRio.Creator;
using ObveRio.Creator.Extensions;

using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestKaizoElectricBossAttack3 : TestBossAttack
    {
        // Private Serialized
        [SerializeField]
        private Vector3 leftPoint;
        [SerializeField]
        private Vector3 leftSpawnPoint;
        [SerializeField]
        private Vector3 leftDriftStopPoint;
        [SerializeField]
        private Vector3 centerPoint;
        [SerializeField]
        private Vector3 rightPoint;
        [SerializeField]
        private Vector3 rightSpawnPoint;
        [SerializeField]
        private Vector3 rightDriftStopPoint;

        /// <summary>
        /// The first and last lower points act as the two ends: exactly one of them is dropped,
        /// depending on the player's side.
        /// </summary>
        [SerializeField]
        private List<Vector3> attackLowerPoints;
        [SerializeField]
        private List<Vector3> attackUpperPoints;

        [SerializeField]
        private float attackTime;
        [SerializeField]
        private float driftTime;
        [SerializeField]
        private float stopDriftTime;
        [SerializeField]
        private float timeBetweenAlerts;
        [SerializeField]
        private float timeBetweenAttacks;
        [SerializeField]
        private float timeSecondAttack;

        [SerializeField]
        private TestKaizoElectricBossAttackEffects attackEffectPrefab;
        [SerializeField]
        private bool showGizmos;

        // Private
        private List<Vector3> selectedPoints;
        private Vector3 spawnPoint;
        private Vector3 stopDriftPoint;
        private Vector3 finalBossPosition;


        #region Attack Methods
        // ============================================================
        // ============================================================
        public override bool AttackPrerequisites()
        {
            return boss.IsBlinkedOut;
        }


        // ============================================================
        // ============================================================
        public override void AttackRequirement()
        {
            // A copy is built so the removals below leave the serialized list untouched.
            selectedPoints = new List<Vector3>();
            foreach(Vector3 point in attackLowerPoints)
            {
                selectedPoints.Add(point);
            }

            if(player.transform.position.x > centerPoint.x)
            {
                // Player right of center: the last lower point is dropped, then one random point.
                // Random.Range with int arguments excludes the maximum, so with 5 lower points the
                // copy [0,1,2,3] loses an index in 0..2 and point 3 always stays. List.Remove
                // deletes the first entry with an equal value.
                selectedPoints.Remove(attackLowerPoints[attackLowerPoints.Count - 1]);
                int index = UnityEngine.Random.Range(0, selectedPoints.Count - 1);
                selectedPoints.Remove(selectedPoints[index]);

                // The boss spawns on the left, drifts right, ends at rightPoint on the player's
                // side, and is turned with FlipLeft.
                spawnPoint = leftSpawnPoint;
                stopDriftPoint = rightDriftStopPoint;
                finalBossPosition = rightPoint;

                boss.FlipLeft();
            }
            else
            {
                // Mirror case: the first lower point is dropped, then a random index from 1 to
                // Count - 1, so the point that was second in the lower list always stays.
                selectedPoints.Remove(attackLowerPoints[0]);
                int index = UnityEngine.Random.Range(1, selectedPoints.Count);
                selectedPoints.Remove(selectedPoints[index]);

                spawnPoint = rightSpawnPoint;
                stopDriftPoint = leftDriftStopPoint;
                finalBossPosition = leftPoint;

                boss.FlipRight();
            }

            // All upper points are kept; the combined list is shuffled once, and that order is
            // used for both alerts and strikes.
            selectedPoints = selectedPoints.Concat(attackUpperPoints).Shuffle().ToList();
            int n = 1;
            foreach(Vector3 point in selectedPoints)
            {
                // Alert k fires at timeBetweenAlerts * k, with k starting at 1; foreach gives each
                // closure its own point.
                attackCoroutines.Add(Invoke(() => SpawnAlert(point), timeBetweenAlerts * n));

                ++n;
            }

            // Here n is one past the last alert index, so DoAttack starts one interval after the
            // last alert plus the alert animation length. Example: 3 points 0.5 s apart give
            // alerts at 0.5, 1.0 and 1.5 s, and DoAttack at that length plus 2.0 s.
            attackCoroutines.Add(Invoke(DoAttack, attackEffectPrefab.GetAnimationTotalTime(TestBossAttackEffects.Attack4) + timeBetweenAlerts * n));
        }


        // ============================================================
        // ============================================================
        private void SpawnAlert(Vector3 point, System.Action onAnimationComplete = null)
        {
            TestKaizoElectricBossAttackEffects alertEffect = Instantiate(attackEffectPrefab, point, Quaternion.identity);
            attackEffects.Add(alertEffect.gameObject);

            alertEffect.PlayAttack4(onAnimationComplete);
        }


        // ============================================================
        // ============================================================
        private void SpawnAttack(Vector3 point)
        {
            TestKaizoElectricBossAttackEffects attackEffect = Instantiate(attackEffectPrefab, point, Quaternion.identity);
            attackEffects.Add(attackEffect.gameObject);

            attackEffect.PlayAttack4Hit();
        }


        // ============================================================
        // ============================================================
        private void SpawnAttackFliped(Vector3 point)
        {
            TestKaizoElectricBossAttackEffects attackEffect = Instantiate(attackEffectPrefab, point, Quaternion.identity);
            attackEffects.Add(attackEffect.gameObject);

            attackEffect.Flip();
            attackEffect.PlayAttack4Hit();
        }


        // ============================================================
        // ============================================================
        public override void DoAttack()
        {
            boss.BossAnimator.ShowSprite();
            boss.IsBlinkedOut = false;
            // Keeps the default height and takes only the x of spawnPoint.
            boss.PixelPerfectTransform.Position = boss.DefaultPosition.WithX(spawnPoint.x);

            boss.BossAnimator.PlayBlinkBackDrift(() =>
            {
                boss.BossAnimator.PlayBackDrift();

                // Both legs move only x, linearly: first to stopDriftPoint over driftTime, then to
                // finalBossPosition over stopDriftTime.
                currentTween = TweenFactory.Tween(null, boss.Position.x, stopDriftPoint.x, driftTime, TweenScaleFunctions.Linear, (progress) =>
                {
                    boss.PixelPerfectTransform.Position = new Vector3(progress.CurrentValue, boss.Position.y, 0);
                }, (completion) =>
                {
                    boss.BossAnimator.PlayPreJump(null);

                    currentTween = TweenFactory.Tween(null, boss.Position.x, finalBossPosition.x, stopDriftTime, TweenScaleFunctions.Linear, (progress) =>
                    {
                        boss.PixelPerfectTransform.Position = new Vector3(progress.CurrentValue, boss.Position.y, 0);
                    }, (onCompletion) =>
                    {
                        boss.BossAnimator.PlayAttack3();

                        int n = 0;
                        foreach (Vector3 point in selectedPoints)
                        {
                            // Point k is struck at timeBetweenAttacks * k and struck again,
                            // mirrored, timeSecondAttack later.
                            attackCoroutines.Add(Invoke(() => SpawnAttack(point), timeBetweenAttacks * n));
                            attackCoroutines.Add(Invoke(() => SpawnAttackFliped(point), timeBetweenAttacks * n + timeSecondAttack));

                            ++n;
                        }

                        // PlayFinalAttack fires together with the first strike on the last point.
                        attackCoroutines.Add(Invoke(PlayFinalAttack, timeBetweenAttacks * (n - 1)));
                    });
                });
            });
        }


        // ============================================================
        // ============================================================
        private void PlayFinalAttack()
        {
            // The player's position is read when the final attack starts, so the alert and the
            // strike land where the player was then.
            Vector3 playerPosition = player.transform.position;

            boss.BossAnimator.PlayAttack3Hold(null);

            SpawnAlert(playerPosition, () =>
            {
                SpawnAttack(playerPosition);

                // OnAttackFinished runs only after the end animation, which starts once the strike
                // has been spawned.
                boss.BossAnimator.PlayAttack3End(() =>
                {
                    boss.BossAnimator.PlayIdle();

                    OnAttackFinished();
                });
            });
        }
        #endregion
    }
}
