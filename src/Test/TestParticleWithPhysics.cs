/*
 * Launches a physics particle: it plays a clip once, can destroy its own object when the clip
 * ends, and sets the body's velocity immediately.
 */
namespace ObveRio.LinkedMask.Test
{
    using ObveRio.Creator;
    using UnityEngine;

    public class TestParticleWithPhysics : MonoBehaviour
    {
        [SerializeField]
        private SpriteAnimator animator;

        [SerializeField]
        private PixelPerfectRigidbody2D rigidBody2D;
        [SerializeField]
        private float movementSpeed;

        public SpriteAnimator Animator
        {
            get
            {
                return animator;
            }
        }

        public void Initialize(Vector2 direction, string animationName, bool destroyOnAnimationEnd)
        {
            animator.PlayOnce(animationName, onComplete: () =>
            {
                if (destroyOnAnimationEnd)
                {
                    Destroy(gameObject);
                }
            });

            // direction is not normalized, so its length scales the speed: (2, 0) with
            // movementSpeed 3 gives 6 units per second.
            rigidBody2D.UnityRigidbody2D.velocity = direction * movementSpeed;
        }
    }
}
