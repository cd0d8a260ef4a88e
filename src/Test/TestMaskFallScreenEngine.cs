/*
 * Test screen for the mask drop: once the screen has shown, it sets up the player and then the
 * mask-fall sequence. Its other hooks do nothing.
 */
namespace ObveRio.LinkedMask.Test
{
    using ObveRio.Creator.Screens;
    using UnityEngine;

    public class TestMaskFallScreenEngine : SceneScreen
    {
        [SerializeField]
        private Player player;
        [SerializeField]
        private TestMaskFall maskFall;

        public override void AnimateIn(float progress)
        {
        }

        public override void AnimateOut(float progress)
        {
        }

        public override void ScreenAfterShows()
        {
            Initialize();
        }

        public override void ScreenBeforeHides()
        {
        }

        public override void ScreenBeforeShows()
        {
        }

        /// <summary>
        /// Runs on each ScreenAfterShows call, so every showing repeats this setup.
        /// </summary>
        private void Initialize()
        {
            player.Initialize();
            player.ActivateState();
            maskFall.Initialize();
        }
    }
}
