/*
 * Runs a stationary version of the volley attack. Whenever the boss is not blinked out, it turns
 * toward the player, plays the pre-attack animation once and fires numberOfAttacks timed volleys
 * of seven bullets from where it stands, then pulls back and finishes. AttackRequirement fixes
 * forward from the player's side before DoAttack runs, and every later bullet and dust effect
 * reads it. Volleys are chained through coroutines: WaitForNextAttack starts Shoot and
 * ShootDustParticle, and Shoot either schedules the next WaitForNextAttack or ends the attack,
 * while isShooting tells the dust loop when to stop.
 */
using System.Collections;
using Gamelogic.Extensions;
using UnityEngine;
namespace ObveRio.LinkedMask.Test
{
    public class TestMasked3Attack7OnPosition : TestBossAttack
    {
        #region PRIVATE_VARIABLES
        [SerializeField] private int numberOfAttacks;
        [SerializeField] private int attackDamage;
        [SerializeField] private float timeBetweenAttacks;
        [Header("Attack")]
        [SerializeField] private Vector3 attackLocalPosition;
        [SerializeField] private float timeBeforeAttack1;
        [SerializeField] private Vector2 attack1PositionDiference;
        [SerializeField] private float timeBeforeAttack2;
        [SerializeField] private Vector2 attack2PositionDiference;
        [SerializeField] private float timeBeforeAttack3;
        [SerializeField] private Vector2 attack3PositionDiference;
        [SerializeField] private float timeBeforeAttack4;
        [SerializeField] private Vector2 attack4PositionDiference;
        [SerializeField] private float timeBeforeAttack5;
        [SerializeField] private Vector2 attack5PositionDiference;
        [SerializeField] private float timeBeforeAttack6;
        [SerializeField] private Vector2 attack6PositionDiference;
        [SerializeField] private float timeBeforeAttack7;
        [SerializeField] private Vector2 attack7PositionDiference;
        [SerializeField] private float timeBeforeAttackEnd;
        [SerializeField] private TestMasked3AttacksAnimator attacksPrefab;
        [SerializeField] private float bulletsTime;
        [SerializeField] private float bulletsVelocity;
        [Header("Shooting Effects")]
        [SerializeField] private Vector3 shootDustEffectLocalPosition;
        [SerializeField] private float effectSpeed;
        [SerializeField] private float shootDustTime;
        private Vector3 forward;
        private Vector3 attackPosition;
        private int attacksCounter;
        private bool isShooting;
        private float animationTimer;
        #endregion
        #region PUBLIC_METHODS
        public override bool AttackPrerequisites()
        {
            return !boss.IsBlinkedOut;
        }
        public override void AttackRequirement()
        {
            var bossPosition = boss.transform.position;
            var playerPosition = player.transform.position;
            // When boss and player share an x, forward is Vector3.right.
            forward = bossPosition.x > playerPosition.x ? Vector3.left : Vector3.right;
            boss.LookAtPosition(player.transform.position);
            // Mirrors the local offset's x for facing right, the same way Shoot computes its base
            // point.
            attackPosition = boss.transform.position + attackLocalPosition.WithX(-attackLocalPosition.x * forward.x);
            DoAttack();
        }
        public override void DoAttack()
        {
            // The counter is reset for each run of the attack and raised only after each volley's
            // end wait.
            attacksCounter = 0;
            PrepareAttack();
        }
        /// <summary>
        /// The pre-attack animation plays once per attack; later volleys keep the loop animation
        /// and go straight through WaitForNextAttack.
        /// </summary>
        private void PrepareAttack()
        {
            boss.BossAnimator.PlayPreAttack7(() =>
            {
                boss.BossAnimator.PlayLoopAttack7();
                attackCoroutines.Add(StartCoroutine(WaitForNextAttack()));
            });
        }
        private IEnumerator Shoot()
        {
            // The base point is read once per volley from the boss's current position; the 2D
            // offsets are added unmirrored, and each wait counts from the previous bullet.
            var position = boss.transform.position + attackLocalPosition.WithX(-attackLocalPosition.x * forward.x);
            yield return new WaitForSeconds(timeBeforeAttack1);
            InstantiateBullet(position + attack1PositionDiference.To3DXY());
            yield return new WaitForSeconds(timeBeforeAttack2);
            InstantiateBullet(position + attack2PositionDiference.To3DXY());
            yield return new WaitForSeconds(timeBeforeAttack3);
            InstantiateBullet(position + attack3PositionDiference.To3DXY());
            yield return new WaitForSeconds(timeBeforeAttack4);
            InstantiateBullet(position + attack4PositionDiference.To3DXY());
            yield return new WaitForSeconds(timeBeforeAttack5);
            InstantiateBullet(position + attack5PositionDiference.To3DXY());
            yield return new WaitForSeconds(timeBeforeAttack6);
            InstantiateBullet(position + attack6PositionDiference.To3DXY());
            yield return new WaitForSeconds(timeBeforeAttack7);
            InstantiateBullet(position + attack7PositionDiference.To3DXY());
            isShooting = false;
            yield return new WaitForSeconds(timeBeforeAttackEnd);
            // At numberOfAttacks 1 or below, the first volley ends the attack. Example with 3:
            // volleys one and two each schedule the next, and after the third the boss waits
            // timeBeforeAttackEnd once more before the pullback, so the final pause is twice that
            // time.
            attacksCounter++;
            if (attacksCounter < numberOfAttacks)
            {
                attackCoroutines.Add(StartCoroutine(WaitForNextAttack()));
            }
            else
            {
                yield return new WaitForSeconds(timeBeforeAttackEnd);
                boss.BossAnimator.PlayAttack7Pullback(() =>
                {
                    boss.BossAnimator.PlayIdle();
                    OnAttackFinished();
                });
            }
        }
        /// <summary>
        /// Every volley, including the first, waits timeBetweenAttacks before firing.
        /// </summary>
        private IEnumerator WaitForNextAttack()
        {
            yield return new WaitForSeconds(timeBetweenAttacks);
            attackCoroutines.Add(StartCoroutine(Shoot()));
            attackCoroutines.Add(StartCoroutine(ShootDustParticle()));
        }
        private IEnumerator ShootDustParticle()
        {
            // Zero makes the first dust appear on the first frame of the volley.
            animationTimer = 0.0f;
            isShooting = true;
            while (isShooting)
            {
                if (animationTimer <= Time.time)
                {
                    animationTimer = Time.time + shootDustTime;
                    InstantiateShootDustEffect();
                }
                yield return null;
            }
        }
        private void InstantiateBullet(Vector3 position)
        {
            var attack = Instantiate(attacksPrefab, position, Quaternion.identity);
            attack.Initialize(attackDamage, true);
            attack.PlayRandomBullet(forward * bulletsVelocity, bulletsTime);
            attackEffects.Add(attack.gameObject);
        }
        /// <summary>
        /// The dust is initialized with attackDamage and moves at effectSpeed opposite the boss's
        /// facing; when facing right, the local x offset is negated and the effect flipped.
        /// </summary>
        private void InstantiateShootDustEffect()
        {
            var dustLocalPosition = shootDustEffectLocalPosition.WithX(boss.Forward == Vector2.left ? shootDustEffectLocalPosition.x : -shootDustEffectLocalPosition.x);
            var position = boss.transform.position + dustLocalPosition;
            var dust4 = Instantiate(attacksPrefab, position, Quaternion.identity);
            dust4.Initialize(attackDamage, false);
            dust4.PlayDust4(boss.Forward * -effectSpeed);
            attackEffects.Add(dust4.gameObject);
            if (boss.Forward == Vector2.right) dust4.Flip();
        }
        #endregion
    }
}
