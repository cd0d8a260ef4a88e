/*
 * Runs the water effects test screen. Once the screen has shown, it initializes and activates the
 * player, then initializes every girl slime and every chuck. The other screen hooks do nothing, so
 * there is no transition.
 */
using ObveRio.Creator;
using ObveRio.Creator.Screens;
using System.Collections.Generic;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestWaterEffectsScreenEngine : SceneScreen
    {
        [SerializeField]
        private Player player;
        [SerializeField]
        private List<TestGirlSlime> girlSlimes;
        [SerializeField]
        private List<TestNorrisChuck> chucks;

        public override void AnimateIn(float progress)
        {
            
        }

        public override void AnimateOut(float progress)
        {
            
        }

        public override void ScreenAfterShows()
        {
            // Scene objects are set up only after the screen is fully shown.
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
            // The player is initialized and activated before any enemy is initialized.
            player.Initialize();
            player.ActivateState();
            foreach (TestGirlSlime slime in girlSlimes)
            {
                slime.Initialize();
            }
            foreach (TestNorrisChuck chuck in chucks)
            {
                chuck.Initialize();
            }
        }
    }
}
