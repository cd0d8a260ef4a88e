/*
 * Plays one elementalist attack animation, resizing its attack collider through the animation's
 * effects data and damaging any hittable that enters the trigger. When the animation ends, it runs
 * the caller's completion callback and destroys itself, which TestElementalistAttacker uses to
 * chain the next attack.
 */
using System;
using DigitalRuby.Tween;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestElementalistAttack : SGMonoBehaviour
    {
        [SerializeField]
        private SpriteAnimator animator;

        [SerializeField]
        private EffectsAnimationCollectionData animationEffect;

        [SerializeField]
        private PixelPerfectBoxCollider2D attackCollider;

        [SerializeField]
        private OnTrigger2DAction attackTrigger;

        private int damage;

        public void Initialize(string animationName, Action onAttackComplete, int damage)
        {
            animator.SetEffectsData(animationEffect, attackCollider.SetSizeAndOffset);

            animator.Play(animationName, (() =>
                                          {
                                              onAttackComplete();
                                              Destroy(gameObject);
                                          }));

            this.damage = damage;

            attackTrigger.OnTriggerEnter += HitCharacter;
        }

        /// <summary>
        /// Each entry deals the damage passed to Initialize.
        /// </summary>
        private void HitCharacter()
        {
            IHittable character = attackTrigger.ObjectCollider.GetComponentInParent<IHittable>();
            character.TakeDamage(damage, transform.position);
        }
    }
}
