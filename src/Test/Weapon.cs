/*
 * Runs one attack at a time: Attack enables the trigger collider and plays the attack clip once,
 * and the clip's end disables the trigger, returns to idle and raises the end events. While
 * enabled, each trigger entry damages the touched IHittable unless its GameObject was already hit
 * this attack, then plays a sound chosen from the hit state. Flip and UnFlip mirror the sprite,
 * the forward vector and the trigger's position together. Subclasses supply the weapon type,
 * attack sound and weapon change.
 */
using System;
using System.Collections.Generic;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// A weapon held by the player (a child of the player object). Attacking plays its "Attack" clip with the
    /// attack trigger on: every IHittable it touches takes the weapon's damage once per attack.
    /// </summary>
    public abstract class Weapon : SGMonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        private const string ChangeParticleClipName = "Particle";

        [Header("Weapon Elements")]
        [SerializeField]
        protected SpriteAnimator weaponAnimator;
        [SerializeField]
        private SpriteAnimator changeWeaponParticle;
        [SerializeField]
        private OnTrigger2DAction attackTrigger;
        [SerializeField]
        protected Transform audioPoint;

        [Header("Weapon Stats")]
        [SerializeField]
        private int damage;
        [SerializeField]
        private int fullStaminaDamage;
        [SerializeField]
        private float staminaUse;

        protected Vector2 forward;
        protected bool isAttacking;
        protected bool isFullChargeAttack;
        /// <summary>
        /// GameObjects already damaged by the current attack; replaced with a new list at each
        /// attack.
        /// </summary>
        protected List<GameObject> hittedObjects;

        //**************************************************
        // EVENTS
        //**************************************************

        protected event Action OnAttackEnd;
        protected event Action<Collider2D, IHittable> OnEnemyHit;
        protected event Action OnFlip;
        protected event Action OnUnFlip;
        public event Action OnFullStaminaAttackEnd;

        //**************************************************
        // PROPERTIES
        //**************************************************

        public float StaminaUse => staminaUse;

        //**************************************************
        // METHODS
        //**************************************************

        protected virtual void Awake()
        {
            isAttacking = false;
            isFullChargeAttack = false;
            // Forward starts from the sprite's flip state: x-flipped gives left, otherwise right.
            forward = weaponAnimator.VisualSpriteAnimatorImplementation.IsXFlipped ? Vector2.left : Vector2.right;
            hittedObjects = new List<GameObject>();

            attackTrigger.OnTriggerEnter += HitHandler;
            // The trigger stays off between attacks, so touching an enemy without attacking deals
            // no damage.
            attackTrigger.Collider2D.enabled = false;
        }

        public abstract PlayerWeapon GetWeaponType();

        protected abstract void PlayAttackSound();

        public abstract void ChangeWeapon();

        public SpriteAnimationCollectionData GetPlayerWeaponAnimationData()
        {
            return weaponAnimator.SpriteAnimationCollection;
        }

        public virtual bool Attack(bool isFullStamina)
        {
            if (isAttacking)
            {
                // A second Attack during an attack is refused and returns false; the running
                // attack is not restarted.
                return false;
            }

            isAttacking = true;
            isFullChargeAttack = isFullStamina;
            // A fresh list lets every target be hit again by the new attack, but only once during
            // it.
            hittedObjects = new List<GameObject>();
            attackTrigger.Collider2D.enabled = true;

            PlayAttackSound();
            // EndAttack runs when the clip finishes, which is what turns the trigger off again.
            weaponAnimator.PlayOnce(WeaponAnimations.Attack.ToString(), EndAttack);

            return true;
        }

        public virtual void ResetWeapon()
        {
            // Unlike EndAttack, resetting raises neither OnAttackEnd nor OnFullStaminaAttackEnd.
            isAttacking = false;
            isFullChargeAttack = false;
            attackTrigger.Collider2D.enabled = false;
            weaponAnimator.Play(WeaponAnimations.Idle.ToString());
        }

        public void CallFullStamina()
        {
            // Full stamina changes nothing on the weapon until it attacks: Attack receives it as isFullStamina.
        }

        public void Show(bool playParticleAnimation)
        {
            gameObject.SetActive(true);
            weaponAnimator.VisualSpriteAnimatorImplementation.Show();

            // An attack interrupted by a weapon change ends by itself once the weapon is active again.
            if (!isAttacking)
            {
                weaponAnimator.Play(WeaponAnimations.Idle.ToString());
            }

            if (!playParticleAnimation)
            {
                return;
            }

            changeWeaponParticle.VisualSpriteAnimatorImplementation.Show();
            // The particle hides itself when its clip ends, by passing the Hide method as the end
            // callback.
            changeWeaponParticle.PlayOnce(ChangeParticleClipName,
                changeWeaponParticle.VisualSpriteAnimatorImplementation.Hide);
        }

        public void Hide()
        {
            // Hide only hides the sprites and leaves the GameObject active; Show is what activates
            // it.
            weaponAnimator.VisualSpriteAnimatorImplementation.Hide();
            changeWeaponParticle.VisualSpriteAnimatorImplementation.Hide();
        }

        public void Flip()
        {
            weaponAnimator.Flip();
            forward = Vector2.left;
            PlaceAttackTriggerForward();
            OnFlip?.Invoke();
        }

        public void UnFlip()
        {
            weaponAnimator.UnFlip();
            forward = Vector2.right;
            PlaceAttackTriggerForward();
            OnUnFlip?.Invoke();
        }

        // The hitbox is mirrored with the sprite, so the attack always reaches in front of the player.
        private void PlaceAttackTriggerForward()
        {
            Vector3 triggerPosition = attackTrigger.transform.localPosition;
            // Example: a trigger at local x = 0.4 goes to -0.4 on Flip and back to 0.4 on UnFlip;
            // flipping twice keeps -0.4 because the magnitude is taken first.
            triggerPosition.x = Mathf.Abs(triggerPosition.x) * forward.x;
            attackTrigger.transform.localPosition = triggerPosition;
        }

        private void EndAttack()
        {
            isAttacking = false;
            attackTrigger.Collider2D.enabled = false;
            weaponAnimator.Play(WeaponAnimations.Idle.ToString());

            // OnAttackEnd fires for every finished attack; the full-stamina event follows it only
            // when the attack started with isFullStamina true.
            OnAttackEnd?.Invoke();

            if (isFullChargeAttack)
            {
                OnFullStaminaAttackEnd?.Invoke();
            }
        }

        private void HitHandler()
        {
            Collider2D hitCollider = attackTrigger.ObjectCollider;
            IHittable hittable = hitCollider.GetComponentInParent<IHittable>();

            // Keying on the hittable's GameObject means an enemy with several colliders, or one
            // touched again, takes damage only once per attack.
            if (hittable == null || hittedObjects.Contains(hittable.GetGameObject()))
            {
                return;
            }

            hittedObjects.Add(hittable.GetGameObject());

            // A full-charge attack deals fullStaminaDamage instead of damage; the attacker
            // position passed is the weapon's own.
            TestCharacterHitState hitState = hittable.TakeDamage(isFullChargeAttack ? fullStaminaDamage : damage, transform.position);
            PlayHitSound(hitState);

            OnEnemyHit?.Invoke(hitCollider, hittable);
        }

        private void PlayHitSound(TestCharacterHitState hitState)
        {
            var audioManager = GlobalSingleton<GameMaster>.Instance.AudioManager;

            switch (hitState)
            {
                case TestCharacterHitState.Block:
                    audioManager.PlayWeaponHitBlockedSound(audioPoint);
                    break;
                case TestCharacterHitState.Immune:
                    audioManager.PlayWeaponHitImmuneSound(audioPoint);
                    break;
                case TestCharacterHitState.Prop:
                    audioManager.PlayWeaponHitPropSound(audioPoint);
                    break;
                default:
                    // NotKilled, Killed and any other state fall through to the plain hit sound.
                    audioManager.PlayWeaponHitSound(audioPoint);
                    break;
            }
        }
    }
}
