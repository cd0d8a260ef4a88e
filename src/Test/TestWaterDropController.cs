/*
 * Builds and owns two pools, one of drops and one of splash animators, both sized by
 * `dropsPoolCapacity`. `Awake` builds the pools and `Start` initializes every origin with this
 * controller. That order matters, because origins start dripping at once and read `DropsPool`.
 * When drops land, origins call `Splash`, which borrows a splash animator, plays a random clip
 * once and returns the animator when the clip finishes. When no splash is free, no splash is
 * shown.
 */
using Gamelogic.Extensions;
using ObveRio.Creator;
using System.Collections.Generic;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestWaterDropController : SGMonoBehaviour
    {
        [Header("Elements")]
        [SerializeField]
        private GameObject dropsPoolRoot;
        [SerializeField]
        private GameObject splashesPoolRoot;
        [SerializeField]
        private TestWaterDrop dropPrefab;
        [SerializeField]
        private SpriteAnimator splashPrefab;
        [SerializeField]
        private List<TestWaterDropOrigin> dropsOrigins;

        [Header("Configuration")]
        [SerializeField]
        private int dropsPoolCapacity;

        /// <summary>
        /// Exposed through `DropsPool`, which origins use to take and release drops.
        /// </summary>
        private MonoBehaviourPool<TestWaterDrop> dropsPool;
        private MonoBehaviourPool<SpriteAnimator> splashesPool;
        /// <summary>
        /// Last chosen splash clip number, written on each `Splash` call.
        /// </summary>
        private int randomIndex;

        public MonoBehaviourPool<TestWaterDrop> DropsPool
        {
            get
            {
                return dropsPool;
            }

            set
            {
                dropsPool = value;
            }
        }

        public MonoBehaviourPool<SpriteAnimator> SplashesPool
        {
            get
            {
                return splashesPool;
            }

            set
            {
                splashesPool = value;
            }
        }

        private void Awake()
        {
            GeneratePool();
        }

        private void Start()
        {
            foreach (TestWaterDropOrigin dropOrigin in dropsOrigins)
            {
                dropOrigin.Initialize(this);
            }
        }

        private void GeneratePool()
        {
            dropsPool = new MonoBehaviourPool<TestWaterDrop>(dropPrefab,
                                                             dropsPoolRoot,
                                                             dropsPoolCapacity,
                                                             wakeUpDrop =>
                                                             {
                                                                 // Woken drops are activated, shown and moved last
                                                                 // among their siblings.
                                                                 wakeUpDrop.gameObject.SetActive(true);
                                                                 wakeUpDrop.DropAnimator.VisualSpriteAnimatorImplementation.Show();
                                                                 wakeUpDrop.gameObject.transform.SetAsLastSibling();
                                                             },
                                                             sleepingDrop =>
                                                             {
                                                                 // Sleeping drops are hidden and deactivated; their
                                                                 // collider is turned back on by
                                                                 // `TestWaterDrop.Initialize`, not here.
                                                                 sleepingDrop.DropAnimator.VisualSpriteAnimatorImplementation.Hide();
                                                                 sleepingDrop.gameObject.SetActive(false);
                                                             });

            splashesPool = new MonoBehaviourPool<SpriteAnimator>(splashPrefab,
                                                                 splashesPoolRoot,
                                                                 dropsPoolCapacity,
                                                                 wokenUpSplash =>
                                                                 {
                                                                     wokenUpSplash.gameObject.SetActive(true);
                                                                     wokenUpSplash.gameObject.transform.SetAsLastSibling();
                                                                 },
                                                                 sleepingSplash => 
                                                                 {
                                                                     sleepingSplash.gameObject.SetActive(false);
                                                                 });
        }

        public void Splash(Vector2 position, bool layerMaskException)
        {
            // When no splash is free, the splash is skipped rather than waited for.
            if (splashesPool.IsObjectAvailable)
            {
                SpriteAnimator splash = splashesPool.GetNewObject();
                splash.transform.position = position;
                splash.VisualSpriteAnimatorImplementation.Show();
                // When `layerMaskException` is true, the maximum excludes the last clip. For
                // example, with 4 clips an exception picks Splash1 to Splash3, while a normal hit
                // picks Splash1 to Splash4.
                randomIndex = layerMaskException ? Random.Range(1, splash.SpriteAnimationCollection.CountClips()) : Random.Range(1, splash.SpriteAnimationCollection.CountClips() + 1);
                // The completion callback captures this call's local `splash`, so each callback
                // hides and releases its own animator.
                splash.PlayOnce("Splash" + randomIndex, () => 
                                                        {
                                                            splash.VisualSpriteAnimatorImplementation.Hide();
                                                            splashesPool.ReleaseObject(splash);
                                                        });
            }
        }
    }
}
