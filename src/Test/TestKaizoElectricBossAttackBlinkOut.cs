/*
 * Makes the boss dash horizontally to a blink-out point behind it and vanish, leaving it in the
 * blinked-out state that AttackPrerequisites of TestKaizoElectricBossAttack2Short and
 * TestKaizoElectricBossAttack3 require. AttackRequirement picks the target from the facing and
 * calls DoAttack directly. DoAttack waits for the pre-blink animation, spawns a boost effect,
 * tweens x, then plays the blink-out animation.
 */
using DigitalRuby.Tween;

using ObveRio.Creator;

using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestKaizoElectricBossAttackBlinkOut : TestBossAttack
    {
        // Private Serialized
        [SerializeField]
        private Vector3 leftPoint;

        [SerializeField]
        private Vector3 leftBlinkOutPoint;

        [SerializeField]
        private Vector3 rightPoint;

        [SerializeField]
        private Vector3 rightBlinkOutPoint;

        [SerializeField]
        private float blinkOutTime;

        [SerializeField]
        private TestKaizoElectricBossAttackEffects attackEffectPrefab;

        [SerializeField]
        private Vector2Int pixelBoostPosition;


        [SerializeField]
        private bool showGizmos;

        // Private
        private Vector3 attackObjective;

        #region Attack Methods
        // ============================================================
        // ============================================================
        public override bool AttackPrerequisites()
        {
            if (boss.Position.x == leftPoint.x || boss.Position.x == rightPoint.x)
            {
                return true;
            }

            return true;
        }

        // ============================================================
        // ============================================================
        public override void AttackRequirement()
        {
            attackObjective = boss.Forward == Vector2.right ? leftBlinkOutPoint : rightBlinkOutPoint;
            DoAttack();
        }

        // ============================================================
        // ============================================================
        public override void DoAttack()
        {
            boss.BossAnimator.PlayPreBlinkOut(() =>
            {
                // Offset from pixelBoostPosition in world units, mirrored by facing; it is passed
                // negated to the Instantiate overload that takes the boss object.
                Vector3 attackPosition = new Vector3(pixelBoostPosition.x * Settings<PixelPerfect>.Instance.PixelSize * boss.Forward.x,
                    pixelBoostPosition.y * Settings<PixelPerfect>.Instance.PixelSize, 0);

                TestKaizoElectricBossAttackEffects boostEffect = Instantiate(attackEffectPrefab, boss.gameObject, -attackPosition, Quaternion.identity);
                attackEffects.Add(boostEffect.gameObject);

                if(boss.Forward == Vector2.right)
                {
                    boostEffect.Flip();
                }

                boostEffect.PlayBoostEffectHorizontal();

                currentTween = TweenFactory.Tween(null, boss.Position.x, attackObjective.x, blinkOutTime, TweenScaleFunctions.Linear, (progress) =>
               {
                   // The movement animation is requested on every progress callback, not once.
                   boss.BossAnimator.PlayBlinkOutMovement(null);
                   boss.PixelPerfectTransform.Position = new Vector3(progress.CurrentValue, boss.Position.y, 0);

               }, (completion) =>
               {
                   // IsBlinkedOut is set as soon as the dash ends, before this animation finishes.
                   // OnAttackFinished runs from the animation's callback, and the sprite is hidden
                   // right after it.
                   boss.BossAnimator.PlayBlinkOut(() =>
                   {
                       OnAttackFinished();
                       boss.BossAnimator.HideSprite();
                   });

                   boss.IsBlinkedOut = true;
               });
            });
        }
        #endregion
    }
}
