/*
 * Checks how the player and configuration save files carry state across game starts. Some tests
 * write a file by hand with SteamPersistentSave, start the game, and check what Data then reports.
 * Others change Data during play and reopen the file with ReadFile to see what was written. Each
 * file has a name and a version: player data is read at version 2 and configuration at version 1,
 * and a version-one player file is expected to be upgraded at startup. In the first test,
 * EngineLoop.Reset between two StartGameUntil calls means the second game can only see what
 * reached the file.
 */
using System;
using System.Collections.Generic;
using ObveRio.LinkedMask.Host;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using Xunit;

namespace ObveRio.LinkedMask.Tests
{
    public class SaveDataTests : TestGame
    {
        /// <summary>
        /// Opens a save by name and version and loads it. The callback is empty because nothing
        /// needs to happen on load, and the values are read as soon as this returns.
        /// </summary>
        private static SteamPersistentSave ReadFile(string fileName, int version)
        {
            var save = new SteamPersistentSave(fileName, version);
            save.Load(() => { });
            return save;
        }

        /// <summary>
        /// Writes a full configuration file in which only the version, master volume, full-screen
        /// flag and VSync flag vary; every other key is fixed.
        /// </summary>
        private static void WriteConfiguration(int version, int masterVolume, bool isFullScreen, bool isVSync)
        {
            var save = new SteamPersistentSave("GameConfigurationSaveData", version);
            var values = new Dictionary<string, object>
            {
                ["ShowDeathCounter"] = false, ["GameLanguage"] = GameLanguage.English, ["ScreenShake"] = false,
                ["ShowAchievements"] = false, ["GameFont"] = GameFont.Pixel, ["SwapAccept"] = false, ["Rumble"] = false,
                ["Mute"] = false, ["MasterVolume"] = masterVolume, ["MusicVolume"] = 100, ["SoundVolume"] = 100,
                ["IsFullScreen"] = isFullScreen, ["WindowScale"] = 2, ["VSync"] = isVSync
            };
            foreach (KeyValuePair<string, object> value in values)
            {
                // Values are stored as ToString text, so bools become True or False and enums
                // become their member names.
                save.SetValue(value.Key, value.Value.ToString());
            }
            save.Save();
        }

        [Fact]
        public void ASavedSlotIsReadBackFromItsFileByAFreshGame()
        {
            // Reaching the splash screen is enough for Data to exist, and the slot is filled
            // without playing any stage.
            StartGameUntil(GameHost.SplashScene);
            Data.CreateSlot(1);
            Data.SetForNewStage(Stage.Tower2, StageSection.Start);
            var status = new PlayerStatusData
            {
                MaxHealth = 5, Weapons = new List<PlayerWeapon> { PlayerWeapon.Orb, PlayerWeapon.Weapon2 },
                Masks = new List<TowerMask> { TowerMask.Mask1 }
            };
            // Recording the health upgrade for the current section marks Tower2's Start as
            // collected, which the Find on CollectedHealthUpgrades checks after the restart.
            Data.UpdateCurrentSectionHealthUpgradeState(status);
            Data.UpdateCurrentStageBossDefeated();
            // Reset discards the running game, so the next start has to read slot 1 back from
            // PlayerSaveData.
            EngineLoop.Reset();

            StartGameUntil(GameHost.TitleScene);
            Assert.True(Data.IsSlotCreated(1));
            // Only slot 1 was created, so slot 2 must still be absent.
            Assert.False(Data.IsSlotCreated(2));
            Data.LoadSlot(1);
            PlayerStatusData loaded = Data.ReadOnlyPlayerStatusData;
            Assert.Equal(5, loaded.MaxHealth);
            Assert.Equal(new[] { PlayerWeapon.Orb, PlayerWeapon.Weapon2 }, loaded.Weapons);
            Assert.Equal(new[] { TowerMask.Mask1 }, loaded.Masks);
            StageStatusData tower2 = Data.ReadOnlyStageStatusData.Find(stage => stage.Stage == Stage.Tower2);
            Assert.True(tower2.BossDefeated);
            Assert.True(tower2.CollectedHealthUpgrades.Find(pair => pair.Element1 == StageSection.Start).Element2);
            // A stage that was never touched keeps its defaults, so Tower1's boss is not defeated.
            Assert.False(Data.ReadOnlyStageStatusData.Find(stage => stage.Stage == Stage.Tower1).BossDefeated);
        }

