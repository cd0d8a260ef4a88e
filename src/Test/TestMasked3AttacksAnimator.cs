/*
 * Drives one boss attack effect object: it plays named sprite animations, can move through a
 * rigidbody velocity, and applies damage and raises an event when its trigger touches the player.
 * Initialize must run before any hit can register, since it connects the trigger to HitPlayer and
 * passes the animator the effect data along with the collider's SetSizeAndOffset as a callback.
 * Most Play methods destroy the object when their clip ends or after a timer, while the Rock4 and
 * Rock5 AndHide variants only hide it so it can be shown again.
 */
using System;
using ObveRio.Creator;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ObveRio.LinkedMask.Test
{
    public class TestMasked3AttacksAnimator : SGMonoBehaviour
    {
        [SerializeField] private SpriteAnimator animator;
        [SerializeField] private OnTrigger2DAction attackTrigger;
        [SerializeField] private PixelPerfectBoxCollider2D attackCollider;
        [SerializeField] private EffectsAnimationCollectionData attackEffects;
        [SerializeField] private Rigidbody2D rigidBody2D;
        [Header("Bullets")]
        [SerializeField] private int numberOfBullets;
        
        /// <summary>
        /// Raised after damage is applied on each trigger hit, before any self-destruction.
        /// </summary>
        public event Action OnAttackHit;
        
        private int attackDamage;
        private bool destroyOnHit;

        public void Initialize(int damage, bool destroyOnHit = false)
        {
            animator.SetEffectsData(attackEffects,
                attackCollider.SetSizeAndOffset);

            // Subscribed with +=, so each further call to Initialize adds one more HitPlayer run
            // per trigger.
            attackTrigger.OnTriggerEnter += HitPlayer;
            attackDamage = damage;
            this.destroyOnHit = destroyOnHit;
        }

        private void HitPlayer()
        {
            // The Player is looked up among the parents of the collider that entered the trigger.
            Player player = attackTrigger.ObjectCollider.GetComponentInParent<Player>();
            player.TakeDamage(attackDamage, transform.position);
            if (OnAttackHit != null)
            {
                OnAttackHit();
            }

            if (destroyOnHit)
            {
                Destroy(gameObject);
            }
        }

        public void PlayBullet1(Vector2 velocity)
        {
            animator.Play(Masked3Attacks.Bullet1.ToString());
            rigidBody2D.velocity = velocity;
        }
        
        public void PlayBullet2(Vector2 velocity)
        {
            animator.Play(Masked3Attacks.Bullet2.ToString());
            rigidBody2D.velocity = velocity;
        }
        
        public void PlayBullet3(Vector2 velocity)
        {
            animator.Play(Masked3Attacks.Bullet3.ToString());
            rigidBody2D.velocity = velocity;
        }
        
        /// <summary>
        /// The clip name is the enum name Bullet followed by a number from 1 to numberOfBullets
        /// inclusive; e.g. a roll of 2 gives Bullet2. The object is destroyed after timeToDestroy
        /// seconds.
        /// </summary>
        public void PlayRandomBullet(Vector2 velocity, float timeToDestroy)
        {
            int attackNumber = SGRandom.RangeIntInclusive(1, numberOfBullets);
            animator.Play(Masked3Attacks.Bullet + attackNumber.ToString());
            rigidBody2D.velocity = velocity;
            Invoke(DestroyBullet, timeToDestroy);
        }

        private void DestroyBullet()
        {
            Destroy(gameObject);
        }

        public void PlayDust1()
        {
            animator.PlayOnce(Masked3Attacks.Dust1.ToString(), () => { Destroy(gameObject); });
        }
        
        public void PlayDust2()
        {
            animator.PlayOnce(Masked3Attacks.Dust2.ToString(), () => { Destroy(gameObject); });
        }

        /// <summary>
        /// Rock4 or Rock5 is picked once so that the attack and its pullback match; e.g. 5 plays
        /// Rock5 and then Rock5Pullback. The callback runs between the two clips, and both clips
        /// get durationScale.
        /// </summary>
        public void PlayRock4or5(Action OnAttackComplete, float durationScale = 1f)
        {
            int randomizedAttack = SGRandom.RangeIntInclusive(4, 5);
            animator.PlayOnce(Masked3Attacks.Rock.ToString() + randomizedAttack, () =>
            {
                if (OnAttackComplete != null)
                {
                    OnAttackComplete();
                }
                animator.PlayOnce(Masked3Attacks.Rock.ToString() + randomizedAttack + Masked3Attacks.Pullback.ToString(), () =>
                {
                    Destroy(gameObject);
                }, true, durationScale);
            }, true, durationScale);
        }
        
        /// <summary>
        /// Same attack, callback and pullback order with the fixed Rock1 clips; the callback runs
        /// before the pullback starts and before the object is destroyed.
        /// </summary>
        public void PlayRock1(Action OnAttackComplete)
        {
            animator.PlayOnce(Masked3Attacks.Rock1.ToString(), () =>
            {
                if (OnAttackComplete != null)
                {
                    OnAttackComplete();
                }
                animator.PlayOnce(Masked3Attacks.Rock1Pullback.ToString(), () =>
                {
                    Destroy(gameObject);
                });
            });
        }

        public void PlayDust5()
        {
            animator.PlayOnce(Masked3Attacks.Dust5.ToString(), () => { Destroy(gameObject); });
        }
        
        /// <summary>
        /// Loops Dust4 and never destroys itself, unlike PlayDust4Once.
        /// </summary>
        public void PlayDust4()
        {
            animator.Play(Masked3Attacks.Dust4.ToString());
        }
        
        public void PlayDust4Once()
        {
            animator.PlayOnce(Masked3Attacks.Dust4.ToString(), () => { Destroy(gameObject); });
        }

        
        public void PlayDust6()
        {
            animator.PlayOnce(Masked3Attacks.Dust6.ToString(), () => { Destroy(gameObject); });
        }
        
        public void PlayDust3()
        {
            animator.PlayOnce(Masked3Attacks.Dust3.ToString(), () => { Destroy(gameObject); });
        }
        
        public void PlayDust4(Vector2 velocity)
        {
            animator.PlayOnce(Masked3Attacks.Dust4.ToString(), () => { Destroy(gameObject); });
            rigidBody2D.velocity = velocity;
        }
        
        /// <summary>
        /// Shows the object and enables its collider, then hides both after the pullback instead of
        /// destroying the object, so it stays available for reuse.
        /// </summary>
        public void PlayRock4AndHide()
        {
            Show();
            animator.PlayOnce(Masked3Attacks.Rock4.ToString(), () =>
            {
                animator.PlayOnce(Masked3Attacks.Rock4Pullback.ToString(), () =>
                {
                    Hide();
                });
            });
        }
        
        public void PlayRock5AndHide()
        {
            Show();
            animator.PlayOnce(Masked3Attacks.Rock5.ToString(), () =>
            {
                animator.PlayOnce(Masked3Attacks.Rock5Pullback.ToString(), () =>
                {
                    Hide();
                });
            });
        }

        public void Flip()
        {
            animator.Flip();
        }

        /// <summary>
        /// Visuals and collider are toggled together, so hit detection follows visibility.
        /// </summary>
        public void Hide()
        {
            animator.VisualSpriteAnimatorImplementation.Hide();
            attackCollider.Disable();
        }

        public void Show()
        {
            animator.VisualSpriteAnimatorImplementation.Show();
            attackCollider.Enable();
        }
        
        /// <summary>
        /// Member names are used through ToString as animation clip names, so renaming a member
        /// changes which clip plays.
        /// </summary>
        private enum Masked3Attacks
        {
            Rock, Pullback,
            Rock1, Rock1Pullback,
            Rock2, Rock2Pullback,
            Rock3, Rock3Pullback,
            Rock4, Rock4Pullback,
            Rock5, Rock5Pullback,
            Rock6,
            Dust1,
            Dust2,
            Dust3,
            Dust4,
            Dust5,
            Dust6,
            Bullet1, Bullet2, Bullet3, Bullet
        }

    }
}
