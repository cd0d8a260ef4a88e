/*
 * Runs a boss attack that starts only when boss and player stand on opposite sides of a center
 * point. The boss runs to a fixed spot on its own side, skids to a stop and fires a timed volley
 * of seven bullets toward the player, then repeatedly runs forward, skids and fires again until
 * numberOfAttacks volleys are done. AttackPrerequisites picks the spot and the facing, stored in
 * attackPosition and forward, and every later step reads them, so it must run before DoAttack. The
 * first run is a coroutine and later moves are chained tweens, with animation and tween callbacks
 * handing control to the next phase. Dust effects run in parallel coroutines that stop when
 * isBreaking or isShooting is cleared.
 */
using System.Collections;
using DigitalRuby.Tween;
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;
namespace ObveRio.LinkedMask.Test
{
    public class TestMasked3Attack7 : TestBossAttack
    {
        #region PRIVATE_VARIABLES
        [Header("Positions")]
        [SerializeField] private Vector3 centerPosition;
        [SerializeField] private Vector3 leftPosition;
        [SerializeField] private Vector3 rightPosition;
        [Header("Initial Movement")]
        [SerializeField] private float minimumDistance;
        [SerializeField] private float bossInitialMovementSpeed;
        [SerializeField] private float bossMovementSpeed;
        [SerializeField] private float movementSpeedDelta;
        [Header("Attack")]
        [SerializeField] private int attackDamage;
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
        [SerializeField] private int numberOfAttacks;
        [SerializeField] private float bulletsTime;
        [SerializeField] private float bulletsVelocity;
        [Header("Movement")]
        [SerializeField] private float movementDistance;
        [SerializeField] private float movementTime;
        [SerializeField] private float breakDistance;
        [SerializeField] private float breakTime;
        [Header("Run Effects")]
        [SerializeField] private Vector3 runDustAnimationLocalPosition;
        [SerializeField] private float runDustEffectInitialTime;
        [SerializeField] private float timeBetweenDustAnimations;
        [Header("Break Effects")]
        [SerializeField] private Vector3 breakAnimationLocalPosition;
        [SerializeField] private Vector3 dust5LocalPosition;
        [SerializeField] private int dust5PixelRange;
        [SerializeField] private float dust5Time;
        [Header("Shooting Effects")]
        [SerializeField] private Vector3 shootDustEffectLocalPosition;
        [SerializeField] private float effectSpeed;
        [SerializeField] private float shootDustTime;
        /// <summary>
        /// Facing for the whole attack, Vector3.left or Vector3.right, set in AttackPrerequisites;
        /// it sets the bullet direction, the sign of the shooting offset and the direction of runs
        /// and skids.
        /// </summary>
        private Vector3 forward;
        private Vector3 attackPosition;
        /// <summary>
        /// Counts finished volleys; it is reset in DoAttack and raised in the pullback callback.
        /// </summary>
        private int attacksCounter;
        private float currentMovementSpeed;
        /// <summary>
        /// Holds the next time a dust may spawn, for both the run dust in MoveToPosition and the
        /// shooting dust in ShootDustParticle; the two loops do not overlap because shooting starts
        /// only after the run loop has ended.
        /// </summary>
        private float animationTimer;
        /// <summary>
        /// True while a skid tween runs; BreakingAnimations keeps spawning dust until the tween
        /// completion clears it.
        /// </summary>
        private bool isBreaking;
        /// <summary>
        /// Cleared by Shoot after its last bullet, which ends the ShootDustParticle loop.
        /// </summary>
        private bool isShooting;
        #endregion
        #region PUBLIC_METHODS
        /// <summary>
        /// Both checks are strict, so a boss or player exactly on centerPosition.x makes the attack
        /// unavailable. Example: boss at x=5, player at x=-3 and center at 0 choose the right spot
        /// at the boss's current height, facing left.
        /// </summary>
        public override bool AttackPrerequisites()
        {
            var bossPosition = boss.transform.position;
            var playerPosition = player.transform.position;
            if (bossPosition.x > centerPosition.x && playerPosition.x < centerPosition.x)
            {
                attackPosition = rightPosition.WithY(bossPosition.y);
                forward = Vector3.left;
                return true;
            }
            if (bossPosition.x < centerPosition.x && playerPosition.x > centerPosition.x)
            {
                attackPosition = leftPosition.WithY(bossPosition.y);
                forward = Vector3.right;
                return true;
            }
            return false;
        }
        public override void AttackRequirement()
        {
            DoAttack();
        }
        /// <summary>
        /// Relies on attackPosition and forward from AttackPrerequisites. Within minimumDistance of
        /// the spot, the boss fires from where it stands and skips both the run and the skid;
        /// otherwise the run coroutine calls PrepareAttack itself.
        /// </summary>
        public override void DoAttack()
        {
            attacksCounter = 0;
            if (Vector3.Distance(boss.Position, attackPosition) <= minimumDistance)
            {
                boss.LookAtPosition(player.transform.position);
                PrepareAttack();
                return;
            }
            currentMovementSpeed = bossInitialMovementSpeed;
            attackCoroutines.Add(StartCoroutine(MoveToPosition()));
        }
        /// <summary>
        /// Moves the boss to attackPosition frame by frame, then starts a linear skid tween on x
        /// whose completion turns the boss to the player and starts the first volley.
        /// </summary>
        private IEnumerator MoveToPosition()
        {
            boss.LookAtPosition(attackPosition);
            boss.BossAnimator.PlayRun();
            // The first run dust appears runDustEffectInitialTime after the run starts, then every
            // timeBetweenDustAnimations, checked once per frame.
            animationTimer = Time.time + runDustEffectInitialTime;
            // Exact equality ends the loop because Vector3.MoveTowards returns the target itself
            // once the remaining distance fits in one step.
            while (boss.transform.position != attackPosition)
            {
                boss.transform.position = Vector3.MoveTowards(boss.transform.position, attackPosition, currentMovementSpeed * Time.deltaTime);
                if (animationTimer <= Time.time)
                {
                    InstantiateRunDustEffect();
                    animationTimer = Time.time + timeBetweenDustAnimations;
                }
                // Speed ramps toward bossMovementSpeed by movementSpeedDelta per frame, not per
                // second. Example: initial 2, target 6 and delta 1 reach full speed after four
                // frames.
                if (!currentMovementSpeed.Equals(bossMovementSpeed))
                {
                    currentMovementSpeed = Mathf.MoveTowards(currentMovementSpeed, bossMovementSpeed, movementSpeedDelta);
                }
                yield return null;
            }
            var initialPosition = boss.transform.position;
            // The skid goes breakDistance against forward: facing left (x=-1), an initial x of 10
            // and a breakDistance of 2 give a final x of 12.
            var finalPosition = initialPosition - forward * breakDistance;
            boss.BossAnimator.PlayBreak();
            isBreaking = true;
            attackCoroutines.Add(StartCoroutine(BreakingAnimations()));
            // Only x is tweened; y and z are taken from the boss's current position on every
            // update.
            currentTween = TweenFactory.Tween(null, initialPosition.x, finalPosition.x, breakTime, TweenScaleFunctions.Linear, progress =>
            {
                boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
            }, completion2 =>
            {
                isBreaking = false;
                boss.LookAtPosition(player.transform.position);
                PrepareAttack();
            });
        }
        /// <summary>
        /// Every volley starts here: the pre-attack animation plays, and its completion callback
        /// starts the loop animation together with the bullet and shooting-dust coroutines.
        /// </summary>
        private void PrepareAttack()
        {
            boss.BossAnimator.PlayPreAttack7(() =>
            {
                boss.BossAnimator.PlayLoopAttack7();
                // Shoot yields at its first WaitForSeconds before ShootDustParticle starts, so the
                // isShooting flag that the dust loop sets is cleared only after the seventh
                // bullet.
                attackCoroutines.Add(StartCoroutine(Shoot()));
                attackCoroutines.Add(StartCoroutine(ShootDustParticle()));
            });
        }
        private IEnumerator Shoot()
        {
            // The base point is taken once, so all seven bullets are placed relative to where the
            // boss stood when the volley began. Local x is authored for facing left: an
            // attackLocalPosition.x of 0.5 stays 0.5 with forward left and becomes -0.5 with
            // forward right.
            var position = boss.transform.position + attackLocalPosition.WithX(-attackLocalPosition.x * forward.x);
            // Each wait counts from the previous bullet, so with every timeBeforeAttack at 0.2 the
            // bullets leave at 0.2, 0.4 and so on up to 1.4 seconds. The 2D offsets are added
            // without mirroring by forward.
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
            // Stops the shooting dust as soon as the last bullet is out, before the end wait and
            // the pullback.
            isShooting = false;
            yield return new WaitForSeconds(timeBeforeAttackEnd);
            // With numberOfAttacks at 1 or below, the first increment ends the attack, so at least
            // one volley fires. With 3, volleys one and two are each followed by MoveForward,
            // which leads back to PrepareAttack.
            boss.BossAnimator.PlayAttack7Pullback(() =>
            {
                attacksCounter++;
                if (attacksCounter < numberOfAttacks)
                {
                    boss.BossAnimator.PlayIdle();
                    MoveForward();
                    return;
                }
                boss.BossAnimator.PlayIdle();
                OnAttackFinished();
            });
        }
        private IEnumerator ShootDustParticle()
        {
            // Zero makes the first dust spawn on the first frame, whatever time the run dust left
            // in this field.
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
        /// <summary>
        /// Bullets fly along forward at bulletsVelocity, and bulletsTime is passed with that
        /// velocity to the spawned attack.
        /// </summary>
        private void InstantiateBullet(Vector3 position)
        {
            var attack = Instantiate(attacksPrefab, position, Quaternion.identity);
            attack.Initialize(attackDamage, true);
            attack.PlayRandomBullet(forward * bulletsVelocity, bulletsTime);
            attackEffects.Add(attack.gameObject);
        }
        /// <summary>
        /// Runs the boss movementDistance along forward in movementTime, then chains a skid of
        /// breakDistance in the same direction; the next volley starts only when that skid
        /// completes, and the boss is not turned toward the player here.
        /// </summary>
        private void MoveForward()
        {
            var initialPosition = boss.transform.position;
            var finalPosition = initialPosition + forward * movementDistance;
            boss.BossAnimator.PlayRun();
            currentTween = TweenFactory.Tween(null, initialPosition.x, finalPosition.x, movementTime, TweenScaleFunctions.Linear, progress =>
                {
                    boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
                }, completion =>
                {
                    // The skid's start is read again from the transform after the run tween ends.
                    initialPosition = boss.transform.position;
                    finalPosition = initialPosition + forward * breakDistance;
                    boss.BossAnimator.PlayBreak();
                    isBreaking = true;
                    attackCoroutines.Add(StartCoroutine(BreakingAnimations()));
                    currentTween = TweenFactory.Tween(null, initialPosition.x, finalPosition.x, breakTime, TweenScaleFunctions.Linear, progress =>
                    {
                        boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
                    }, completion2 =>
                    {
                        isBreaking = false;
                        PrepareAttack();
                    });
                });
        }
        /// <summary>
        /// Spawns one dust4 at the start of a skid, then a dust5 every dust5Time until isBreaking
        /// is cleared, and finally destroys the dust4. The first dust5 appears only after one full
        /// dust5Time.
        /// </summary>
        private IEnumerator BreakingAnimations()
        {
            var breakAnimationTimer = Time.time + dust5Time;
            // Local offsets are authored for facing left; x is negated for facing right, and the
            // effect is flipped to match.
            var dustLocalPosition = breakAnimationLocalPosition.WithX(boss.Forward == Vector2.left ? breakAnimationLocalPosition.x : -breakAnimationLocalPosition.x);
            var dust4 = Instantiate(attacksPrefab, boss.gameObject, dustLocalPosition, Quaternion.identity);
            dust4.Initialize(0, false);
            dust4.PlayDust4();
            attackEffects.Add(dust4.gameObject);
            if (boss.Forward == Vector2.right) dust4.Flip();
            while (isBreaking)
            {
                if (breakAnimationTimer <= Time.time)
                {
                    breakAnimationTimer = Time.time + dust5Time;
                    dustLocalPosition = dust5LocalPosition.WithX(boss.Forward == Vector2.left ? dust5LocalPosition.x : -dust5LocalPosition.x);
                    // Jitter is in whole pixels: with dust5PixelRange 2, each axis shifts by one
                    // of -2 to 2 pixels times the pixel size.
                    dustLocalPosition.x += SGRandom.RangeIntInclusive(-dust5PixelRange, dust5PixelRange) * Settings<PixelPerfect>.Instance.PixelSize;
                    dustLocalPosition.y += SGRandom.RangeIntInclusive(-dust5PixelRange, dust5PixelRange) * Settings<PixelPerfect>.Instance.PixelSize;
                    var position = boss.transform.position + dustLocalPosition;
                    // Each dust5 is placed at a world position taken from the boss at spawn time.
                    var dust5 = Instantiate(attacksPrefab, position, Quaternion.identity);
                    dust5.Initialize(0, false);
                    dust5.PlayDust5();
                    attackEffects.Add(dust5.gameObject);
                    if (boss.Forward == Vector2.right) dust5.Flip();
                }
                yield return null;
            }
            // Only dust4 is destroyed here; the dust5 objects stay in attackEffects.
            Destroy(dust4.gameObject);
        }
        private void InstantiateRunDustEffect()
        {
            var position = boss.transform.position + runDustAnimationLocalPosition.WithX(boss.Forward == Vector2.left ? runDustAnimationLocalPosition.x : -runDustAnimationLocalPosition.x);
            var dust5 = Instantiate(attacksPrefab, position, Quaternion.identity);
            dust5.Initialize(0, false);
            dust5.PlayDust5();
            attackEffects.Add(dust5.gameObject);
            if (boss.Forward == Vector2.right) dust5.Flip();
        }
        /// <summary>
        /// Unlike the other dust effects, this one is initialized with attackDamage and given a
        /// velocity of effectSpeed opposite the boss's facing.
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