        [Fact]
        public void AVersionOneFileIsPortedIntoSlotOne()
        {
            var oldSave = new SteamPersistentSave("PlayerSaveData", 1);
            oldSave.SetValue("MaxHealth", "4");
            oldSave.SetValue("MaxStamina", "1");
            oldSave.SetValue("Weapons", "Orb");
            oldSave.SetValue("Masks", "Mask1,Mask3");
            oldSave.SetValue("HasSubTankA", "True");
            oldSave.SetValue("SubTankAEnergy", "2");
            oldSave.SetValue("HasSubTankB", "False");
            oldSave.SetValue("SubTankBEnergy", "0");
            // Every stage gets its full set of keys, each prefixed with the stage's index in the
            // Stage enum, so the file holds one set per stage.
            Stage[] stages = (Stage[])Enum.GetValues(typeof(Stage));
            for (int index = 0; index < stages.Length; index++)
            {
                oldSave.SetValue(index + "Stage", stages[index].ToString());
                foreach (string list in new[] { "CollectedHealthUpgrades", "CollectedSubTanks" })
                {
                    // Each list is stored as two parallel comma-separated strings: section names
                    // and their matching True/False values.
                    oldSave.SetValue(index + list + "Names", "Start,Puzzle,Kaizo");
                    oldSave.SetValue(index + list + "Values", "False,False,False");
                }
                foreach (string flag in new[] { "KeyDoorOpened", "BossDefeated", "LevelFinished", "EntranceCheckpoint", "PuzzleCheckpoint", "KaizoCheckpoint", "HandRoomCheckpoint", "LastCorridorCheckpoint" })
                {
                    // Only the Intro stage's LevelFinished is True and every other flag is False,
                    // which is what CheckIfIntroLevelCompleted is expected to find after the port.
                    oldSave.SetValue(index + flag, (stages[index] == Stage.Intro && flag == "LevelFinished").ToString());
                }
            }
            oldSave.Save();

            StartGameUntil(GameHost.TitleScene);

            // Startup is expected to upgrade the file, and log that it did, before the title
            // shows.
            Assert.Contains("Updating save file from 1 to 2.", Log.ToString());
            Assert.True(Data.CheckIfIntroLevelCompleted());
            Data.LoadSlot(1);
            Assert.Equal(4, Data.ReadOnlyPlayerStatusData.MaxHealth);
            Assert.Equal(new[] { TowerMask.Mask1, TowerMask.Mask3 }, Data.ReadOnlyPlayerStatusData.Masks);
            // Reopened at version 2, the file reports version 2, so the upgraded data was written
            // back to disk.
            Assert.Equal(2, ReadFile("PlayerSaveData", 2).LoadedSaveDataVersion);
        }

        [Fact]
        public void TheStoredConfigurationIsAppliedAtStartUpAndAChangeIsSaved()
        {
            // Writes master volume 50, windowed, with VSync on, as version 1.
            WriteConfiguration(1, 50, false, true);

            StartGameUntil(GameHost.SplashScene);

            // The expected level is 20·log10(lerp(0.0001, 1, 0.5)). The lerp gives 0.50005 and its
            // log10 is about −0.301, so the stored 50 should give about −6.02 dB. Music, stored as
            // 100, gives a lerp of 1 and log10(1) = 0, hence 0 dB.
            Assert.Equal(20f * Mathf.Log10(Mathf.Lerp(0.0001f, 1f, 0.5f)), MixerVolume("MasterVolume"), 3);
            Assert.Equal(0f, MixerVolume("MusicVolume"), 3);
            // 768×432 is twice the 384×216 that an absent file gives, matching the WindowScale of
            // 2 that WriteConfiguration stores.
            Assert.Equal((768, 432, false), (Screen.width, Screen.height, Screen.fullScreen));
            // VSync stored as True is expected to set one sync per frame.
            Assert.Equal(1, QualitySettings.vSyncCount);

            GameConfigurationData changed = Data.ReadOnlyGameConfigurationData;
            changed.MusicVolume = 20;
            // The change must reach the file at once: a fresh read, with no frames run in between,
            // already returns 20.
            Data.UpdateGameConfiguration(changed);
            Assert.Equal(20, ReadFile("GameConfigurationSaveData", 1).GetAsInt("MusicVolume"));
        }

        [Fact]
        public void AnAbsentConfigurationFileLoadsTheDefaultsAndWritesThem()
        {
            // No configuration file is written first, so startup has to use the defaults.
            StartGameUntil(GameHost.SplashScene);

            Assert.Equal(0, QualitySettings.vSyncCount);
            Assert.Equal((384, 216), (Screen.width, Screen.height));
            // The defaults are expected to be on disk afterwards, with master volume 100 and
            // windowed mode.
            SteamPersistentSave written = ReadFile("GameConfigurationSaveData", 1);
            Assert.Equal(100, written.GetAsInt("MasterVolume"));
            Assert.False(written.GetAsBool("IsFullScreen"));
        }

