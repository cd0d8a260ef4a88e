/*
 * Sets up a test scene once its screen has shown. ScreenAfterShows initializes and activates the
 * player, initializes each listed enemy, then initializes and activates each moving platform, in
 * that order. The other screen hooks do nothing.
 */
using System.Collections.Generic;
using ObveRio.Creator;
using ObveRio.Creator.Screens;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestGirlSlimeEnemyEngine : SceneScreen
    {
        [SerializeField] private Player player = default;
        [SerializeField] private List<TestEnemy> testGirlSlimes = default;
        [SerializeField] private List<MovingPlatform> movingPlatforms = default;

        public override void ScreenBeforeShows()
        {
        }

        public override void AnimateIn(float progress)
        {
        }

        public override void ScreenAfterShows()
        {
            Initialize();
        }

        public override void ScreenBeforeHides()
        {
        }

        public override void AnimateOut(float progress)
        {
        }

        /// <summary>
        /// Called only from ScreenAfterShows, so the scene objects start after the screen is fully
        /// shown.
        /// </summary>
        private void Initialize()
        {
            player.Initialize();
            player.ActivateState();
            testGirlSlimes.ForEach((girlSlime =>
            {
                girlSlime.Initialize();
            }));
            movingPlatforms.ForEach(movingPlatform =>
            {
                movingPlatform.Initialize();
                movingPlatform.ActivateState();
            });
        }
    }
}
