/*
 * A test screen that sets up a stage with switching blocks, a player and checkpoints inside the
 * screen show lifecycle. ScreenBeforeShows requests the opening transition, AnimateIn drives it by
 * progress, and ScreenAfterShows closes it and starts the stage. When the player dies, play
 * returns to the last checkpoint.
 */
namespace ObveRio.LinkedMask.Test
{
    using ObveRio.Creator;
    using ObveRio.Creator.Screens;
    using ObveRio.LinkedMask.GraphicInterface;
    using UnityEngine;

    public class TestOnOffScreenEngine : SceneScreen
    {
        [SerializeField]
        private Player player;

        [SerializeField]
        private TestPixelPerfectCamera2D mainCamera;

        [SerializeField]
        private OnOffBlockController onOffBlockController;

        [SerializeField]
        private CheckpointController checkpointController;

        private Transition transition;

        public override void ScreenBeforeShows()
        {
            this.checkpointController.Initialize(this.player, this.mainCamera);
            // The transition must be requested here, before AnimateIn, which plays it without any
            // null check.
            this.transition = GlobalSingleton<GameMaster>.Instance.TransitionsManager.RequestTopBottomOpenTransition();
        }

        public override void AnimateIn(float progress)
        {
            this.transition.Play(progress);
        }

        public override void AnimateOut(float progress)
        {
        }

        public override void ScreenAfterShows()
        {
            this.transition.Close();
            this.Initialize();
        }

        public override void ScreenBeforeHides()
        {
        }

        private void Initialize()
        {
            this.onOffBlockController.Initialize();

            // The death handler is attached before the player initializes and activates, so a
            // death during activation still reaches it.
            this.player.OnDead += this.ResetStageHandler;
            this.player.Initialize();
            this.player.ActivateState();
        }

        private void ResetStageHandler()
        {
            this.checkpointController.ApplyCheckpoint();
        }
    }
}