        [Fact]
        public void AStoredConfigurationOfAnotherVersionThrows()
        {
            // Version 2 is written, while the game reads configuration as version 1.
            WriteConfiguration(2, 50, false, false);
            // The game is started without StartGameUntil and only run until the data manager
            // exists, so the mismatched load can be called directly inside Assert.Throws.
            GameHost.Start();
            EngineLoop.RunUntil(() => PlayerDataManager.Instance != null, 60);

            // Assert.Throws matches the exact Exception type, not a subclass.
            Assert.Throws<Exception>(() => Data.LoadGameConfiguration());
        }

        [Fact]
        public void AMilestoneIsWrittenByTheSaveThreadWhileTheScreenChangeWaits()
        {
            StartGameUntil(GameHost.TitleScene);
            Data.CreateSlot(1);
            Data.SetForNewStage(Stage.Tower1, StageSection.Start);

            // Marking the key door opened and then asking for the screen change makes Data report
            // saving at once.
            Data.UpdateCurrentStageKeyDoorOpened();
            GameMaster.Instance.SceneScreensManager.ShowStageSelectScreen();

            Assert.True(Data.IsSaving);
            EngineLoop.Run(30);
            // After 30 frames the icon is still up and the scene has not changed, yet the flag is
            // already in the file, so the write does not wait for the icon.
            Assert.True(Data.IsSaving, "the saving icon shows for its minimum time");
            Assert.Equal(GameHost.TitleScene, ActiveScene);
            Assert.True(ReadFile("PlayerSaveData", 2).GetAsBool("11KeyDoorOpened"), "written for slot 1, stage 1 (Tower1)");

            // Once the stage select screen is active, saving must have ended.
            RunUntilScene("StageSelectScreen");
            Assert.False(Data.IsSaving);
        }

        [Fact]
        public void ANewStageRestoresHealthAndEquipmentAndSetsTheSections()
        {
            StartGameUntil(GameHost.SplashScene);
            Data.CreateSlot(1);
            // Sets up a damaged state with one health, no stamina, an equipped mask and a coin,
            // all of which the new stage must reset.
            Data.UpdateCurrentSectionHealthUpgradeState(new PlayerStatusData
            {
                MaxHealth = 4, CurrentHealth = 1, CurrentStamina = 0f, Weapons = new List<PlayerWeapon> { PlayerWeapon.Orb },
                EquippedMask = TowerMask.Mask2, Coins = new List<Coin> { Coin.Coin1 }
            });

            Data.SetForNewStage(Stage.Tower3, StageSection.Puzzle);
            PlayerStatusData status = Data.ReadOnlyPlayerStatusData;
            // Health is refilled to the maximum of 4, stamina to 1, and the mask is unequipped,
            // while the weapon stays Orb.
            Assert.Equal((4, 1f, PlayerWeapon.Orb, TowerMask.None), (status.CurrentHealth, status.CurrentStamina, status.EquippedWeapon, status.EquippedMask));
            Assert.Empty(status.Coins);
            // A new stage sets both the previous and the current section to the entry section.
            Assert.Equal((Stage.Tower3, StageSection.Puzzle, StageSection.Puzzle), (Data.CurrentStage, Data.PreviousStageSection, Data.CurrentStageSection));

            Data.SetStageState(Stage.Tower3, StageSection.Kaizo);
            // SetStageState moves the current section into previous and makes the given one
            // current.
            Assert.Equal((StageSection.Puzzle, StageSection.Kaizo), (Data.PreviousStageSection, Data.CurrentStageSection));
        }

        [Fact]
        public void TheAutoSaveWarningShowsTheSavingIconThenAsksForTheTitleScreen()
        {
            StartGameUntil(GameHost.AutoSaveWarningScene);
            var icon = GameObject.Find("WarningSaveDataIcon").GetComponent<UnityEngine.UI.Image>();

            // The icon must appear within 120 frames and hide within 600 while the scene stays on
            // the warning; only after that is the title expected.
            Assert.True(EngineLoop.RunUntil(() => icon.enabled, 120), "the icon shows");
            Assert.True(EngineLoop.RunUntil(() => !icon.enabled, 600), "the icon hides");
            Assert.Equal(GameHost.AutoSaveWarningScene, ActiveScene);
            RunUntilScene(GameHost.TitleScene);
        }
    }
}
