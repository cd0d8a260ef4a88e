/*
 * Prepares a test scene with a player and a list of elementalist eyes. Before the screen shows, it
 * sets up the checkpoint controller and requests an opening transition. The transition then plays
 * with the show progress and closes, after which the player and every eye are initialized. When
 * the player dies, the stage is restored through the checkpoint controller.
 */
using System.Collections.Generic;
using ObveRio.Creator;
using ObveRio.Creator.Screens;
using ObveRio.LinkedMask.GraphicInterface;

namespace ObveRio.LinkedMask.Test {
	public class TestElementalistEyeScreenEngine : SceneScreen {
		[UnityEngine.SerializeField]
		private Player player;

		[UnityEngine.SerializeField]
		private List<TestElementalistEye> elementalistEye;

		[UnityEngine.SerializeField]
		private CheckpointController checkpointController;

		[UnityEngine.SerializeField]
		private TestPixelPerfectCamera2D mainCamera;

		private Transition transition;

		public override void ScreenBeforeShows() {
			checkpointController.Initialize (player, mainCamera);
			// The transition must exist before AnimateIn, which drives it with the progress value.
			transition = GlobalSingleton<GameMaster>.Instance.TransitionsManager.RequestTopBottomOpenTransition ();
		}

		public override void AnimateIn(float progress) {
			transition.Play (progress);
		}

		public override void ScreenAfterShows() {
			transition.Close ();

			Initialize ();
		}

		public override void ScreenBeforeHides() {}

		public override void AnimateOut(float progress) {
		}

		private void Initialize() {
			player.OnDead += ResetStageHandler;

			player.Initialize ();
			player.ActivateState ();

			// The eyes are initialized only after the player has been activated.
			elementalistEye.ForEach (enemy => {
				enemy.Initialize();
			});
		}

		private void ResetStageHandler() {
			checkpointController.ApplyCheckpoint ();
		}
	}
}
