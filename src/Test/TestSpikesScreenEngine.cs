/*
 * Screen engine for the spikes test. Once the screen has finished showing, it initializes the
 * player and then activates its state. The other transition hooks do nothing.
 */
using System.Collections.Generic;
using ObveRio.Creator.Screens;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestSpikesScreenEngine : SceneScreen
    {
        #region Inspector configuration

        [SerializeField] private Player player;
        [SerializeField] private List<TestSpike> spikes;

        #endregion
        
        public override void AnimateIn(float progress)
        {
        }

        public override void AnimateOut(float progress)
        {
        }
        
        /// <summary>
        /// The player is set up only after the show transition, not before it.
        /// </summary>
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
        
        #region Private methods

        private void Initialize()
        {
            player.Initialize();
            player.ActivateState();
        }
        
        #endregion
    }
}
