/*
 * Sets up the crusher test stage. Before showing, it prepares the checkpoint controller and a
 * top-bottom transition, and it plays that transition while animating in. Once shown, it closes
 * the transition and initializes each crusher and the player, routing player death to the
 * checkpoint controller.
 */
using System.Collections.Generic;
using ObveRio.Creator;
using ObveRio.Creator.Managers;
using ObveRio.Creator.Screens;
using ObveRio.LinkedMask.GraphicInterface;
using ObveRio.LinkedMask.Managers;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestCrusherScreenEngine : SceneScreen
    {
        [SerializeField]
        private Player player;

        [SerializeField]
        private TestPixelPerfectCamera2D mainCamera;

        [SerializeField]
        private CheckpointController checkpointController;

        [SerializeField]
        private List<TestCrusher> crushers;

        private Transition transition;

        public override void ScreenBeforeShows()
        {
            checkpointController.Initialize(player, mainCamera);

            transition = GlobalSingleton<GameMaster>.Instance.TransitionsManager.RequestTopBottomOpenTransition();
        }

        public override void AnimateIn(float progress)
        {
            transition.Play(progress);
        }

        public override void AnimateOut(float progress)
        {
        }

        public override void ScreenAfterShows()
        {
            transition.Close();
            Initialize();
        }

        public override void ScreenBeforeHides()
        {
            //no implementation
        }

        /// <summary>
        /// Runs only after the transition closes, so the crushers and the player start once the
        /// screen is fully shown.
        /// </summary>
        private void Initialize()
        {
            foreach (TestCrusher movingPlatform in crushers)
            {
                movingPlatform.Initialize();
            }

            player.OnDead += ResetStageHandler;
            player.Initialize();
            player.ActivateState();
        }

        /// <summary>
        /// On player death, the last checkpoint is applied.
        /// </summary>
        private void ResetStageHandler()
        {
            checkpointController.ApplyCheckpoint();
        }
    }
}
