/*
 * Gathers every IResettable under the configured game areas, listens to each checkpoint area, and
 * keeps the best checkpoint reached so far, telling all resettables to save their state whenever
 * it changes. ApplyCheckpoint runs the respawn in real time: wait, play the closing death-circle
 * transition, move the player, camera and resettables back to the saved checkpoint, wait, restore
 * time scale and stop sounds, then play the opening transition and reactivate the resettables.
 * Initialize must run before any checkpoint can fire, since it subscribes the handler and enables
 * the areas.
 */
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.LinkedMask.GraphicInterface;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    public class CheckpointController : SGMonoBehaviour
    {
        [SerializeField]
        private Transform gameArea;
        [SerializeField]
        private List<Transform> additionalGameAreas;
        [SerializeField]
        private List<CheckpointArea> checkpointAreas;
        [Header("Configuration")]
        [SerializeField]
        private float waitForTransitionIn;
        [SerializeField]
        private float transitionInTime;
        [SerializeField]
        private float waitForTransitionOut;
        [SerializeField]
        private float transitionOutTime;

        // Checkpoint variables:
        private int currentPriority;
        private Vector3 currentPlayerStartingPosition;
        private bool respawnFacingLeft;
        private TestPixelPerfectCamera2DNumericBoundaries currentStartingCamera2DNumericBoundaries;

        // Elements:
        private List<IResettable> resettables;
        private Player player;
        private TestPixelPerfectCamera2D camera2D;
        private Transition transitionIn;
        private Transition transitionOut;

        // Main methods:
        public void Initialize(Player player, TestPixelPerfectCamera2D camera2D)
        {
            this.player = player;
            this.camera2D = camera2D;
            // Passing true also collects inactive children, so disabled objects are saved and
            // reset too.
            resettables = gameArea.GetComponentsInChildren<IResettable>(true).ToList();

            foreach (Transform area in additionalGameAreas)
            {
                IResettable[] componentsFoundInChildren = area.GetComponentsInChildren<IResettable>(true);
                // Each extra area's results are appended; an object found under two areas would
                // appear in the list twice.
                resettables = resettables.Concat(componentsFoundInChildren).ToList();
            }

            // Starting at -1 lets the first report of any non-negative priority be accepted.
            currentPriority = -1;
            currentPlayerStartingPosition = Vector3.zero;
            transitionIn = null;
            transitionOut = null;
            respawnFacingLeft = false;

            foreach (CheckpointArea checkpoint in checkpointAreas)
            {
                // Subscribing before Initialize enables the area's collider means no trigger can
                // fire without this handler attached.
                checkpoint.OnEnterCheckpoint += UpdateCurrentCheckpointHandler;
                checkpoint.Initialize();
            }
        }

        private void UpdateCurrentCheckpointHandler(int priority, Vector3 playerStartingPosition, TestPixelPerfectCamera2DNumericBoundaries startingCamera2DNumericBoundaries, bool respawnFacingLeft)
        {
            // Equal or higher priority wins, but a report for the position already held is skipped
            // so states are not saved again. Example: with current priority 2, a priority 1 report
            // is rejected and a priority 2 report at a different position is accepted.
            if (priority < currentPriority || playerStartingPosition == currentPlayerStartingPosition)
                return;

            currentPriority = priority;
            currentPlayerStartingPosition = playerStartingPosition;
            currentStartingCamera2DNumericBoundaries = startingCamera2DNumericBoundaries;
            this.respawnFacingLeft = respawnFacingLeft;

            // Snapshot taken at the moment the checkpoint changes; ResetState later returns every
            // resettable to it.
            resettables.ForEach(c => c.SaveState());
        }

        public void ApplyCheckpoint()
        {
            StartCoroutine(TransitionIn());
        }

        private IEnumerator TransitionIn()
        {
            // Realtime waits are unaffected by Time.timeScale, so the sequence keeps running
            // whatever scale the game was left at; the scale is set back to 1 in TransitionOut.
            yield return new WaitForSecondsRealtime(waitForTransitionIn);

            transitionIn = GlobalSingleton<GameMaster>.Instance.TransitionsManager.RequestDeathCircleCloseTransition();
            // The completion callback starts the second stage, so everything is reset only once
            // the closing transition has covered the screen.
            transitionIn.AutoPlayInRealTime(transitionInTime, () =>
            {
                StartCoroutine(TransitionOut());
            });
        }

        private void ResetEverything()
        {
            // The player is moved and the boundaries applied before the camera reset, so the
            // camera resets against the respawned player's area.
            player.transform.position = currentPlayerStartingPosition;
            currentStartingCamera2DNumericBoundaries.ApplyNumericBoundaries(false);
            camera2D.ResetToTargetPosition();
            resettables.ForEach(c => c.ResetState());
            player.PlayerStatus.ResetStatus();

            // Flipped only when the checkpoint asks for a left-facing respawn.
            if (respawnFacingLeft) player.FlipPlayer();
        }

        private IEnumerator TransitionOut()
        {
            ResetEverything();

            yield return new WaitForSecondsRealtime(waitForTransitionOut);

            // Normal time is restored before the opening transition starts.
            Time.timeScale = 1f;
            GlobalSingleton<GameMaster>.Instance.AudioManager.StopAllSoundEffects();
            transitionOut = GlobalSingleton<GameMaster>.Instance.TransitionsManager.RequestDeathCircleOpenTransition();
            transitionOut.AutoPlayInRealTime(transitionOutTime, () =>
            {
                transitionOut.Close();
                ActivateEverything();
            });

            // The closing transition is closed only after the opening one has been requested.
            transitionIn.Close();
        }

        public void ActivateEverything()
        {
            // Runs when the opening transition completes; public, so it can also be called from
            // elsewhere.
            resettables.ForEach(c => c.ActivateState());
        }
    }
}
