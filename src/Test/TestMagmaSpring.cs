/*
 * Controls a magma spring's sprite animation and collider, and spawns pooled trail effects behind
 * it while it moves. Initialize must be called before anything else: it plays Start with the
 * collider off, subscribes DeathHandler to the collision component and builds the effect pool. The
 * pool's wake callback activates an effect, subscribes ReturnEffectToPool and records it as
 * active; its sleep callback deactivates the effect and reparents it under the pool root. The two
 * animation-change methods switch IsSmallAnimation and the collider, and trails spawn only while
 * IsSmallAnimation is false. Bounces and death are passed on to listeners through events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;

#pragma warning disable RCS1036 // Remove unnecessary blank line

namespace ObveRio.LinkedMask.Test
{
    public class TestMagmaSpring : MonoBehaviour
    {
        private enum SpringAnimations
        {
            Start,
            StartToIdle,
            Idle
        }

        #region Fields

        #region SerializedFields

        [Header("Components")]
        [SerializeField] private SpriteAnimator animator;
        [SerializeField] private CircleCollider2D springCollider;
        [SerializeField] private TestOnCollision2DAction springCollision;

        [Header("Trail")]
        [SerializeField] private TestHitVisualEffect trailEffectPrefab;
        /// <summary>
        /// Once the pool has no free effect, further trail requests are skipped rather than
        /// creating new ones.
        /// </summary>
        [SerializeField] private int effectsPoolCapacity;
        /// <summary>
        /// How far behind the spring, against the velocity, a trail effect appears.
        /// </summary>
        [SerializeField, NonNegative] private float trailDistance;
        [SerializeField, NonNegative] private float trailMaxPerpendicularDistance;
        [SerializeField] private float trailMovementSpeed;

        #endregion SerializedFields

        #region Events

        /// <summary>
        /// Bounce always passes false as the last argument.
        /// </summary>
        public event Action<Vector2, float, float, bool> OnMagmaBounce;
        public event Action OnDeath;

        #endregion Events

        #region Properties

        /// <summary>
        /// True while the spring shows its Start form; the collider is disabled during that time.
        /// </summary>
        public bool IsSmallAnimation { get; private set; }

        #endregion Properties

        private MonoBehaviourPool<TestHitVisualEffect> effectsPool;
        private GameObject effectsPoolsRoot;
        /// <summary>
        /// Effects currently taken from the pool; the wake callback adds to it and
        /// ReturnEffectToPool removes from it.
        /// </summary>
        private List<TestHitVisualEffect> activeVisualEffects;

        #endregion Fields

        #region Methods

        public void Initialize(GameObject effectsPoolsRoot)
        {
            this.effectsPoolsRoot = effectsPoolsRoot;

            animator.Play(SpringAnimations.Start.ToString());
            springCollider.enabled = false;
            springCollision.OnCollision += DeathHandler;
            IsSmallAnimation = true;

            activeVisualEffects = new List<TestHitVisualEffect>();

            effectsPool = new MonoBehaviourPool<TestHitVisualEffect>(trailEffectPrefab, effectsPoolsRoot, effectsPoolCapacity, wakeUpEffect =>
            {
                wakeUpEffect.gameObject.SetActive(true);
                wakeUpEffect.OnAnimationEnd += ReturnEffectToPool;
                wakeUpEffect.gameObject.transform.SetAsLastSibling();
                activeVisualEffects.Add(wakeUpEffect);
            }, sleepingEffect  =>
            {
                sleepingEffect.gameObject.SetActive(false);
                sleepingEffect.transform.parent = effectsPoolsRoot.transform;
            });
        }

        public void InstantiateTrail(Vector2 velocity)
        {
            if (IsSmallAnimation || velocity == Vector2.zero) return;

            // Example: velocity (3, 4) and trailDistance 2 give (-1.2, -1.6). The perpendicular
            // (1.6, -1.2) has the same length, so it is scaled by a random factor in
            // ±trailMaxPerpendicularDistance. The sideways shift is therefore up to trailDistance
            // times that value.
            var position = (-velocity.Normalized() * trailDistance);
            position += new Vector2(-position.y, position.x) * SGRandom.Range(-trailMaxPerpendicularDistance, trailMaxPerpendicularDistance);

            // The number is appended to "MagmaEffect" to form the animation name.
            int randomEffect = SGRandom.Range(1, 3);

            InstantiateTrailEffect("MagmaEffect" + randomEffect, position, velocity);
        }

        /// <summary>
        /// The handler is removed here because each wake adds it again, so a reused effect would
        /// otherwise receive it twice.
        /// </summary>
        private void ReturnEffectToPool(TestHitVisualEffect visualEffect)
        {
            activeVisualEffects.Remove(visualEffect);
            visualEffect.OnAnimationEnd -= ReturnEffectToPool;
            visualEffect.gameObject.transform.SetAsLastSibling();
            effectsPool.ReleaseObject(visualEffect);
        }

        private void InstantiateTrailEffect(string effectName, Vector3 position, Vector2 velocity)
        {
            if (!effectsPool.IsObjectAvailable) return;

            TestHitVisualEffect effect = effectsPool.GetNewObject();
            // The offset is set as a local position under the effect's current parent. The effect
            // is then detached, and assigning transform.parent keeps the world position, so the
            // effect stays there and moves on its own.
            effect.transform.localPosition = position;
            effect.transform.parent = null;
            effect.StartAnimation(effectName);
            effect.MoveOnDirection(-velocity.Normalized(), trailMovementSpeed);
        }

        /// <summary>
        /// The collider is enabled, and IsSmallAnimation cleared, only after the transition
        /// animation finishes, not when it starts.
        /// </summary>
        public void ChangeToIdleAnimation(Action onAnimationEnd = null)
        {
            animator.PlayOnce(SpringAnimations.StartToIdle.ToString(), () =>
            {
                animator.Play(SpringAnimations.Idle.ToString());
                IsSmallAnimation = false;
                springCollider.enabled = true;
                onAnimationEnd?.Invoke();
            });
        }

        /// <summary>
        /// Unlike ChangeToIdleAnimation, the flag and the collider switch off at once, before the
        /// transition plays.
        /// </summary>
        public void ChangeToStartAnimation(Action onAnimationEnd = null)
        {
            IsSmallAnimation = true;
            springCollider.enabled = false;

            animator.PlayOnce(SpringAnimations.StartToIdle.ToString(), () =>
            {
                animator.Play(SpringAnimations.Start.ToString());
                onAnimationEnd?.Invoke();
            });
        }

        public void Bounce(Vector2 direction, float forceMagnitude, float forceTime)
        {
            OnMagmaBounce?.Invoke(direction, forceMagnitude, forceTime, false);
        }

        /// <summary>
        /// Listeners are notified first; then every effect still out of the pool is destroyed
        /// instead of being released back to it.
        /// </summary>
        private void DeathHandler()
        {
            OnDeath?.Invoke();

            foreach (var effect in activeVisualEffects)
            {
                Destroy(effect.gameObject);
            }
        }

        #endregion Methods
    }
}
