/*
 * Moves a horizontal push effect that knocks back and damages each hittable character it touches.
 * The callback passed to Play destroys the effect. Initialize must run before any trigger fires,
 * because it sets the direction and damage that PushEnemies reuses.
 */
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test {
    public class TestElectricSwordPushEffect : SGMonoBehaviour {
        [SerializeField] private SpriteAnimator animator;
        [SerializeField] private PixelPerfectBoxCollider2D boxCollider2D;
        [SerializeField] private EffectsAnimationCollectionData effectData;
        [SerializeField] private OnTrigger2DAction trigger;
        [SerializeField] private PixelPerfectRigidbody2D rigidBody2D;

        [SerializeField] private float pushForceMagnitude;
        [SerializeField] private float pushForceTime;
        [SerializeField] private string animationName;

        private Vector2 forceDirection;

        private int damage;

        public void Initialize(bool isLeftSide, float movementSpeed, int damage) {
            this.damage = damage;

            forceDirection = isLeftSide ? Vector2.left : Vector2.right;

            trigger.OnTriggerEnter += PushEnemies;
            rigidBody2D.Velocity   =  forceDirection * movementSpeed;
            // The effects data lets the animator resize the box collider through SetSizeAndOffset.
            animator.SetEffectsData(effectData, boxCollider2D.SetSizeAndOffset);
            animator.Play(animationName, () => { Destroy(gameObject); });

            if(isLeftSide)
                animator.Flip();
        }

        public void PushEnemies() {
            // Colliders with no IHittable among their parents are ignored. The push is applied
            // before the damage, and the effect's own position is passed as the hit source.
            IHittable character = trigger.ObjectCollider.GetComponentInParent<IHittable>();
            if(character == null)
                return;
            character.Push(forceDirection, pushForceMagnitude, pushForceTime);
            character.TakeDamage(damage, transform.position);
        }
    }
}
