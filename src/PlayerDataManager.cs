using ObveRio.Creator;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Gamelogic.Extensions;
using ObveRio.LinkedMask.Test;
using ObveRio.LinkedMask.AudioConfiguration;

namespace ObveRio.LinkedMask
{
    /// <summary>
    /// Manages the player data and save system.
    /// </summary>
    public class PlayerDataManager : GlobalSingleton<PlayerDataManager>
    {
        #region Inspector Variables

        [Header("Character")]
        [SerializeField, ReadOnly]
        private int loadedSlot;

        [SerializeField, ReadOnly]
        private PlayerStatusData playerStatusData;

        [SerializeField]
        private List<StageDataManager> stageDataManagers;

        [SerializeField, ReadOnly]
        private Stage currentStage;

        [SerializeField, ReadOnly]
        private StageSection previousStageSection;

        [SerializeField, ReadOnly]
        private StageSection currentStageSection;

        [Header("Game Configuration")]
        [SerializeField, ReadOnly]
        private GameConfigurationData gameConfigurationData;

        [Header("Save System")]
        [SerializeField]
        private MultiPlatformSaveDataManager saveDataManager;

        #endregion Inspector Variables

        #region Properties

        public int LoadedSlot
        {
            get { return loadedSlot; }
        }

        public Stage CurrentStage
        {
            get { return currentStage; }
            private set { currentStage = value; }
        }

        public StageSection PreviousStageSection
        {
            get { return previousStageSection; }
        }

        public StageSection CurrentStageSection
        {
            get { return currentStageSection; }
            private set
            {
                // The section being left is stored as previous before the new one is written, so
                // each assignment through this setter keeps exactly one step of history.
                this.previousStageSection = currentStageSection;
                this.currentStageSection = value;
            }
        }

        public bool IsSaving
        {
            get { return saveDataManager.IsSaving; }
        }

        public GameConfigurationData ReadOnlyGameConfigurationData
        {
            get { return new GameConfigurationData(gameConfigurationData); }
        }

        public GameConfigurationData ReadOnlyDefaultGameConfigurationData
        {
            get { return saveDataManager.ReadOnlyDefaultGameConfigurationData; }
        }

        public PlayerStatusData ReadOnlyPlayerStatusData
        {
            get { return new PlayerStatusData(playerStatusData); }
        }

        public List<StageStatusData> ReadOnlyStageStatusData
        {
            // A new list is built on each read, in the same order as stageDataManagers. LoadSlot
            // and SavePlayerData both pair stage data with managers by that index.
            get { return new List<StageStatusData>(stageDataManagers.Select(manager => manager.ReadOnlyStageStatusData)); }
        }

        public StageStatusData ReadOnlyCurrentStageStatusData
        {
            // Throws InvalidOperationException from First when no manager is registered for
            // CurrentStage.
            get { return GetStageData(CurrentStage).ReadOnlyStageStatusData; }
        }

        #endregion Properties

        /// <summary>
        /// Initialize when the application starts.
        /// </summary>
        public void Initialize()
        {
            CheckInstance();
        }

        protected override void InitializeInstance()
        {
            saveDataManager.Initialize();
        }

        protected override void InitializeOnScene(Scene scene, LoadSceneMode loadSceneMode) { }

        /// <summary>
        /// Check if a save slot was already created.
        /// </summary>
        /// <param name="saveSlot"></param>
        /// <returns></returns>
        public bool IsSlotCreated(int saveSlot)
        {
            return saveDataManager.IsSaveSlotCreated(saveSlot);
        }

        /// <summary>
        /// Creates a player save data slot.
        /// </summary>
        /// <param name="slot"></param>
        public void CreateSlot(int slot)
        {
            // The slot is reloaded right after creation so the in-memory status and stage data
            // match what was just created.
            saveDataManager.CreatePlayerDataSlot(slot);

            // Reload so it loads the new created status.
            LoadSlot(slot);
        }

        /// <summary>
        /// Loads the selected save slot.
        /// </summary>
        /// <param name="slot"></param>
        public void LoadSlot(int slot)
        {
            // Loaded stage data is matched to managers by position, not by stage. The loaded list
            // needs at least as many entries as stageDataManagers, or the loop throws partway with
            // some managers already updated.
            playerStatusData = saveDataManager.GetLoadedPlayerStatus(slot);

            var stageStatusDataList = saveDataManager.GetLoadedStageStatus(slot);

            for (int index = 0; index < stageDataManagers.Count; index++)
            {
                var manager = stageDataManagers[index];
                manager.UpdateStageStatusData(stageStatusDataList[index]);
            }

            // The slot number is set last, so if loading throws, LoadedSlot still names the slot
            // loaded before.
            loadedSlot = slot;
        }

