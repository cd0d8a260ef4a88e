/*
 * A damaging sphere that appears with a Spawn animation followed by Idle and hurts a player
 * entering its trigger. Start gives the animator its effect data, with the box collider's
 * SetSizeAndOffset as the callback, and subscribes HitPlayer to the trigger. Show and Hide switch
 * the sprite and the box collider together, and despawning plays Spawn once more before hiding.
 */
using UnityEngine;
using Gamelogic.Extensions;
using ObveRio.Creator;

#pragma warning disable RCS1036 // Remove unnecessary blank line

namespace ObveRio.LinkedMask.Test
{
    public class TestMusicalBossAttack6A2 : SGMonoBehaviour
    {
        #region Fields

        #region SerializedFields

        [SerializeField] private SpriteAnimator animator;
        [SerializeField] private PixelPerfectBoxCollider2D boxCollider;
        [SerializeField] private EffectsAnimationCollectionData animationData;
        [SerializeField] private OnTrigger2DAction attackTrigger;

        [SerializeField] private int damage;

        #endregion SerializedFields

        #endregion Fields

        #region MonoBehaviour Implementation

        private void Start()
        {
            animator.SetEffectsData(animationData, boxCollider.SetSizeAndOffset);
            attackTrigger.OnTriggerEnter += HitPlayer;
        }

        #endregion MonoBehaviour Implementation

        #region Methods

        private void HitPlayer()
        {
            // The Player is looked up from the entering collider upward, and the sphere's position
            // is passed as the source of the damage.
            attackTrigger.ObjectCollider.GetComponentInParent<Player>().TakeDamage(damage, transform.position);
        }

        public void PlaySpawnAnimation()
        {
            Show();
            // PlayIdleAnimation runs as the completion callback, so Idle loops once Spawn
            // finishes.
            animator.PlayOnce("Spawn", PlayIdleAnimation);
        }

        public void PlayDespawnAnimation()
        {
            animator.PlayOnce("Spawn", Hide, false);
        }

        public void PlayIdleAnimation()
        {
            animator.Play("Idle");
        }

        public void Hide()
        {
            animator.VisualSpriteAnimatorImplementation.Hide();
            boxCollider.Disable();
        }

        private void Show()
        {
            animator.VisualSpriteAnimatorImplementation.Show();
            boxCollider.Enable();
        }

        #endregion Methods
    }
}
