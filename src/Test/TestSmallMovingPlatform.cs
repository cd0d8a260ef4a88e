/*
 * Moves by a velocity set once in Initialize and, on every physics step, hands that velocity to
 * each rider that attached a move callback. Colliding with an object whose layer is in the mask
 * stops it, drops all riders and raises onDestroyed; objects on other layers are ignored. Its
 * collider and velocity are exposed through the platform and movable-collider interfaces.
 */
using System;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// A small platform shot by a platform gun: it flies at a constant velocity carrying whatever stands on it,
    /// and reports itself destroyed when it collides with something on detectForCollisionLayerMask.
    /// </summary>
    public class TestSmallMovingPlatform : SGMonoBehaviour, IPlatformable, IMovableCollider
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [Header("Elements")]
        [SerializeField]
        private SpriteAnimator platformAnimator;
        [SerializeField]
        private PixelPerfectBoxCollider2D platformCollider;
        [SerializeField]
        private PixelPerfectRigidbody2D rigidBody2D;

        [Header("Configuration")]
        [SerializeField]
        private LayerMask detectForCollisionLayerMask;

        /// <summary>
        /// One multicast delegate holds every rider's move callback; null means nobody is attached.
        /// </summary>
        private Action<Vector2, IPlatformable, bool> onMoveAttachedObjects;

        //**************************************************
        // EVENTS
        //**************************************************

        public event Action<TestSmallMovingPlatform> onDestroyed;

        //**************************************************
        // PROPERTIES
        //**************************************************

        public SpriteAnimator PlatformAnimator => platformAnimator;

        public PixelPerfectBoxCollider2D PlatformCollider => platformCollider;

        //**************************************************
        // METHODS
        //**************************************************

        public void Initialize(Vector2 velocity)
        {
            rigidBody2D.Velocity = velocity;
            platformAnimator.Play("Idle");
        }

        private void FixedUpdate()
        {
            // Each rider receives the same velocity, this platform and true.
            onMoveAttachedObjects?.Invoke(rigidBody2D.Velocity, this, true);
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            // Layer test: an object on layer 8 gives 1 << 8 = 256; if bit 256 is not set in the
            // mask, the AND is 0 and the collision is ignored.
            if ((detectForCollisionLayerMask.value & (1 << collision.collider.gameObject.layer)) == 0)
            {
                return;
            }

            rigidBody2D.Velocity = Vector2.zero;
            // Riders are dropped before onDestroyed fires, so no later FixedUpdate calls them even
            // if the platform is kept alive.
            DetachAll();

            onDestroyed?.Invoke(this);
        }

        #region IPlatformable Implementation

        public Collider2D GetCollider2D()
        {
            return platformCollider.UnityBoxCollider2D;
        }

        public void Attach(Action<Vector2, IPlatformable, bool> onMove, GameObject gameObject)
        {
            // Adding the same callback twice makes the rider move twice per step; Detach removes
            // one occurrence at a time.
            onMoveAttachedObjects += onMove;
        }

        public void Detach(Action<Vector2, IPlatformable, bool> onMove, GameObject gameObject)
        {
            onMoveAttachedObjects -= onMove;
        }

        public void DetachAll()
        {
            onMoveAttachedObjects = null;
        }

        public float GetDistanceToCharacter(Vector3 characterPosition, Collider2D characterCollider)
        {
            // Only the horizontal gap between the platform and character positions counts.
            // Example: platform at x = 3, character at x = 1.5 gives 1.5.
            return Math.Abs(transform.position.x - characterPosition.x);
        }

        public bool GetPixelPerfectStatus()
        {
            return true;
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        #endregion

        #region IMovableCollider Implementation

        public Vector2 GetObjectVelocity()
        {
            return rigidBody2D.Velocity;
        }

        public Vector2 GetObjectPreviousVelocity()
        {
            // Gives the same value as GetObjectVelocity.
            return rigidBody2D.Velocity;
        }

        public Collider2D GetObjectCollider()
        {
            return platformCollider.UnityBoxCollider2D;
        }

        public Vector3 GetPosition()
        {
            return transform.position;
        }

        #endregion
    }
}
