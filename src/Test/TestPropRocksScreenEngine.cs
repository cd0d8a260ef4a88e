/*
 * Screen for the rock prop test scene: once the screen has finished showing, it prepares the
 * assigned player and puts it into its active state, while the other screen callbacks do nothing.
 */
using ObveRio.Creator.InputConfiguration;
using ObveRio.Creator;
using ObveRio.Creator.Screens;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// Handler for the test asset rock explode
    /// </summary>
    public class TestPropRocksScreenEngine : SceneScreen
    {
        [SerializeField] private Player player;
		
        /// <inheritdoc />
        public override void AnimateIn(float progress)
        {
            //Empty
        }

        /// <inheritdoc />
        public override void AnimateOut(float progress)
        {
            //Empty
        }

        /// <inheritdoc />
        public override void ScreenAfterShows()
        {
            Initialize();
        }

        /// <inheritdoc />
        public override void ScreenBeforeHides()
        {
            //Empty
        }

        /// <inheritdoc />
        public override void ScreenBeforeShows()
        {
            //Empty
        }

        private void Initialize()
        {
            // Initialize runs before ActivateState, so the player is set up before it becomes
            // active.
            player.Initialize();
            player.ActivateState();
        }
    }
}
