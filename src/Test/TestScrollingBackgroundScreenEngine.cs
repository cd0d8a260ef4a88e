/*
 * Once the screen has shown, Initialize calls the player's Initialize and then ActivateState.
 * Every other screen hook of this scrolling background test scene is empty.
 */
using ObveRio.Creator.Screens;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestScrollingBackgroundScreenEngine : SceneScreen
    {
        [SerializeField] private Player player;

        public override void AnimateIn(float  progress)
        {
        }

        public override void AnimateOut(float  progress)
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
        }
    }
}
