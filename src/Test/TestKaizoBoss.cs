/*
 * Holds the boss's health, facing and hit logic, and implements IHittable. Initialize binds the
 * animator's effect data to the body and attack colliders, records the start position, makes both
 * triggers damage what they touch, and resets. TakeDamage subtracts health unless the boss is
 * invulnerable, and raises onLowHealth once per reset when health reaches lowHealthWarning. At
 * zero health it raises onDeath, disables the body collider and plays the final hit, whose end
 * raises onDeathAnimationEnd.
 */
using System;
using ObveRio.Creator;
using ObveRio.LinkedMask.GraphicInterface;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestKaizoBoss : SGMonoBehaviour, IHittable
    {
        #region Events        
        public event Action onLowHealth;
        #endregion

        #region Properties
        public Transform AudioPoint { get { return audioPoint; } }

        public TestKaizoElectricBossAnimator BossAnimator { get { return bossAnimator; } }

        /// <summary>
        /// Zero until ResetBoss first runs, then only ever Vector2.left or Vector2.right.
        /// </summary>
        public Vector2 Forward { get; private set; }

        public PixelPerfectTransform PixelPerfectTransform { get { return pixelPerfectTransform; } }

        public Vector3 Position { get { return transform.position; } }

        public int LowHealthWarning { get { return lowHealthWarning; } }

        public bool IsDead { get { return isDead; } }

        public int BossAttackDamage { get { return bossAttackDamage; } }

        public Transform ProjectileObjective { get { return projectileObjective; } }

        /// <summary>
        /// Captured in Initialize; ResetBoss moves the boss back here every reset.
        /// </summary>
        public Vector3 DefaultPosition { get; private set; }
        
        public bool IsBlinkedOut { get; set; }
        #endregion

        #region Events        
        public event Action onDeath;

        public event Action onDeathAnimationEnd;
        #endregion

        #region Inspector Variables
        [SerializeField] private Transform audioPoint;
        [SerializeField] private TestKaizoElectricBossAnimator bossAnimator;
        [SerializeField] private PixelPerfectTransform pixelPerfectTransform;
        [SerializeField] private PixelPerfectBoxCollider2D bossCollider;
        [SerializeField] private PixelPerfectBoxCollider2D bossAttackCollider;
        [SerializeField] private OnTrigger2DAction bossAttackTrigger;
        [SerializeField] private OnTrigger2DAction bossColliderTrigger;
        [SerializeField] private EffectsAnimationCollectionData bossColliderAnimationData;
        [SerializeField] private EffectsAnimationCollectionData bossAttacksAnimationData;
        [SerializeField] private TestBossHealthWidget healthWidget;
 
        [Header("Boss Data")]
        [SerializeField] private int maxHealth;
        [SerializeField] private int lowHealthWarning;
        [SerializeField] private int bossAttackDamage;
        [SerializeField] private Transform projectileObjective;
        #endregion

        #region Variables
        /// <summary>
        /// Can drop below zero, since TakeDamage subtracts the full damage.
        /// </summary>
        public int CurrentHealth { get { return currentHealth; } }

        protected bool isDead;
        
        private int currentHealth;
        private bool isInvulnerable;
        /// <summary>
        /// Keeps onLowHealth to at most one call between resets.
        /// </summary>
        private bool finalAttackCalled;
        #endregion

        #region Class Functions
        public void Initialize()
        {
            BossAnimator.Animator.SetEffectsData(bossColliderAnimationData, bossCollider.SetSizeAndOffset);
            BossAnimator.Animator.SetEffectsData(bossAttacksAnimationData, bossAttackCollider.SetSizeAndOffset);
            DefaultPosition = transform.position;

            // Each trigger damages the first IHittable found on or above the touched collider,
            // with bossAttackDamage and the boss's position.
            bossAttackTrigger.OnTriggerEnter += () => { HitPlayer(bossAttackTrigger.ObjectCollider.GetComponentInParent<IHittable>()); };
            bossColliderTrigger.OnTriggerEnter += () => { HitPlayer(bossColliderTrigger.ObjectCollider.GetComponentInParent<IHittable>()); };

            ResetBoss();
        }

        public void ResetBoss()
        {
            isDead = false;
            IsBlinkedOut = false;
            isInvulnerable = false;
            finalAttackCalled = false;
            bossCollider.enabled = true;
            BossAnimator.ShowSprite();
            BossAnimator.PlayIdle();
            FlipLeft();

            currentHealth = maxHealth;
            healthWidget.Initialize(maxHealth);

            PixelPerfectTransform.Position = DefaultPosition;
        }

        /// <summary>
        /// Toggles facing: from left it turns right; from anything else, including the zero
        /// default, it turns left.
        /// </summary>
        public void Flip()
        {
            if (Forward == Vector2.left)
            {
                BossAnimator.Flip();
                Forward = Vector2.right;

                return;
            }

            BossAnimator.UnFlip();
            Forward = Vector2.left;
        }
        
        public void FlipLeft()
        {
            if (Forward == Vector2.left) return;
            
            BossAnimator.UnFlip();
            Forward = Vector2.left;
        }

        public void FlipRight()
        {
            if (Forward == Vector2.right) return;
            
            BossAnimator.Flip();
            Forward = Vector2.right;
        }

        /// <summary>
        /// A target with the same x as the boss counts as left.
        /// </summary>
        public void LookAtPosition(Vector3 position)
        {
            if (position.x > transform.position.x)
            {
                FlipRight();

                return;
            }

            FlipLeft();
        }

        /// <summary>
        /// onDeath fires while the body collider is still enabled, so handlers still see IsAlive as
        /// true.
        /// </summary>
        private void PlayDeath()
        {
            if (onDeath != null) onDeath();

            bossCollider.enabled = false;
            isDead = true;

            // The event's delegate is passed as it is now; handlers added to onDeathAnimationEnd
            // later are not included.
            BossAnimator.PlayFinalHit(onDeathAnimationEnd);

            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayPressStageSound(AudioPoint);
        }
        
        private void HitPlayer(IHittable player)
        {
            player.TakeDamage(bossAttackDamage, transform.position);
        }
        #endregion
        
        #region IHittable implementation
        public CharacterTypes GetCharacterType()
        {
            return CharacterTypes.ElectricBossKaizo;
        }
        
        public GameObject GetGameObject()
        {
            return gameObject;
        }
        
        public Vector3 GetCharacterPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Tied to the body collider, so it turns false at death and true again on ResetBoss.
        /// </summary>
        public bool IsAlive()
        {
            return bossCollider.enabled;
        }

        /// <summary>
        /// E.g. max 10, warning 3, health 6 and damage 4 give 2: above zero and at most 3, so
        /// onLowHealth fires and Hit is returned; a later 2 gives 0 and Dead. If onLowHealth has no
        /// listener, the flag stays unset and the check repeats on later hits.
        /// </summary>
        public TestCharacterHitState TakeDamage(int damage, Vector3 attackerPosition)
        {
            // A blocked hit changes neither health nor the widget.
            if (isInvulnerable) return TestCharacterHitState.Block;

            currentHealth -= damage;
            healthWidget.LooseHealth(damage);

            if (currentHealth <= 0)
            {
                PlayDeath();
                return TestCharacterHitState.Dead;
            }

            if (currentHealth <= lowHealthWarning && finalAttackCalled == false && onLowHealth != null)
            {
                onLowHealth();
                finalAttackCalled = true;
            }

            return TestCharacterHitState.Hit;
        }

        /// <summary>
        /// Skips the invulnerability check and the health widget.
        /// </summary>
        public void FullDamage()
        {
            currentHealth = 0;
            PlayDeath();
        }

        /// <summary>
        /// These IHittable members have no effect on this boss.
        /// </summary>
        public void Bounce()
        {
        }

        public void Bounce(Vector2 forceDirection, float forceValue, float forceTimer, bool isResetBlink = false, bool isOverrideVelocity = true)
        {
        }

        public void Push(Vector2 forceDirection, float forceValue, float forceTime)
        {

        }

        public void Stun(float stunDuration)
        {
        }

        public void StopAllMovement()
        {
        }

        public void MakeInvulnerable()
        {
            isInvulnerable = true;
        }

        public void StopInvulnerable()
        {
            isInvulnerable = false;
        }
        #endregion
    }
}
