/*
 * Builds a vertical checkpoint menu from its widgets and turns one press into a result event.
 * Initialize must run before input: it gives each widget the save's status for this stage,
 * subscribes to its press, links the up navigation, derives down links from those and selects a
 * starting widget. Input then moves focus or presses the focused widget until a press sets
 * isChoiceMade, after which all further input is ignored. A press of Back raises OnClosed; any
 * other checkpoint raises OnSectionSelected with the stage, whether it was the entrance, and the
 * matching section.
 */
using System;
using System.Collections.Generic;
using ObveRio.Creator;
using ObveRio.Creator.GraphicInterface;
using ObveRio.Creator.InputConfiguration;
using ObveRio.LinkedMask.GraphicInterface;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// Chooses where a tower is entered again: one widget per hard checkpoint, Back among them. The cursor moves up
    /// and down through the checkpoints the save has reached; pressing one reports the stage section to start from
    /// (with the boss presentation when starting from the tower's entrance), pressing Back reports the dialog
    /// closed. The caller closes the dialog.
    /// </summary>
    public class TestCheckpointSelectDialog : JoystickBaseDialog
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [Header("Checkpoints")]
        [SerializeField]
        private List<TestCheckpointNavigationWidget> checkpointWidgets = null;

        private Stage stage;
        /// <summary>
        /// Set by the first press so that a second Interact cannot report another choice before the
        /// caller closes the dialog.
        /// </summary>
        private bool isChoiceMade;

        //**************************************************
        // EVENTS
        //**************************************************

        public event Action OnClosed;
        public event Action OnCrusorMove;
        public event Action<Stage, bool, StageSection> OnSectionSelected;

        //**************************************************
        // METHODS
        //**************************************************

        public void Initialize(Stage stage)
        {
            this.stage = stage;
            isChoiceMade = false;

            // Find returns null when the save has no entry for this stage; each widget receives
            // that value as it is.
            StageStatusData stageStatusData = GlobalSingleton<PlayerDataManager>.Instance.ReadOnlyStageStatusData
                .Find(stageData => stageData.Stage == stage);

            foreach (TestCheckpointNavigationWidget widget in checkpointWidgets)
            {
                widget.Initialize(stageStatusData);
                widget.OnCheckpointPressed += CheckpointPressedHandler;
            }

            // Up goes to the next reached checkpoint (or Back after the last one); down retraces the same steps.
            TestCheckpointNavigationWidget backWidget = checkpointWidgets.Find(widget => widget.Checkpoint == HardCheckpoints.Back);

            foreach (TestCheckpointNavigationWidget widget in checkpointWidgets)
            {
                widget.SetNavigation(backWidget);
            }

            // Runs only after every widget's up link is set: down links are derived as their
            // reverse, and only from active widgets, so an inactive widget never becomes another
            // widget's down target.
            foreach (TestCheckpointNavigationWidget widget in checkpointWidgets)
            {
                if (widget.IsActive && widget.UpNavigationWidget != null)
                {
                    widget.UpNavigationWidget.DownNavigationWidget = widget;
                }
            }

            SelectStartingWidget();
        }

        protected override void InputUpdateHandler(InputData data)
        {
            if (isChoiceMade)
            {
                return;
            }

            switch (data.ActionNameId)
            {
                case ActionName.Down:
                    // Kept to tell whether the input actually changed focus, so the sound and
                    // OnCrusorMove only follow a real move, not one that left focus where it was.
                    NavigationWidget previousWidget = currentFocusWidget;

                    // The negative side of the vertical action moves down, the positive side moves
                    // up.
                    if (data.NegativeButtonDown)
                    {
                        MoveDown();
                    }
                    else if (data.ButtonDown)
                    {
                        MoveUp();
                    }

                    if (currentFocusWidget != previousWidget)
                    {
                        GlobalSingleton<GameMaster>.Instance.AudioManager.PlayStageSelectScreenOptionSelectedSound(currentFocusWidget.AudioPoint);
                        OnCrusorMove?.Invoke();
                    }
                    break;

                case ActionName.Interact:
                    if (data.ButtonDown)
                    {
                        PressSelectedWidget();
                    }
                    break;
            }
        }

        private void CheckpointPressedHandler(HardCheckpoints checkpoint)
        {
            // Set before any event is raised, so handlers reacting to the result already find
            // input locked.
            isChoiceMade = true;

            if (checkpoint == HardCheckpoints.Back)
            {
                OnClosed?.Invoke();
                return;
            }

            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayPressStageSound(currentFocusWidget.AudioPoint);
            // Entrance is the only checkpoint that passes true, asking for the boss presentation;
            // for example Kaizo passes false and the Isolated section.
            OnSectionSelected?.Invoke(stage, checkpoint == HardCheckpoints.Entrance, ToStageSection(checkpoint));
        }

        /// <summary>
        /// The section whose arrival saved the checkpoint (StageDataManager.UpdateCheckpointValue).
        /// </summary>
        private static StageSection ToStageSection(HardCheckpoints checkpoint)
        {
            // Back is answered by the caller before this is reached, so it would land in the
            // default and throw only if passed here directly.
            switch (checkpoint)
            {
                case HardCheckpoints.Entrance:
                    return StageSection.Start;
                case HardCheckpoints.Puzzle:
                    return StageSection.Entrance;
                case HardCheckpoints.Kaizo:
                    return StageSection.Isolated;
                case HardCheckpoints.HandRoom:
                    return StageSection.Hand;
                case HardCheckpoints.LastCorridor:
                    return StageSection.LastCorridor;
                default:
                    throw new ArgumentOutOfRangeException(nameof(checkpoint), checkpoint, null);
            }
        }
    }
}
