/*
 * Stores player progress per save slot and the game configuration as flat string key/value pairs
 * in two SteamPersistentSave stores, one for each kind of data. Each stored value is turned into
 * text under a formatted key, and the readers parse that text back into the data classes. Player
 * saves requested through SavePlayerData are put in a shared record guarded by a lock, and a
 * low-priority worker thread polls that record and writes it, while slot creation and
 * configuration saves write at once on the calling thread. Initialize must run before any other
 * call, because it creates both stores and starts the worker. JoinThread stops the worker and
 * writes any request still pending. Each Load call passes a porting callback that upgrades data
 * saved with an older format version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using ObveRio.LinkedMask.GraphicInterface;
using ObveRio.LinkedMask.Test;
using UnityEngine;

namespace ObveRio.LinkedMask
{
	/// <summary>
	/// Marked serializable so that Unity can fill the SerializeField members below when this object
	/// is a field of a serialized component.
	/// </summary>
	[Serializable]
	public class MultiPlatformSaveDataManager
	{
		/// <summary>
		/// Sleep time in milliseconds of the worker loop when no save is pending; with 0 the loop
		/// only gives up its time slice between checks.
		/// </summary>
		[SerializeField]
		private int threadMillisecondsCheck;
		/// <summary>
		/// Shown by SavePlayerData when a write is queued and asked to hide by ApplySavePlayerData
		/// once the write is done.
		/// </summary>
		[SerializeField]
		private SaveDataIconWidget saveDataIconWidget;
		/// <summary>
		/// Template used to fill a new slot in CreatePlayerDataSlot, and the fallback returned when
		/// a slot or the configuration store holds no data.
		/// </summary>
		[SerializeField]
		private PlayerSaveData defaultPlayerSaveData;

		/// <summary>
		/// True from the moment a save is queued until it is written, and also while the icon is
		/// still showing after the write; saveRequired is read here without taking the lock.
		/// </summary>
		public bool IsSaving => this.playerThreadSaveData.saveRequired || this.saveDataIconWidget.IsShowing;
		/// <summary>
		/// Builds a new GameConfigurationData from the default rather than returning the default
		/// instance, which GetGameConfiguration hands out directly.
		/// </summary>
		public GameConfigurationData ReadOnlyDefaultGameConfigurationData => new GameConfigurationData(this.defaultPlayerSaveData.GameConfigurationData);

		/// <summary>
		/// Key/value store for every save slot; created in Initialize.
		/// </summary>
		private SteamPersistentSave playerSaveData;
		private SteamPersistentSave gameConfigurationSaveData;

		/// <summary>
		/// Format version passed to GetPlayerStatusData and GetStageStatusData for current data;
		/// raising it needs a matching reader case there and a branch in
		/// PlayerDataPortingToNewVersion.
		/// </summary>
		private const int PlayerSaveDataVersion = 2;
		private const int GameConfigurationDataVersion = 1;
		private const string PlayerSaveDataFileName = "PlayerSaveData";
		private const string GameConfigurationSaveDataFileName = "GameConfigurationSaveData";

		#region Game Configuration Keys
		/// <summary>
		/// Configuration keys have no prefix, because the configuration store holds a single
		/// record.
		/// </summary>
		private const string ShowDeathCounterKey = "ShowDeathCounter";
		private const string GameLanguageKey = "GameLanguage";
		private const string ScreenShakeKey = "ScreenShake";
		private const string ShowAchievementsKey = "ShowAchievements";
		private const string GameFontKey = "GameFont";
		private const string SwapAcceptKey = "SwapAccept";
		private const string RumbleKey = "Rumble";
		private const string MuteKey = "Mute";
		private const string MasterVolumeKey = "MasterVolume";
		private const string MusicVolumeKey = "MusicVolume";
		private const string SoundVolumeKey = "SoundVolume";
		private const string IsFullScreenKey = "IsFullScreen";
		private const string WindowScaleKey = "WindowScale";
		private const string IsVSyncKey = "VSync";
		#endregion

		#region Player Keys
		/// <summary>
		/// Slot is placed at {0}, so slot 2 gives keys such as "2MaxHealth"; the "{0}Slot" entry
		/// marks a slot as created, is written by SetPlayerStatus and is checked by
		/// IsSaveSlotCreated.
		/// </summary>
		private const string SlotKey = "{0}Slot";
		private const string MaxHealthKey = "{0}MaxHealth";
		private const string CurrentHealthKey = "{0}CurrentHealth";
		private const string MaxStaminaKey = "{0}MaxStamina";
		private const string CurrentStaminaKey = "{0}CurrentStamina";
		private const string CoinsKey = "{0}Coins";
		private const string WeaponsKey = "{0}Weapons";
		private const string EquippedWeaponKey = "{0}EquippedWeapon";
		private const string MasksKey = "{0}Masks";
		private const string EquippedMaskKey = "{0}EquippedMask";
		private const string HasSubTankAKey = "{0}HasSubTankA";
		private const string SubTankEnergyAKey = "{0}SubTankAEnergy";
		private const string HasSubTankBKey = "{0}HasSubTankB";
		private const string SubTankEnergyBKey = "{0}SubTankBEnergy";

		/// <summary>
		/// Written in place of an empty list, because Aggregate without a seed throws on an empty
		/// sequence; the version-two reader compares against these exact strings.
		/// </summary>
		private const string EmptyWeapons = "NoWeapons";
		private const string EmptyMasks = "NoMasks";
		#endregion

		#region Stage Keys
		/// <summary>
		/// Slot goes at {0} and stage index at {1}, so slot 1, stage 3 gives "13Stage"; version-one
		/// data used the stage index alone, as in "3Stage".
		/// </summary>
		private const string StageKey = "{0}{1}Stage";
		private const string CollectedHealthUpgradesNamesKey = "{0}{1}CollectedHealthUpgradesNames";
		private const string CollectedHealthUpgradesValuesKey = "{0}{1}CollectedHealthUpgradesValues";
		private const string CollectedSubTanksNamesKey = "{0}{1}CollectedSubTanksNames";
		private const string CollectedSubTanksValuesKey = "{0}{1}CollectedSubTanksValues";
		private const string KeyDoorOpenedKey = "{0}{1}KeyDoorOpened";
		private const string BossDefeatedKey = "{0}{1}BossDefeated";
		private const string LevelFinishedKey = "{0}{1}LevelFinished";
		private const string EntranceCheckpointKey = "{0}{1}EntranceCheckpoint";
		private const string PuzzleCheckpointKey = "{0}{1}PuzzleCheckpoint";
		private const string KaizoCheckpointKey = "{0}{1}KaizoCheckpoint";
		private const string HandRoomCheckpointKey = "{0}{1}HandRoomCheckpoint";
		private const string LastCorridorCheckpointKey = "{0}{1}LastCorridorCheckpoint";

		/// <summary>
		/// The stage writer and both stage readers loop exactly this many times; SetStageStatus
		/// indexes the list it is given, so a list shorter than 10 throws and entries after index 9
		/// are not saved.
		/// </summary>
		private const int StageCount = 10;
		#endregion

		/// <summary>
		/// Must run before any other member is used, since every other method needs the stores, the
		/// widget or the shared save record set up here.
		/// </summary>
		public void Initialize()
		{
			this.playerSaveData = new SteamPersistentSave(PlayerSaveDataFileName, PlayerSaveDataVersion);
			this.gameConfigurationSaveData = new SteamPersistentSave(GameConfigurationSaveDataFileName, GameConfigurationDataVersion);
			this.saveDataIconWidget.Initialize();

			// Because the thread is cleared first, the JoinThread call inside StartThread returns
			// at once here.
			this.thread = null;
			this.isThreadRunning = false;
			this.playerThreadSaveData = new PlayerThreadSaveData();

			this.StartThread();
		}

		/// <summary>
		/// Fills the slot with the default template and saves on the calling thread at once,
		/// instead of going through the worker queue.
		/// </summary>
		public void CreatePlayerDataSlot(int saveSlot)
		{
			this.SetPlayerStatus(saveSlot, this.defaultPlayerSaveData.PlayerStatusData);
			this.SetStageStatus(saveSlot, this.defaultPlayerSaveData.StageStatusData);

			this.playerSaveData.Save();
		}

		/// <summary>
		/// The porting callback is handed to Load, and it reads the loaded version to decide
		/// whether old data needs converting.
		/// </summary>
		public void LoadPlayerData()
		{
			this.playerSaveData.Load(this.PlayerDataPortingToNewVersion);
		}

		/// <summary>
		/// A slot that has never been created gives the default template instance itself, not a
		/// copy, so changes made to the result change the template.
		/// </summary>
		public PlayerStatusData GetLoadedPlayerStatus(int saveSlot)
		{
			if (this.IsSaveSlotCreated(saveSlot))
			{
				return this.GetPlayerStatusData(PlayerSaveDataVersion, saveSlot);
			}

			return this.defaultPlayerSaveData.PlayerStatusData;
		}

		public List<StageStatusData> GetLoadedStageStatus(int saveSlot)
		{
			if (this.IsSaveSlotCreated(saveSlot))
			{
				return this.GetStageStatusData(PlayerSaveDataVersion, saveSlot);
			}

			return this.defaultPlayerSaveData.StageStatusData;
		}

		/// <summary>
		/// The DataCount check comes first and short-circuits the key lookup on an empty store;
		/// slot 3 looks up "3Slot".
		/// </summary>
		public bool IsSaveSlotCreated(int saveSlot)
		{
			return this.playerSaveData.DataCount != 0 && this.playerSaveData.ContainsKey(string.Format(SlotKey, saveSlot));
		}

		/// <summary>
		/// Checks slots 1 to 3 in order and returns true as soon as one created slot has its Intro
		/// stage marked LevelFinished.
		/// </summary>
		public bool CheckIfIntroLevelCompleted()
		{
			for (int index = 1; index <= 3; index++)
			{
				if (this.IsSaveSlotCreated(index))
				{
					if (this.GetLoadedStageStatus(index).Find((StageStatusData data) => { return data.Stage == Stage.Intro; }).LevelFinished)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Replaces any request not yet written, so if several calls come before the worker runs,
		/// only the last is saved; the stage list is kept by reference, not copied.
		/// </summary>
		public void SavePlayerData(int saveSlot, PlayerStatusData playerStatusData, List<StageStatusData> stageStatusData)
		{
			lock (this.playerThreadSaveData)
			{
				this.playerThreadSaveData.slot = saveSlot;
				this.playerThreadSaveData.playerStatusData = playerStatusData;
				this.playerThreadSaveData.stageStatusData = stageStatusData;
				this.playerThreadSaveData.saveRequired = true;
				this.saveDataIconWidget.Show();
			}
		}

		/// <summary>
		/// Runs on the worker, or on the caller from JoinThread; the lock is held through key
		/// writing and Save, so a SavePlayerData call made meanwhile waits until the write ends.
		/// </summary>
		private void ApplySavePlayerData()
		{
			lock (this.playerThreadSaveData)
			{
				this.SetPlayerStatus(this.playerThreadSaveData.slot, this.playerThreadSaveData.playerStatusData);
				this.SetStageStatus(this.playerThreadSaveData.slot, this.playerThreadSaveData.stageStatusData);

				this.playerSaveData.Save();
				this.saveDataIconWidget.QueueHide();
				// Cleared last, so IsSaving and the worker's check keep seeing a pending save
				// until the file has been written.
				this.playerThreadSaveData.saveRequired = false;
			}
		}

		/// <summary>
		/// Picks the reader for a format version; the version-one reader ignores the slot because
		/// that format stored one unprefixed player record.
		/// </summary>
		private PlayerStatusData GetPlayerStatusData(int playerSaveDataVersion, int saveSlot)
		{
			switch (playerSaveDataVersion)
			{
				case 2:
					return this.GetVersionTwoPlayerStatusData(saveSlot);
				case 1:
					return this.GetVersionOnePlayerStatusData();
				default:
					throw new Exception("Version not implemented");
			}
		}

		private List<StageStatusData> GetStageStatusData(int playerSaveDataVersion, int saveSlot)
		{
			switch (playerSaveDataVersion)
			{
				case 2:
					return this.GetVersionTwoStageStatusData(saveSlot);
				case 1:
					return this.GetVersionOneStageStatusData();
				default:
					throw new Exception("Version not implemented");
			}
		}

		/// <summary>
		/// Does nothing for data already in the current format; otherwise it converts and then
		/// saves, and any loaded version other than 1 gets only the save.
		/// </summary>
		private void PlayerDataPortingToNewVersion()
		{
			if (this.playerSaveData.LoadedSaveDataVersion == PlayerSaveDataVersion)
			{
				return;
			}

			L.Method("Updating save file from " + this.playerSaveData.LoadedSaveDataVersion + " to " + PlayerSaveDataVersion + ".");
			if (this.playerSaveData.LoadedSaveDataVersion == 1)
			{
				// Version-one data held a single player, and it is moved into slot 1; the 0 passed
				// to the readers below is ignored by them.
				const int portingSaveSlot = 1;
				PlayerStatusData playerStatusData = this.GetPlayerStatusData(this.playerSaveData.LoadedSaveDataVersion, 0);
				List<StageStatusData> stageStatusData = this.GetStageStatusData(this.playerSaveData.LoadedSaveDataVersion, 0);
				this.SetPlayerStatus(portingSaveSlot, playerStatusData);
				this.SetStageStatus(portingSaveSlot, stageStatusData);
			}

			// The old unprefixed keys are not removed here, only the slot-1 keys are added.
			this.playerSaveData.Save();
		}

		/// <summary>
		/// Only the slot marker, maxima, weapons, masks and sub tanks are written; current health,
		/// current stamina, coins and equipped items are not, and the readers rebuild them as full
		/// values, empty coins and None.
		/// </summary>
		private void SetPlayerStatus(int saveSlot, PlayerStatusData playerStatusData)
		{
			// Enum names are joined with commas, so two weapons become "First,Second", and an
			// empty list is saved as the sentinel that the version-two reader checks.
			string weapons = playerStatusData.Weapons.Count == 0 ? EmptyWeapons : playerStatusData.Weapons.Select(playerWeapon => playerWeapon.ToString()).Aggregate((weaponNameA, weaponNameB) => $"{weaponNameA},{weaponNameB}");
			string masks = playerStatusData.Masks.Count == 0 ? EmptyMasks : playerStatusData.Masks.Select(towerMask => towerMask.ToString()).Aggregate((towerMaskNameA, towerMaskNameB) => $"{towerMaskNameA},{towerMaskNameB}");

			this.playerSaveData.SetValue(string.Format(SlotKey, saveSlot), saveSlot.ToString());
			this.playerSaveData.SetValue(string.Format(MaxHealthKey, saveSlot), playerStatusData.MaxHealth.ToString());
			// Kept to two decimals, so 3.456 is written as "3.46".
			this.playerSaveData.SetValue(string.Format(MaxStaminaKey, saveSlot), playerStatusData.MaxStamina.ToString("0.00"));
			this.playerSaveData.SetValue(string.Format(WeaponsKey, saveSlot), weapons);
			this.playerSaveData.SetValue(string.Format(MasksKey, saveSlot), masks);
			this.playerSaveData.SetValue(string.Format(HasSubTankAKey, saveSlot), playerStatusData.HasSubTankA.ToString());
			this.playerSaveData.SetValue(string.Format(SubTankEnergyAKey, saveSlot), playerStatusData.SubTankEnergyA.ToString());
			this.playerSaveData.SetValue(string.Format(HasSubTankBKey, saveSlot), playerStatusData.HasSubTankB.ToString());
			this.playerSaveData.SetValue(string.Format(SubTankEnergyBKey, saveSlot), playerStatusData.SubTankEnergyB.ToString());
		}

		/// <summary>
		/// Each stage needs at least one entry in both CollectedHealthUpgrades and
		/// CollectedSubTanks, as the unseeded Aggregate calls below throw on an empty list.
		/// </summary>
		private void SetStageStatus(int saveSlot, List<StageStatusData> stageStatusData)
		{
			for (int stageIndex = 0; stageIndex < StageCount; stageIndex++)
			{
				StageStatusData currentStage = stageStatusData[stageIndex];
				// Pairs are stored as two parallel comma lists, so (A,true),(B,false) becomes
				// names "A,B" and values "True,False"; the readers join them again by position.
				string collectedHealthUpgrades1 = currentStage.CollectedHealthUpgrades.Select(pair => pair.Element1.ToString()).Aggregate((stageSectionAName, stageSectionBName) => $"{stageSectionAName},{stageSectionBName}");
				string collectedHealthUpgrades2 = currentStage.CollectedHealthUpgrades.Select(pair => pair.Element2.ToString()).Aggregate((stageSectionAValue, stageSectionBValue) => $"{stageSectionAValue},{stageSectionBValue}");
				string collectedSubTanks1 = currentStage.CollectedSubTanks.Select(pair => pair.Element1.ToString()).Aggregate((stageSectionAName, stageSectionBName) => $"{stageSectionAName},{stageSectionBName}");
				string collectedSubTanks2 = currentStage.CollectedSubTanks.Select(pair => pair.Element2.ToString()).Aggregate((stageSectionAValue, stageSectionBValue) => $"{stageSectionAValue},{stageSectionBValue}");

				this.playerSaveData.SetValue(string.Format(StageKey, saveSlot, stageIndex), currentStage.Stage.ToString());
				this.playerSaveData.SetValue(string.Format(CollectedHealthUpgradesNamesKey, saveSlot, stageIndex), collectedHealthUpgrades1);
				this.playerSaveData.SetValue(string.Format(CollectedHealthUpgradesValuesKey, saveSlot, stageIndex), collectedHealthUpgrades2);
				this.playerSaveData.SetValue(string.Format(CollectedSubTanksNamesKey, saveSlot, stageIndex), collectedSubTanks1);
				this.playerSaveData.SetValue(string.Format(CollectedSubTanksValuesKey, saveSlot, stageIndex), collectedSubTanks2);
				this.playerSaveData.SetValue(string.Format(KeyDoorOpenedKey, saveSlot, stageIndex), currentStage.KeyDoorOpened.ToString());
				this.playerSaveData.SetValue(string.Format(BossDefeatedKey, saveSlot, stageIndex), currentStage.BossDefeated.ToString());
				this.playerSaveData.SetValue(string.Format(LevelFinishedKey, saveSlot, stageIndex), currentStage.LevelFinished.ToString());
				this.playerSaveData.SetValue(string.Format(EntranceCheckpointKey, saveSlot, stageIndex), currentStage.EntranceCheckpoint.ToString());
				this.playerSaveData.SetValue(string.Format(PuzzleCheckpointKey, saveSlot, stageIndex), currentStage.PuzzleCheckpoint.ToString());
				this.playerSaveData.SetValue(string.Format(KaizoCheckpointKey, saveSlot, stageIndex), currentStage.KaizoCheckpoint.ToString());
				this.playerSaveData.SetValue(string.Format(HandRoomCheckpointKey, saveSlot, stageIndex), currentStage.HandRoomCheckpoint.ToString());
				this.playerSaveData.SetValue(string.Format(LastCorridorCheckpointKey, saveSlot, stageIndex), currentStage.LastCorridorCheckpoint.ToString());
			}
		}

		/// <summary>
		/// Reads the slot-prefixed keys that SetPlayerStatus writes; a stored name that is not a
		/// member of its enum makes Enum.Parse throw.
		/// </summary>
		private PlayerStatusData GetVersionTwoPlayerStatusData(int saveSlot)
		{
			// Get the values
			int maxHealth = this.playerSaveData.GetAsInt(string.Format(MaxHealthKey, saveSlot));

			float maxStamina = this.playerSaveData.GetAsFloat(string.Format(MaxStaminaKey, saveSlot));

			string weapons = this.playerSaveData.GetAsString(string.Format(WeaponsKey, saveSlot));
			string masks = this.playerSaveData.GetAsString(string.Format(MasksKey, saveSlot));
			bool hasSubTankA = this.playerSaveData.GetAsBool(string.Format(HasSubTankAKey, saveSlot));
			int subTankEnergyA = this.playerSaveData.GetAsInt(string.Format(SubTankEnergyAKey, saveSlot));
			bool hasSubTankB = this.playerSaveData.GetAsBool(string.Format(HasSubTankBKey, saveSlot));
			int subTankEnergyB = this.playerSaveData.GetAsInt(string.Format(SubTankEnergyBKey, saveSlot));

			// Convert the players values back to the useful format
			List<PlayerWeapon> convertedWeapons = weapons == EmptyWeapons ? new List<PlayerWeapon>() : new List<PlayerWeapon>(weapons.Split(',').Select(weaponName => (PlayerWeapon)Enum.Parse(typeof(PlayerWeapon), weaponName)));
			List<TowerMask> convertedMasks = masks == EmptyMasks ? new List<TowerMask>() :  new List<TowerMask>(masks.Split(',').Select(maskName => (TowerMask)Enum.Parse(typeof(TowerMask), maskName)));

			// Current health and stamina start full, and coins and equipped items are reset, since
			// none of these is stored.
			PlayerStatusData playerStatusData = new PlayerStatusData()
			{
				MaxHealth = maxHealth,
				CurrentHealth = maxHealth,
				MaxStamina = maxStamina,
				CurrentStamina = maxStamina,
				Coins = new List<Coin>(),
				Weapons = convertedWeapons,
				EquippedWeapon = PlayerWeapon.None,
				Masks = convertedMasks,
				EquippedMask = TowerMask.None,
				HasSubTankA = hasSubTankA,
				SubTankEnergyA = subTankEnergyA,
				HasSubTankB = hasSubTankB,
				SubTankEnergyB = subTankEnergyB
			};

			return playerStatusData;
		}

		/// <summary>
		/// Rebuilds all ten stages of a slot in index order, one StageStatusData per index, from
		/// keys written by SetStageStatus.
		/// </summary>
		private List<StageStatusData> GetVersionTwoStageStatusData(int saveSlot)
		{
			List<StageStatusData> stageStatusData = new List<StageStatusData>();

			for (int stageIndex = 0; stageIndex < StageCount; stageIndex++)
			{
				string stage = this.playerSaveData.GetAsString(string.Format(StageKey, saveSlot, stageIndex));
				string collectedHealthUpgradesNames = this.playerSaveData.GetAsString(string.Format(CollectedHealthUpgradesNamesKey, saveSlot, stageIndex));
				string collectedHealthUpgradesValues = this.playerSaveData.GetAsString(string.Format(CollectedHealthUpgradesValuesKey, saveSlot, stageIndex));
				string collectedSubTanksNames = this.playerSaveData.GetAsString(string.Format(CollectedSubTanksNamesKey, saveSlot, stageIndex));
				string collectedSubTanksValues = this.playerSaveData.GetAsString(string.Format(CollectedSubTanksValuesKey, saveSlot, stageIndex));
				bool keyDoorOpened = this.playerSaveData.GetAsBool(string.Format(KeyDoorOpenedKey, saveSlot, stageIndex));
				bool bossDefeated = this.playerSaveData.GetAsBool(string.Format(BossDefeatedKey, saveSlot, stageIndex));
				bool levelFinished = this.playerSaveData.GetAsBool(string.Format(LevelFinishedKey, saveSlot, stageIndex));
				bool entranceCheckpoint = this.playerSaveData.GetAsBool(string.Format(EntranceCheckpointKey, saveSlot, stageIndex));
				bool puzzleCheckpoint = this.playerSaveData.GetAsBool(string.Format(PuzzleCheckpointKey, saveSlot, stageIndex));
				bool kaizoCheckpoint = this.playerSaveData.GetAsBool(string.Format(KaizoCheckpointKey, saveSlot, stageIndex));
				bool handRoomCheckpoint = this.playerSaveData.GetAsBool(string.Format(HandRoomCheckpointKey, saveSlot, stageIndex));
				bool lastCorridorCheckpoint = this.playerSaveData.GetAsBool(string.Format(LastCorridorCheckpointKey, saveSlot, stageIndex));

				// Stage is stored as its enum name and parsed back, so renaming a Stage member
				// breaks existing saves.
				Stage convertedStage = (Stage)Enum.Parse(typeof(Stage), stage);

				List<StageSection> stageSectionsCHU1 = new List<StageSection>(collectedHealthUpgradesNames.Split(',').Select(stageSection => (StageSection)Enum.Parse(typeof(StageSection), stageSection)));
				// bool.Parse ignores case, so it reads the "True"/"False" text from bool.ToString.
				List<bool> booleanCHU1 = new List<bool>(collectedHealthUpgradesValues.Split(',').Select(bool.Parse));
				List<PairStageSectionBool> convertedCollectedHealthUpgrades = new List<PairStageSectionBool>();
				// Pairing is bounded by the names list; if the values list is shorter, indexing it
				// throws, and extra values are dropped.
				for (int stageSectionIndex = 0; stageSectionIndex < stageSectionsCHU1.Count; stageSectionIndex++)
				{
					PairStageSectionBool pair = new PairStageSectionBool(stageSectionsCHU1[stageSectionIndex], booleanCHU1[stageSectionIndex]);
					convertedCollectedHealthUpgrades.Add(pair);
				}

				List<StageSection> stageSectionsCST = new List<StageSection>(collectedSubTanksNames.Split(',').Select(stageSection => (StageSection)Enum.Parse(typeof(StageSection), stageSection)));
				List<bool> booleanCST = new List<bool>(collectedSubTanksValues.Split(',').Select(bool.Parse));
				List<PairStageSectionBool> convertedCollectedSubTanks = new List<PairStageSectionBool>();
				for (int stageSectionIndex = 0; stageSectionIndex < stageSectionsCST.Count; stageSectionIndex++)
				{
					PairStageSectionBool pair = new PairStageSectionBool(stageSectionsCST[stageSectionIndex], booleanCST[stageSectionIndex]);
					convertedCollectedSubTanks.Add(pair);
				}

				StageStatusData stageData = new StageStatusData()
				{
					Stage = convertedStage,
					CollectedHealthUpgrades = convertedCollectedHealthUpgrades,
					CollectedSubTanks = convertedCollectedSubTanks,
					KeyDoorOpened = keyDoorOpened,
					BossDefeated = bossDefeated,
					LevelFinished = levelFinished,
					EntranceCheckpoint = entranceCheckpoint,
					PuzzleCheckpoint = puzzleCheckpoint,
					KaizoCheckpoint = kaizoCheckpoint,
					HandRoomCheckpoint = handRoomCheckpoint,
					LastCorridorCheckpoint = lastCorridorCheckpoint
				};

				stageStatusData.Add(stageData);
			}

			return stageStatusData;
		}

		/// <summary>
		/// Reads the single unprefixed player record of the version-one format, used only while
		/// porting.
		/// </summary>
		private PlayerStatusData GetVersionOnePlayerStatusData()
		{
			// Get the values
			int maxHealth = this.playerSaveData.GetAsInt("MaxHealth");

			float maxStamina = this.playerSaveData.GetAsFloat("MaxStamina");

			string weapons = this.playerSaveData.GetAsString("Weapons");
			string masks = this.playerSaveData.GetAsString("Masks");
			bool hasSubTankA = this.playerSaveData.GetAsBool("HasSubTankA");
			int subTankEnergyA = this.playerSaveData.GetAsInt("SubTankAEnergy");
			bool hasSubTankB = this.playerSaveData.GetAsBool("HasSubTankB");
			int subTankEnergyB = this.playerSaveData.GetAsInt("SubTankBEnergy");

			// Convert the players values back to the useful format
			List<PlayerWeapon> convertedWeapons = weapons == string.Empty ? new List<PlayerWeapon>() : new List<PlayerWeapon>(weapons.Split(',').Select(weaponName => (PlayerWeapon)Enum.Parse(typeof(PlayerWeapon), weaponName)));
			List<TowerMask> convertedMasks = masks == string.Empty ? new List<TowerMask>() :  new List<TowerMask>(masks.Split(',').Select(maskName => (TowerMask)Enum.Parse(typeof(TowerMask), maskName)));

			PlayerStatusData playerStatusData = new PlayerStatusData()
			{
				MaxHealth = maxHealth,
				CurrentHealth = maxHealth,
				MaxStamina = maxStamina,
				CurrentStamina = maxStamina,
				Coins = new List<Coin>(),
				Weapons = convertedWeapons,
				EquippedWeapon = PlayerWeapon.None,
				Masks = convertedMasks,
				EquippedMask = TowerMask.None,
				HasSubTankA = hasSubTankA,
				SubTankEnergyA = subTankEnergyA,
				HasSubTankB = hasSubTankB,
				SubTankEnergyB = subTankEnergyB
			};

			return playerStatusData;
		}

		/// <summary>
		/// Version-one stage keys carry only the stage index, so stage 4 was read from "4Stage" and
		/// similar keys.
		/// </summary>
		private List<StageStatusData> GetVersionOneStageStatusData()
		{
			List<StageStatusData> stageStatusData = new List<StageStatusData>();

			for (int stageIndex = 0; stageIndex < StageCount; stageIndex++)
			{
				string stage = this.playerSaveData.GetAsString($"{stageIndex}Stage");
				string collectedHealthUpgradesNames = this.playerSaveData.GetAsString($"{stageIndex}CollectedHealthUpgradesNames");
				string collectedHealthUpgradesValues = this.playerSaveData.GetAsString($"{stageIndex}CollectedHealthUpgradesValues");
				string collectedSubTanksNames = this.playerSaveData.GetAsString($"{stageIndex}CollectedSubTanksNames");
				string collectedSubTanksValues = this.playerSaveData.GetAsString($"{stageIndex}CollectedSubTanksValues");
				bool keyDoorOpened = this.playerSaveData.GetAsBool($"{stageIndex}KeyDoorOpened");
				bool bossDefeated = this.playerSaveData.GetAsBool($"{stageIndex}BossDefeated");
				bool levelFinished = this.playerSaveData.GetAsBool($"{stageIndex}LevelFinished");
				bool entranceCheckpoint = this.playerSaveData.GetAsBool($"{stageIndex}EntranceCheckpoint");
				bool puzzleCheckpoint = this.playerSaveData.GetAsBool($"{stageIndex}PuzzleCheckpoint");
				bool kaizoCheckpoint = this.playerSaveData.GetAsBool($"{stageIndex}KaizoCheckpoint");
				bool handRoomCheckpoint = this.playerSaveData.GetAsBool($"{stageIndex}HandRoomCheckpoint");
				bool lastCorridorCheckpoint = this.playerSaveData.GetAsBool($"{stageIndex}LastCorridorCheckpoint");

				Stage convertedStage = (Stage)Enum.Parse(typeof(Stage), stage);

				List<StageSection> stageSectionsCHU1 = new List<StageSection>(collectedHealthUpgradesNames.Split(',').Select(stageSection => (StageSection)Enum.Parse(typeof(StageSection), stageSection)));
				List<bool> booleanCHU1 = new List<bool>(collectedHealthUpgradesValues.Split(',').Select(bool.Parse));
				List<PairStageSectionBool> convertedCollectedHealthUpgrades = new List<PairStageSectionBool>();
				for (int stageSectionIndex = 0; stageSectionIndex < stageSectionsCHU1.Count; stageSectionIndex++)
				{
					PairStageSectionBool pair = new PairStageSectionBool(stageSectionsCHU1[stageSectionIndex], booleanCHU1[stageSectionIndex]);
					convertedCollectedHealthUpgrades.Add(pair);
				}

				List<StageSection> stageSectionsCST = new List<StageSection>(collectedSubTanksNames.Split(',').Select(stageSection => (StageSection)Enum.Parse(typeof(StageSection), stageSection)));
				List<bool> booleanCST = new List<bool>(collectedSubTanksValues.Split(',').Select(bool.Parse));
				List<PairStageSectionBool> convertedCollectedSubTanks = new List<PairStageSectionBool>();
				for (int stageSectionIndex = 0; stageSectionIndex < stageSectionsCST.Count; stageSectionIndex++)
				{
					PairStageSectionBool pair = new PairStageSectionBool(stageSectionsCST[stageSectionIndex], booleanCST[stageSectionIndex]);
					convertedCollectedSubTanks.Add(pair);
				}

				StageStatusData stageData = new StageStatusData()
				{
					Stage = convertedStage,
					CollectedHealthUpgrades = convertedCollectedHealthUpgrades,
					CollectedSubTanks = convertedCollectedSubTanks,
					KeyDoorOpened = keyDoorOpened,
					BossDefeated = bossDefeated,
					LevelFinished = levelFinished,
					EntranceCheckpoint = entranceCheckpoint,
					PuzzleCheckpoint = puzzleCheckpoint,
					KaizoCheckpoint = kaizoCheckpoint,
					HandRoomCheckpoint = handRoomCheckpoint,
					LastCorridorCheckpoint = lastCorridorCheckpoint
				};

				stageStatusData.Add(stageData);
			}

			return stageStatusData;
		}

		#region Thread
		/// <summary>
		/// Worker started by StartThread and cleared by JoinThread; only one worker is kept at a
		/// time.
		/// </summary>
		private System.Threading.Thread thread;
		/// <summary>
		/// Loop flag read by ThreadLoop on the worker and written on the caller by StartThread and
		/// JoinThread.
		/// </summary>
		private bool isThreadRunning;

		/// <summary>
		/// Shared record between the game and the worker; the object also serves as the lock for
		/// both SavePlayerData and ApplySavePlayerData, and only Initialize replaces it.
		/// </summary>
		private PlayerThreadSaveData playerThreadSaveData;

		/// <summary>
		/// Holds one pending save: the slot, its data and whether it still has to be written.
		/// </summary>
		private class PlayerThreadSaveData
		{
			public int slot;
			public bool saveRequired;
			public PlayerStatusData playerStatusData;
			public List<StageStatusData> stageStatusData;

			public PlayerThreadSaveData()
			{
				this.slot = 0;
				this.saveRequired = false;
				this.playerStatusData = null;
				this.stageStatusData = null;
			}
		}

		/// <summary>
		/// Joins any existing worker first, so two workers never poll the same record; the flag is
		/// set before Start so the loop does not exit on its first check.
		/// </summary>
		private void StartThread()
		{
			this.JoinThread();

			// Start a new thread
			this.thread = new System.Threading.Thread(this.ThreadLoop) { Priority = System.Threading.ThreadPriority.Lowest };
			this.isThreadRunning = true;
			this.thread.Start();
		}

		/// <summary>
		/// Stops the worker and waits for it, which can take up to one sleep interval plus any
		/// write in progress; does nothing when no worker exists.
		/// </summary>
		public void JoinThread()
		{
			if (this.thread == null)
			{
				return;
			}

			this.isThreadRunning = false;
			this.thread.Join();
			this.thread = null;

			// If we have recorded something, then record it on the main thread
			if (this.playerThreadSaveData.saveRequired)
			{
				this.ApplySavePlayerData();
			}
		}

		/// <summary>
		/// Polls without the lock and sleeps only when nothing is pending, so queued saves are
		/// written back to back; ApplySavePlayerData takes the lock for the write itself.
		/// </summary>
		private void ThreadLoop()
		{
			while(this.isThreadRunning)
			{
				if (this.playerThreadSaveData.saveRequired)
				{
					this.ApplySavePlayerData();
				}
				else
				{
					System.Threading.Thread.Sleep(this.threadMillisecondsCheck);
				}
			}
		}
		#endregion


		/// <summary>
		/// Like LoadPlayerData, passes a porting callback to Load.
		/// </summary>
		public void LoadGameConfiguration()
		{
			this.gameConfigurationSaveData.Load(this.GameConfigurationDataPortingToNewVersion);
		}

		/// <summary>
		/// An empty store means no configuration was ever saved, and the default instance itself is
		/// returned rather than a copy.
		/// </summary>
		public GameConfigurationData GetGameConfiguration()
		{
			if (this.gameConfigurationSaveData.DataCount != 0)
			{
				return this.GetGameConfigurationData(GameConfigurationDataVersion);
			}

			return this.defaultPlayerSaveData.GameConfigurationData;
		}

		/// <summary>
		/// Writes and saves at once on the calling thread; configuration saves do not use the
		/// worker.
		/// </summary>
		public void SaveGameConfiguration(GameConfigurationData gameConfigurationData)
		{
			this.SetGameConfiguration(gameConfigurationData);
			this.gameConfigurationSaveData.Save();
		}

		/// <summary>
		/// Any loaded version other than 1 throws, so configuration data in another format cannot
		/// be loaded.
		/// </summary>
		private void GameConfigurationDataPortingToNewVersion()
		{
			// There are no other versions of Game Configuration as it stands,
			// but may need to move back to this format in the future if a new
			// version of the game is made.
			if (this.gameConfigurationSaveData.LoadedSaveDataVersion == GameConfigurationDataVersion)
			{
				return;
			}

			throw new Exception("There are no other versions of Game Option saving currently, this Code should be unreachable at the moment.");
		}

		/// <summary>
		/// Only version 1 has a reader; any other number throws.
		/// </summary>
		private GameConfigurationData GetGameConfigurationData(int gameConfigurationDataVersion)
		{
			// There are no other versions of Game Configuration currently.
			switch (gameConfigurationDataVersion)
			{
				case 1:
					return this.GetVersionOneGameConfigurationData();
				default:
					throw new Exception("Game Configuration Version not implemented: " + gameConfigurationDataVersion);
			}
		}

		/// <summary>
		/// Writes all fourteen settings with ToString, so enum settings are stored by name and read
		/// back with GetAsEnum.
		/// </summary>
		private void SetGameConfiguration(GameConfigurationData gameConfigurationData)
		{
			this.gameConfigurationSaveData.SetValue(ShowDeathCounterKey, gameConfigurationData.ShowDeathCounter.ToString());
			this.gameConfigurationSaveData.SetValue(GameLanguageKey, gameConfigurationData.GameLanguage.ToString());
			this.gameConfigurationSaveData.SetValue(ScreenShakeKey, gameConfigurationData.ScreenShake.ToString());
			this.gameConfigurationSaveData.SetValue(ShowAchievementsKey, gameConfigurationData.ShowAchievements.ToString());
			this.gameConfigurationSaveData.SetValue(GameFontKey, gameConfigurationData.GameFont.ToString());
			this.gameConfigurationSaveData.SetValue(SwapAcceptKey, gameConfigurationData.SwapAccept.ToString());
			this.gameConfigurationSaveData.SetValue(RumbleKey, gameConfigurationData.Rumble.ToString());
			this.gameConfigurationSaveData.SetValue(MuteKey, gameConfigurationData.Mute.ToString());
			this.gameConfigurationSaveData.SetValue(MasterVolumeKey, gameConfigurationData.MasterVolume.ToString());
			this.gameConfigurationSaveData.SetValue(MusicVolumeKey, gameConfigurationData.MusicVolume.ToString());
			this.gameConfigurationSaveData.SetValue(SoundVolumeKey, gameConfigurationData.SoundVolume.ToString());
			this.gameConfigurationSaveData.SetValue(IsFullScreenKey, gameConfigurationData.IsFullScreen.ToString());
			this.gameConfigurationSaveData.SetValue(WindowScaleKey, gameConfigurationData.WindowScale.ToString());
			this.gameConfigurationSaveData.SetValue(IsVSyncKey, gameConfigurationData.IsVSync.ToString());
		}

		/// <summary>
		/// Reads back the same fourteen keys that SetGameConfiguration writes, using the matching
		/// typed getter for each, and builds a new GameConfigurationData from them.
		/// </summary>
		private GameConfigurationData GetVersionOneGameConfigurationData()
		{
			// Get the values
			bool showDeathCounter = this.gameConfigurationSaveData.GetAsBool(ShowDeathCounterKey);
			GameLanguage gameLanguage = this.gameConfigurationSaveData.GetAsEnum<GameLanguage>(GameLanguageKey);
			bool screenShake = this.gameConfigurationSaveData.GetAsBool(ScreenShakeKey);
			bool showAchievements = this.gameConfigurationSaveData.GetAsBool(ShowAchievementsKey);
			GameFont gameFont = this.gameConfigurationSaveData.GetAsEnum<GameFont>(GameFontKey);
			bool swapAccept = this.gameConfigurationSaveData.GetAsBool(SwapAcceptKey);
			bool rumble = this.gameConfigurationSaveData.GetAsBool(RumbleKey);
			bool mute = this.gameConfigurationSaveData.GetAsBool(MuteKey);
			int masterVolume = this.gameConfigurationSaveData.GetAsInt(MasterVolumeKey);
			int musicVolume = this.gameConfigurationSaveData.GetAsInt(MusicVolumeKey);
			int soundVolume = this.gameConfigurationSaveData.GetAsInt(SoundVolumeKey);
			bool isFullScreen = this.gameConfigurationSaveData.GetAsBool(IsFullScreenKey);
			int windowScale = this.gameConfigurationSaveData.GetAsInt(WindowScaleKey);
			bool isVSync = this.gameConfigurationSaveData.GetAsBool(IsVSyncKey);

			// Build the data
			GameConfigurationData gameConfigurationData = new GameConfigurationData()
			{
				ShowDeathCounter = showDeathCounter,
				GameLanguage = gameLanguage,
				ScreenShake = screenShake,
				ShowAchievements = showAchievements,
				GameFont = gameFont,
				SwapAccept = swapAccept,
				Rumble = rumble,
				Mute = mute,
				MasterVolume = masterVolume,
				MusicVolume = musicVolume,
				SoundVolume = soundVolume,
				IsFullScreen = isFullScreen,
				WindowScale = windowScale,
				IsVSync = isVSync
			};

			return gameConfigurationData;
		}
	}
}
