/*
 * Fires pooled moving platforms from a gun while its activation trigger holds it active.
 * Initialize subscribes to the trigger, builds the pool and resets state. From then on,
 * FixedUpdate starts a shot whenever the gun is active, no shot is charging and the shot time has
 * passed. A shot plays the charging animation; when that ends it plays the shooting and effect
 * animations and takes a platform from the pool, sending it along the configured direction. Fired
 * platforms stay in shotPlatforms until their onDestroyed event or ResetState hands them back to
 * the pool.
 */
using System.Collections.Generic;
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestPlatformShootingGun : SGMonoBehaviour, IResettable
    {
        #region Serialized Fields
        [Header("Components")]
        [SerializeField]
        private TestSmallMovingPlatform smallPlatformPrefab;
        [SerializeField]
        private Transform attackInitialPosition;
        [SerializeField]
        private PixelPerfectBoxCollider2D gunCollider;

        [SerializeField]
        private SpriteAnimator animator;
        [SerializeField]
        private SpriteAnimator effectAnimator;
        [SerializeField]
        private OnTrigger2DAction activationTrigger;
        [SerializeField]
        private GameObject platformsPoolRoot;

        [Header("Setup")]
        [SerializeField]
        private float timeBetweenShots;
        [SerializeField]
        private float platformMovementSpeed;
        [SerializeField]
        private ObveRio.Creator.Extensions.VectorExtensions.Vector2Directions direction;
        [SerializeField]
        private bool staysOn;
        [SerializeField]
        private int platformsPoolCapacity;
        #endregion
        
        /// <summary>
        /// Computed once in Initialize from direction; scaled by platformMovementSpeed and passed
        /// to each platform's Initialize.
        /// </summary>
        private Vector2 attackDirection;

        /// <summary>
        /// An absolute Time.time value, not a countdown. The value 0 lets the first FixedUpdate
        /// after activation shoot at once.
        /// </summary>
        private float nextAttackTimer;
        /// <summary>
        /// True from the start of a shot until the charging animation finishes, so FixedUpdate
        /// cannot start overlapping shots.
        /// </summary>
        private bool isAttacking;
        private bool isActive;

        private List<TestSmallMovingPlatform> shotPlatforms;

        private MonoBehaviourPool<TestSmallMovingPlatform> platfomsPool;

        public void ActivateState() { }

        public void Initialize()
        {
            attackDirection = direction.GetDirection();

            activationTrigger.OnTriggerEnter += InitializeGunHandler;
            activationTrigger.OnTriggerExit += DeactivateGunHandler;

            shotPlatforms = new List<TestSmallMovingPlatform>();

            InitializePool();

            // Must follow the creation of shotPlatforms, because ResetState iterates that list.
            ResetState();
        }

        private void InitializePool()
        {
            // The wake callback places each platform at attackInitialPosition and makes it the
            // last sibling. The sleep callback hides it and disables its collider before
            // deactivating it.
            platfomsPool = new MonoBehaviourPool<TestSmallMovingPlatform>(smallPlatformPrefab, platformsPoolRoot, platformsPoolCapacity,
                // Intialization code for when an object is added to the pool.
                wakeUpPlatform =>
                {
                    wakeUpPlatform.gameObject.SetActive(true);
                    wakeUpPlatform.PlatformAnimator.VisualSpriteAnimatorImplementation.Show();
                    wakeUpPlatform.PlatformCollider.Enable();
                    wakeUpPlatform.transform.position = attackInitialPosition.position;
                    wakeUpPlatform.gameObject.transform.SetAsLastSibling();
                },
                // Sleep code for when an object is removed from the pool.
                sleepingPlatform =>
                {
                    sleepingPlatform.PlatformAnimator.VisualSpriteAnimatorImplementation.Hide();
                    sleepingPlatform.PlatformCollider.Disable();
                    sleepingPlatform.gameObject.SetActive(false);
                }
            );
        }

        public void ResetState()
        {
            animator.Play("Idle");
            nextAttackTimer = 0;
            isAttacking = false;
            isActive = false;

            effectAnimator.VisualSpriteAnimatorImplementation.Hide();

            // Each platform is unsubscribed and released here. The list is replaced afterwards
            // instead of calling Remove inside the foreach, which would throw because the
            // collection changes during enumeration.
            foreach (TestSmallMovingPlatform platform in shotPlatforms)
            {
                ReturnPlatformToPool(platform);
            }

            shotPlatforms = new List<TestSmallMovingPlatform>();
        }

        public void SaveState() { }

        private void InitializeGunHandler()
        {
            // A second trigger entry while already active does not reset the timer, so repeated
            // entries cannot force an immediate shot.
            if (isActive)
            {
                return;
            }

            isActive = true;
            nextAttackTimer = 0;
        }

        private void DeactivateGunHandler()
        {
            // With staysOn, leaving the trigger keeps the gun firing until ResetState clears
            // isActive.
            if (staysOn)
            {
                return;
            }

            isActive = false;
        }

        public void FixedUpdate()
        {
            if (!isActive || isAttacking)
            {
                return;
            }

            // Example: timeBetweenShots 2 and a shot starting at time 5 allow the next shot at 7.
            // The delay is measured from the start of charging, not from when the platform
            // appears.
            if (Time.time >= nextAttackTimer)
            {
                ShootPlatform();
            }
        }

        private void ShootPlatform()
        {
            // When the pool has no free platform, the timer is left untouched, so every
            // FixedUpdate retries until one is released.
            if (!platfomsPool.IsObjectAvailable)
            {
                return;
            }
            
            isAttacking = true;
            nextAttackTimer = Time.time + timeBetweenShots;

            // isAttacking is cleared only inside this completion callback, so the next shot waits
            // until charging has finished.
            animator.PlayOnce("Charging", () => 
            {
                effectAnimator.VisualSpriteAnimatorImplementation.Show();
                effectAnimator.PlayOnce("ShootingEffect", () => 
                {
                    effectAnimator.VisualSpriteAnimatorImplementation.Hide();
                });

                animator.PlayOnce("Shooting", () => 
                {
                    animator.Play("Idle");
                });

                // The platform appears when charging ends, at the same moment the shooting
                // animation begins.
                InstantiatePlatform();
                isAttacking = false;
            });
        }

        private void InstantiatePlatform()
        {
            TestSmallMovingPlatform newPlatform = platfomsPool.GetNewObject();
           
            shotPlatforms.Add(newPlatform);
            newPlatform.Initialize(attackDirection * platformMovementSpeed);
            newPlatform.onDestroyed += HidePlatformHandler;

            //Ignoring collision with parent, because it is also a moving platform.
            Physics2D.IgnoreCollision(gunCollider.UnityBoxCollider2D, newPlatform.PlatformCollider.UnityBoxCollider2D);
        }

        /// <summary>
        /// Called through a platform's onDestroyed event; releases the platform and drops it from
        /// the list of live shots.
        /// </summary>
        private void HidePlatformHandler(TestSmallMovingPlatform platform)
        {
            ReturnPlatformToPool(platform);
            shotPlatforms.Remove(platform);
        }

        private void ReturnPlatformToPool(TestSmallMovingPlatform platform)
        {
            // Unsubscribing before release means a reused platform does not carry a second handler
            // into its next shot.
            platform.onDestroyed -= HidePlatformHandler;
            platfomsPool.ReleaseObject(platform);
        }
    }
}
