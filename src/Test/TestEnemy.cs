/*
 * Keeps an enemy's common life cycle as a small set of flags: TakeDamage either starts a hit,
 * immune until RecoverFromHit, or calls PlayDeath; GetStunned sets a timer that Update watches;
 * and once dying, Update flickers the sprite, explodes and deactivates the object. Initialize
 * records the starting position and facing, runs the subclass's InitializeInternalData and then
 * ResetState, which stops tracked coroutines, restores HP, flags, facing, sprite and collider, and
 * finally calls ResetInternalData. Subclasses react through the protected events and keep their
 * own checkpoint data through the abstract save and reset hooks.
 */
using System;
using System.Collections.Generic;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// Base of the enemies: hit points, hits, stun, death and the checkpoint state. A hit plays "Hitted" and
    /// leaves the enemy immune until the clip ends; a stun lasts its duration; at 0 HP the enemy flickers for
    /// deathTime, explodes and is deactivated until the next checkpoint reset brings it back.
    /// </summary>
    public abstract class TestEnemy : SGMonoBehaviour, IResettable
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [Header("Enemy Elements")]
        [SerializeField]
        protected TestEnemyAnimator animator;
        [SerializeField]
        protected PixelPerfectBoxCollider2D enemyCollider;
        [SerializeField]
        protected Transform audioPoint;

        [Header("Enemy Stats")]
        [SerializeField]
        protected int maxHP;
        [SerializeField]
        protected Vector2 forward = Vector2.left;
        [SerializeField]
        private float deathTime;
        [SerializeField]
        private float flickersPerSecond;

        protected int currentHP;
        protected bool isAlive;
        protected bool isDying;
        protected bool isStunned;
        protected bool wasHitted;
        protected Vector3 initialPosition;
        /// <summary>
        /// Coroutines started for this enemy that ResetState must stop; one not added here keeps
        /// running across a reset.
        /// </summary>
        protected List<Coroutine> enemyCoroutine;

        private Vector2 initialForward;
        private float stunTimer;
        private float deathTimer;
        private TestStatusIcon statusIcon;

        //**************************************************
        // EVENTS
        //**************************************************

        protected event Action OnEnemyHitted;
        protected event Action OnEnemyKilled;
        protected event Action OnRecoveredFromStun;

        //**************************************************
        // METHODS
        //**************************************************

        public void Initialize()
        {
            enemyCoroutine = new List<Coroutine>();
            initialPosition = transform.position;
            // Captured before ResetState, which restores forward from this copy; the coroutine
            // list above must also exist before ResetState iterates it.
            initialForward = forward;

            InitializeInternalData();
            ResetState();
        }

        public abstract void InitializeInternalData();

        public abstract void ResetInternalData();

        public abstract void SaveInternalData();

        public void SaveState()
        {
            SaveInternalData();
        }

        public void ResetState()
        {
            // Stopping pending coroutines first keeps a hit recovery scheduled before the reset
            // from changing flags after it.
            enemyCoroutine.ForEach(StopCoroutine);
            enemyCoroutine.Clear();

            if (statusIcon != null)
            {
                Destroy(statusIcon.gameObject);
            }

            // Reactivates an enemy that UpdateDeath deactivated.
            gameObject.SetActive(true);

            currentHP = maxHP;
            isAlive = true;
            isDying = false;
            isStunned = false;
            wasHitted = false;

            forward = initialForward;
            // A positive x is shown with Flip, anything else with UnFlip; the default forward is
            // left.
            if (forward.x > 0f)
            {
                animator.Flip();
            }
            else
            {
                animator.UnFlip();
            }

            animator.ShowSprite();
            enemyCollider.Enable();

            ResetInternalData();
        }

        public void ActivateState()
        {
            // An enemy acts as soon as it is initialized or reset: nothing waits for the activation.
        }

        public void SetStatusIcon(TestStatusIcon statusIcon)
        {
            if (this.statusIcon != null)
            {
                Destroy(this.statusIcon.gameObject);
            }

            this.statusIcon = statusIcon;

            // Places the icon at the top centre of the collider, then parents it keeping that
            // world position so it follows the enemy; a previous icon is destroyed first, and
            // ResetState destroys the current one.
            Bounds bounds = enemyCollider.Bounds;
            statusIcon.transform.position = new Vector3(bounds.center.x, bounds.max.y, transform.position.z);
            statusIcon.transform.SetParent(transform, true);
        }

        protected void TakeDamage(int damage)
        {
            // Damage is ignored while dying or during the Hitted immunity. For example, with 3 HP
            // a 2-damage hit leaves 1 HP; a second hit before the clip ends does nothing, and the
            // next one after recovery brings HP to 0 or below and starts the death.
            if (isDying || wasHitted)
            {
                return;
            }

            currentHP -= damage;

            if (currentHP <= 0)
            {
                PlayDeath();
                return;
            }

            wasHitted = true;
            animator.PlayHitted();
            // Recovery is scheduled for the Hitted clip's length and tracked so that a reset can
            // cancel it.
            enemyCoroutine.Add(Invoke(RecoverFromHit, animator.GetAnimationTimeLength(EnemyAnimations.Hitted)));
        }

        protected void PlayDeath()
        {
            if (isDying)
            {
                return;
            }

            isAlive = false;
            isDying = true;
            isStunned = false;
            wasHitted = false;
            // Absolute time at which the flicker ends, compared against Time.time in UpdateDeath.
            deathTimer = Time.time + deathTime;

            animator.PlayHitted();

            OnEnemyKilled?.Invoke();
        }

        protected void GetStunned(float stunDuration)
        {
            if (isDying)
            {
                return;
            }

            isStunned = true;
            stunTimer = Time.time + stunDuration;
            animator.PlayHitted();
        }

        /// <summary>
        /// Subclasses overriding this need to call the base so that deaths and stuns still advance.
        /// </summary>
        protected virtual void Update()
        {
            if (isDying)
            {
                UpdateDeath();
                return;
            }

            if (isStunned && Time.time >= stunTimer)
            {
                RecoverFromStun();
            }
        }

        private void RecoverFromHit()
        {
            // A death that starts before the clip ends leaves this recovery pending; the guard
            // keeps it from raising OnEnemyHitted on a dying enemy.
            if (isDying)
            {
                return;
            }

            wasHitted = false;
            OnEnemyHitted?.Invoke();
        }

        private void RecoverFromStun()
        {
            isStunned = false;

            // A stun stops the enemy's coroutines, a pending hit recovery with them.
            wasHitted = false;

            if (currentHP <= 0)
            {
                PlayDeath();
                return;
            }

            OnRecoveredFromStun?.Invoke();
        }

        private void UpdateDeath()
        {
            if (Time.time < deathTimer)
            {
                // The sine is positive for half of each period, so the sprite shows and hides
                // flickersPerSecond times a second; at 4 it is visible for 0.125 s, then hidden
                // for 0.125 s.
                if (Mathf.Sin(Time.time * 2f * Mathf.PI * flickersPerSecond) > 0f)
                {
                    animator.ShowSprite();
                }
                else
                {
                    animator.HideSprite();
                }

                return;
            }

            // Clearing isDying stops Update from reaching this again, so the explosion plays once;
            // the object then stays inactive until ResetState.
            isDying = false;
            animator.HideSprite();

            GlobalSingleton<GameMaster>.Instance.VisualEffectsController.PlayExplosionAnimation(transform.position);
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayExplosionSound(audioPoint);

            gameObject.SetActive(false);
        }
    }
}