        /// <summary>
        /// Sets everything necessary for a new stage.
        /// </summary>
        public void SetForNewStage(Stage stage, StageSection startingStageSection)
        {
            // Health and stamina are refilled, coins are cleared, and the Orb is equipped only if
            // it is already owned. No mask stays equipped.
            playerStatusData.CurrentHealth = playerStatusData.MaxHealth;
            playerStatusData.CurrentStamina = playerStatusData.MaxStamina;
            playerStatusData.Coins = new List<Coin>();
            playerStatusData.EquippedWeapon = playerStatusData.Weapons.Contains(PlayerWeapon.Orb)
                ? PlayerWeapon.Orb
                : PlayerWeapon.None;
            playerStatusData.EquippedMask = TowerMask.None;

            this.currentStage = stage;
            // The fields are written directly, bypassing the CurrentStageSection setter, so
            // previous and current both start as the starting section.
            this.previousStageSection = startingStageSection;
            this.currentStageSection = startingStageSection;
        }

        /// <summary>
        /// Sets the state of the current stage and stage section.
        /// </summary>
        /// <param name="stage"></param>
        /// <param name="stageSection"></param>
        public void SetStageState(Stage stage, StageSection stageSection)
        {
            // The section goes through the property setter, so PreviousStageSection becomes the
            // section being left.
            CurrentStage = stage;
            CurrentStageSection = stageSection;
        }

        /// <summary>
        /// Updates the <see cref="PlayerStatusData"/>, but doesn't apply it to the game. Needs to Save to take effect.
        /// </summary>
        /// <param name="updatedPlayerStatus"></param>
        public void SetPlayerStatusData(PlayerStatus updatedPlayerStatus)
        {
            // Only the in-memory copy is replaced; nothing is written until one of the Update
            // methods calls SavePlayerData.
            this.playerStatusData = updatedPlayerStatus.ReadOnlyPlayerStatusData;
        }

        /// <summary>
        /// Checks whether the intro level has been completed at least once.
        /// </summary>
        /// <returns></returns>
        public bool CheckIfIntroLevelCompleted()
        {
            return saveDataManager.CheckIfIntroLevelCompleted();
        }

        #region PlayerDataSystem

        private StageDataManager GetStageData(Stage stage)
        {
            // First throws when no manager has this stage, so every stage used as CurrentStage
            // needs a manager in the list.
            return stageDataManagers.First(data => data.Stage == stage);
        }

        /// <summary>
        /// Loads the current stage player data.
        /// </summary>
        public void LoadPlayerData()
        {
            saveDataManager.LoadPlayerData();
        }

        /// <summary>
        /// Updates the key door opened status for the current stage.
        /// </summary>
        public void UpdateCurrentStageKeyDoorOpened()
        {
            GetStageData(CurrentStage).KeyDoorOpened = true;

            SavePlayerData();
        }

        /// <summary>
        /// Updates the boss defeated status for the current stage.
        /// </summary>
        public void UpdateCurrentStageBossDefeated()
        {
            GetStageData(CurrentStage).BossDefeated = true;

            SavePlayerData();
        }

        /// <summary>
        /// Updates the level finished status for the current stage.
        /// </summary>
        public void UpdateCurrentStageLevelFinished()
        {
            GetStageData(CurrentStage).LevelFinished = true;

            SavePlayerData();
        }

        /// <summary>
        /// Updates the checkpoint value for the current stage and current stage section.
        /// </summary>
        public void UpdateCurrentStageCheckpointValue()
        {
            GetStageData(CurrentStage).UpdateCheckpointValue(CurrentStageSection);

            SavePlayerData();
        }

        /// <summary>
        /// Gets the state of the health upgrade for the current stage and current stage section.
        /// </summary>
        /// <returns></returns>
        public bool GetCurrentSectionHealthUpgradeState()
        {
            return GetStageData(CurrentStage).GetSectionHealthUpgradeState(CurrentStageSection);
        }

        /// <summary>
        /// Updates the current stage and current section health upgrade state.
        /// This will also save any new player status data that was updated (ie: max health) when upgrading.
        /// </summary>
        /// <param name="updatedPlayerStatusData"></param>
        public void UpdateCurrentSectionHealthUpgradeState(PlayerStatusData updatedPlayerStatusData)
        {
            // The status is replaced before saving so the written data includes the upgraded
            // values.
            this.playerStatusData = updatedPlayerStatusData;
            GetStageData(CurrentStage).SetHealthUpgradeToTrue(CurrentStageSection);

            SavePlayerData();
        }

