/*
 * Plays Tower 1 sections through the TestGame harness: leaving a section, the coins and their
 * widget, the key and key door, and the Kaizo sub tank. Four tests use the private EnterSection
 * helper. It shows the title, loads a section as if coming from a given previous section, and
 * waits until the player has been walked in. The tests then drive the player with held input,
 * teleports and RunUntil waits that have frame limits. Positions are checked in pixels, visibility
 * through each SpriteAnimator's IsShowingSprite, and saved progress by reopening PlayerSaveData at
 * version 2. Helpers find objects by name, so each named object must be active in the loaded
 * scene.
 */
using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.Host;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using Xunit;

namespace ObveRio.LinkedMask.Tests
{
    public class SectionTests : TestGame
    {
        /// <summary>
        /// Rewired action id for attacking, passed to Press like the other actions.
        /// </summary>
        private const int Attack = RewiredConsts.Action.GamePlay.ATTACK;

        private static Vector2 Pixels(Vector3 position)
        {
            // Scales world units to pixels; converting the Vector3 result to Vector2 drops z.
            return position * GameHost.PixelsPerUnit;
        }

        private static bool IsShown(string name)
        {
            // GameObject.Find returns null for a missing or inactive object, so the named object
            // must exist and be active, or this throws instead of returning false.
            return GameObject.Find(name).GetComponentInChildren<SpriteAnimator>().VisualSpriteAnimatorImplementation.IsShowingSprite;
        }

        private static string DoorClip
        {
            // Name of the KeyDoor's current clip, which the tests compare with Close and Open.
            get { return GameObject.Find("KeyDoor").GetComponentInChildren<SpriteAnimator>().CurrentAnimationName; }
        }

