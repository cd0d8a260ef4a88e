/*
 * Checks the HUD and the pause dialog in small built rooms: health pips, stamina, health upgrades,
 * respawn health, equipping weapons and masks, sub tanks, leaving the tower and opening options
 * from the pause. Rooms are built by EnterRoom or EnterRoomWith with a callback that adds a floor
 * and any pieces; EnterRoomWith first stores a given player status. OpenPause waits for the first
 * cursor's text, and most later steps are gated on the Information text, which describes the entry
 * under the cursor. Time.time and Time.timeScale show when the game is stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.Host;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Screens;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ObveRio.LinkedMask.Tests
{
    public class PauseTests : TestGame
    {
        /// <summary>
        /// Pause and Attack are gameplay-map actions, while Close belongs to the shared GUI map
        /// that the pause and its inventories read.
        /// </summary>
        private const int Pause = RewiredConsts.Action.GamePlay.PAUSE;
        private const int Attack = RewiredConsts.Action.GamePlay.ATTACK;
        private const int Close = RewiredConsts.Action.SharedGUI.CLOSE;

        private static bool PauseShown
        {
            // Reads false once the dialog's clone is destroyed or no longer active.
            get { return GameObject.Find("PauseDialog(Clone)") != null; }
        }

        private static bool JumpSoundPlaying
        {
            // Either of the two jump sounds counts, so the check holds whichever variant the jump
            // played.
            get { return IsSoundPlaying(Sound.PlayerJumpA) || IsSoundPlaying(Sound.PlayerJumpB); }
        }

        private static string Information
        {
            // The pause dialog's information line is read as a UI Text, not TextMeshPro, and this
            // throws if no Information object is active.
            get { return GameObject.Find("Information").GetComponent<Text>().text; }
        }

        /// <summary>The shown pips of the HUD's health widget.</summary>
        private static int HudPips
        {
            // Only enabled images named HealthPoint... count, so pips hidden beyond max health are
            // left out: full health of 3 reads 3, one hit reads 2, and death reads 0.
            get { return GameObject.Find("HealthAvatarWidget").GetComponentsInChildren<Image>().Count(image => image.name.StartsWith("HealthPoint") && image.enabled); }
        }

        /// <summary>The pause status widget's health pip of the given number (1 to 8).</summary>
        private static Image PausePip(int number)
        {
            // With max health 3, pip 4 is disabled, as the sub-tank test checks.
            return GameObject.Find("StatusWidget").transform.Find("HealthPoint" + number).GetComponent<Image>();
        }

        /// <summary>Boots the game with the given status saved and enters a stage section with a floor (y 0) from x -192 to 576, the player at x 16.</summary>
        private void EnterRoomWith(PlayerStatusData status, Action<GameHost.StageSectionScene> addLevel = null)
        {
            ShowTitle();
            // The status is stored after the title shows and before the room is entered, so the
            // room starts with it.
            Data.UpdateSwordUnlocked(status);
            EnterTestRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                // The caller's pieces are added after the floor, and a null addLevel adds nothing.
                addLevel?.Invoke(scene);
            });
        }

        /// <summary>Presses Pause and runs until the pause dialog has played its transition in and selected its first cursor.</summary>
        private static void OpenPause()
        {
            Press(Pause);
            // Later inputs are sent only after the first cursor's text shows.
            Assert.True(EngineLoop.RunUntil(() => PauseShown && Information == "Equip a weapon.", 60), "the pause dialog opens");
        }

        //**************************************************
        // HUD
        //**************************************************

        [Fact]
        public void TheHudLosesAPipWhenTheDummyEnemyHitsThePlayerAndGetsItBackOnHealing()
        {
            // The test status scene has a dummy enemy to the player's right; holding right walks
            // into it until health drops from 3 to 2.
            OpenScene(GameHost.TestStatusScene);
            Assert.Equal(3, HudPips);

            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.PlayerStatus.CurrentHealth == 2, 120), "the dummy enemy hits");
            Release(MoveHorizontal);
            Assert.Equal(2, HudPips);
            Assert.True(IsSoundPlaying(Sound.HealthRecovery));

            // GainHealth must update the HUD within the same call, since no frame is run before
            // the next check.
            Player.PlayerStatus.GainHealth(1);
            Assert.Equal(3, HudPips);
        }

        [Fact]
        public void AHealthUpgradeStopsTheGameWhileTheHeartFlashesThenFillsANewPip()
        {
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                // The upgrade sits at x 64 and is registered in the engine's healthUpgradeItems
                // list, so walking right touches it.
                GameHost.AddToEngineList(scene.Engine, "healthUpgradeItems", GameHost.AddTouchPiece<HealthUpgradeItem>(scene.GameArea, "HealthUpgrade", new Vector2Int(64, 0)));
            });

            Hold(MoveHorizontal);
            // EngineLoop keeps stepping while timeScale is 0, so the stop can be observed and then
            // waited out.
            Assert.True(EngineLoop.RunUntil(() => Time.timeScale == 0f, 120), "the upgrade stops the game");
            Release(MoveHorizontal);
            Assert.True(IsSoundPlaying(Sound.HealthUpgradePickUp));
            Assert.Equal("HPGet", GameObject.Find("Heart").GetComponent<SpriteAnimator>().CurrentAnimationName);
            Assert.True(Data.GetCurrentSectionHealthUpgradeState());

            // When time restarts, max health has gone from 3 to 4 and the HUD shows a fourth
            // filled pip.
            Assert.True(EngineLoop.RunUntil(() => Time.timeScale == 1f, 180), "the game goes on");
            Assert.Equal(4, HudPips);
            Assert.Equal(4, Player.PlayerStatus.MaxHealth);
        }

        [Fact]
        public void TheStaminaBarDropsOnAnAttackAndFillsBackToItsFullIconAndSound()
        {
            EnterRoomWith(new PlayerStatusData { Weapons = new List<PlayerWeapon> { PlayerWeapon.Orb } });
            Image bar = GameObject.Find("StaminaWidget").transform.Find("Fill").GetComponent<Image>();
            Image fullIcon = GameObject.Find("FullStaminaIcon").GetComponent<Image>();

            Press(Attack);
            // With the Orb as the only weapon, one Attack must lower the fill below 1 and hide the
            // full icon.
            Assert.True(EngineLoop.RunUntil(() => bar.fillAmount < 1f, 30), "the bar drops");
            Assert.False(fullIcon.enabled);

            // The fill must come back to exactly 1 within 180 frames before the icon returns and
            // the StaminaFull sound plays.
            Assert.True(EngineLoop.RunUntil(() => bar.fillAmount == 1f, 180), "the bar fills back");
            Assert.True(fullIcon.enabled);
            Assert.True(IsSoundPlaying(Sound.StaminaFull));
        }

        [Fact]
        public void TheHudShowsTheSavedHealthAgainWhenTheCheckpointPutsThePlayerBack()
        {
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                // The floor starts at x 0, leaving a gap to the left with a pit at (-64, -96), 64
                // wide and 32 high, below it.
                Floor(scene, 0, 576);
                GameHost.AddDeathPit(scene.GameArea, new Rect(-64, -96, 64, 32));
            });
            // Health is lowered to 2 after entering, so the 3 shown after respawn is the health
            // saved at entry and not the 2 held at death.
            Player.PlayerStatus.LoseHealth(1);
            Assert.Equal(2, HudPips);

            Hold(MoveHorizontal, -1f);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Dead, 120), "the player falls into the pit");
            Release(MoveHorizontal);
            Assert.Equal(0, HudPips);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 300), "respawned");
            Assert.Equal(3, HudPips);
        }

        //**************************************************
        // PAUSE MENU
        //**************************************************

        [Fact]
        public void PauseStopsTimeAndClosingItEquipsTheWeaponChosenInTheInventory()
        {
            EnterRoomWith(new PlayerStatusData { Weapons = new List<PlayerWeapon> { PlayerWeapon.Weapon1 } });
            Press(Jump);
            // A jump sound is started so the pause can be shown to stop it.
            Assert.True(JumpSoundPlaying);
            OpenPause();
            // Time.time is taken once the pause is open; it must not move while the inventory is
            // used.
            float pausedAt = Time.time;
            Assert.False(JumpSoundPlaying);

            Press(Select);
            Assert.True(EngineLoop.RunUntil(() => Information == "Weapon1", 60), "the weapons inventory opens on its first slot");
            // Selecting Weapon1 plays OptionPressed but leaves EquippedWeapon at None while the
            // pause is still open.
            Press(Select);
            Assert.True(IsSoundPlaying(Sound.OptionPressed));
            Press(Close);
            Assert.True(EngineLoop.RunUntil(() => Information == "Equip a weapon.", 60), "back on the weapons cursor");
            Assert.Equal(pausedAt, Time.time);
            Assert.Equal(PlayerWeapon.None, Player.PlayerStatus.ReadOnlyPlayerStatusData.EquippedWeapon);

            Press(Close);
            Assert.True(EngineLoop.RunUntil(() => !PauseShown, 30), "the pause closes");
            // The chosen weapon is equipped only once the pause closes, and one Step after that
            // must advance Time.time.
            Assert.Equal(PlayerWeapon.Weapon1, Player.PlayerStatus.ReadOnlyPlayerStatusData.EquippedWeapon);
            EngineLoop.Step();
            Assert.True(Time.time > pausedAt, "time goes on");
        }

        [Fact]
        public void AMaskEquippedInThePauseShowsItsFaceAndTailOnTheHud()
        {
            EnterRoomWith(new PlayerStatusData { Masks = new List<TowerMask> { TowerMask.Mask1 } });
            OpenPause();
            // The mask row is one down from the weapons cursor.
            Press(MoveVertical, -1f);
            Press(Select);
            Assert.True(EngineLoop.RunUntil(() => Information == "Mask1", 60), "the masks inventory opens on its first slot");
            // Selecting Mask1 must start the mugshot flash right away, while the pause is still
            // open.
            Press(Select);
            Assert.Equal("MugshotFlash", GameObject.Find("MugshotFlash").GetComponent<SpriteAnimator>().CurrentAnimationName);
            Press(Close);
            Assert.True(EngineLoop.RunUntil(() => Information == "Equip a mask.", 60), "back on the masks cursor");
            Press(Close);
            Assert.True(EngineLoop.RunUntil(() => !PauseShown, 30), "the pause closes");

            Assert.Equal(TowerMask.Mask1, Player.PlayerStatus.ReadOnlyPlayerStatusData.EquippedMask);
            Assert.Equal("FaceMask1", GameObject.Find("Face").GetComponent<Image>().sprite.name);
            Assert.True(IsSoundPlaying(Sound.MaskEquippedTail));
            // After closing, the tail plays its Mask1 animation within 30 frames, together with
            // the tail sound.
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("Tail").GetComponent<SpriteAnimator>().CurrentAnimationName == "Mask1", 30), "the tail of the mask");
        }

        [Fact]
        public void AFullSubTankUsedInThePauseHealsThePlayerAndEmpties()
        {
            // Tank A holds 12 energy, which counts as full, and health goes from 3 down to 1.
            EnterRoomWith(new PlayerStatusData { HasSubTankA = true, SubTankEnergyA = 12 });
            Player.PlayerStatus.LoseHealth(2);

            OpenPause();
            // One right from the weapons cursor reaches the sub-tank entry.
            Press(MoveHorizontal);
            Assert.Equal("Use a full sub tank to recover health.", Information);
            Image pausePip = PausePip(3);
            Assert.Equal("HealthPointEmpty", pausePip.sprite.name);
            // Pip 3 shows empty while pip 4 is disabled, because max health is 3.
            Assert.False(PausePip(4).enabled);
            Press(Select);
            // Using the tank fills the status up to pip 3 and drains tank A to 0.
            Assert.True(EngineLoop.RunUntil(() => pausePip.sprite.name == "HealthPointFull", 60), "the status fills up");
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("SubTankAEnergyFill").GetComponent<Image>().fillAmount == 0f, 90), "the tank drains");
            Press(Close);
            Assert.True(EngineLoop.RunUntil(() => !PauseShown, 30), "the pause closes");

            // After closing, health, HUD pips and the stored tank energy must agree: 3, 3 and 0.
            Assert.Equal(3, Player.PlayerStatus.CurrentHealth);
            Assert.Equal(3, HudPips);
            Assert.Equal(0, Player.PlayerStatus.ReadOnlyPlayerStatusData.SubTankEnergyA);
        }

        [Fact]
        public void LeavingTheTowerAsksYesOrNoAndYesShowsTheStageSelect()
        {
            EnterRoom(new Vector2Int(16, 0), scene => Floor(scene, -192, 576));
            OpenPause();

            Press(MoveVertical, -1f);
            Press(MoveVertical, -1f);
            // Two Downs and one right from the weapons cursor reach the leave-tower entry.
            Press(MoveHorizontal);
            Assert.Equal("Leave the tower for the stage select.", Information);
            Press(Select);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("optionA") != null, 60), "the question shows its options");
            // As with close game, the question opens on optionB; one press with -1 moves to
            // optionA, which answers yes.
            Press(MoveHorizontal, -1f);
            Press(Select);

            RunUntilScene(nameof(GameSceneScreen.StageSelectScreen), 300);
        }

        [Fact]
        public void OptionsOpenFromThePauseBehindATransitionAndExitGivesTheInputBackToThePause()
        {
            EnterRoom(new Vector2Int(16, 0), scene => Floor(scene, -192, 576));
            OpenPause();

            // Two Downs without the right press select the options entry.
            Press(MoveVertical, -1f);
            Press(MoveVertical, -1f);
            Press(Select);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("OptionsDialog(Clone)") != null, 120), "the options open");
            // The 70 frames let the options finish opening before input. Six Downs from its first
            // entry then reach Exit, as in the menu tests.
            EngineLoop.Run(70);
            for (int down = 0; down < 6; down++)
            {
                Press(MoveVertical, -1f);
            }
            Press(Select);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("OptionsDialog(Clone)") == null, 120), "the options close");
            EngineLoop.Run(90);

            // After the options close, one up press must move the pause cursor from the options
            // entry to the mask row, which shows that the pause has the input again.
            Press(MoveVertical);
            Assert.Equal("Equip a mask.", Information);
        }

        [Fact]
        public void ASlotOfAMissingWeaponCannotBePressedAndEquipsNothing()
        {
            EnterRoomWith(new PlayerStatusData { Weapons = new List<PlayerWeapon> { PlayerWeapon.Weapon1 } });
            OpenPause();
            Press(Select);
            Assert.True(EngineLoop.RunUntil(() => Information == "Weapon1", 60), "the weapons inventory opens on its first slot");

            // Only Weapon1 is owned, so the slot to its right is empty; Select there plays
            // OptionCannotBePressed and equips nothing.
            Press(MoveHorizontal);
            Press(Select);
            Assert.True(IsSoundPlaying(Sound.OptionCannotBePressed));
            Press(Close);
            Assert.True(EngineLoop.RunUntil(() => Information == "Equip a weapon.", 60), "back on the weapons cursor");
            Press(Close);
            Assert.True(EngineLoop.RunUntil(() => !PauseShown, 30), "the pause closes");
            Assert.Equal(PlayerWeapon.None, Player.PlayerStatus.ReadOnlyPlayerStatusData.EquippedWeapon);
        }

        [Fact]
        public void ASubTankNotYetFullIsNotUsedWhileAFullSecondOneIs()
        {
            // Tank A at 5 is below full, and tank B at 12 is full; health is lowered from 3 to 1.
            EnterRoomWith(new PlayerStatusData { HasSubTankA = true, SubTankEnergyA = 5, HasSubTankB = true, SubTankEnergyB = 12 });
            Player.PlayerStatus.LoseHealth(2);
            OpenPause();

            Press(MoveHorizontal);
            Press(Select);
            EngineLoop.Run(30);
            // Selecting tank A does nothing, so after 30 frames pip 2 is still empty.
            Assert.Equal("HealthPointEmpty", PausePip(2).sprite.name);
            // One down reaches tank B, whose use fills pip 3 and drains B to 0.
            Press(MoveVertical, -1f);
            Press(Select);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("SubTankBEnergyFill").GetComponent<Image>().fillAmount == 0f, 90), "the second tank drains");
            Assert.Equal("HealthPointFull", PausePip(3).sprite.name);
            Press(Close);
            Assert.True(EngineLoop.RunUntil(() => !PauseShown, 30), "the pause closes");

            PlayerStatusData status = Player.PlayerStatus.ReadOnlyPlayerStatusData;
            // The final tuple checks health 3, tank A still at 5 and tank B at 0.
            Assert.Equal((3, 5, 0), (status.CurrentHealth, status.SubTankEnergyA, status.SubTankEnergyB));
        }

        //**************************************************
        // SUB-TANK PICKUP
        //**************************************************

        [Fact]
        public void ASubTankPickedUpIsSavedAndShownInThePauseDialogWhichThenCloses()
        {
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                // The tank sits at x 64 and is registered in the engine's subTanks list, so
                // walking right picks it up.
                GameHost.AddToEngineList(scene.Engine, "subTanks", GameHost.AddTouchPiece<TestSubTank>(scene.GameArea, "SubTank", new Vector2Int(64, 0)));
            });

            Hold(MoveHorizontal);
            // The pickup stops time, plays its sound, gives tank A and marks the section's tank as
            // collected.
            Assert.True(EngineLoop.RunUntil(() => Time.timeScale == 0f, 120), "the pickup stops the game");
            Release(MoveHorizontal);
            Assert.True(IsSoundPlaying(Sound.SubTankPickUp));
            Assert.True(Player.PlayerStatus.ReadOnlyPlayerStatusData.HasSubTankA);
            Assert.True(Data.GetCurrentSectionSubTankUpgradeState());

            // The pause dialog then opens on its own; the SubTankA image starts hidden and turns
            // on within 60 frames, with the ETankGetOut animation.
            Assert.True(EngineLoop.RunUntil(() => PauseShown, 90), "the pause dialog opens");
            Image tank = GameObject.Find("SubTankA").GetComponent<Image>();
            Assert.False(tank.enabled);
            Assert.True(EngineLoop.RunUntil(() => tank.enabled, 60), "the new tank shows");
            Assert.Equal("ETankGetOut", GameObject.Find("SubTankAGet").GetComponent<SpriteAnimator>().CurrentAnimationName);
            // The dialog closes on its own within 60 frames, and timeScale is back at 1.
            Assert.True(EngineLoop.RunUntil(() => !PauseShown, 60), "the dialog closes");
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void ASubTankAlreadyCollectedInTheSectionIsGone()
        {
            ShowTitle();
            // The section is set to Tower 1 Start and its tank marked collected before the room is
            // built.
            Data.SetStageState(Stage.Tower1, StageSection.Start);
            Data.UpdateCurrentSectionSubTankUpgradeState(new PlayerStatusData { HasSubTankA = true });
            EnterTestRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                GameHost.AddToEngineList(scene.Engine, "subTanks", GameHost.AddTouchPiece<TestSubTank>(scene.GameArea, "SubTank", new Vector2Int(64, 0)));
            });

            // The same pickup is added to the room, but because the section's tank is already
            // collected it must not be found as an active object.
            Assert.Null(GameObject.Find("SubTank"));
        }
    }
}
