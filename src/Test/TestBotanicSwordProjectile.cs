/*
 * Implements a projectile fired by `BotanicTowerSword`, which moves at a fixed speed, bounces a
 * limited number of times, and leaves pooled trail effects behind it. `Initialize` sets its
 * velocity, bounce budget and two absolute deadlines. Its trigger damages the first hittable it
 * reports and then destroys the projectile. `FixedUpdate` destroys it after `projectileMaxTime`
 * and otherwise asks the sword for a trail every `trailTime` seconds. Each exit path raises
 * `OnProjectileDestroyed` before `Destroy` so the sword can drop it from its list. `Initialize`
 * must be called right after instantiation, because `FixedUpdate` uses `sword`.
 */
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using System;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestBotanicSwordProjectile : SGMonoBehaviour
    {
        [SerializeField]
        private Rigidbody2D rigidBody2D;
        [SerializeField]
        private SpriteAnimator animator;
        [SerializeField]
        private OnTrigger2DAction trigger;
        [SerializeField]
        private float movementSpeed;
        [SerializeField]
        private int damage;
        [SerializeField]
        private float trailTime;
        [SerializeField]
        private float projectileMaxTime;

        /// <summary>
        /// Collisions still absorbed before the next one destroys the projectile; with `maxBounces`
        /// 2, the third collision destroys it.
        /// </summary>
        private int bouncesLeft;
        /// <summary>
        /// Absolute `Time.time` deadline for the next trail drop.
        /// </summary>
        private float trailTimer;
        /// <summary>
        /// Absolute `Time.time` deadline after which the projectile removes itself.
        /// </summary>
        private float projectileTimer;
        private BotanicTowerSword sword;

        public event Action<TestBotanicSwordProjectile> OnProjectileDestroyed;

        public void Initialize(int maxBounces, Vector2 direction, BotanicTowerSword sword)
        {
            this.sword = sword;
            bouncesLeft = maxBounces;
            // Speed comes only from `movementSpeed`; the caller's direction sets the heading.
            rigidBody2D.velocity = direction.Normalized(4) * movementSpeed;
            trigger.OnTriggerEnter += AttackEnemy;
            animator.Play("Idle");
            // Both deadlines are counted from `Initialize`; for example, `trailTime` 0.1 at
            // `Time.time` 5.0 gives a first trail after 5.1.
            trailTimer = Time.time + trailTime;
            projectileTimer = Time.time + projectileMaxTime;
        }

        private void AttackEnemy()
        {
            // Searches the parents of whatever collider the trigger last reported for an
            // `IHittable`.
            IHittable hittable = trigger.ObjectCollider.GetComponentInParent<IHittable>();
            hittable.TakeDamage(damage, transform.position);
            if (OnProjectileDestroyed != null)
            {
                OnProjectileDestroyed(this);
            }
            GameMaster.Instance.VisualEffectsController.PlayExplosionAnimation(transform.position);
            Destroy(gameObject);
        }

        private void FixedUpdate()
        {
            // Expiry is checked first, so an expired projectile leaves no final trail in the same
            // step.
            if (projectileTimer < Time.time)
            {
                if (OnProjectileDestroyed != null)
                {
                    OnProjectileDestroyed(this);
                }
                Destroy(gameObject);
            }
            else if (trailTimer < Time.time)
            {
                if (sword.IsTrailAvalible())
                {
                    TestHitVisualEffect trail = sword.GetTrailObject();
                    trail.transform.position = transform.position;
                    trail.StartAnimation("Green");
                }
                // The deadline moves forward even when the pool was empty, so that interval is
                // skipped rather than retried on every physics step.
                trailTimer = Time.time + trailTime;
            }
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            // A bounce only decrements the counter; the projectile is destroyed on the collision
            // that arrives once the counter has reached zero.
            if (bouncesLeft == 0)
            {
                if (OnProjectileDestroyed != null)
                {
                    OnProjectileDestroyed(this);
                }
                GameMaster.Instance.VisualEffectsController.PlayExplosionAnimation(transform.position);
                Destroy(gameObject);
            }
            else
            {
                bouncesLeft -= 1;
            }
        }
    }
}
