/*
 * Implements a trigger volume of water that spawns splashes for bodies moving through it. A
 * rigidbody whose layer is in the mask and that is not yet tracked is recorded on entry. It gets
 * its own splasher placed at the pond's y and the collider's x, which plays the large splash.
 * While the body stays, horizontal movement plays splash 1 at an offset x and vertical movement
 * plays splash 2. On exit, the splasher is destroyed after half a second and both list entries are
 * removed. `rigidBodiesEntered` and `waterSplashers` are parallel lists, so index i in one matches
 * index i in the other.
 */
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.Creator.Base;
using System.Collections.Generic;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestWaterPond : SGMonoBehaviour
    {
        [Header("Elements")]
        [SerializeField]
        private TestWaterSplasher splasherPrefab;

        [Header("Configuration")]
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float splashPositionOffsetX;
        [SerializeField]
        private LayerMask detectionLayerMask;

        private List<Rigidbody2D> rigidBodiesEntered;
        private List<TestWaterSplasher> waterSplashers;

        /// <summary>
        /// Entry uses `GetComponentInParent`, while stay and exit match on `attachedRigidbody`.
        /// </summary>
        private Rigidbody2D lastCollidingRigidBody;
        /// <summary>
        /// Clip numbers appended to "Splash" by `TestWaterSplasher`.
        /// </summary>
        private int smallSplash;
        private int mediumSplash;
        private int largeSplash;
        /// <summary>
        /// The last horizontal velocity seen across all tracked bodies; it is shared, not kept per
        /// body.
        /// </summary>
        private float velocity;

        private void Start()
        {
            rigidBodiesEntered = new List<Rigidbody2D>();
            waterSplashers = new List<TestWaterSplasher>();
            smallSplash = 1;
            mediumSplash = 2;
            largeSplash = 3;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Same mask test as the drops: the layer counts only if its bit is already set in
            // `detectionLayerMask`.
            if (!(detectionLayerMask == (detectionLayerMask | 1 << other.gameObject.layer)))
            {
                return;
            }
            lastCollidingRigidBody = other.GetComponentInParent<Rigidbody2D>();
            // A body with several colliders adds only one entry and one splasher.
            if (rigidBodiesEntered.Contains(lastCollidingRigidBody))
            {
                return;
            }
            rigidBodiesEntered.Add(lastCollidingRigidBody);
            TestWaterSplasher splasher = Instantiate(splasherPrefab);
            // The splasher sits on the pond's y, directly under the entering collider's x.
            splasher.transform.position = transform.position.WithX(other.transform.position.x);
            splasher.Splash(largeSplash);
            waterSplashers.Add(splasher);
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            for (int i = 0; i < rigidBodiesEntered.Count; i++)
            {
                if (rigidBodiesEntered[i] == other.attachedRigidbody)
                {
                    if (rigidBodiesEntered[i].velocity.x != 0)
                    {
                        SetSplashDirectionOffsetPosition(rigidBodiesEntered[i]);
                        // This `return` leaves the whole method, so later tracked bodies get no
                        // splash in this callback.
                        if (waterSplashers[i].IsInDelay)
                        {
                            return;
                        }
                        waterSplashers[i].transform.position = transform.position.WithX(rigidBodiesEntered[i].transform.position.x + splashPositionOffsetX);
                        // Integer `Random.Range` excludes the maximum, so (1, 2) always gives 1
                        // and the vertical branch's (2, 3) always gives 2.
                        waterSplashers[i].Splash(Random.Range(smallSplash, mediumSplash));
                    }
                    else if (rigidBodiesEntered[i].velocity.y != 0)
                    {
                        waterSplashers[i].transform.position = transform.position.WithX(rigidBodiesEntered[i].transform.position.x);
                        waterSplashers[i].Splash(Random.Range(mediumSplash, largeSplash));
                    }
                }
            }
        }

        private void SetSplashDirectionOffsetPosition(Rigidbody2D rigidbody)
        {
            // Flips the offset on any change of x velocity, not only on a change of sign. For
            // example, with an offset of 0.3, a change from 0 to 2 gives -0.3, and a later change
            // from 2 to 1.5 gives 0.3 again.
            if (velocity != rigidbody.velocity.x)
            {
                velocity = rigidbody.velocity.x;
                splashPositionOffsetX = -1 * splashPositionOffsetX;
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            for (int i = 0; i < rigidBodiesEntered.Count; i++)
            {
                if (rigidBodiesEntered[i] == other.attachedRigidbody)
                {
                    TestWaterSplasher objectToDestroy = waterSplashers[i];
                    waterSplashers.Remove(objectToDestroy);
                    // The splasher is removed from the list now but destroyed half a second later.
                    Destroy(objectToDestroy.gameObject, 0.5f);
                    rigidBodiesEntered.Remove(rigidBodiesEntered[i]);
                }
            }
        }
    }
}
