/*
 * Runs the mole test screen. Before the screen shows, it initializes the checkpoint controller
 * with the player and camera and requests a top-bottom opening transition. `AnimateIn` drives that
 * transition by progress. After the screen shows, the transition is closed and the holes and
 * player are initialized. Player death then restores the checkpoint.
 */
using ObveRio.Creator;
using ObveRio.Creator.Screens;
using ObveRio.LinkedMask.GraphicInterface;
using System.Collections.Generic;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestWakaMoleScreenEngine : SceneScreen
    {
        [SerializeField]
        private Player player;
        [SerializeField]
        private TestPixelPerfectCamera2D mainCamera;
        [SerializeField]
        private CheckpointController checkpointController;
        [SerializeField]
        private List<TestWakaMoleHole> moleHoles;

        private Transition transition;

        public override void ScreenBeforeShows()
        {
            checkpointController.Initialize(player, mainCamera);
            // The transition is stored here and used by `AnimateIn` and `ScreenAfterShows`, so
            // this hook must run before them.
            transition = GameMaster.Instance.TransitionsManager.RequestTopBottomOpenTransition();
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
            // Gameplay objects are initialized only after the transition has closed.
            Initialize();   
        }

        public override void ScreenBeforeHides()
        {
            
        }

        private void Initialize()
        {
            foreach (TestWakaMoleHole hole in moleHoles)
            {
                hole.Initialize();
            }
            // The death handler is attached before the player is initialized and activated.
            player.OnDead += ResetStageHandler;
            player.Initialize();
            player.ActivateState();
        }

        private void ResetStageHandler()
        {
            // Only the checkpoint is applied here; the mole holes are not reset by this handler.
            checkpointController.ApplyCheckpoint();
        }
    }
}
