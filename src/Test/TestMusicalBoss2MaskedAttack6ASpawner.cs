/*
 * Spawns a fixed list of spheres one at a time, spawnTime apart, and can move the whole group at a
 * constant speed snapped to screen pixels. Awake saves the starting position and resets: every
 * sphere is hidden, the position is restored, movement stops and any running spawn coroutine is
 * stopped. StartSpawnSpheres runs the spawn coroutine. MoveOnDirection and Stop control the
 * movement that FixedUpdate applies, and DespawnSpheres plays each sphere's despawn animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Gamelogic.Extensions;
using ObveRio.Creator;

#pragma warning disable RCS1036 // Remove unnecessary blank line

namespace ObveRio.LinkedMask.Test
{
    public class TestMusicalBoss2MaskedAttack6ASpawner : SGMonoBehaviour, IResettable
    {
        #region Fields

        [SerializeField] private PixelPerfectTransform pixelTransform;
        [SerializeField] private List<TestMusicalBossAttack6A2> spheres;
        [SerializeField] private float horizontalDistance;
        [SerializeField] private float verticalDistance;
        [SerializeField] private Vector2 numberOfSpheres;
        [SerializeField] private TestMusicalBossAttack6A2 spherePrefab;
        [SerializeField] private float spawnTime;

        private Vector2 nextSpherePosition;
        private Vector2 currentSpeed;

        Vector3 savedPosition;
        /// <summary>
        /// The sub-pixel part of the movement left over after snapping, carried into the next
        /// physics step.
        /// </summary>
        Vector3 pixelRemainder;

        private float spawnTimer = 0f;
        private int sphereCounter;

        private Coroutine spawnerCoroutine;


        bool isActive;


        #endregion Fields



        #region MonoBehaviour implementation

        void Awake()
        {
            savedPosition = transform.position;
            ResetState();
        }

        void FixedUpdate()
        {
            if (!isActive) return;

            // Each step adds the speed times the fixed step and the carried remainder, then snaps
            // the result to a screen pixel. The difference is kept, so movement smaller than a
            // pixel per step still adds up over several steps instead of being lost.
            var newPosition = pixelTransform.Position + (currentSpeed * Time.fixedDeltaTime).To3DXY() + pixelRemainder;
            var newPositionInPixels = Settings<PixelPerfect>.Instance.WorldPositionToScreenPixel(newPosition);

            pixelRemainder = newPosition - newPositionInPixels;
            pixelTransform.Position = newPositionInPixels;
        }

        #endregion MonoBehaviour implementation



        #region IResettable implementation

        public void SaveState()
        {
        }

        public void ResetState()
        {
            HideAll();
            // The saved position is restored through the plain transform, not through
            // pixelTransform.
            transform.position = savedPosition;
            isActive = false;
            pixelRemainder = Vector3.zero;

            if (spawnerCoroutine != null)
            {
                StopCoroutine(spawnerCoroutine);
            }
        }

        public void ActivateState()
        {
        }

        #endregion IResettable implementation



        #region Methods

        public void StartSpawnSpheres()
        {
            spawnerCoroutine = StartCoroutine(SpawnSpheres());
        }

        /// <summary>
        /// A timer of zero lets the first sphere spawn on the first frame. After that, each sphere
        /// waits until Time.time reaches the timer, checked once per frame. Example: spawnTime 0.5
        /// spawns spheres at about t, t + 0.5 and t + 1.0, rounded up to frame boundaries.
        /// </summary>
        private IEnumerator SpawnSpheres()
        {
            sphereCounter = 0;
            spawnTimer = 0;

            while (sphereCounter < spheres.Count)
            {
                if (spawnTimer <= Time.time)
                {
                    spawnTimer = Time.time + spawnTime;
                    spheres[sphereCounter].PlaySpawnAnimation();
                    sphereCounter++;
                }

                yield return null;
            }
        }

        public void DespawnSpheres()
        {
            spheres.ForEach(sphere => sphere.PlayDespawnAnimation());
        }

        /// <summary>
        /// The remainder is cleared so leftovers from earlier movement don't shift the new motion.
        /// </summary>
        public void MoveOnDirection(Vector2 speed)
        {
            currentSpeed = speed;
            pixelRemainder = Vector3.zero;
            isActive = true;
        }

        public void Stop()
        {
            isActive = false;
            currentSpeed = Vector3.zero;
        }

        private void HideAll()
        {
            spheres.ForEach(sphere => sphere.Hide());
        }

        #endregion Methods
    }
}
