/*
 * Drives a single boss attack effect: its animation, movement and hit. In Awake the effect hands
 * the animator its effect data and the collider's SetSizeAndOffset, and it hooks the trigger so
 * that any hit deals full damage. FixedUpdate can move the effect at a constant velocity, track a
 * target's x, or both, depending on two flags that the Play and Follow methods set. Most Play
 * methods run a clip once and destroy the GameObject when it ends; the overloads that take a
 * callback invoke it just before that. PreAttack6 and Attack6 use Play instead of PlayOnce, so
 * they never destroy the object.
 */
using System;
using Gamelogic.Extensions;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestKaizoElectricBossAttackEffects : Creator.SGMonoBehaviour
    {
        [SerializeField] private Creator.SpriteAnimator animator;
        [SerializeField] private Creator.PixelPerfectBoxCollider2D boxCollider2D;
        [SerializeField] private Creator.PixelPerfectTransform pixelTransform;
        [SerializeField] private Creator.EffectsAnimationCollectionData effectsCollection;
        [SerializeField] private Creator.OnTrigger2DAction attackTrigger;
        /// <summary>
        /// This is a distance per physics step, not per second, because it is not multiplied by
        /// fixedDeltaTime.
        /// </summary>
        [SerializeField] private float followMovementDelta;
        [SerializeField] private Transform audioPoint;

        private bool isMoving;
        private bool isFollowing;
        /// <summary>
        /// Velocity in world units per second, applied only while isMoving is set.
        /// </summary>
        private Vector2 movementSpeed;
        private Transform followObjective;
        public Creator.PixelPerfectTransform PixelTransform
        {
            get { return pixelTransform; }
        }

        private void Awake()
        {
            animator.SetEffectsData(effectsCollection, boxCollider2D.SetSizeAndOffset);
            isMoving = false;
            isFollowing = false;
            attackTrigger.OnTriggerEnter += KillPlayer;
        }

        private void FixedUpdate()
        {
            // The effect stays still until a moving Play overload or FollowObject turns on a flag.
            // Nothing in this file turns either flag off.
            if (!isMoving && !isFollowing)
            {
                return;
            }

            if (isMoving)
            {
                // With movementSpeed (3, 0) and a fixed step of 0.02 seconds, x grows by 0.06 on
                // each step.
                pixelTransform.Position += (movementSpeed * Time.fixedDeltaTime).To3DXY();
            }
            if (isFollowing)
            {
                // Only x follows the target; y stays put. With followMovementDelta 0.05 and a
                // 0.02-second step, the effect closes up to 2.5 units per second and stops exactly
                // on the target's x.
                float newXPosition = Mathf.MoveTowards(pixelTransform.Position.x, followObjective.position.x, followMovementDelta);
                pixelTransform.Position = new Vector3(newXPosition, pixelTransform.Position.y, 0);
            }
        }

        public float GetAnimationTotalTime(TestBossAttackEffects animation)
        {
            // The enum value's name is used as the clip key, so enum names must match the clip
            // names in the animator.
            return animator.GetAnimationDuration(animation.ToString());
        }

        public void FollowObject(Transform objective)
        {
            followObjective = objective;
            isFollowing = true;
        }

        private void DestroyObject()
        {
            Destroy(gameObject);
        }

        private void KillPlayer()
        {
            // The collider that entered, or one of its parents, is expected to carry an IHittable;
            // that object takes full damage.
            attackTrigger.ObjectCollider.GetComponentInParent<IHittable>().FullDamage();
        }

        public void Flip()
        {
            animator.Flip();
        }

        public void PlayAttack2Blink()
        {
            animator.PlayOnce(TestBossAttackEffects.Attack2Blink.ToString(), () =>
            {
                DestroyObject();
            });
            // The sound starts together with the animation, not when it ends.
            Creator.GlobalSingleton<GameMaster>.Instance.AudioManager.PlayElectricKaizoBossThunderAttackLong(audioPoint);
        }

        public void PlayAttack2Blink(Vector2 newMovementSpeed, Action onAnimationComplete = null)
        {
            animator.PlayOnce(TestBossAttackEffects.Attack2Blink.ToString(), () =>
            {
                if (onAnimationComplete != null)
                {
                    onAnimationComplete.Invoke();
                }
                // The callback runs before the object is destroyed, so it can still read this
                // effect's state.
                DestroyObject();
            });
            Creator.GlobalSingleton<GameMaster>.Instance.AudioManager.PlayElectricKaizoBossThunderAttackLong(audioPoint);
            isMoving = true;
            // The velocity is set after the animation starts, and movement begins on the next
            // FixedUpdate.
            movementSpeed = newMovementSpeed;
        }

        public void PlayAttack3()
        {
            animator.PlayOnce(TestBossAttackEffects.Attack3.ToString(), () =>
            {
                DestroyObject();
            });
            Creator.GlobalSingleton<GameMaster>.Instance.AudioManager.PlayElectricKaizoBossThunderAttackShort(audioPoint);
        }

        public void PlayAttack3(Vector2 newMovementSpeed, Action onAnimationComplete = null)
        {
            animator.PlayOnce(TestBossAttackEffects.Attack3.ToString(), () =>
            {
                if (onAnimationComplete != null)
                {
                    onAnimationComplete.Invoke();
                }
                DestroyObject();
            });
            Creator.GlobalSingleton<GameMaster>.Instance.AudioManager.PlayElectricKaizoBossThunderAttackShort(audioPoint);
            isMoving = true;
            movementSpeed = newMovementSpeed;
        }

        /// <summary>
        /// Attack4 never sets isMoving, so it plays wherever the effect is, or follows a target if
        /// FollowObject was called.
        /// </summary>
        public void PlayAttack4(Action onAnimationComplete = null)
        {
            animator.PlayOnce(TestBossAttackEffects.Attack4.ToString(), () =>
            {
                if (onAnimationComplete != null)
                {
                    onAnimationComplete.Invoke();
                }
                DestroyObject();
            });
            Creator.GlobalSingleton<GameMaster>.Instance.AudioManager.PlayElectricKaizoBossTargetMarked(audioPoint);
        }

        public void PlayAttack4Hit()
        {
            animator.PlayOnce(TestBossAttackEffects.Attack4Hit.ToString(), () =>
            {
                DestroyObject();
            });
            Creator.GlobalSingleton<GameMaster>.Instance.AudioManager.PlayElectricKaizoBossTargetMarkedHit(audioPoint);
        }

        public void PlayPreAttack6()
        {
            // This clip is started with Play rather than PlayOnce, so no destroy is scheduled
            // here.
            animator.Play(TestBossAttackEffects.PreAttack6.ToString());
        }

        public void PlayAttack6()
        {
            animator.Play(TestBossAttackEffects.Attack6.ToString());
        }

        public void PlayBoostEffect()
        {
            animator.PlayOnce(TestBossAttackEffects.BoostEffect.ToString(), () =>
            {
                DestroyObject();
            });
        }

        public void PlayBoostEffectHorizontal()
        {
            animator.PlayOnce(TestBossAttackEffects.BoostEffectHorizontal.ToString(), () =>
            {
                DestroyObject();
            });
        }
    }
}
