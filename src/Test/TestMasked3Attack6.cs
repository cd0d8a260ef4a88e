/*
 * Plays a repeated attack in place. After a pre-attack animation, the boss loops an attack
 * animation pass by pass, each at the speed from attackSpeeds for the current count, then pulls
 * back and idles. Each pass and the pullback also spawn a damaging dust effect beside the boss.
 * Passes advance through the animator's completion callback, so attackCounter, reset in
 * AttackRequirement, is the only state carried between them.
 */
using System.Collections.Generic;
using Gamelogic.Extensions;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestMasked3Attack6 : TestBossAttack
    {
        #region Serialized Fields

        /// <summary>
        /// Compared with attackCounter after each pass, so at least one pass always runs; 2.5 gives
        /// three passes using attackSpeeds[0] to [2], and attackSpeeds needs that many entries.
        /// </summary>
        [SerializeField]
        private float numberOfAttacks;
        [SerializeField]
        private List<float> attackSpeeds;

        //  Effects ---------------------------------------------

        [Header("Effects")]
        [SerializeField]
        private TestMasked3AttacksAnimator effectAnimatorPrefab;
        [SerializeField]
        private Vector3 dustEffectLocalPosition;
        [SerializeField]
        private int dustDamage;

        #endregion

        #region Private Fields

        private int attackCounter;

        #endregion

        #region Attack Requirement

        public override bool AttackPrerequisites()
        {
            return !boss.IsBlinkedOut;
        }

        public override void AttackRequirement()
        {
            boss.LookAtPosition(player.transform.position);

            attackCounter = 0;
            
            DoAttack();
        }

        #endregion

        #region Do Attack

        //  Cada subida terá uma velocidade diferente
        public override void DoAttack()
        {
            boss.BossAnimator.PlayPreAttack6(() =>
            {
                AttackLoop();
            });
        }

        private void AttackLoop()
        {
            PlayDust6Animation();
            boss.BossAnimator.PlayAttack6Loop(attackSpeeds[attackCounter], () =>
            {
                attackCounter++;
                
                if (attackCounter < numberOfAttacks)
                    AttackLoop();
                else
                    AttackPullback();
            });
        }

        private void AttackPullback()
        {
            // The pullback adds one more dust after the last pass.
            PlayDust6Animation();
            
            boss.BossAnimator.PlayAttack6Pullback(() =>
            {
                boss.BossAnimator.PlayIdle();
                OnAttackFinished();
            });
        }

        private void PlayDust6Animation()
        {
            // The offset's x is mirrored when the boss faces right, while the flip below happens
            // when it faces left.
            var dustLocalPosition = dustEffectLocalPosition.WithX(boss.Forward == Vector2.right ? -dustEffectLocalPosition.x : dustEffectLocalPosition.x);
            
            var instance = Instantiate(effectAnimatorPrefab, boss.transform.position + dustLocalPosition, Quaternion.identity);
            instance.Initialize(dustDamage);
            
            //  Flip dust
            instance.PlayDust3();
            
            if (boss.Forward == Vector2.left) instance.Flip();
            
            attackEffects.Add(instance.gameObject);
        }

        #endregion
    }
}
