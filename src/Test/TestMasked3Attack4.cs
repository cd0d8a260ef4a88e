/*
 * Runs a leap-and-slam boss attack. The target x is the player's, clamped to two limit points; the
 * boss arcs there and falls back to its default height. On landing it sends two chains of damaging
 * particles outward in opposite directions. Control moves through animator callbacks and tween
 * completions from AttackRequirement to DoAttack to AttackPlayer. Each particle spawns the next
 * one a fixed step further once its animation reports back, until the step would leave the
 * particle limits. OnAttackFinished runs after the pullback animation, without waiting for the
 * particle chains.
 */
using DigitalRuby.Tween;
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestMasked3Attack4 : TestBossAttack
    {
        #region Serialized Fields

        //  Limits ---------------------------------------------

        [Header("Attack 4 Limits")]
        [SerializeField]
        private Vector3 leftAttack4Limit;
        [SerializeField]
        private Vector3 rightAttack4Limit;

        //  Jump ---------------------------------------------

        [Header("Jump")]
        [SerializeField]
        private AnimationCurve jumpAnimation;
        [SerializeField]
        private float jumpTime;
        [SerializeField]
        private float jumpHeight;

        //  Fall Attack ---------------------------------------------

        [Header("Fall Attack")]
        [SerializeField]
        private AnimationCurve fallAnimation;
        [SerializeField]
        private float fallTime;

        //  Particles ---------------------------------------------

        [Header("Particles")]
        [SerializeField]
        private TestMasked3AttacksAnimator attackParticlePrefab;
        [SerializeField]
        private Vector3 leftParticleLimit;
        [SerializeField]
        private Vector3 rightParticleLimit;
        [SerializeField]
        private int attackDamage;
        [SerializeField]
        private float firstParticleDistance;
        [SerializeField]
        private float particleDistance;
        [SerializeField]
        private float particleHeight;
        [SerializeField]
        private Vector3 jumpAnimationLocalPosition;
        [SerializeField]
        private Vector3 fallAnimationLocalPositionLeft;
        [SerializeField]
        private Vector3 fallAnimationLocalPositionRight;

        #endregion

        #region Private Fields

        /// <summary>
        /// Landing point chosen in AttackRequirement; the arc uses only its x.
        /// </summary>
        private Vector3 attackPosition;

        #endregion

        #region Attack Requirement

        public override bool AttackPrerequisites()
        {
            return !boss.IsBlinkedOut;
        }

        public override void AttackRequirement()
        {
            // Outside the limits the whole limit vector is used, otherwise the player's position;
            // with limits at x=-6 and 6 and the player at x=9, the right limit is chosen.
            if (player.transform.position.x < leftAttack4Limit.x)
                attackPosition = leftAttack4Limit;
            else if (player.transform.position.x > rightAttack4Limit.x)
                attackPosition = rightAttack4Limit;
            else
                attackPosition = player.transform.position;

            DoAttack();
        }

        #endregion

        #region Do Attack

        public override void DoAttack()
        {
            var initialPosition = boss.transform.position;

            boss.LookAtPosition(attackPosition);
            boss.BossAnimator.PlayPreJump(() =>
            {
                boss.BossAnimator.PlayJump();
                InstantiateJumpEffect();

                currentTween = TweenFactory.Tween(null, 0, 1, jumpTime, TweenScaleFunctions.Linear,
                    progress =>
                    {
                        // Height follows the curve while x moves linearly from the start toward
                        // the target; z is forced to 0.
                        var height = initialPosition.y + (jumpAnimation.Evaluate(progress.CurrentProgress) * jumpHeight);

                        var positionX = Mathf.Lerp(initialPosition.x, attackPosition.x, progress.CurrentProgress);

                        boss.PixelPerfectTransform.Position = new Vector3(positionX, height, 0);
                    },
                    onCompletion =>
                    {
                        // After the pre-attack animation, the fall tween and the loop animation
                        // start together.
                        boss.BossAnimator.PlayPreAttack4(() =>
                        {
                            AttackPlayer();
                            boss.BossAnimator.PlayAttack4Loop();
                        });
                    });
            });
        }

        private void AttackPlayer()
        {
            currentTween = TweenFactory.Tween(null, 0, 1, fallTime, TweenScaleFunctions.Linear,
                progress =>
                {
                    // The fall is measured from the default height and keeps the x the jump
                    // reached.
                    var height =
                        boss.DefaultPosition.y + (fallAnimation.Evaluate(progress.CurrentProgress) * jumpHeight);

                    boss.PixelPerfectTransform.Position = boss.transform.position.WithY(height);
                },
                onCompletion =>
                {
                    InstantiateFallEffect(fallAnimationLocalPositionLeft, true);
                    InstantiateFallEffect(fallAnimationLocalPositionRight, false);
                    
                    // The attack finishes when the pullback animation ends, after the boss turns
                    // toward the player.
                    boss.BossAnimator.PlayAttack4Pullback(() =>
                    {
                        boss.LookAtPosition(player.transform.position);
                        boss.BossAnimator.PlayIdle();
                        OnAttackFinished();
                    });

                    // The two chains start firstParticleDistance to each side at particleHeight
                    // and step outward by particleDistance.
                    var startPosition =
                        boss.transform.position.WithY(particleHeight)
                            .WithIncX(-firstParticleDistance);
                    
                    InstantiateParticle(startPosition, -particleDistance);
                    
                    startPosition =
                        boss.transform.position.WithY(particleHeight)
                            .WithIncX(firstParticleDistance);
                    
                    InstantiateParticle(startPosition, particleDistance);
                });
        }

        /// <summary>
        /// Chains itself: when the rock animation reports back, the next particle is placed
        /// particleDirection further along x, but only while that x stays within the particle
        /// limits, inclusive. Starting at x=2 with a step of 1.5 and a right limit of 6 gives
        /// particles at 2, 3.5 and 5, and the chain stops at 6.5. The first particle of each chain
        /// skips this check.
        /// </summary>
        private void InstantiateParticle(Vector3 position, float particleDirection)
        {
            var instance = Instantiate(attackParticlePrefab,
                position, Quaternion.identity);

            instance.Initialize(attackDamage);

            attackEffects.Add(instance.gameObject);

            //  Flipping ------------------------------

            if (particleDirection > 0) instance.Flip();
            
            instance.PlayRock4or5(() =>
            {
                var newPosition = position.WithIncX(particleDirection);

                if (newPosition.x <= rightParticleLimit.x)
                {
                    if (newPosition.x >= leftParticleLimit.x)
                        InstantiateParticle(newPosition, particleDirection);
                }
            }, 1f);
        }

        #endregion

        #region Effects

        private void InstantiateJumpEffect()
        {
            // The offset is kept as configured unless the boss faces right; then its x is mirrored
            // and the effect is flipped.
            var jumpLocalEffectPosition = jumpAnimationLocalPosition.WithX(boss.Forward == Vector2.right ? -jumpAnimationLocalPosition.x : jumpAnimationLocalPosition.x);

            var instance = Instantiate(attackParticlePrefab,
                boss.transform.position + jumpLocalEffectPosition, Quaternion.identity);

            instance.Initialize(attackDamage);
            instance.PlayDust6();

            if (boss.Forward == Vector2.right) instance.Flip();

            attackEffects.Add(instance.gameObject);
            
            boss.BossAnimator.PlayJump();
        }

        private void InstantiateFallEffect(Vector3 position, bool isLeft)
        {
            var instance = Instantiate(attackParticlePrefab,
                boss.transform.position + position, Quaternion.identity);

            instance.Initialize(attackDamage);
            instance.PlayDust4Once();
            
            // The left-side landing dust is flipped.
            if (isLeft) instance.Flip();

            attackEffects.Add(instance.gameObject);
        }

        #endregion
    }
}