        /// <summary>
        /// Starts the game and enters a Tower 1 section from the previous one, as its ScreenChange does, then runs until
        /// the zone intro has walked the player in and play starts.
        /// </summary>
        private void EnterSection(StageSection previous, StageSection section, string scene)
        {
            ShowTitle();
            EnterSection(Stage.Tower1, previous, section, scene);
            // An x of 48 pixels is where the walk-in from the zone intro leaves the player, so
            // reaching it with the HUD present marks the start of play.
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("HUD") != null && PlayerPixels.x >= 48, 300), "play starts");
        }

        //**************************************************
        // LEAVING A SECTION
        //**************************************************

        [Fact]
        public void WalkingOutOfTheStartSectionLoadsTheEntranceWithThePlayersHealthKept()
        {
            ShowTitle();
            // Start is entered from the title through ShowScreen rather than EnterSection, and the
            // wait for play allows up to 900 frames.
            Data.SetForNewStage(Stage.Tower1, StageSection.Start);
            GameMaster.Instance.SceneScreensManager.ShowScreen(Stage.Tower1, StageSection.Start);
            RunUntilScene(GameHost.Tower1StartScene);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("HUD") != null, 900), "play starts");
            // Health is lowered first, so keeping it across the section change can be told apart
            // from a refill.
            Player.PlayerStatus.LoseHealth(1);
            int health = Player.PlayerStatus.CurrentHealth;
            // From 1040 the held input reaches the door at 2064. The wait also requires IsInmortal
            // to be false again, so the swap to room B has finished.
            TeleportPlayer(1040);
            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= 2064 && !Player.IsInmortal, 300), "the door swaps to room B");
            // 2496 is just short of the end of room B at 2528.
            TeleportPlayer(2496);

            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= 2528, 60), "the player reaches the end of room B");
            Release(MoveHorizontal);
            // Input is already released, so the player still being invulnerable shows that the
            // exit has taken over movement.
            Assert.True(Player.IsInmortal, "the way out walks the player on");
            RunUntilScene(GameHost.Tower1EntranceScene, 300);

            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("HUD") != null, 300), "the zone intro walks the player in");
            Assert.Equal(new Vector2(48, 0), PlayerPixels);
            Assert.Equal((StageSection.Start, StageSection.Entrance), (Data.PreviousStageSection, Data.CurrentStageSection));
            // Health matches the lowered value rather than the maximum, so the player's status
            // carried over into the Entrance.
            Assert.Equal(health, Player.PlayerStatus.CurrentHealth);
        }

        //**************************************************
        // COINS WIDGET, COINS, KEY AND KEY DOOR
        //**************************************************

        [Fact]
        public void TheFiveCoinsFillTheWidgetWhichCountsThemDownIntoAKeyThatFollowsThePlayer()
        {
            EnterSection(StageSection.Isolated, StageSection.Kaizo, GameHost.Tower1KaizoScene);
            Transform widget = GameObject.Find("CoinsWidget").transform;
            // The widget's coins are named Coin1 to Coin5 under CoinsWidget, and all of them must
            // start hidden.
            SpriteAnimator[] widgetCoins = Enumerable.Range(1, 5).Select(coin => widget.Find("Coin" + coin).GetComponent<SpriteAnimator>()).ToArray();
            Assert.DoesNotContain(widgetCoins, coin => coin.VisualSpriteAnimatorImplementation.IsShowingSprite);

            Hold(MoveHorizontal);
            // Holding right walks the player over the coins in order, Coin1Item first, with
            // Coin5Item expected within 300 frames.
            Assert.True(EngineLoop.RunUntil(() => !IsShown("Coin1Item"), 120), "the first coin is picked up");
            Assert.True(IsSoundPlaying(Sound.CoinPickup));
            Assert.True(widgetCoins[0].VisualSpriteAnimatorImplementation.IsShowingSprite);
            Assert.True(EngineLoop.RunUntil(() => !IsShown("Coin5Item"), 300), "the fifth coin is picked up");
            Assert.True(IsSoundPlaying(Sound.AllCoinsCollected));
            Assert.All(widgetCoins, coin => Assert.True(coin.VisualSpriteAnimatorImplementation.IsShowingSprite));

            // The widget counts down from the last coin: Coin5 hides while Coin1 is still shown.
            Assert.True(EngineLoop.RunUntil(() => !widgetCoins[4].VisualSpriteAnimatorImplementation.IsShowingSprite, 30), "the count-down starts at the last coin");
            Assert.True(widgetCoins[0].VisualSpriteAnimatorImplementation.IsShowingSprite);
            // The count-down ends in the key, after which the whole widget is empty again.
            Assert.True(EngineLoop.RunUntil(() => Player.PlayerStatus.KeyObject != null, 60), "the counted coins give the key");
            Assert.DoesNotContain(widgetCoins, coin => coin.VisualSpriteAnimatorImplementation.IsShowingSprite);

            Release(MoveHorizontal);
            // The player walks left for 60 frames and then stands for 60, and the key must end
            // within 16 pixels of the player horizontally.
            Hold(MoveHorizontal, -1f);
            EngineLoop.Run(60);
            Release(MoveHorizontal);
            EngineLoop.Run(60);
            Vector2 key = Pixels(Player.PlayerStatus.KeyObject.transform.Position);
            Assert.InRange(key.x, PlayerPixels.x - 16, PlayerPixels.x + 16);
        }

        [Fact]
        public void TheKeyFliesIntoTheDoorWhichOpensForGoodAndUpThereWalksIntoTheSwordRoom()
        {
            EnterSection(StageSection.Isolated, StageSection.Kaizo, GameHost.Tower1KaizoScene);
            Hold(MoveHorizontal);
            // Holding right collects all five coins and receives the key within 240 frames.
            Assert.True(EngineLoop.RunUntil(() => Player.PlayerStatus.KeyObject != null, 240), "the coins give the key");
            // From 1000 the held input reaches the door. The door flag is set in the data while
            // the door's clip still reads Close.
            TeleportPlayer(1000);
            Assert.True(EngineLoop.RunUntil(() => Data.ReadOnlyCurrentStageStatusData.KeyDoorOpened, 120), "the player brings the key to the door");
            TestKey key = Player.PlayerStatus.KeyObject;
            Assert.Equal("Close", DoorClip);
            EngineLoop.Run(5);
            // The player's x is taken after five frames to check that it stays unchanged while the
            // key flies.
            float x = PlayerPixels.x;

            // The keyhole is at 1072,24 pixels. The comparison is exact, so the key must land on
            // whole pixels.
            Assert.True(EngineLoop.RunUntil(() => Pixels(key.transform.Position) == new Vector2(1072, 24), 120), "the key flies into the keyhole");
            Assert.Equal(x, PlayerPixels.x);
            // Unity's == treats a destroyed object as null, so this waits for the key to be
            // destroyed and the door to play Open.
            Assert.True(EngineLoop.RunUntil(() => key == null && DoorClip == "Open", 120), "the key is used and the door opens");
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("KeyDoorPrompt(Clone)") != null, 120), "the player walks on to the door's prompt");

            Release(MoveHorizontal);
            // Pressing up at the door's prompt goes through the door into the Sword room.
            Press(MoveVertical);
            RunUntilScene(GameHost.Tower1SwordScene, 300);
            var save = new SteamPersistentSave("PlayerSaveData", 2);
            save.Load(() => { });
            Assert.True(save.GetAsBool("11KeyDoorOpened"), "saved for slot 1, Tower 1");
        }

        [Fact]
        public void BackThroughTheSwordRoomsDoorThePlayerStandsAtTheOpenKeyDoorWithTheCoinsGone()
        {
            EnterSection(StageSection.Kaizo, StageSection.Sword, GameHost.Tower1SwordScene);
            // Sets the flag that the key door sequence would have saved, so the Sword room's door
            // is open without playing the Kaizo section.
            Data.UpdateCurrentStageKeyDoorOpened();
            TeleportPlayer(672);
            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("KeyDoorPrompt(Clone)") != null, 120), "the Sword room's door is open");
            Release(MoveHorizontal);
            Press(MoveVertical);
            RunUntilScene(GameHost.Tower1KaizoScene, 300);
            EngineLoop.Run(60);

            // The player arrives at the key door at 1040 rather than at the section start at 48.
            // The coins widget is absent and Coin1Item stays hidden.
            Assert.Equal(new Vector2(1040, 0), PlayerPixels);
            Assert.NotNull(GameObject.Find("HUD"));
            Assert.Null(GameObject.Find("CoinsWidget"));
            Assert.False(IsShown("Coin1Item"));
            Assert.Equal("Open", DoorClip);
            Hold(MoveHorizontal);
            // Walking right still reaches the door's prompt, so the door stays usable.
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("KeyDoorPrompt(Clone)") != null, 120), "the door is open");
        }

        [Fact]
        public void DyingPutsTheCoinsPickedSinceTheCheckpointBackAndEmptiesTheWidget()
        {
            EnterSection(StageSection.Isolated, StageSection.Kaizo, GameHost.Tower1KaizoScene);
            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => !IsShown("Coin2Item"), 300), "two coins are picked up");
            Release(MoveHorizontal);

            // The respawn is expected at the section start, x = 48, with the player grounded.
            Player.FullDamage();
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x == 48 && Player.CurrentState == PlayerState.Grounded, 300), "the player respawns");

            // Coins picked since the checkpoint return to the room and are removed from both the
            // status and the widget.
            Assert.True(IsShown("Coin1Item") && IsShown("Coin2Item"));
            Assert.Empty(Player.PlayerStatus.ReadOnlyPlayerStatusData.Coins);
            Assert.False(GameObject.Find("CoinsWidget").transform.Find("Coin1").GetComponent<SpriteAnimator>().VisualSpriteAnimatorImplementation.IsShowingSprite);
            Hold(MoveHorizontal);
            // A returned coin can be picked up again like any other.
            Assert.True(EngineLoop.RunUntil(() => !IsShown("Coin1Item"), 300), "the coin is picked up again");
        }

        [Fact]
        public void ACoinPutBackByADeathIsNotSavedAsPickedUpByTheNextCheckpoint()
        {
            // Builds a room with a floor, one coin at 160,4 registered in the engine's coins list,
            // and a checkpoint whose area spans 16 to 48 with its respawn at 32.
            EnterRoom(new Vector2Int(112, 0), scene =>
            {
                Floor(scene, -192, 576);
                GameHost.AddToEngineList(scene.Engine, "coins", GameHost.AddCoin(scene.GameArea, Coin.Coin1, new Vector2Int(160, 4)));
                GameHost.AddCheckpoint(scene, "LeftCheckpoint", new Rect(16, 0, 32, 64), new Vector2Int(32, 0), 1, scene.StartingCameraBoundaries);
            });
            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => !IsShown("Coin1Item"), 120), "the coin is picked up");
            Release(MoveHorizontal);
            Player.FullDamage();
            // The respawn at 112 is the position passed to EnterRoom, since walking right never
            // reached the checkpoint.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x == 112 && Player.CurrentState == PlayerState.Grounded, 300), "the player respawns");
            Assert.True(IsShown("Coin1Item"));

            // Walking left to 32 passes through the checkpoint while the coin is back in place.
            // The second death then shows that the checkpoint did not record the coin as picked.
            WalkTo(32);
            Player.FullDamage();
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x == 32 && Player.CurrentState == PlayerState.Grounded, 300), "the player respawns at the left checkpoint");
            Assert.True(IsShown("Coin1Item"));
        }

        //**************************************************
        // THE KAIZO SECTION'S SUB TANK
        //**************************************************

        [Fact]
        public void TheKaizoSectionsSubTankIsSavedAndAHeartTakenAtFullHealthInTheSwordRoomChargesIt()
        {
            ShowTitle();
            Data.UpdateSwordUnlocked(new PlayerStatusData { Weapons = new List<PlayerWeapon> { PlayerWeapon.Orb } });
            // The private EnterSection would show the title again, so the four-argument overload
            // is called here and the wait for play is repeated.
            EnterSection(Stage.Tower1, StageSection.Isolated, StageSection.Kaizo, GameHost.Tower1KaizoScene);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("HUD") != null && PlayerPixels.x >= 48, 300), "play starts");
            TeleportPlayer(864);
            Hold(MoveHorizontal);
            // Taking the tank at 864 stops time, and timeScale returning to 1 marks the dialog as
            // closed.
            Assert.True(EngineLoop.RunUntil(() => Time.timeScale == 0f, 60), "the pickup stops the game");
            Release(MoveHorizontal);
            Assert.True(IsSoundPlaying(Sound.SubTankPickUp));
            Assert.True(EngineLoop.RunUntil(() => Time.timeScale == 1f, 300), "the pause dialog shows the new tank and closes");
            var save = new SteamPersistentSave("PlayerSaveData", 2);
            save.Load(() => { });
            Assert.True(save.GetAsBool("1HasSubTankA"), "saved for slot 1");
            // Only the third collected-tanks value is True. The version-one file in SaveDataTests
            // lists the sections as Start, Puzzle, Kaizo.
            Assert.Equal("False,False,True", save.GetAsString("11CollectedSubTanksValues"));

            EnterSection(Stage.Tower1, StageSection.Kaizo, StageSection.Sword, GameHost.Tower1SwordScene);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("HUD") != null && PlayerPixels.x >= 48, 300), "play starts");
            TeleportPlayer(176);
            EngineLoop.Run(10);
            // Two attacks 30 frames apart, from x = 176, must make the rock drop a heart within 30
            // frames.
            Press(Attack);
            EngineLoop.Run(30);
            Press(Attack);
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<TestHealthRecoveryItem>() != null, 30), "the rock drops a heart");
            // Waits 60 frames before walking to 200 to take the heart.
            EngineLoop.Run(60);
            WalkTo(200);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.HealthRecoveryItemPickUp), 30), "the heart is taken");
            PlayerStatusData status = Player.PlayerStatus.ReadOnlyPlayerStatusData;
            // Health is already full, so the heart's energy is expected in sub tank A, which ends
            // at 1.
            Assert.Equal(status.MaxHealth, status.CurrentHealth);
            Assert.Equal(1, status.SubTankEnergyA);
        }
    }
}
