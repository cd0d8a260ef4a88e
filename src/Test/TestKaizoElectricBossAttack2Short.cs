/*
 * Runs a short dash attack for a boss that starts hidden: it reappears behind the player, dashes
 * toward and past them, then releases a row of moving rays while it slides to a stop.
 * AttackRequirement computes three x positions from the player and the pixel size, then places and
 * turns the boss. It starts a blink animation whose callback is DoAttack. DoAttack chains two
 * linear tweens through currentTween, spawns the rays between them, and clears IsBlinkedOut before
 * calling OnAttackFinished.
 */
using DigitalRuby.Tween;

using Gamelogic.Extensions;

using ObveRio.Creator;

using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestKaizoElectricBossAttack2Short : TestBossAttack
    {
        // Private Serialized
        [SerializeField]
        private Vector3 centerPoint;
        [SerializeField]
        private int pixelDistanceToPlayer;
        [SerializeField]
        private int pixelDashDistance;
        [SerializeField]
        private int pixelStopDistance;
        [SerializeField]
        private Vector2Int pixelRayAttackPosition;
        [SerializeField]
        private int pixelRayDistance;
        [SerializeField]
        private int numberOfRays;
        [SerializeField]
        private float rayMovementSpeed;
        [SerializeField]
        private float attackTime;
        [SerializeField]
        private float stopTime;
        [SerializeField]
        private float timeBetweenRays;
        [SerializeField]
        private TestKaizoElectricBossAttackEffects attackEffectPrefab;

        // Private
        private Vector3 spawnPoint;
        private Vector3 driftEndPoint;
        private Vector3 stopPoint;

        #region Attack Methods
        // ============================================================
        // ============================================================
        public override bool AttackPrerequisites()
        {
            // Passes only while the boss is blinked out; the blink-out attack sets this flag and
            // this attack clears it at the end.
            return boss.IsBlinkedOut;
        }


        // ============================================================
        // ============================================================
        public override void AttackRequirement()
        {
            Vector3 playerPosition = player.transform.position;
            // Forward points from the player's side toward centerPoint: a player right of center
            // gives Vector2.left.
            Vector2 forward = playerPosition.x > centerPoint.x ? Vector2.left : Vector2.right;
            // The boss appears pixelDistanceToPlayer pixels behind the player along forward, at
            // its default height. Example with pixel size 0.0625, player x 3, centerPoint x 0 and
            // a distance of 32: forward is left, so spawn x is 3 + 2 = 5.
            spawnPoint = boss.DefaultPosition.
                WithX(playerPosition.x - forward.x * pixelDistanceToPlayer * Settings<PixelPerfect>.Instance.PixelSize);

            // Continuing the example, a dash of 48 pixels gives 5 - 3 = 2, so the dash passes
            // through the player's x.
            driftEndPoint = spawnPoint.WithX(spawnPoint.x + forward.x * pixelDashDistance * Settings<PixelPerfect>.Instance.PixelSize);

            // A stop distance of 16 pixels then gives 2 - 1 = 1, still moving the same way.
            stopPoint = driftEndPoint.WithX(driftEndPoint.x + forward.x * pixelStopDistance * Settings<PixelPerfect>.Instance.PixelSize);

            // After this turn boss.Forward equals forward, which DoAttack relies on for ray
            // offsets, speed and flips.
            if (forward != boss.Forward)
            {
                boss.Flip();
            }

            boss.PixelPerfectTransform.Position = spawnPoint;
            boss.BossAnimator.ShowSprite();
            boss.BossAnimator.PlayBlinkAttack2(DoAttack);
        }


        // ============================================================
        // ============================================================
        public override void DoAttack()
        {
            boss.BossAnimator.PlayAttack2();
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayElectricKaizoBossAttack2(boss.AudioPoint);

            // First leg: only x moves, linearly from the current x to driftEndPoint over
            // attackTime.
            currentTween = TweenFactory.Tween(null, boss.Position.x, driftEndPoint.x, attackTime, TweenScaleFunctions.Linear, (progress) =>
            {
                boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
            }, (completion) =>
            {
                boss.BossAnimator.PlayPreJump(null);

                // Ray i is spawned at boss.Position minus rayPosition, which places it
                // pixelRayAttackPosition.x plus i times pixelRayDistance pixels ahead of the boss
                // and pixelRayAttackPosition.y pixels below it.
                Vector3 attackPosition = new Vector3(-pixelRayAttackPosition.x * Settings<PixelPerfect>.Instance.PixelSize * boss.Forward.x,
                    pixelRayAttackPosition.y * Settings<PixelPerfect>.Instance.PixelSize, 0);
                Vector2 attackSpeed = boss.Forward * rayMovementSpeed;

                for(int i = 0; i < numberOfRays; i++)
                {
                    Vector3 rayPosition = attackPosition.WithX(attackPosition.x - boss.Forward.x * pixelRayDistance * Settings<PixelPerfect>.Instance.PixelSize * i);
                    TestKaizoElectricBossAttackEffects rayEffect = Instantiate(attackEffectPrefab, boss.Position - rayPosition, Quaternion.identity);
                    attackEffects.Add(rayEffect.gameObject);

                    if(boss.Forward == Vector2.left)
                    {
                        rayEffect.Flip();

                    }

                    // Ray i starts after timeBetweenRays * i seconds, so the first starts at once;
                    // each closure holds its own rayEffect, and the handles are kept in
                    // attackCoroutines.
                    attackCoroutines.Add(Invoke(() => rayEffect.PlayAttack2Blink(attackSpeed, null), timeBetweenRays * i));
                }

                // Second leg runs from driftEndPoint to stopPoint over stopTime while the rays are
                // already moving.
                currentTween = TweenFactory.Tween(null, boss.Position.x, stopPoint.x, stopTime, TweenScaleFunctions.Linear, (progress) =>
                {
                    boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
                }, (onCompletion) =>
                {
                    boss.BossAnimator.PlayIdle();
                    // After this, AttackPrerequisites here and in TestKaizoElectricBossAttack3
                    // returns false until the boss blinks out again.
                    boss.IsBlinkedOut = false;
                    OnAttackFinished();
                });
            });
        }
        #endregion
    }
}
