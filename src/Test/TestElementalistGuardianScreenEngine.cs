/*
 * Prepares a test scene with a player and a general list of enemies. The transition is requested
 * before the screen shows, plays with the show progress, and then closes. After that the player
 * and every enemy are initialized, and the checkpoint controller is set up last. When the player
 * dies, the stage is restored through the checkpoint.
 */
using ObveRio.Creator;
using ObveRio.Creator.Screens;
using ObveRio.LinkedMask.GraphicInterface;
using System.Collections.Generic;
using UnityEngine;

namespace ObveRio.LinkedMask.Test {
	public class TestElementalistGuardianScreenEngine : SceneScreen {
		[SerializeField]
		private Player player;

		[SerializeField]
		private List<TestEnemy> enemies;

		[SerializeField]
		private CheckpointController checkpointController;

		[SerializeField]
		private TestPixelPerfectCamera2D mainCamera;

		private Transition transition;

		public override void ScreenBeforeShows() {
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

			enemies.ForEach (enemy => {
				enemy.Initialize();
			});

			// Here the checkpoint controller is set up only after the player and the enemies have
			// been initialized.
			checkpointController.Initialize (player, mainCamera);
		}

		private void ResetStageHandler() {
			checkpointController.ApplyCheckpoint ();
		}
	}
}
