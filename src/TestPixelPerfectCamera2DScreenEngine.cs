/*
 * Starts a test scene once its screen has shown. It initializes the player, then the camera, then
 * each background parallax at the camera's position. Each parallax is hooked to the camera's
 * OnPostMoveUpdate, so it updates after every camera move using the camera position, not the time
 * step.
 */
using System.Collections.Generic;
using ObveRio.Creator;
using ObveRio.Creator.Input;
using ObveRio.Creator.Parallax;
using ObveRio.Creator.Screens;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    public class TestPixelPerfectCamera2DScreenEngine : SceneScreen
    {
        [SerializeField]
        private Player player;
        [SerializeField]
        private List<BackgroundParallax> backgroundParallaxes;
        [SerializeField]
        private TestPixelPerfectCamera2D camera2D;
                
        public override void AnimateIn(float progress) { }

        public override void AnimateOut(float progress) { }

        public override void ScreenAfterShows()
        {
            Initialize();
        }

        public override void ScreenBeforeHides() { }

        public override void ScreenBeforeShows() { }

        private void Initialize()
        {
            player.Initialize();
            player.ActivateState();
            // Runs before the parallax loop, so Transform.Position is already the camera's
            // starting position when each parallax reads it.
            camera2D.Initialize();

            foreach (BackgroundParallax backgroundParallax in backgroundParallaxes)
            {
                // Gives each lambda its own captured parallax reference.
                BackgroundParallax localBackgroundParallax = backgroundParallax;
                localBackgroundParallax.Initialize(camera2D.Transform.Position);

                camera2D.OnPostMoveUpdate += deltaTime => localBackgroundParallax.UpdateParallax(camera2D.Transform.Position);
            }
        }
    }
}
