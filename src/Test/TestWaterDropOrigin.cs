/*
 * Implements a dripping point that, once given a controller, runs an endless loop spawning drops.
 * Each pass takes a drop from the controller's pool if one is free, places it at a random x offset
 * from this object, subscribes the release handler and initializes the drop. It then waits a
 * randomly sampled interval. When a drop lands, the handler unsubscribes, asks the controller for
 * a splash and returns the drop to the pool.
 */
using ObveRio.Creator;
using System.Collections;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestWaterDropOrigin : SGMonoBehaviour
    {
        [Header("Configuration")]
        [SerializeField]
        private MinMaxFloat drippingPositionRange;
        [SerializeField]
        private MinMaxFloat drippingFrecuencyRange;

        private float drippingFrecuency;
        private TestWaterDropController waterDropController;

        public void Initialize(TestWaterDropController initWaterDropController)
        {
            waterDropController = initWaterDropController;
            // The first interval is sampled here and a new one after every wait, so each gap is
            // drawn independently.
            drippingFrecuency = drippingFrecuencyRange.SampleRandom();
            // Each call starts another endless coroutine, so this is meant to be called once.
            StartCoroutine(Drip());
        }

        private IEnumerator Drip()
        {
            while (true)
            {
                if (waterDropController.DropsPool.IsObjectAvailable)
                {
                    TestWaterDrop drop = waterDropController.DropsPool.GetNewObject();
                    // Only x is offset; the drop starts at this object's y and z.
                    Vector3 dropDrippingPosition = new Vector3(drippingPositionRange.SampleRandom(), 0, 0);
                    drop.transform.position = transform.position + dropDrippingPosition;
                    // The handler is attached for each drop taken; the matching removal in
                    // `ReleaseDropToPool` stops a pooled drop from releasing twice when another
                    // origin reuses it.
                    drop.OnDropCollision += ReleaseDropToPool;
                    drop.Initialize();
                }
                // The wait happens even when the pool was empty, so a busy pool skips that drip
                // instead of retrying every frame.
                yield return new WaitForSeconds(drippingFrecuency);
                drippingFrecuency = drippingFrecuencyRange.SampleRandom();
            }
        }

        private void ReleaseDropToPool(TestWaterDrop drop, bool layerMaskException, Vector2 contactPoint)
        {
            drop.OnDropCollision -= ReleaseDropToPool;
            // The splash is requested before the drop is released.
            waterDropController.Splash(contactPoint, layerMaskException);
            waterDropController.DropsPool.ReleaseObject(drop);
        }
    } 
}
