/*
 * Runs a jump-and-fall attack: the boss hops backward and up, falls diagonally to a landing point,
 * then drifts to the far side while firing rays that travel back the way it came.
 * AttackPrerequisites both checks that the boss faces the player across centerPoint and stores the
 * drift end, so it must run before AttackRequirement. AttackRequirement records the start
 * position, tweens the jump, and calls DoAttack when the jump completes. DoAttack chains the fall
 * and drift tweens through currentTween and turns the boss around at the end.
 */
using DigitalRuby.Tween;

using Gamelogic.Extensions;

using ObveRio.Creator;

using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestKaizoElectricBossAttack4 : TestBossAttack
    {
        // Private Serialized
        [SerializeField]
        private Vector3 leftPoint;
        [SerializeField]
        private Vector3 leftAttackLandingPoint;
        [SerializeField]
        private Vector3 centerPoint;
        [SerializeField]
        private Vector3 rightPoint;
        [SerializeField]
        private Vector3 rightAttackLandingPoint;
        [SerializeField, NonNegative]
        private float jumpHeight;
        [SerializeField, NonNegative]
        private float horizontalDistance;
        [SerializeField, NonNegative]
        private float jumpUpTime;
        [SerializeField, NonNegative]
        private float fallDownTime;
        [SerializeField, NonNegative]
        private float driftTime;
        [SerializeField]
        private TestKaizoElectricBossAttackEffects attackEffectPrefab;

        [SerializeField]
        private float rayAttackTime;
        [SerializeField]
        private Vector2Int pixelRayAttackPosition;
        [SerializeField]
        private float rayMovementSpeed;
        [SerializeField]
        private bool showGizmos;

        // Private
        private Vector2 startingPosition;
        /// <summary>
        /// Drift destination, set as a side effect of AttackPrerequisites.
        /// </summary>
        private Vector2 attackEndPoint;

        #region Attack Methods
        // ============================================================
        // ============================================================
        public override bool AttackPrerequisites()
        {
            float playerPosX = player.transform.position.x;
            float bossPosX = boss.Position.x;

            // The boss must face the player; a boss facing away fails here.
            if(boss.Forward == Vector2.left && bossPosX < playerPosX)
            {
                return false;
            }

            if (boss.Forward == Vector2.right && bossPosX > playerPosX)
            {
                return false;
            }

            // Boss on the left half or at center: it aims for rightPoint and passes if the player
            // is on the right half. When the boss is exactly at center and this block does not
            // return, the next block overwrites attackEndPoint with leftPoint.
            if (bossPosX <= centerPoint.x)
            {
                attackEndPoint = rightPoint;

                if(playerPosX >= centerPoint.x)
                {
                    return true;
                }
            }

            if (bossPosX >= centerPoint.x)
            {
                attackEndPoint = leftPoint;

                if (playerPosX <= centerPoint.x)
                {
                    return true;
                }
            }

            return false;
        }


        // ============================================================
        // ============================================================
        public override void AttackRequirement()
        {
            startingPosition = boss.Position;

            // The jump goes against the facing direction. Example: a boss at (2, 0) facing right,
            // with horizontalDistance 3 and jumpHeight 4, gets an objective of (-1, 4).
            Vector2 objective = new Vector2(boss.Position.x - boss.Forward.x * horizontalDistance, startingPosition.y + jumpHeight);

            boss.BossAnimator.PlayPreJump(() =>
            {
                boss.BossAnimator.PlayBackJump();

                currentTween = TweenFactory.Tween(null, boss.Position.x, objective.x, jumpUpTime, TweenScaleFunctions.Linear, (progress) =>
                {
                    // Height rises linearly with the tween's progress while x follows the tweened
                    // value, so the path is a straight diagonal.
                    float posY = progress.CurrentProgress * jumpHeight + startingPosition.y;
                    boss.PixelPerfectTransform.Position = new Vector3(progress.CurrentValue, posY, 0);
                }, (completion) =>
                {
                    TestKaizoElectricBossAttackEffects boostEffect = Instantiate(attackEffectPrefab, boss.Position, Quaternion.identity);
                    attackEffects.Add(boostEffect.gameObject);

                    if(boss.Forward == Vector2.right)
                    {
                        boostEffect.Flip();
                    }

                    boostEffect.PlayBoostEffect();

                    DoAttack();
                });
            });
        }


        // ============================================================
        // ============================================================
        public override void DoAttack()
        {
            // Captured before the tween so the fall's top height stays fixed while the boss moves.
            Vector3 fallStartingPosition = boss.Position;
            Vector3 playerPosition       = player.transform.position;

            // Rays spawn at boss.Position minus this offset, which is pixelRayAttackPosition.x
            // pixels ahead of the boss and pixelRayAttackPosition.y pixels below it. With pixel
            // size 0.0625 and (8, 4), that is 0.5 ahead and 0.25 below.
            Vector3 attackPosition = new Vector3(-pixelRayAttackPosition.x * Settings<PixelPerfect>.Instance.PixelSize * boss.Forward.x, 
                pixelRayAttackPosition.y * Settings<PixelPerfect>.Instance.PixelSize, 0);
            // Rays travel opposite to the boss's facing.
            Vector2 attackSpeed = -boss.Forward * rayMovementSpeed;

            boss.BossAnimator.PlayFall();
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayElectricKaizoBossFallingAttack(boss.AudioPoint);
            // Landing x depends only on facing; the boss still faces the way it did before the
            // backward jump.
            Vector2 landingPoint = boss.Forward == Vector2.left ? leftAttackLandingPoint : rightAttackLandingPoint;
            currentTween = TweenFactory.Tween(null, boss.Position.x, landingPoint.x, fallDownTime, TweenScaleFunctions.Linear, (progress) =>
            {
                // Y falls linearly from the top of the jump back to startingPosition.y, so by the
                // end it has dropped exactly the height it rose.
                float posY = (fallStartingPosition.y - progress.CurrentProgress * Mathf.Abs(fallStartingPosition.y - startingPosition.y));
                boss.PixelPerfectTransform.Position = new Vector3(progress.CurrentValue, posY, 0);
            }, (completion) =>
            {
                TestKaizoElectricBossAttackEffects rayEffect = Instantiate(attackEffectPrefab, boss.Position - attackPosition, Quaternion.identity);
                attackEffects.Add(rayEffect.gameObject);

                if (boss.Forward == Vector2.right)
                {
                    rayEffect.Flip();
                }

                rayEffect.PlayAttack3(attackSpeed, null);

                // Time since the last ray, captured by the drift's progress callback.
                float rayAttackTimer = 0;

                boss.BossAnimator.PlayDrift();

                currentTween = TweenFactory.Tween(null, boss.Position.x, attackEndPoint.x, driftTime, TweenScaleFunctions.Linear, (progress) =>
                {
                    // Adds Time.deltaTime on each progress callback, so the spacing assumes one
                    // callback per frame. Example: with rayAttackTime 0.3 and driftTime 1, extra
                    // rays appear about 0.3, 0.6 and 0.9 s into the drift, after the one fired at
                    // landing.
                    rayAttackTimer += Time.deltaTime;

                    boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
                    if(rayAttackTimer >= rayAttackTime)
                    {
                        rayEffect = Instantiate(attackEffectPrefab, boss.Position - attackPosition, Quaternion.identity);
                        attackEffects.Add(rayEffect.gameObject);

                        if (boss.Forward == Vector2.right)
                        {
                            rayEffect.Flip();
                        }

                        rayEffect.PlayAttack3(attackSpeed, null);

                        rayAttackTimer = 0;
                    }
                }, (onCompletion) =>
                {
                    boss.BossAnimator.PlayPreJumpReversed(() =>
                    {
                        boss.BossAnimator.PlayIdle();
                        OnAttackFinished();
                    });

                    // The flip runs right after the reverse pre-jump starts, so the boss faces the
                    // other way when the attack ends.
                    boss.Flip();
                });
            });
        }
        #endregion
    }
}
