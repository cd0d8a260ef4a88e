/*
 * Runs the stage intro cinematic when the screen finishes showing. It initializes the player and
 * the cinematic controller first, then plays the intro for the configured stage, handing the
 * controller the player's ActivateState as its callback. The other screen hooks are left empty.
 */
using ObveRio.Creator.Screens;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestStageIntroCinematicScreenEngine : SceneScreen
    {
        [Header("Elements")]
        [SerializeField] private TestStageIntroCinematicController stageIntroCinematicController;
        [SerializeField] private Player player;
        
        [Header("Configuration")]
        [SerializeField] private Stage stage;

        public override void AnimateIn(float progress) {}

        public override void AnimateOut(float progress) {}

        public override void ScreenAfterShows()
        {
            Initialize();
        }

        public override void ScreenBeforeHides() {}

        public override void ScreenBeforeShows() {}

        private void Initialize()
        {
            player.Initialize();
            stageIntroCinematicController.Initialize();
            stageIntroCinematicController.PlayIntroCinematic(stage, player.ActivateState);
        }
    }
}
