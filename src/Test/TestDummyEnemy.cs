/*
 * A stationary test enemy that, after Initialize hooks its trigger, raises OnEnemyHit with its
 * configured damage on every trigger enter. Its IHittable side is mostly inert: it reports itself
 * as a Prop, IsAlive returns false, TakeDamage returns Hit without changing anything, FullDamage
 * destroys the game object, and the bounce, push, stun and stop methods return at once.
 */
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestDummyEnemy : SGMonoBehaviour, IHittable
    {
        public delegate void EnemyHitDelegate(int damageValue);
        public event EnemyHitDelegate OnEnemyHit;

        [Header("Elements")]
        [SerializeField] private OnTrigger2DAction onTrigger2DAction;
        [SerializeField] private SpriteAnimator animator;
        [SerializeField] private Transform audioPoint;

        [Header("Configuration")]
        [SerializeField] private int damageValue;

        public void Initialize()
        {
            // subscribe to trigger enter
            onTrigger2DAction.OnTriggerEnter += DamageHandler;

            // set up initial state
            animator.Play("Idle");
        }

        private void DamageHandler()
        {
            // invoke delegate
            OnEnemyHit.Invoke(damageValue);
        }

        #region HittableImplementation

        public CharacterTypes GetCharacterType() => CharacterTypes.Prop;
        public Vector3 GetCharacterPosition() => transform.position;
        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public bool IsAlive()
        {
            return false;
        }

        public TestCharacterHitState TakeDamage(int damage, Vector3 attackerPosition)
        {
            // Both arguments are ignored; the enemy keeps no health, so every call gives the same
            // result.
            return TestCharacterHitState.Hit;
        }

        public void FullDamage()
        {
            // The only hittable call with an effect: the whole object is removed, not just hidden.
            Destroy(gameObject);
        }

        public void Bounce()
        {
            return;
        }

        public void Bounce(Vector2 forceDirection, float forceValue, float forceTimer, bool isResetBlink = false, bool isOverrideVelocity = true)
        {
            return;
        }

        public void Push(Vector2 forceDirection, float forceValue, float forceTime)
        {
            return;
        }

        public void Stun(float stunDuration)
        {
            return;
        }

        public void StopAllMovement()
        {
            return;
        }

        #endregion
    }
}
