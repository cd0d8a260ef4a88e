/*
 * Drives the game's scripted events end to end through the TestGame harness. Each fact either
 * builds a room in a callback or opens a prepared scene, then feeds input with Press, Hold,
 * Release and WalkTo, and advances frames with EngineLoop.Run and RunUntil. RunUntil's second
 * argument is a frame budget, and its result is asserted, so a slow event fails the test rather
 * than hanging it. BreakARock and LandOnTheSpinButton build the starting states that several facts
 * share, and Heart searches the scene afresh on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.Host;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace ObveRio.LinkedMask.Tests
{
    public class EventTests : TestGame
    {
        /// <summary>
        /// Action ids passed to Press, the same way as the Jump, MoveHorizontal and Select ids the
        /// base class provides.
        /// </summary>
        private const int Spin = RewiredConsts.Action.GamePlay.SPIN;
        private const int Attack = RewiredConsts.Action.GamePlay.ATTACK;

        /// <summary>
        /// Re-queried on each access, so it reads null once the heart has been destroyed or was
        /// never dropped.
        /// </summary>
        private static TestHealthRecoveryItem Heart
        {
            get { return Object.FindObjectOfType<TestHealthRecoveryItem>(); }
        }

        /// <summary>
        /// Boots the game with the Orb owned and enters a room with a floor from x -192 to 160 where the player stands at
        /// x 16, a rock that always drops a heart is a step ahead (x 32 to 48), and a death pit lies beyond the floor; the
        /// player hits the rock until it breaks.
        /// </summary>
        private TestPropRock BreakARock()
        {
            // Filled in by the room callback while EnterTestRoom builds the room, and returned
            // afterwards.
            TestPropRock rock = null;
            ShowTitle();
            // The Orb is granted before the room is entered, so the player starts there already
            // holding it.
            Data.UpdateSwordUnlocked(new PlayerStatusData { Weapons = new List<PlayerWeapon> { PlayerWeapon.Orb } });
            EnterTestRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 160);
                // The pit sits past the floor's right end at x 160, which lets the checkpoint test
                // kill the player and respawn them.
                GameHost.AddDeathPit(scene.GameArea, new Rect(160, -96, 64, 32));
                rock = GameHost.AddPropRock(scene.GameArea, "PropRock", new Rect(32, 0, 16, 16), 1f);
            });

            Press(Attack);
            // Either hit variant counts, so the check does not depend on which of the two sounds
            // played.
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.PropRockHitA) || IsSoundPlaying(Sound.PropRockHitB), 10), "the rock cracks");
            // Waiting 30 frames before checking for a heart shows that the first hit only cracks
            // the rock and drops nothing.
            EngineLoop.Run(30);
            Assert.Null(Heart);
            Press(Attack);
            // The second hit breaks it, so a fresh rock always takes exactly two attacks.
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.PropRockDestroyed), 10), "the rock breaks");
            return rock;
        }

        //**************************************************
        // PROP ROCKS AND THEIR HEART
        //**************************************************

        [Fact]
        public void ABrokenRockDropsAHeartThatHealsThePlayerTakingIt()
        {
            TestPropRock rock = BreakARock();
            Assert.NotNull(Heart);
            // The heart first rises to at least 16 px, then must land back at floor height 0
            // within 60 frames.
            Assert.True(EngineLoop.RunUntil(() => Pixels(Heart).y >= 16, 30), "the heart pops up");
            Assert.True(EngineLoop.RunUntil(() => Pixels(Heart).y == 0, 60), "and falls to the floor");
            // The rock is deactivated rather than destroyed, so the reference stays usable and a
            // checkpoint reset can show it again.
            Assert.True(EngineLoop.RunUntil(() => !rock.gameObject.activeSelf, 90), "the rock is gone");
            // Breaking spawns physics debris, found by its name prefix.
            Assert.NotEmpty(Object.FindObjectsOfType<Rigidbody2D>().Where(body => body.name.StartsWith("PropRockDebris")));
            GameObject particle = null;
            // The assignment inside the predicate keeps the particle that was found. "(Clone)" is
            // the name Unity gives instantiated prefabs.
            Assert.True(EngineLoop.RunUntil(() => (particle = GameObject.Find("HealthRecoveryParticle(Clone)")) != null, 30), "the heart gives off particles");
            float particleY = particle.transform.position.y;
            EngineLoop.Step();
            // One step later the particle must sit higher than before, so it drifts upward.
            Assert.True(particle.transform.position.y > particleY, "rising");
            // Unity's overloaded == reports a destroyed object as null, which is how this detects
            // that the particle ended.
            Assert.True(EngineLoop.RunUntil(() => particle == null, 30), "each gone at the end of its clip");

            // One point of damage takes health from 3 to 2. The 30 frames let the hit resolve
            // before health is read.
            Player.TakeDamage(1, Player.transform.position);
            EngineLoop.Run(30);
            Assert.Equal(2, Player.PlayerStatus.CurrentHealth);
            // The heart landed near the rock at x 32 to 48, so walking to 48 collects it and heals
            // one point back to 3.
            WalkTo(48);
            Assert.True(EngineLoop.RunUntil(() => Heart == null, 10), "the heart is taken");
            Assert.Equal(3, Player.PlayerStatus.CurrentHealth);
            Assert.True(IsSoundPlaying(Sound.HealthRecoveryItemPickUp));
        }

        [Fact]
        public void AHeartNobodyTakesFlickersAndGoes()
        {
            BreakARock();
            // The renderer is captured while the heart still exists, so it can be sampled until
            // the heart is destroyed.
            SpriteRenderer heart = Heart.GetComponentInChildren<SpriteRenderer>();
            // After 300 frames the heart must still be there, so its lifetime is longer than that.
            EngineLoop.Run(300);
            Assert.NotNull(Heart);
            var shown = new HashSet<bool>();
            Assert.True(EngineLoop.RunUntil(() =>
            {
                // Each frame records whether the sprite is drawn. A destroyed renderer compares
                // equal to null and records false.
                shown.Add(heart != null && heart.enabled);
                return Heart == null;
            }, 90), "the heart goes after its time");
            // Sorting the set gives a fixed order to compare against. Both values must have been
            // seen, meaning the sprite was both shown and hidden.
            Assert.Equal(new[] { false, true }, shown.OrderBy(value => value));
        }

        [Fact]
        public void ACheckpointResetPutsABrokenRockBackAndTakesAwayItsHeart()
        {
            TestPropRock rock = BreakARock();
            // The rock must have vanished before the reset, so the reset has something to restore.
            Assert.True(EngineLoop.RunUntil(() => !rock.gameObject.activeSelf, 90));

            Hold(Jump);
            // The floor ends at 160, so walking to 200 carries the player into the pit.
            WalkTo(200);
            Release(Jump);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Dead, 60), "the player fell into the pit");
            // The respawn, up to 300 frames, is the checkpoint reset this test is about.
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 300), "respawned");

            // After the reset the rock is active again, with its collider and sprite enabled, and
            // no heart remains.
            Assert.True(rock.gameObject.activeSelf);
            Assert.True(rock.GetComponent<BoxCollider2D>().enabled);
            Assert.True(rock.GetComponentInChildren<SpriteRenderer>().enabled);
            Assert.Null(Heart);
            Press(Attack);
            // A single hit on a restored rock must not break it, which shows its hit count was
            // reset too.
            Assert.False(IsSoundPlaying(Sound.PropRockDestroyed), "whole again: one hit only cracks it");
        }

        [Fact]
        public void InThePropRocksSceneTheRocksStandWhole()
        {
            // The prepared scene holds exactly three rocks, each alive and playing its "Idle"
            // animation.
            OpenScene(GameHost.TestPropRocksScene);

            TestPropRock[] rocks = Object.FindObjectsOfType<TestPropRock>();
            Assert.Equal(3, rocks.Length);
            Assert.All(rocks, rock => Assert.True(rock.IsAlive()));
            Assert.All(rocks, rock => Assert.Equal("Idle", rock.GetComponentInChildren<SpriteAnimator>().CurrentAnimationName));
        }

        //**************************************************
        // HEALTH UPGRADE
        //**************************************************

        [Fact]
        public void TheHealthUpgradeRaisesMaxHealthPausingForTheHudAndIsKeptForGood()
        {
            // The layout is kept in a variable so the same room can be rebuilt later to check that
            // the upgrade stays taken.
            Action<GameHost.StageSectionScene> room = scene =>
            {
                Floor(scene, -192, 576);
                // The item is registered in the engine's "healthUpgradeItems" list as well as
                // placed at x 48, just ahead of the player.
                GameHost.AddToEngineList(scene.Engine, "healthUpgradeItems", GameHost.AddHealthUpgradeItem(scene.GameArea, new Vector2Int(48, 0)));
            };
            EnterRoom(new Vector2Int(16, 0), room);

            Hold(MoveHorizontal);
            // Picking the item up sets Time.timeScale to 0 while the HUD updates.
            Assert.True(EngineLoop.RunUntil(() => Time.timeScale == 0f, 60), "the game pauses for the HUD");
            Release(MoveHorizontal);
            Assert.True(IsSoundPlaying(Sound.HealthUpgradePickUp));
            Assert.Null(Object.FindObjectOfType<HealthUpgradeItem>());
            // Max and current health both become 4, one above the starting 3, and the item is
            // removed.
            Assert.Equal((4, 4), (Player.PlayerStatus.MaxHealth, Player.PlayerStatus.CurrentHealth));
            Assert.True(EngineLoop.RunUntil(() => Time.timeScale == 1f, 180), "and goes on");
            // The new maximum is also written to saved player data, and the section is marked as
            // having had its upgrade taken.
            Assert.Equal(4, Data.ReadOnlyPlayerStatusData.MaxHealth);
            Assert.True(Data.GetCurrentSectionHealthUpgradeState());

            // Entering the same layout again must not spawn the item, and max health stays 4.
            EnterTestRoom(new Vector2Int(16, 0), room);
            Assert.Null(Object.FindObjectOfType<HealthUpgradeItem>());
            Assert.Equal(4, Player.PlayerStatus.MaxHealth);
        }

        //**************************************************
        // MASK FALL
        //**************************************************

        [Fact]
        public void TheMaskLoosensThenFallsAndTheBirdsFlyOff()
        {
            OpenScene(GameHost.TestMaskFallScene);
            Transform mask = GameObject.Find("Mask").transform;
            // The birds are a child of the mask-fall object and start inactive.
            Transform birds = Object.FindObjectOfType<TestMaskFall>().transform.Find("Birds");
            Vector2 birdsStart = Pixels(birds);
            Assert.False(birds.gameObject.activeSelf);

            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.LoosenMaskEvent), 60), "the mask loosens");
            // When the loosen sound plays the mask is still at y 64. It must then fall below 48
            // after it drops.
            Assert.Equal(64, Pixels(mask).y);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.DropMaskEvent), 60), "the mask drops");
            Release(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Pixels(mask).y < 48, 60), "the mask falls");

            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.BirdsEvent), 30), "the birds take off");
            // The ground-hit sound is playing at the same time the birds take off.
            Assert.True(IsSoundPlaying(Sound.GroundHitEvent));
            Assert.True(birds.gameObject.activeSelf);
            EngineLoop.Run(30);
            // After 30 frames the birds are further right and higher than where they started.
            Assert.True(Pixels(birds).x > birdsStart.x && Pixels(birds).y > birdsStart.y, "flying up and away");
            // They count as gone once every bird renderer is disabled.
            Assert.True(EngineLoop.RunUntil(() => birds.GetComponentsInChildren<SpriteRenderer>().All(bird => !bird.enabled), 240), "gone from sight");
        }

        [Fact]
        public void TheMaskFallIsGoneOnceTheBossIsDefeated()
        {
            ShowTitle();
            // The stage is set and its boss marked defeated before the room is built, so the mask
            // fall is built in an already-finished stage.
            Data.SetForNewStage(Stage.Tower1, StageSection.Start);
            Data.UpdateCurrentStageBossDefeated();
            EnterTestRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                // The mask fall is placed in the engine's serialized "maskFall" field, the same
                // way the shrine is placed in "shrine".
                EngineLoop.SetSerializedField(scene.Engine, "maskFall",
                    GameHost.AddMaskFall(scene.GameArea, new Vector2Int(128, 64), new Rect(32, 0, 16, 32), new Rect(96, 0, 16, 32)));
            });

            // None is left in the scene once the room is entered.
            Assert.Null(Object.FindObjectOfType<TestMaskFall>());
        }

        //**************************************************
        // SHRINE
        //**************************************************

        [Fact]
        public void UpAtTheShrineOpensItsTextAndLeavingTakesThePromptAway()
        {
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                // The shrine spans x 48 to 80.
                EngineLoop.SetSerializedField(scene.Engine, "shrine", GameHost.AddShrine(scene.GameArea, new Rect(48, 0, 32, 32), "The shrine is silent."));
            });

            // Standing at x 64, inside the shrine, shows the prompt, and pressing up opens the
            // text box with its sound.
            WalkTo(64);
            Assert.NotNull(GameObject.Find("ShrinePrompt(Clone)"));
            Press(MoveVertical);
            Assert.NotNull(Object.FindObjectOfType<TestTextBoxDialog>());
            Assert.True(IsSoundPlaying(Sound.TextDialogOpen));
            Press(Select);
            // Select closes the text box within 30 frames.
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<TestTextBoxDialog>() == null, 30), "the text box closes");

            // At x 112, past the shrine, the prompt is gone and pressing up opens nothing.
            WalkTo(112);
            Assert.Null(GameObject.Find("ShrinePrompt(Clone)"));
            Press(MoveVertical);
            Assert.Null(Object.FindObjectOfType<TestTextBoxDialog>());
        }

        //**************************************************
        // BREAKING BRIDGE ROCKS
        //**************************************************

        [Fact]
        public void JumpingOffTheBrokenBridgeWhileWalkingOnDropsItsRocks()
        {
            OpenScene(GameHost.TestBrokenBridgeScene);

            Hold(MoveHorizontal);
            // The jump happens mid-walk at x 56 or more, which is the condition that drops the
            // bridge.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= 56, 60));
            Press(Jump);
            // The drop happens at once: the drop object is gone and bridge debris exists in the
            // same frame.
            Assert.Null(Object.FindObjectOfType<TestBridgeRockDrop>());
            Assert.NotEmpty(Object.FindObjectsOfType<Rigidbody2D>().Where(body => body.name.StartsWith("BridgeDebris")));
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 60), "landed on the other ledge");
            Release(MoveHorizontal);
            // The player lands on the far ledge at floor height.
            Assert.Equal(0, PlayerPixels.y);

            WalkTo(64);
            // Walking back to 64 now falls below y -32, because the bridge has gone.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.y < -32, 60), "the bridge is gone");
        }

        [Fact]
        public void JumpingOnTheBridgeStandingStillOrFacingBackLeavesIt()
        {
            OpenScene(GameHost.TestBrokenBridgeScene);
            // The player settles on the bridge for 20 frames, so the first jump below is made
            // standing still.
            WalkTo(64);
            EngineLoop.Run(20);

            Press(Jump);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 90), "landed back");
            // Holding -1 makes the second jump face back.
            Hold(MoveHorizontal, -1f);
            Press(Jump);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 90), "landed back");
            Release(MoveHorizontal);

            // Neither jump dropped the bridge: its drop object remains and the player is still at
            // y 0.
            Assert.NotNull(Object.FindObjectOfType<TestBridgeRockDrop>());
            Assert.Equal(0, PlayerPixels.y);
        }

        //**************************************************
        // SPIN-BUTTON DOOR
        //**************************************************

        /// <summary>Enters a room with the spin button at x 48 and its door (x 128 to 144, 48 high), and lands the player on the button.</summary>
        private Transform LandOnTheSpinButton()
        {
            // Captured in the room callback so the door child can be returned.
            TestSpinButtonDoorController controller = null;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                controller = GameHost.AddSpinButtonDoor(scene.GameArea, scene.Player, new Vector2Int(48, 0), new Rect(128, 0, 16, 48));
            });

            Hold(MoveHorizontal);
            Hold(Jump);
            // Moving and jumping until x 46 lands the player on the button at 48. Both inputs are
            // released so the landing is not cancelled.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= 46, 30));
            Release(MoveHorizontal);
            Release(Jump);
            // Landing on the button puts the player in the ButtonSpinning state. The 10 extra
            // frames let it settle.
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.ButtonSpinning, 60), "the player landed on the button");
            EngineLoop.Run(10);
            return controller.transform.Find("Door");
        }

        [Fact]
        public void SpinsOnTheButtonRaiseTheDoorWhichLowersAfterItsDelay()
        {
            Transform door = LandOnTheSpinButton();

            Press(Spin);
            Assert.True(IsSoundPlaying(Sound.SpinButtonSpin));
            EngineLoop.Run(20);
            Press(Spin);
            EngineLoop.Run(20);
            // Two spins raise it 16, so each spin adds 8.
            Assert.Equal(24 + 16, Pixels(door).y);

            Assert.True(EngineLoop.RunUntil(() => Pixels(door).y < 40, 90), "the door lowers after its delay");
            EngineLoop.Run(20);
            // After its delay the door lowers one 8 px step at a time: 40, then 32, then back to
            // 24 with the closed sound.
            Assert.Equal(32, Pixels(door).y);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.SpinButtonDoorClosed), 120), "the door closed");
            Assert.Equal(24, Pixels(door).y);

            Press(Jump);
            // A jump press moves the player straight into Jumping.
            Assert.Equal(PlayerState.Jumping, Player.CurrentState);
        }

        [Fact]
        public void AtItsTopTheDoorFlashesTheButtonAndDropsAllTheWayDownAtOnce()
        {
            Transform door = LandOnTheSpinButton();

            // Six spins at 8 each would add 48, but the door stops at its top of 24 + 44.
            for (int spin = 0; spin < 6; spin++)
            {
                Press(Spin);
                EngineLoop.Run(20);
            }
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.SpinButtonFlash), 30), "the button flashes");
            Assert.Equal(24 + 44, Pixels(door).y);

            // From the top it returns to 24 within 45 frames, without stepping down.
            Assert.True(EngineLoop.RunUntil(() => Pixels(door).y == 24, 45), "down at once");
        }

        //**************************************************
        // ANCIENT DOOR
        //**************************************************

        [Fact]
        public void TheAncientDoorOpensForThePlayerOnItsPedestalWhoThenWalksIntoTheNextSection()
        {
            // Captured so the test can see when the next section is switched on.
            GameObject roomB = null;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                GameObject roomA = new GameObject("RoomA");
                roomA.transform.SetParent(scene.GameArea.transform, false);
                roomB = new GameObject("RoomB");
                roomB.transform.SetParent(scene.GameArea.transform, false);
                // The next section has its own floor at x 960 to 1216 and starts inactive.
                GameHost.AddTerrain(roomB, "Floor", new Rect(960, -32, 256, 32));
                roomB.SetActive(false);
                GameHost.AddAncientDoorEvent(scene.GameArea, scene.Player, scene.Camera, new Vector2Int(48, 0), roomA, roomB, new Vector2Int(976, 0),
                    new Vector2Int(1008, 0));
            });

            Hold(MoveHorizontal);
            EngineLoop.Run(60);
            // Holding right for 60 frames, the player still stops between x 40 and 47, short of
            // the door at 48.
            Assert.InRange(PlayerPixels.x, 40, 47);
            Release(MoveHorizontal);

            // Once released, the player is moved to the pedestal without input and stands at y 16.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.y == 16, 180), "the player walks to the pedestal and jumps on it");
            // The three sounds must come in order: particles, then symbol, then opening. Each wait
            // starts after the previous one succeeded.
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.AncientDoorParticles), 60));
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.AncientDoorSymbol), 60));
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.AncientDoorOpening), 60));
            Assert.Equal("Open", GameObject.Find("Door").GetComponent<SpriteAnimator>().CurrentAnimationName);

            Assert.True(EngineLoop.RunUntil(() => roomB.activeSelf, 240), "through the door into the next section");
            // In the next section the player walks itself to x 1008, the second point passed to
            // AddAncientDoorEvent, and stops within 2 px of it.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= 1008, 90), "walked in");
            EngineLoop.Run(10);
            float x = PlayerPixels.x;
            Assert.InRange(x, 1008, 1010);
            Hold(MoveHorizontal);
            EngineLoop.Run(10);
            // Holding right moves the player again, showing that control has come back.
            Assert.True(PlayerPixels.x > x, "the player has its input back");
        }

        //**************************************************
        // SCRIPTING TRIGGERS AND TIMERS
        //**************************************************

        [Fact]
        public void AOneUseTriggerFiresOnceUntilACheckpointReset()
        {
            int enters = 0;
            int exits = 0;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 160);
                GameHost.AddDeathPit(scene.GameArea, new Rect(160, -96, 64, 32));
                GameHost.AddToEngineList(scene.Engine, "eventTriggers",
                    GameHost.AddEventTrigger(scene.GameArea, "OneUseZone", new Rect(48, 0, 16, 32), null, true, () => enters++, () => exits++));
            });

            WalkTo(80);
            WalkTo(16);
            WalkTo(80);
            // Three crossings give only one enter and one exit, so the trigger fires once.
            Assert.Equal((1, 1), (enters, exits));

            Hold(Jump);
            WalkTo(200);
            Release(Jump);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Dead, 60), "the player fell into the pit");
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 300), "respawned");
            WalkTo(80);
            // After death and respawn it fires again, giving two of each.
            Assert.Equal((2, 2), (enters, exits));
        }

        [Fact]
        public void AnAutoStartingTimerLoops()
        {
            var ends = new List<float>();
            int starts = 0;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                GameHost.AddToEngineList(scene.Engine, "eventTimers",
                    GameHost.AddEventTimer(scene.GameArea, "LoopTimer", 0.5f, true, true, () => starts++, () => ends.Add(Time.time)));
            });

            EngineLoop.Run(130);
            // Over 130 frames it starts once but ends four or five times.
            Assert.Equal(1, starts);
            Assert.InRange(ends.Count, 4, 5);
            // Zip with Skip(1) pairs each end with the next. For example, ends at 0.5, 1.0 and 1.5
            // give gaps of 0.5 and 0.5, and each gap must fall between 0.49 and 0.52.
            Assert.All(ends.Zip(ends.Skip(1), (first, second) => second - first), interval => Assert.InRange(interval, 0.49f, 0.52f));
        }

        [Fact]
        public void ATriggerActionStartsATimerThatEndsOnce()
        {
            int starts = 0;
            int ends = 0;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                // This timer has both flags false, so nothing starts it until the zone's action
                // calls StartTimer.
                TestEventTimer timer = GameHost.AddEventTimer(scene.GameArea, "Timer", 0.5f, false, false, () => starts++, () => ends++);
                GameHost.AddToEngineList(scene.Engine, "eventTimers", timer);
                GameHost.AddTriggerAction(scene.GameArea, "TimerZone", new Rect(48, 0, 16, 32), timer.StartTimer);
            });

            EngineLoop.Run(60);
            // Sixty idle frames fire nothing.
            Assert.Equal((0, 0), (starts, ends));
            WalkTo(56);
            // Walking into the zone starts the timer at once. It ends exactly once within the next
            // 90 frames, so it does not repeat.
            Assert.Equal((1, 0), (starts, ends));
            EngineLoop.Run(90);
            Assert.Equal((1, 1), (starts, ends));
        }

        [Fact]
        public void ATriggerWithATagFiresOnlyForCollidersWithThatTag()
        {
            int playerEnters = 0;
            int enemyEnters = 0;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                // Two triggers share one rect but differ in tag, so only the one tagged "Player"
                // reacts to the player.
                GameHost.AddToEngineList(scene.Engine, "eventTriggers",
                    GameHost.AddEventTrigger(scene.GameArea, "PlayerZone", new Rect(48, 0, 16, 32), "Player", false, () => playerEnters++, null));
                GameHost.AddToEngineList(scene.Engine, "eventTriggers",
                    GameHost.AddEventTrigger(scene.GameArea, "EnemyZone", new Rect(48, 0, 16, 32), "Enemy", false, () => enemyEnters++, null));
            });

            WalkTo(80);

            Assert.Equal((1, 0), (playerEnters, enemyEnters));
        }

        [Fact]
        public void ACollisionActionReportsWhatTouchesItOnItsLayers()
        {
            TestOnCollision2DAction playerAction = null;
            TestOnCollision2DAction enemyAction = null;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                // Each action gets a single-layer mask, built by shifting 1 to the layer's bit.
                playerAction = AddCollisionAction(scene, 1 << GameHost.PlayerLayer);
                enemyAction = AddCollisionAction(scene, 1 << GameHost.EnemyLayer);
            });
            var touched = new List<string>();
            // Subscriptions come after EnterRoom because the actions exist only once the room
            // callback has run.
            playerAction.OnCollision += () => touched.Add(playerAction.ObjectCollider.name);
            enemyAction.OnCollision += () => touched.Add("enemy");

            WalkTo(80);

            // Only the player-mask action fired, and it reported the name of the player's
            // collider.
            Assert.Equal(new[] { "Collider" }, touched);
        }

        // A solid box across the player's way, on a layer the player passes through, reporting collisions on the layers.
        private static TestOnCollision2DAction AddCollisionAction(GameHost.StageSectionScene scene, int layers)
        {
            PixelPerfectBoxCollider2D box = GameHost.AddTerrain(scene.GameArea, "CollisionBox", new Rect(48, 0, 16, 32));
            // Moving the box to the trigger layer lets the player walk through it while it still
            // reports contacts.
            box.gameObject.layer = GameHost.TriggerLayer;
            var action = box.gameObject.AddComponent<TestOnCollision2DAction>();
            // UseValue turns the mask filter on, so only contacts on the given layers raise
            // OnCollision.
            EngineLoop.SetSerializedField(action, "layerMask", new OptionalLayerMask { UseValue = true, Value = layers });
            return action;
        }
    }
}