        /// <summary>
        /// Gets the state of the Sub Tank upgrade for the current stage and current stage section.
        /// </summary>
        /// <returns></returns>
        public bool GetCurrentSectionSubTankUpgradeState()
        {
            return GetStageData(CurrentStage).GetSectionSubTankUpgradeState(CurrentStageSection);
        }

        /// <summary>
        /// Updates the current stage and current section Sub Tank upgrade state.
        /// This will also save any new player status data that was updated (ie: max health) when upgrading.
        /// </summary>
        /// <param name="updatedPlayerStatusData"></param>
        public void UpdateCurrentSectionSubTankUpgradeState(PlayerStatusData updatedPlayerStatusData)
        {
            // The status is replaced before saving so the written data includes the upgraded
            // values.
            this.playerStatusData = updatedPlayerStatusData;
            GetStageData(CurrentStage).SetSubTankUpgradeToTrue(CurrentStageSection);

            SavePlayerData();
        }

        /// <summary>
        /// Updates the player status data with an unlocked sword.
        /// </summary>
        /// <param name="updatedPlayerStatusData"></param>
        public void UpdateSwordUnlocked(PlayerStatusData updatedPlayerStatusData)
        {
            this.playerStatusData = updatedPlayerStatusData;

            SavePlayerData();
        }

        private void SavePlayerData()
        {
            // Avoid saving the second mask until the level is finished.
            if (currentStage == Stage.Tower2 && !GetStageData(CurrentStage).LevelFinished)
            {
                playerStatusData.Masks.Remove(TowerMask.Mask2);
            }

            // The snapshot is taken after the flag updates above, so the flag just set is included
            // in this save.
            var stagesData = stageDataManagers.Select(manager => manager.ReadOnlyStageStatusData).ToList();
            saveDataManager.SavePlayerData(LoadedSlot, playerStatusData, stagesData);
        }

        #endregion PlayerDataSystem

        #region GameConfigurationSystem

        /// <summary>
        /// Loads the current game configuration data.
        /// </summary>
        public void LoadGameConfiguration()
        {
            saveDataManager.LoadGameConfiguration();

            var loadedConfiguration = saveDataManager.GetGameConfiguration();

            // UpdateGameConfiguration also saves, so loading writes the loaded configuration
            // straight back out.
            UpdateGameConfiguration(loadedConfiguration);
        }

        /// <summary>
        /// Saves the updated game configuration, which will also take effect globally.
        /// </summary>
        ///  <param name="updatedGameConfigurationData"></param>
        public void UpdateGameConfiguration(GameConfigurationData updatedGameConfigurationData)
        {
            // The field is assigned first because ApplyGameConfiguration reads it rather than
            // taking a parameter.
            gameConfigurationData = updatedGameConfigurationData;

            ApplyGameConfiguration();

            saveDataManager.SaveGameConfiguration(gameConfigurationData);
        }

        /// <summary>
        /// Applies the current active game configuration data, which it's been updated.
        /// </summary>
        private void ApplyGameConfiguration()
        {
            // AUDIO
            AudioManager audioManager = GlobalSingleton<GameMaster>.Instance.AudioManager;

            // When muted, only the master volume is set to 0. Music and sound keep their last
            // values until the next unmuted apply sets all three again.
            if (gameConfigurationData.Mute)
            {
                audioManager.SetMasterVolume(0);
            }
            else
            {
                audioManager.SetMasterVolume(gameConfigurationData.MasterVolumeFactor);
                audioManager.SetMusicVolume(gameConfigurationData.MusicVolumeFactor);
                audioManager.SetSoundVolume(gameConfigurationData.SoundVolumeFactor);
            }

            // VIDEO
            Vector2Int currentRes = gameConfigurationData.GameResolution;
            Screen.SetResolution(currentRes.x, currentRes.y, gameConfigurationData.IsFullScreen);

            // In Unity, 0 turns vertical sync off, and 1 to 4 waits that many vertical blanks per
            // frame.
            QualitySettings.vSyncCount = gameConfigurationData.VSyncCount;
        }

        #endregion GameConfigurationSystem

        protected override void OnDestroyInGame()
        {
            saveDataManager.JoinThread();
        }
    }
}
