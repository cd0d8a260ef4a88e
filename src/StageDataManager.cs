/*
 * Keeps one stage's progress in a StageStatusData and exposes it to game code: shortcut properties
 * read and write single flags, ReadOnlyStageStatusData hands out a copy, and UpdateStageStatusData
 * swaps in a whole record. Health upgrades and sub tanks are tracked as lists of section-and-flag
 * pairs, which the set and get methods search by section. UpdateCheckpointValue turns on one
 * checkpoint flag chosen by the section passed in. StageStatusData itself defines the starting
 * state and a copy constructor that separates the lists.
 */
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.LinkedMask.Test;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    public class StageDataManager : SGMonoBehaviour
    {
        /// <summary>
        /// Shown but not editable in the Inspector; every method below reads and writes this one
        /// instance.
        /// </summary>
        [SerializeField]
        [ReadOnly]
        private StageStatusData stageStatusData;

        #region Shortcuts

        public Test.Stage Stage => stageStatusData.Stage;

        public bool KeyDoorOpened { get => stageStatusData.KeyDoorOpened; set => stageStatusData.KeyDoorOpened = value; }
        public bool BossDefeated { get => stageStatusData.BossDefeated; set => stageStatusData.BossDefeated = value; }
        public bool LevelFinished { get => stageStatusData.LevelFinished; set => stageStatusData.LevelFinished = value; }

        #endregion // Shortcuts

        /// <summary>
        /// Builds a fresh copy on each call, so edits to the result don't reach the manager until
        /// passed back through UpdateStageStatusData.
        /// </summary>
        public StageStatusData ReadOnlyStageStatusData => new StageStatusData(stageStatusData);

        public void UpdateStageStatusData(StageStatusData updatedStageStatusData)
        {
            // Stores the given instance itself, not a copy, so the caller's later changes to it
            // alter this manager's state.
            stageStatusData = updatedStageStatusData;
        }

        public void SetHealthUpgradeToTrue(StageSection currentStageSection)
        {
            List<PairStageSectionBool> upgrades = stageStatusData.CollectedHealthUpgrades;

            // Sections with no entry are ignored; with the default list, Hand is not listed and
            // changes nothing.
            if (upgrades.All((healthUpgrades) => healthUpgrades.Element1 != currentStageSection)) return;

            int index = upgrades.FindIndex((healthUpgrades) => healthUpgrades.Element1 == currentStageSection);

            // The entry is replaced with a new pair rather than edited in place; the list belongs
            // to the stored record, so the change is kept there directly. Example: Puzzle is found
            // at index 1 and becomes (Puzzle, true).
            upgrades[index] = new PairStageSectionBool(currentStageSection, true);
        }

        public void SetSubTankUpgradeToTrue(StageSection currentStageSection)
        {
            List<PairStageSectionBool> subTanks = stageStatusData.CollectedSubTanks;

            // Same search and replacement as for health upgrades, on the sub tank list.
            if (subTanks.All((healthUpgrades) => healthUpgrades.Element1 != currentStageSection)) return;

            int index = subTanks.FindIndex((healthUpgrades) => healthUpgrades.Element1 == currentStageSection);

            subTanks[index] = new PairStageSectionBool(currentStageSection, true);
        }

        public bool GetSectionHealthUpgradeState(StageSection currentStageSection)
        {
            List<PairStageSectionBool> upgrades = stageStatusData.CollectedHealthUpgrades;

            // A section that has no entry reads as not collected.
            if (upgrades.All((healthUpgrades) => healthUpgrades.Element1 != currentStageSection)) return false;

            int index = upgrades.FindIndex((healthUpgrades) => healthUpgrades.Element1 == currentStageSection);

            return upgrades[index].Element2;
        }

        public bool GetSectionSubTankUpgradeState(StageSection currentStageSection)
        {
            List<PairStageSectionBool> subTanks = stageStatusData.CollectedSubTanks;

            // Absent sections return false, as for health upgrades.
            if (subTanks.All((healthUpgrades) => healthUpgrades.Element1 != currentStageSection)) return false;

            int index = subTanks.FindIndex((healthUpgrades) => healthUpgrades.Element1 == currentStageSection);

            return subTanks[index].Element2;
        }

        public void UpdateCheckpointValue(StageSection currentStageSection)
        {
            // Start sets the entrance flag, Entrance the puzzle flag and Isolated the kaizo flag,
            // while Hand and LastCorridor set their own flags; flags are only ever set to true
            // here, never cleared.
            switch (currentStageSection)
            {
                case StageSection.Start:

                    stageStatusData.EntranceCheckpoint = true;

                    break;

                case StageSection.Entrance:

                    stageStatusData.PuzzleCheckpoint = true;

                    break;

                case StageSection.Isolated:

                    stageStatusData.KaizoCheckpoint = true;

                    break;

                case StageSection.Hand:

                    stageStatusData.HandRoomCheckpoint = true;

                    break;

                case StageSection.LastCorridor:

                    stageStatusData.LastCorridorCheckpoint = true;

                    break;

                // Any other section, such as Puzzle or Kaizo, leaves all checkpoints unchanged.
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Serializable record of one stage's progress, holding the stage, the two collectible lists,
    /// three progress flags and five checkpoint flags.
    /// </summary>
    [Serializable]
    public class StageStatusData
    {
        [SerializeField]
        private Test.Stage stage;

        [SerializeField]
        private List<PairStageSectionBool> collectedHealthUpgrades;

        [SerializeField]
        private List<PairStageSectionBool> collectedSubTanks;

        [SerializeField]
        private bool keyDoorOpened;

        [SerializeField]
        private bool bossDefeated;

        [SerializeField]
        private bool levelFinished;

        [SerializeField]
        private bool entranceCheckpoint;

        [SerializeField]
        private bool puzzleCheckpoint;

        [SerializeField]
        private bool kaizoCheckpoint;

        [SerializeField]
        private bool handRoomCheckpoint;

        [SerializeField]
        private bool lastCorridorCheckpoint;

        public StageStatusData()
        {
            stage = Test.Stage.Intro;

            // Only Start, Puzzle and Kaizo get entries, so only these sections can be marked
            // collected unless the list is replaced.
            collectedHealthUpgrades = new List<PairStageSectionBool>()
            {
                new PairStageSectionBool(StageSection.Start, false),
                new PairStageSectionBool(StageSection.Puzzle, false),
                new PairStageSectionBool(StageSection.Kaizo, false),
            };

            collectedSubTanks = new List<PairStageSectionBool>()
            {
                new PairStageSectionBool(StageSection.Start, false),
                new PairStageSectionBool(StageSection.Puzzle, false),
                new PairStageSectionBool(StageSection.Kaizo, false),
            };

            keyDoorOpened = false;

            bossDefeated = false;

            levelFinished = false;

            entranceCheckpoint = false;
            puzzleCheckpoint = false;
            kaizoCheckpoint = false;
            handRoomCheckpoint = false;
            lastCorridorCheckpoint = false;
        }

        /// <summary>
        /// The two lists are rebuilt so the copy can gain or lose entries without affecting the
        /// source; the pairs themselves are copied as they are.
        /// </summary>
        public StageStatusData(StageStatusData stageStatusData)
        {
            stage = stageStatusData.stage;

            collectedHealthUpgrades = new List<PairStageSectionBool>(stageStatusData.collectedHealthUpgrades);
            collectedSubTanks = new List<PairStageSectionBool>(stageStatusData.collectedSubTanks);

            keyDoorOpened = stageStatusData.keyDoorOpened;

            bossDefeated = stageStatusData.bossDefeated;

            levelFinished = stageStatusData.levelFinished;

            entranceCheckpoint = stageStatusData.entranceCheckpoint;
            puzzleCheckpoint = stageStatusData.puzzleCheckpoint;
            kaizoCheckpoint = stageStatusData.kaizoCheckpoint;
            handRoomCheckpoint = stageStatusData.handRoomCheckpoint;
            lastCorridorCheckpoint = stageStatusData.lastCorridorCheckpoint;
        }

        public Test.Stage Stage { get => stage; set => stage = value; }

        /// <summary>
        /// Setters keep the given list reference, so assignments share it with the caller.
        /// </summary>
        public List<PairStageSectionBool> CollectedHealthUpgrades { get => collectedHealthUpgrades; set => collectedHealthUpgrades = value; }
        public List<PairStageSectionBool> CollectedSubTanks { get => collectedSubTanks; set => collectedSubTanks = value; }

        public bool KeyDoorOpened { get => keyDoorOpened; set => keyDoorOpened = value; }
        public bool BossDefeated { get => bossDefeated; set => bossDefeated = value; }
        public bool LevelFinished { get => levelFinished; set => levelFinished = value; }

        public bool EntranceCheckpoint { get => entranceCheckpoint; set => entranceCheckpoint = value; }
        public bool PuzzleCheckpoint { get => puzzleCheckpoint; set => puzzleCheckpoint = value; }
        public bool KaizoCheckpoint { get => kaizoCheckpoint; set => kaizoCheckpoint = value; }
        public bool HandRoomCheckpoint { get => handRoomCheckpoint; set => handRoomCheckpoint = value; }
        public bool LastCorridorCheckpoint { get => lastCorridorCheckpoint; set => lastCorridorCheckpoint = value; }
    }
}
