/*
 * Moves a platform that bobs vertically along an animation curve. Once a player enters its left or
 * right trigger, it also slides toward the player's x, stopping short of walls found by its side
 * raycasts. Each FixedUpdate runs Float, then FollowPlayer, derives a velocity from the step's
 * total displacement, passes it to every attached object's callback and turns the sprite by the
 * sign of horizontal motion. Initialize must run first because it stores the spawn point,
 * precomputes rays, wires the triggers and calls ResetState, which creates the attachment list.
 * Nothing moves until ActivateState sets isActive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestFloatingPlatform : SGMonoBehaviour, IPlatformable, IMovableCollider, IResettable
    {
        [Header("Components")]
        [SerializeField] private PixelPerfectBoxCollider2D platformCollider;
        [SerializeField] private PixelPerfectTransform platformTransform;
        [SerializeField] private SpriteAnimator animator;
        [SerializeField] private PixelPerfectBoxCollider2D leftCollider;
        [SerializeField] private OnTrigger2DAction leftTrigger;
        [SerializeField] private PixelPerfectRaycast2D leftRaycast;
        [SerializeField] private PixelPerfectBoxCollider2D rightCollider;
        [SerializeField] private OnTrigger2DAction rightTrigger;
        [SerializeField] private PixelPerfectRaycast2D rightRaycast;
        [Header("Data")]
        [SerializeField] private AnimationCurve floatingAnimation;
        [SerializeField] private float floatingAnimationSpeed;
        /// <summary>
        /// Scales the curve's output into a local y height, so a curve from 0 to 1 bobs the
        /// platform across this many units.
        /// </summary>
        [SerializeField][NonNegative] private int verticalDistanceInUnits;
        [SerializeField][NonNegative] private float animationSpeed;
        [SerializeField] private LayerMask detectAsWallLayerMask;
        private bool isActive;
        /// <summary>
        /// Spawn position captured in Initialize and restored by ResetState.
        /// </summary>
        private Vector3 savedPosition;
        private Vector2 currentSpeed;
        /// <summary>
        /// Only y is written, by Float. It holds the unsigned gap between the requested and the
        /// pixel-snapped height, and that gap is added to the next step's target.
        /// </summary>
        private Vector2 pixelRemainder;
        private GameObject player;
        /// <summary>
        /// Set together with player by ActivatePlatform and cleared together by DeactivatePlatform
        /// and ResetState. While it is null, the platform does not follow.
        /// </summary>
        private Transform playerTransform;
        /// <summary>
        /// Normalized 0 to 1 frame position in the Idle animation, stepped manually so the sprite
        /// only animates while the platform moves sideways.
        /// </summary>
        private float animationProgress;
        private float floatingAnimationProgress;
        private Action<Vector2, IPlatformable, bool> onMoveAttachedObjects;
        private List<AtachedObject> atachedObjects;

        /// <summary>
        /// Pairs an attached GameObject with the callback it registered in Attach, so the platform
        /// can pass it its velocity every physics step.
        /// </summary>
        private class AtachedObject
        {
            public GameObject gameObject;
            private Action<Vector2, IPlatformable, bool> objectHandler;

            public AtachedObject(GameObject transform, Action<Vector2, IPlatformable, bool> handler)
            {
                this.gameObject = transform;
                this.objectHandler = handler;
            }

            /// <summary>
            /// When this object is the player being followed, x is zeroed, so the player only rides
            /// the vertical bob. Any other object, or the player once following stops, receives
            /// both components.
            /// </summary>
            public void MoveObject(Vector2 velocity, GameObject player, IPlatformable platformable, bool isUsingPixelPerfect = true)
            {
                if (player != null && this.gameObject == player)
                {
                    this.objectHandler(velocity.WithX(0), platformable, isUsingPixelPerfect);
                }
                else
                {
                    this.objectHandler(velocity, platformable, isUsingPixelPerfect);
                }
            }
        }

        #region Inherited Methods

        public void Initialize()
        {
            // Captured before anything moves, so ResetState can return the platform here.
            this.savedPosition = this.transform.position;
            this.leftRaycast.CalculateRaysPositions();
            this.rightRaycast.CalculateRaysPositions();

            leftTrigger.OnTriggerEnter += this.ActivatePlatform;
            // Leaving a trigger does not by itself stop following; DeactivatePlatform checks which
            // side the player left through.
            leftTrigger.OnTriggerExit += () => this.DeactivatePlatform(true);
            rightTrigger.OnTriggerEnter += this.ActivatePlatform;
            rightTrigger.OnTriggerExit += () => this.DeactivatePlatform(false);

            // ResetState also creates atachedObjects, so Attach, Detach and FixedUpdate all depend
            // on Initialize having run.
            this.ResetState();
        }

        public void ResetState()
        {
            this.isActive = false;
            this.transform.position = this.savedPosition;
            this.playerTransform = null;
            this.player = null;
            this.animationProgress = 0;
            this.floatingAnimationProgress = 0;
            this.currentSpeed = Vector2.zero;
            this.pixelRemainder = Vector2.zero;
            this.animator.ManualPlay("Idle", this.animationProgress);
            // A fresh list drops every attachment without notifying the attached objects.
            this.atachedObjects = new List<AtachedObject>();
        }

        public void SaveState()
        {
        }

        public void ActivateState()
        {
            this.isActive = true;
        }

        public void FixedUpdate()
        {
            if (!this.isActive) return;

            // Taking the position before both moves lets the combined displacement replace the
            // per-axis speeds that Float and FollowPlayer wrote. For example, moving 0.02 up and
            // 0.05 right in a 0.02 s step gives (2.5, 1) per second.
            Vector3 savedPosition = this.transform.position;
            this.Float();
            this.FollowPlayer();
            this.currentSpeed = (Vector2)(this.transform.position - savedPosition) / Time.fixedDeltaTime;
            // Attached objects move after the platform, so they receive this step's velocity.
            this.MoveAttachedObjects(this.currentSpeed);
            this.Animate();
        }

        private void Animate()
        {
            // Only the sign of horizontal speed matters. Each moving step advances or rewinds the
            // Idle frame by animationSpeed, wrapped by Mod, so 0.95 plus 0.1 becomes 0.05.
            float movingDirection = 0f;
            if (this.currentSpeed.x > 0)
            {
                movingDirection = this.animationSpeed;
            }
            else if (this.currentSpeed.x < 0)
            {
                movingDirection = -this.animationSpeed;
            }

            if (movingDirection != 0f)
            {
                this.animationProgress = (this.animationProgress + movingDirection).Mod(1f);
                this.animator.ManualPlay("Idle", this.animationProgress);
            }
            else
            {
                this.animator.Stop();
            }
        }

        private void Float()
        {
            Vector3 savedPosition = this.platformTransform.Position;
            // The curve gives an absolute local height rather than a delta, so the bob stays
            // anchored to the platform's local origin.
            float nextPosition = this.floatingAnimation.Evaluate(this.floatingAnimationProgress) * this.verticalDistanceInUnits;
            
            float tmpPosition = nextPosition + this.pixelRemainder.y;
            // The height is snapped to a screen pixel through the PixelPerfect settings, and the
            // unsigned leftover is carried to the next step.
            this.platformTransform.LocalPosition = Settings<PixelPerfect>.Instance.WorldPositionToScreenPixel(this.platformTransform.LocalPosition.WithY(tmpPosition));

            this.pixelRemainder.y = Math.Abs(tmpPosition - this.platformTransform.LocalPosition.y);
            
            // Progress advances by speed times the fixed step and wraps at 1, so
            // floatingAnimationSpeed is in curve cycles per second; 0.5 gives one full bob every 2
            // s.
            this.floatingAnimationProgress = (this.floatingAnimationProgress + this.floatingAnimationSpeed * Time.fixedDeltaTime).Mod(1f);
            this.currentSpeed.y = (this.platformTransform.Position.y - savedPosition.y) / Time.fixedDeltaTime;
        }

        private void FollowPlayer()
        {
            if (playerTransform == null) return;
            
            float currentX = this.platformTransform.Position.x;
            float distance = this.playerTransform.position.x - currentX;
            
            // The distance is the whole gap to the player, so the platform reaches the player's x
            // in one step unless a wall is closer. To the left, the gap is made positive for the
            // raycast and the result is negated back.
            if (distance < 0)
            {
                distance = -this.CheckForWalls(this.leftRaycast, this.leftCollider, -distance);
            }
            else
            {
                distance = this.CheckForWalls(this.rightRaycast, this.rightCollider, distance);
            }

            if (distance != 0)
            {
                this.platformTransform.Position = this.platformTransform.Position.WithX(currentX + distance);
            }

            this.currentSpeed.x = (this.platformTransform.Position.x - currentX) / Time.fixedDeltaTime;
        }

        /// <summary>
        /// Casts the side's rays up to the requested distance against detectAsWallLayerMask. It
        /// returns the full distance unless a hit lands on this side's own collider, in which case
        /// that hit's distance limits the move.
        /// </summary>
        private float CheckForWalls(PixelPerfectRaycast2D raycast, PixelPerfectBoxCollider2D collider, float distance)
        {
            RaycastHit2D[] raycastHits = raycast.RaycastWithDistance(this.detectAsWallLayerMask, 0, distance, 4);
            // A RaycastHit2D converts to true only when it struck a collider, so this keeps real
            // hits.
            List<RaycastHit2D> hits = raycastHits.Where(hit => (bool)hit == true).ToList();
            
            if (hits.Count == 0) return distance;

            var hitCollider = hits.Where(hit => hit.collider == collider.UnityBoxCollider2D).FirstOrDefault();
            // When nothing matches, FirstOrDefault yields a default hit that converts to false, so
            // the full distance is used.
            if (hitCollider)
            {
                return hitCollider.distance;
            }

            return distance;
        }

        #endregion

        #region Interactions
        public Collider2D GetCollider2D()
        {
            return platformCollider.UnityBoxCollider2D;
        }

        /// <summary>
        /// The new object is moved once immediately with the current speed. The same GameObject
        /// attached twice gets two entries, each called every step.
        /// </summary>
        public void Attach(Action<Vector2, IPlatformable, bool> onMove, GameObject gameObject)
        {
            var newPushable = new AtachedObject(gameObject, onMove);
            newPushable.MoveObject(this.currentSpeed, this.player, this);
            this.atachedObjects.Add(newPushable);
        }

        /// <summary>
        /// Matches by GameObject only, ignoring onMove, and removes just the first matching entry.
        /// </summary>
        public void Detach(Action<Vector2, IPlatformable, bool> onMove, GameObject gameObject)
        {
            if (this.atachedObjects.Count() == 0) return;

            var objectToDetach = this.atachedObjects.FirstOrDefault(attached => attached.gameObject == gameObject);
            if (objectToDetach != null) this.atachedObjects.Remove(objectToDetach);
        }

        public void DetachAll()
        {
            this.onMoveAttachedObjects = null;
        }

        public GameObject GetGameObject()
        {
            return this.gameObject;
        }

        public bool GetPixelPerfectStatus()
        {
            return true;
        }

        private void MoveAttachedObjects(Vector2 speed, bool isUsingPixelPerfect = true)
        {
            if (this.atachedObjects.Count == 0) return;
            
            foreach (var attached in this.atachedObjects)
            {
                attached.MoveObject(speed, this.player, this, isUsingPixelPerfect);
            }
        }

        /// <summary>
        /// Uses the root transform's horizontal distance alone.
        /// </summary>
        public float GetDistanceToCharacter(Vector3 characterPosition, Collider2D characterCollider)
        {
            return Math.Abs(this.transform.position.x - characterPosition.x);
        }

        public Collider2D GetObjectCollider()
        {
            return this.platformCollider.UnityBoxCollider2D;
        }

        public Vector2 GetObjectPreviousVelocity()
        {
            // Previous and current velocity are the same value, computed in the last FixedUpdate.
            return this.currentSpeed;
        }

        public Vector2 GetObjectVelocity()
        {
            return this.currentSpeed;
        }

        public Vector3 GetPosition()
        {
            return this.platformTransform.Position;
        }

        private void ActivatePlatform()
        {
            // While a player is already followed, further trigger entries are ignored.
            if (this.playerTransform != null) return;
            
            // Takes the parent of whichever trigger's collider is set, preferring the left one, so
            // that collider must sit under the player's root transform.
            this.playerTransform = this.leftTrigger.ObjectCollider != null ? this.leftTrigger.ObjectCollider.transform.parent : this.rightTrigger.ObjectCollider.transform.parent;
            this.player = this.playerTransform.gameObject;
        }

        /// <summary>
        /// Stops following only when the player exits outward: left of the left collider or right
        /// of the right collider. With the left collider at x=2, exiting at 1.5 stops the platform,
        /// while exiting at 2.5 keeps it following.
        /// </summary>
        private void DeactivatePlatform(bool isLeftPlatform)
        {
            if (this.playerTransform == null) return;

            if ((isLeftPlatform && this.leftCollider.transform.position.x > this.playerTransform.position.x) || (!isLeftPlatform && this.rightCollider.transform.position.x < this.playerTransform.position.x))
            {
                this.playerTransform = null;
                this.player = null;
            }
        }
        #endregion
    }
}
