/*
 * Moves a pillar scene with the camera. Initialize builds the list of nine parallax layers, sets
 * the triangle animators' speed once and stops every layer, so it must run before
 * FollowCameraHorizontally, which loops over that list. Each horizontal update moves the pillar to
 * the camera's X and Y, places backgroundRoot on the camera through PixelPerfect, and passes the
 * camera's X step since the last call to RotatePillar. RotatePillar turns that step into the
 * pillar animators' Speed and into the scroll speed and direction of every layer.
 */
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.Creator.ResolutionManager;
using System.Collections.Generic;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestKaizoPillar : SGMonoBehaviour
    {
        [Header("Elements")]
        [SerializeField] private List<Animator> pillarAnimators;
        [SerializeField] private List<Animator> trianglesAnimators;
        [SerializeField] private Transform backgroundRoot;
        [SerializeField] private BackgroundParallax backgroundTop5;
        [SerializeField] private BackgroundParallax backgroundTop4;
        [SerializeField] private BackgroundParallax backgroundTop3;
        [SerializeField] private BackgroundParallax backgroundTop2;
        [SerializeField] private BackgroundParallax backgroundMiddle;
        [SerializeField] private BackgroundParallax backgroundBottom2;
        [SerializeField] private BackgroundParallax backgroundBottom3;
        [SerializeField] private BackgroundParallax backgroundBottom4;
        [SerializeField] private BackgroundParallax backgroundBottom5;

        /// <summary>
        /// speedScale multiplies the camera's vertical step in FollowCameraVertically; the parallax
        /// speeds below are handed to layer pairs by SetBackgroundSpeed.
        /// </summary>
        [Header("Configuration")]
        [SerializeField] private float speedScale;
        [SerializeField] private float trianglesRotationSpeed;
        [SerializeField] private float parallaxMiddleScrollingSpeed;
        [SerializeField] private float parallax2ScrollingSpeed;
        [SerializeField] private float parallax3ScrollingSpeed;
        [SerializeField] private float parallax4ScrollingSpeed;
        [SerializeField] private float parallax5ScrollingSpeed;

        private List<BackgroundParallax> backgroundParallaxes;
        private float cameraLastPositionY;
        /// <summary>
        /// Camera X from the previous FollowCameraHorizontally call; it starts at 0, so the first
        /// step equals the camera's whole X.
        /// </summary>
        private float cameraLastPositionX;
        private float pillarRotationSpeed;

        public void Initialize(Vector3 cameraPosition)
        {
            backgroundParallaxes = new List<BackgroundParallax>();
            backgroundParallaxes.Add(backgroundTop2);
            backgroundParallaxes.Add(backgroundTop3);
            backgroundParallaxes.Add(backgroundTop4);
            backgroundParallaxes.Add(backgroundTop5);
            backgroundParallaxes.Add(backgroundMiddle);
            backgroundParallaxes.Add(backgroundBottom2);
            backgroundParallaxes.Add(backgroundBottom3);
            backgroundParallaxes.Add(backgroundBottom4);
            backgroundParallaxes.Add(backgroundBottom5);

            // Triangle speed is applied only here; nothing else in this class changes it later.
            RotateTriangles();

            // Layers stay stopped until the first nonzero horizontal step sets their speeds.
            foreach (var bgParallax in backgroundParallaxes)
            {
                bgParallax.ScrollingSpeed = 0.0f;
            }
        }

        public void FollowCameraVertically(Vector3 currentCameraPosition)
        {
            // Example: camera y 10, cameraLastPositionY 4 and speedScale 0.5 give a step of 6 and
            // a pillar Y of 3, which replaces the current Y instead of being added to it.
            float cameraMovementY = currentCameraPosition.y - cameraLastPositionY; ;
            float pillarMovementY = cameraMovementY * speedScale;
            Vector3 pillarNewPosition = transform.position.WithY(pillarMovementY);
            transform.position = pillarNewPosition;
        }

        public void FollowCameraHorizontally(Vector3 currentCameraPosition)
        {
            // Keeps the pillar's own Z, so only X and Y follow the camera.
            Vector3 newPosition = currentCameraPosition.WithZ(transform.position.z);
            transform.position = newPosition;

            // The step is measured before the stored X is overwritten; last 2 and now 2.5 give
            // 0.5.
            float cameraMovementX = currentCameraPosition.x - cameraLastPositionX;
            cameraLastPositionX = currentCameraPosition.x;

            Vector3 backgroundPosition = currentCameraPosition.WithZ(backgroundRoot.position.z);
            backgroundRoot.position = PixelPerfect.Instance.WorldPositionToScreenPixel(backgroundPosition);

            RotatePillar(cameraMovementX);
        }

        /// <summary>
        /// A nonzero step becomes the animators' Speed and switches every layer on. A zero step
        /// stops both.
        /// </summary>
        private void RotatePillar(float speed)
        {
            if (speed != 0.0f)
            {
                pillarRotationSpeed = speed;

                foreach (var pillarAnimator in pillarAnimators)
                {
                    pillarAnimator.SetFloat("Speed", pillarRotationSpeed);
                }

                // Speeds have to be set again here because the zero branch sets every layer's
                // speed to 0.
                SetBackgroundSpeed();

                foreach (var backgroundParallax in backgroundParallaxes)
                {
                    // Layers scroll against the camera's motion. A step of +0.5 gives direction
                    // (-1, 0) and -0.3 gives (1, 0). The size of the step only reaches the
                    // animators.
                    float direction = speed > 0.0f ? -1.0f : 1.0f;
                    backgroundParallax.ScrollingDirection = new Vector2(1.0f, 0.0f) * direction;
                }
            }
            else
            {
                foreach (var pillarAnimator in pillarAnimators)
                {
                    pillarAnimator.SetFloat("Speed", 0.0f);
                }

                foreach (var backgroundParallax in backgroundParallaxes)
                {
                    backgroundParallax.ScrollingSpeed = 0.0f;
                }
            }
        }

        private void RotateTriangles()
        {
            foreach (var animator in trianglesAnimators)
            {
                animator.SetFloat("Speed", trianglesRotationSpeed);
            }
        }

        /// <summary>
        /// Top and bottom layers at the same depth share one speed, so both halves scroll alike.
        /// </summary>
        private void SetBackgroundSpeed()
        {
            backgroundTop2.ScrollingSpeed = parallax2ScrollingSpeed;
            backgroundTop3.ScrollingSpeed = parallax3ScrollingSpeed;
            backgroundTop4.ScrollingSpeed = parallax4ScrollingSpeed;
            backgroundTop5.ScrollingSpeed = parallax5ScrollingSpeed;
            backgroundMiddle.ScrollingSpeed = parallaxMiddleScrollingSpeed;
            backgroundBottom2.ScrollingSpeed = parallax2ScrollingSpeed;
            backgroundBottom3.ScrollingSpeed = parallax3ScrollingSpeed;
            backgroundBottom4.ScrollingSpeed = parallax4ScrollingSpeed;
            backgroundBottom5.ScrollingSpeed = parallax5ScrollingSpeed;
        }
    }
}
