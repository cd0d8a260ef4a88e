/*
 * Runs one final-attack ray. Initialize stores the damage and an end callback, binds effect data
 * to the collider, makes the trigger damage any IHittable it touches, and starts the animation.
 * The ray plays Creating, then Idle with a thunder sound for attackTime, then End, after which it
 * calls the callback and destroys itself.
 */
using UnityEngine;
using ObveRio.Creator;

namespace ObveRio.LinkedMask.Test
{
    public class TestKaizoBossFinalAttackRay : SGMonoBehaviour
    {
        #region Inspector Variables
        [SerializeField] private SpriteAnimator animator;
        [SerializeField] private EffectsAnimationCollectionData effectData;
        [SerializeField] private PixelPerfectBoxCollider2D boxCollider;

        [SerializeField] private float attackTime;
        [SerializeField] private OnTrigger2DAction attackTrigger;
        #endregion

        #region Variables
        private int attackDamage;
        private System.Action onAnimationEnd;
        #endregion

        #region Functions
        public void Initialize(int damage, System.Action initOnAnimationEnd)
        {
            onAnimationEnd = initOnAnimationEnd;
            attackDamage = damage;
            animator.SetEffectsData(effectData, boxCollider.SetSizeAndOffset);
            
            // Each trigger entry deals attackDamage to the first IHittable on or above the touched
            // collider, from the ray's position.
            attackTrigger.OnTriggerEnter += () => { HitPlayer(attackTrigger.ObjectCollider.GetComponentInParent<IHittable>()); };
            
            PlayCreating();
        }
        #endregion

        #region Private Functions
        private void HitPlayer(IHittable player)
        {
            player.TakeDamage(attackDamage, transform.position);
        }

        private void PlayCreating()
        {
            animator.PlayOnce("Creating", () => { PlayIdle(); });
        }

        private void PlayIdle()
        {
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayElectricKaizoBossFinalThunder(transform);
            animator.Play("Idle");
            // attackTime sets how long Idle lasts before End plays.
            Invoke(PlayEnd, attackTime);
        }
       
        private void PlayEnd()
        {
            animator.PlayOnce("End", () => 
            {
                // onAnimationEnd must not be null; it runs before the ray is destroyed.
                onAnimationEnd();
                Destroy(gameObject);
            });
        }
        #endregion
    }
}
