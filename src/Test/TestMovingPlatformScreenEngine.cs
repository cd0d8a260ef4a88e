/*
 * Test screen for moving platforms: once the screen has shown, it sets up the player, then
 * initializes and activates each listed platform. Its other hooks are empty.
 */
namespace ObveRio.LinkedMask.Test
{
    using System.Collections.Generic;
    using ObveRio.Creator.Screens;
    using UnityEngine;

    public class TestMovingPlatformScreenEngine : SceneScreen
    {
        [SerializeField]
        private Player player;

        [SerializeField]
        List<TestMovingPlatformSetup> platforms;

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

        private void Initialize()
        {
            player.Initialize();
            player.ActivateState();
            // Each platform gets Initialize before ActivateState and is fully set up before the
            // next one.
            foreach (TestMovingPlatformSetup platform in platforms)
            {
                platform.Initialize();
                platform.ActivateState();
            }
        }
    }
}
