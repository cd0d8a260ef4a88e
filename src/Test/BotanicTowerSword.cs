/*
 * Implements a weapon that fires two bouncing projectiles when each attack ends and keeps a pool
 * of trail effects for those projectiles to use. The projectiles come from a top anchor and a
 * bottom anchor. When `forward` is anything other than `Vector2.right`, both positions and
 * directions are mirrored on x. Projectiles draw trail effects through `IsTrailAvalible` and
 * `GetTrailObject`; each effect unsubscribes itself and goes back to the pool when its animation
 * ends. Live projectiles are tracked in a list so `ResetWeapon` can destroy them, and each
 * projectile removes itself from that list through its destroyed event. `Awake` must run before
 * any attack because it hooks the spawn handler and builds the list and the pool.
 */
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using System.Collections.Generic;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class BotanicTowerSword : Weapon
    {
        [Header("Botanic Tower Sword")]
        [SerializeField]
        private TestBotanicSwordProjectile projectilePrefab;
        [SerializeField]
        private TestHitVisualEffect trailPrefab;
        [SerializeField]
        private Transform topProjectileTransform;
        [SerializeField]
        private Transform bottomProjectileTransform;
        /// <summary>
        /// Rebound count given to both projectiles when `isFullChargeAttack` is set;
        /// `normalProjectileRebounds` is used otherwise.
        /// </summary>
        [SerializeField]
        private int fullStaminaProjectileRebounds;
        [SerializeField]
        private int normalProjectileRebounds;
        /// <summary>
        /// Launch direction used as is when facing right; for any other facing its x is negated
        /// before it is passed through `Normalized(4)`.
        /// </summary>
        [SerializeField]
        private Vector2 topProjectileDirection;
        [SerializeField]
        private Vector2 bottomProjectileDirection;

        [SerializeField]
        private GameObject trailRoot;
        [SerializeField]
        private int trailPoolCapacity;

        /// <summary>
        /// Projectiles that have been spawned and have not yet raised `OnProjectileDestroyed`.
        /// </summary>
        private List<TestBotanicSwordProjectile> shotProjectiles;
        private MonoBehaviourPool<TestHitVisualEffect> trailPool;

        protected override void Awake()
        {
            base.Awake();
            // Spawning is tied to the end of every attack, full-charge or not; the charge state
            // only changes the rebound count.
            OnAttackEnd += InstantiateProjectiles;
            shotProjectiles = new List<TestBotanicSwordProjectile>();
            // The wake-up callback subscribes `ReturnEffectToPool` each time an effect is handed
            // out and detaches it from `trailRoot`, so a placed trail stays where it was put
            // instead of moving with the root. The sleep callback puts the effect back under
            // `trailRoot` and deactivates it.
            trailPool = new MonoBehaviourPool<TestHitVisualEffect>(trailPrefab,
                                                                   trailRoot,
                                                                   trailPoolCapacity,
                                                                   wakeUpEffect =>
                                                                   {
                                                                       wakeUpEffect.gameObject.SetActive(true);
                                                                       wakeUpEffect.OnAnimationEnd += ReturnEffectToPool;
                                                                       wakeUpEffect.gameObject.transform.SetAsLastSibling();
                                                                       wakeUpEffect.transform.parent = null;
                                                                   },
                                                                   sleepingEffect =>
                                                                   {
                                                                       sleepingEffect.transform.parent = trailRoot.transform;
                                                                       sleepingEffect.gameObject.SetActive(false);
                                                                   });
        }

        private void ReturnEffectToPool(TestHitVisualEffect visualEffect)
        {
            // Unsubscribing here balances the subscription made on every wake-up; without it, a
            // reused effect would call this handler once for every time it had been taken from the
            // pool.
            visualEffect.OnAnimationEnd -= ReturnEffectToPool;
            visualEffect.gameObject.transform.SetAsLastSibling();
            trailPool.ReleaseObject(visualEffect);
        }

        /// <summary>
        /// Projectiles call this before `GetTrailObject`, so a trail is taken only when the pool
        /// has one free.
        /// </summary>
        public bool IsTrailAvalible()
        {
            return trailPool.IsObjectAvailable;
        }

        public TestHitVisualEffect GetTrailObject()
        {
            return trailPool.GetNewObject();
        }

        public override PlayerWeapon GetWeaponType()
        {
            return PlayerWeapon.Weapon6;
        }

        protected override void PlayAttackSound()
        {
            GameMaster.Instance.AudioManager.PlayFireTowerSwordAttackSound(audioPoint);
        }

        public override void ResetWeapon()
        {
            base.ResetWeapon();
            // Unity's overloaded null check skips projectiles whose game objects are already gone.
            foreach (TestBotanicSwordProjectile projectile in shotProjectiles)
            {
                if (projectile != null)
                {
                    Destroy(projectile.gameObject);
                }
            }
            // A new empty list replaces the old one. `Destroy` does not raise the projectiles'
            // destroyed event, so the handler never removes these entries itself.
            shotProjectiles = new List<TestBotanicSwordProjectile>();
        }

        public override void ChangeWeapon()
        {
            Hide();
            gameObject.SetActive(false);
        }

        private void InstantiateProjectiles()
        {
            // Mirrors the anchor across the weapon's own x by subtracting twice its local x. For
            // example, with the weapon at x = 10 and a local x of 0.5, the world x of 10.5 becomes
            // 9.5. This equals a true mirror only when the parent has no scale or rotation on x.
            Vector3 topProjectilePosition = forward == Vector2.right ? topProjectileTransform.position : topProjectileTransform.position.WithIncX(-2 * topProjectileTransform.localPosition.x);
            Vector3 bottomProjectilePosition = forward == Vector2.right ? bottomProjectileTransform.position : bottomProjectileTransform.position.WithIncX(-2 * bottomProjectileTransform.localPosition.x);
            // Only x is flipped, so a direction of (1, 0.5) becomes (-1, 0.5) when not facing
            // right.
            Vector2 topProjectileDir = forward == Vector2.right ? topProjectileDirection : topProjectileDirection.WithX(-topProjectileDirection.x);
            Vector2 bottomProjectileDir = forward == Vector2.right ? bottomProjectileDirection : bottomProjectileDirection.WithX(-bottomProjectileDirection.x);
            TestBotanicSwordProjectile projectile1 = Instantiate(projectilePrefab, topProjectilePosition, Quaternion.identity);
            projectile1.Initialize(isFullChargeAttack ? fullStaminaProjectileRebounds : normalProjectileRebounds, topProjectileDir.Normalized(4), this);
            // The destroyed handler is hooked before the projectile is added to the list; a
            // projectile's exit paths all raise the event before `Destroy`.
            projectile1.OnProjectileDestroyed += ProjectileDestroyedHandler;
            TestBotanicSwordProjectile projectile2 = Instantiate(projectilePrefab, bottomProjectilePosition, Quaternion.identity);
            projectile2.Initialize(isFullChargeAttack ? fullStaminaProjectileRebounds : normalProjectileRebounds, bottomProjectileDir.Normalized(4), this);
            projectile2.OnProjectileDestroyed += ProjectileDestroyedHandler;
            shotProjectiles.Add(projectile1);
            shotProjectiles.Add(projectile2);
        }

        private void ProjectileDestroyedHandler(TestBotanicSwordProjectile projectile)
        {
            shotProjectiles.Remove(projectile);
        }
    }
}
