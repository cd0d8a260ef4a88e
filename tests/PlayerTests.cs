/*
 * Integration tests for the player, run through the same stepped game loop as the platform tests:
 * falling and landing, running, jump height, coyote and buffered jumps, bouncing, damage and
 * immunity, death and respawn, camera zones, blocked state changes, animation clips, stamina,
 * ceiling hits, scripted control, healing into a sub tank, slopes and crushing. Most tests build a
 * room with EnterRoom; the stage tests instead load the real Tower1 start scene from the title
 * screen. Inputs are driven with Hold, Press and Release, and results are read from the player's
 * position in pixels, its state, its clip and its status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using ObveRio.LinkedMask.Host;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace ObveRio.LinkedMask.Tests
{
    public class PlayerTests : TestGame
    {

        /// <summary>
        /// Read on every access, so each test gets the physics of the player that is current at
        /// that moment.
        /// </summary>
        private static PixelPerfectPhysics2D Physics
        {
            get { return Player.PlayerMovement.PixelPhysics2D; }
        }

        //**************************************************
        // JOBS
        //**************************************************

        [Fact]
        public void ThePlayerFallsOntoTheFloorAndStaysGrounded()
        {
            // The player starts 48 pixels above the floor, and the test expects it to be standing
            // at y 0 as soon as EnterRoom returns.
            EnterRoom(new Vector2Int(16, 48), scene => Floor(scene, -192, 576));

            Assert.Equal(new Vector2(16, 0), PlayerPixels);
            Assert.Equal(PlayerState.Grounded, Player.CurrentState);
            // Two seconds of idle frames must not move it or change its grounded state.
            EngineLoop.Run(120);
            Assert.Equal(new Vector2(16, 0), PlayerPixels);
            Assert.True(Physics.IsGrounded);
            Assert.Equal("Idle", PlayerClip);
        }

        [Fact]
        public void RunningMovesThePlayerAtItsMovementSpeedUntilAWallStopsIt()
        {
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                // The wall's left face is at x 96.
                GameHost.AddTerrain(scene.GameArea, "Wall", new Rect(96, 0, 32, 64));
            });

            Hold(MoveHorizontal);
            // Measurement starts only after three frames of running.
            EngineLoop.Run(3);
            float startX = PlayerPixels.x;
            float startTime = Time.fixedTime;
            EngineLoop.Run(30);
            // Expected distance equals speed in units per second times elapsed fixed time times
            // pixels per unit; for example, 5 units per second over 0.5 s at 16 pixels per unit
            // gives 40 pixels.
            float expected = Player.PlayerMovement.MovementSpeed * (Time.fixedTime - startTime) * GameHost.PixelsPerUnit;
            Assert.InRange(PlayerPixels.x - startX, expected - 1, expected + 1);

            EngineLoop.Run(120);
            // x 90 is 6 pixels short of the wall's face at 96, and the player stays there instead
            // of passing through.
            Assert.Equal(90, PlayerPixels.x);
            Assert.True(Physics.IsRightWallBlocked);
        }

        [Fact]
        public void AHeldJumpGoesHigherThanATappedOne()
        {
            EnterRoom(new Vector2Int(16, 0), scene => Floor(scene, -192, 576));

            Hold(Jump);
            // A single-frame press is the tapped jump.
            EngineLoop.Step();
            Release(Jump);
            float tapped = HighestDuring(90);
            // The tapped jump has landed before the held one starts, so both are measured from the
            // floor.
            Assert.Equal(0, PlayerPixels.y);

            Hold(Jump);
            float held = HighestDuring(90);
            Release(Jump);

            Assert.InRange(tapped, 8, 30);
            // The held jump must beat the tapped one by more than 8 pixels.
            Assert.True(held > tapped + 8, "held " + held + " tapped " + tapped);
        }

        [Fact]
        public void AJumpPressedJustAfterRunningOffTheEdgeStillJumps()
        {
            // This floor ends at x 64, so running right makes the player fall off its edge.
            EnterRoom(new Vector2Int(16, 0), scene => Floor(scene, -192, 64));

            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Falling, 120));
            Assert.False(Physics.IsGrounded);
            // Jump is pressed only after the state is already Falling, which is after the ground
            // was lost.
            Hold(Jump);
            float highest = HighestDuring(30);

            // Rising more than 16 pixels shows the late press still produced a jump.
            Assert.True(highest > 16, "highest " + highest);
        }

        [Fact]
        public void LandingOnAJumpableObjectCallsJumpedFromTopAndTheObjectCanBounceThePlayer()
        {
            var stomps = new List<IHittable>();
            // The player starts at y 96 and drops onto a 32 x 16 box whose top is at y 32; the box
            // is on the interactive layer, which makes it jumpable.
            EnterRoom(new Vector2Int(16, 96), scene =>
            {
                Floor(scene, -192, 576);
                PixelPerfectBoxCollider2D box = GameHost.AddTerrain(scene.GameArea, "Jumpable", new Rect(0, 16, 32, 16));
                box.gameObject.layer = GameHost.InteractiveLayer;
                // The handler records who landed, bounces them and returns true.
                box.gameObject.AddComponent<InteractiveJumpableTrigger>().OnJumpFromTop += (character, isHittingOthers, isSpinning) =>
                {
                    stomps.Add(character);
                    character.Bounce();
                    return true;
                };
            });

            // The landing already happened while EnterRoom ran, so the list is checked straight
            // away.
            Assert.NotEmpty(stomps);
            Assert.Same(Player, stomps[0]);
            // Above 48 means at least 16 pixels above the box top at 32, which a standing player
            // would not reach.
            Assert.True(HighestDuring(60) > 48, "bounced off the object's top (32 px)");
        }

        [Fact]
        public void DamageLowersHealthThenThePlayerFlickersAndIsImmuneUntilTheFlickerEnds()
        {
            EnterRoom(new Vector2Int(16, 0), scene => Floor(scene, -192, 576));
            // Looks up HealthPoint1 to HealthPoint8; ?. turns a missing icon into a null entry
            // instead of throwing.
            List<Image> healthPoints = Enumerable.Range(1, 8).Select(point => GameObject.Find("HealthPoint" + point)?.GetComponent<Image>()).ToList();

            // Health starts at 3, so one point of damage leaves 2, and exactly two icons are still
            // enabled.
            Assert.Equal(TestCharacterHitState.Hit, Player.TakeDamage(1, Player.transform.position + Vector3.right));
            Assert.Equal(2, Player.PlayerStatus.CurrentHealth);
            Assert.Equal(2, healthPoints.Count(point => point != null && point.enabled));
            // A second hit in the same frame is answered with Immune and costs no health.
            Assert.Equal(TestCharacterHitState.Immune, Player.TakeDamage(1, Player.transform.position));
            Assert.Equal(2, Player.PlayerStatus.CurrentHealth);

            // Collects the sprite visibility of each frame; seeing both true and false means the
            // sprite flickered.
            var shown = new HashSet<bool>();
            for (int frame = 0; frame < 30; frame++)
            {
                EngineLoop.Step();
                shown.Add(Player.Animator.IsShowingSprite);
            }
            Assert.Equal(2, shown.Count);

            EngineLoop.Run(90);
            Assert.True(Player.Animator.IsShowingSprite);
            // Once the flicker is over, damage lands again and health drops from 2 to 1.
            Assert.Equal(TestCharacterHitState.Hit, Player.TakeDamage(1, Player.transform.position));
            Assert.Equal(1, Player.PlayerStatus.CurrentHealth);
        }

        [Fact]
        public void FallingIntoADeathPitKillsThePlayerWhoRespawnsAtTheLastCheckpointWithTheRoomReset()
        {
            int triggered = 0;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                // Floor ends at x 96 and the far floor starts at x 160; the pit fills the gap
                // below floor level, and the trigger zone at x 48 to 64 lies on the way to it.
                Floor(scene, -192, 96);
                GameHost.AddTerrain(scene.GameArea, "FarFloor", new Rect(160, -32, 416, 32));
                GameHost.AddDeathPit(scene.GameArea, new Rect(96, -96, 64, 32));
                PixelPerfectBoxCollider2D zone = GameHost.AddTerrain(scene.GameArea, "OneUseEvent", new Rect(48, 0, 16, 32));
                zone.gameObject.layer = GameHost.TriggerLayer;
                zone.UnityBoxCollider2D.isTrigger = true;
                var trigger = zone.gameObject.AddComponent<OnTrigger2DAction>();
                // Bit PlayerLayer set in the mask limits the trigger to the player's layer.
                EngineLoop.SetSerializedField(trigger, "layerMask", new OptionalLayerMask { UseValue = true, Value = 1 << GameHost.PlayerLayer });
                var oneUseEvent = zone.gameObject.AddComponent<TestOnTriggerEvent>();
                var onEnter = new UnityEvent();
                onEnter.AddListener(() => triggered++);
                EngineLoop.SetSerializedField(oneUseEvent, "trigger", trigger);
                // isOneUse lets the zone fire only once per run through the room, as the count of
                // 1 at death shows.
                EngineLoop.SetSerializedField(oneUseEvent, "isOneUse", true);
                EngineLoop.SetSerializedField(oneUseEvent, "onTriggerEnter", onEnter);
                // Registering the event in the engine's eventTriggers list is what puts it in the
                // room that the respawn resets.
                EngineLoop.SetSerializedField(scene.Engine, "eventTriggers", new List<TestOnTriggerEvent> { oneUseEvent });
            });

            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Dead, 240));
            Release(MoveHorizontal);
            Assert.Equal(1, triggered);
            Assert.Equal(0, Player.PlayerStatus.CurrentHealth);
            Assert.False(Player.Animator.IsShowingSprite);

            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 300));
            // Respawn puts the player back at its start, (16, 0), with full health of 3 and its
            // sprite shown.
            Assert.Equal(new Vector2(16, 0), PlayerPixels);
            Assert.Equal(3, Player.PlayerStatus.CurrentHealth);
            Assert.True(Player.Animator.IsShowingSprite);

            EngineLoop.Run(60);
            Hold(MoveHorizontal);
            EngineLoop.Run(60);
            // A count of 2 proves the respawn re-armed the one-use zone, since the player crossed
            // it again.
            Assert.Equal(2, triggered);
        }

        [Fact]
        public void TheCameraFollowsThePlayerInsideItsBoundariesAndAZoneChangesThem()
        {
            TestPixelPerfectCamera2D camera = null;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 1152);
                camera = scene.Camera;
                // The zone covers x 640 to 1152 and y -32 to 288 of the 1152-pixel-long room.
                GameHost.AddCameraZone(scene.GameArea, camera, "SecondZone", new Rect(640, -32, 512, 320));
            });
            Vector2 startCamera = Pixels(camera.transform);
            Assert.Equal(new Vector2(16, 16), startCamera);

            Hold(MoveHorizontal);
            EngineLoop.Run(60);
            Assert.True(Pixels(camera.transform).x > startCamera.x, "the camera follows the player");
            var cameraPositions = new List<Vector2>();
            // Stops after 600 frames or once the player is past x 1100, whichever comes first.
            for (int frame = 0; frame < 600 && PlayerPixels.x < 1100; frame++)
            {
                EngineLoop.Step();
                cameraPositions.Add(Pixels(camera.transform));
            }

            // The camera shows 384 x 216 pixels: its centre stays 192 / 108 pixels inside the room (x 0..960, y 12..116)
            // until the second zone (x 832..960, y 76..180) takes over.
            Assert.All(cameraPositions, position => Assert.InRange(position.x, 0, 960));
            Assert.All(cameraPositions, position => Assert.InRange(position.y, 12, 180));
            // Inside the second zone the centre is clamped to 640 + 192 = 832 to 1152 - 192 = 960
            // across and -32 + 108 = 76 to 288 - 108 = 180 vertically, so on the floor it settles
            // at the lowest value, 76.
            Assert.InRange(cameraPositions.Last().x, 832, 960);
            Assert.Equal(76, cameraPositions.Last().y);
        }

        [Fact]
        public void AStateChangeTheDependencyDataForbidsIsIgnored()
        {
            EnterRoom(new Vector2Int(16, 0), scene => Floor(scene, -192, 576));
            // The hard checkpoint animation puts the player in the Cinematic state.
            Player.StartHardCheckpointAnimation();
            Assert.Equal(PlayerState.Cinematic, Player.CurrentState);

            // The dependency data does not allow this request while in Cinematic, so the state and
            // the Shrine clip must stay as they are.
            Player.ChangeToButtonSpinning();
            EngineLoop.Run(10);

            Assert.Equal(PlayerState.Cinematic, Player.CurrentState);
            Assert.Equal("Shrine", PlayerClip);
            // Ending the animation is what returns the player to Grounded.
            Player.EndHardCheckpointAnimation();
            Assert.Equal(PlayerState.Grounded, Player.CurrentState);
        }

        [Fact]
        public void TheStageSectionPlaysTheStageIntroThenStartsPlayWithTheHudShown()
        {
            ShowTitle();
            // The save data is set for the stage before the screen is shown.
            Data.SetForNewStage(Stage.Tower1, StageSection.Start);
            GameMaster.Instance.SceneScreensManager.ShowScreen(Stage.Tower1, StageSection.Start);
            RunUntilScene(GameHost.Tower1StartScene);

            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("StageIntroCinematicDialog(Clone)") != null, 600), "the intro's dialog shows");
            Assert.Equal(PlayerState.Cinematic, Player.CurrentState);
            Assert.Equal("Pose01", PlayerClip);
            // The HUD stays hidden while the intro runs, and music is already playing.
            Assert.Null(GameObject.Find("HUD"));
            Assert.True(GameMaster.Instance.AudioManager.IsMusicPlaying());

            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("HUD") != null, 600), "play starts");
            Assert.Null(GameObject.Find("StageIntroCinematicDialog(Clone)"));
            Assert.Equal(PlayerState.Grounded, Player.CurrentState);
            float x = PlayerPixels.x;
            Hold(MoveHorizontal);
            EngineLoop.Run(30);
            Assert.True(PlayerPixels.x > x + 20, "the player walks on input");
        }

        [Fact]
        public void WalkingThroughTheDoorSwapsTheRoomAndWalksThePlayerIntoTheNextOne()
        {
            ShowTitle();
            Data.SetForNewStage(Stage.Tower1, StageSection.Start);
            GameMaster.Instance.SceneScreensManager.ShowScreen(Stage.Tower1, StageSection.Start);
            RunUntilScene(GameHost.Tower1StartScene);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("HUD") != null, 900), "play starts");
            // The reference is taken while RoomA is active, because GameObject.Find returns only
            // active objects and could not find it after the swap.
            GameObject roomA = GameObject.Find("RoomA");
            // Teleports the player close to the door so 30 frames of running reach it.
            Physics.TeleportTo(GameHost.PixelPosition(1040, 0));

            Hold(MoveHorizontal);
            EngineLoop.Run(30);
            Release(MoveHorizontal);
            // Waits until RoomB exists and the player has been walked to x 2064 or further without
            // input.
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("RoomB") != null && PlayerPixels.x >= 2064, 600));

            Assert.False(roomA.activeSelf);
            Assert.False(Player.IsInmortal);
            EngineLoop.Run(30);
            // Thirty frames later the camera's x is between 2176 and 2368, inside the new room.
            Assert.InRange(Pixels(Object.FindObjectOfType<TestPixelPerfectCamera2D>().transform).x, 2176, 2368);
            float x = PlayerPixels.x;
            Hold(MoveHorizontal, -1f);
            EngineLoop.Run(30);
            // Walking left on input shows control is handed back after the scripted walk-in.
            Assert.True(PlayerPixels.x < x - 20, "the input is back");
        }

        [Fact]
        public void ThePlayerShowsTheClipOfWhatItDoesAndFacesWhereItWalksOrSpins()
        {
            EnterRoom(new Vector2Int(16, 0), scene => Floor(scene, -192, 576));
            var sprite = Player.Animator.GetComponent<VisualSpriteAnimatorImplementation>();
            Assert.Equal("Idle", PlayerClip);

            Hold(MoveHorizontal, -1f);
            EngineLoop.Run(10);
            Assert.Equal("Walk", PlayerClip);
            // Walking left flips the sprite on x.
            Assert.True(sprite.IsXFlipped);
            Release(MoveHorizontal);
            Hold(Jump);
            EngineLoop.Run(5);
            Assert.Equal("Jump", PlayerClip);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Falling, 120));
            Assert.Equal("Fall", PlayerClip);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 120));
            // One more frame is needed after landing before the clip switches to Idle.
            EngineLoop.Step();
            Assert.Equal("Idle", PlayerClip);
            // The flip stays, since the player last faced left.
            Assert.True(sprite.IsXFlipped);

            Release(Jump);
            Hold(RewiredConsts.Action.GamePlay.SPIN);
            EngineLoop.Run(5);
            Assert.Equal("Spin", PlayerClip);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Falling, 120));
            Assert.Equal("SpinFall", PlayerClip);
        }

        [Fact]
        public void StaminaComesBackAtItsGainRateUpToTheMaximum()
        {
            EnterRoom(new Vector2Int(16, 0), scene => Floor(scene, -192, 576));
            Image fill = GameObject.Find("Fill").GetComponent<Image>();

            Player.PlayerStatus.LoseAllStamina();
            EngineLoop.Run(60);
            // After 60 frames of regain, stamina is about half of its maximum of 1, and the HUD
            // fill is not yet full.
            Assert.InRange(Player.PlayerStatus.CurrentStamina, 0.45f, 0.55f);
            Assert.True(fill.fillAmount < 1f);

            EngineLoop.Run(120);
            // 120 more frames would add about one more unit, but stamina stops at 1 and the fill
            // shows exactly 1.
            Assert.Equal(1f, Player.PlayerStatus.CurrentStamina);
            Assert.Equal(1f, fill.fillAmount);
        }

        [Fact]
        public void BumpingTheCeilingStopsTheJumpAndShowsAHitEffect()
        {
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                // The ceiling's underside is at y 41.
                GameHost.AddTerrain(scene.GameArea, "Ceiling", new Rect(-192, 41, 768, 16));
            });

            Hold(Jump);
            bool effectShown = false;
            float highest = 0;
            for (int frame = 0; frame < 40; frame++)
            {
                EngineLoop.Step();
                highest = Mathf.Max(highest, PlayerPixels.y);
                // Either hit-effect clone counts, and a single frame with one present is enough.
                effectShown |= GameObject.Find("HitCeiling1Effect(Clone)") != null || GameObject.Find("HitCeiling2Effect(Clone)") != null;
            }

            // The jump tops out at y 17, which leaves 24 pixels between the player's position and
            // the ceiling at 41.
            Assert.Equal(17, highest);
            Assert.True(effectShown);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 60));
        }

        [Fact]
        public void ScriptsCanWalkStopAndShieldThePlayerAndHearTheUpButton()
        {
            EnterRoom(new Vector2Int(16, 0), scene => Floor(scene, -192, 576));
            int upPresses = 0;
            Player.OnButtonUpPressed += () => upPresses++;

            // ExternalInput moves the player without any held input.
            Player.ExternalInput(1f, 0f);
            EngineLoop.Run(30);
            // Beyond x 36 means it has moved more than 20 pixels from its start at 16.
            Assert.True(PlayerPixels.x > 36);
            Player.StopAllMovement();
            float x = PlayerPixels.x;
            EngineLoop.Run(10);
            Assert.Equal(x, PlayerPixels.x);

            // With IsInmortal set, FullDamage leaves health at its maximum of 3.
            Player.IsInmortal = true;
            Player.FullDamage();
            Assert.Equal(3, Player.PlayerStatus.CurrentHealth);

            Hold(RewiredConsts.Action.Shared.MOVE_VERTICAL);
            EngineLoop.Run(2);
            // Holding up for two frames raises OnButtonUpPressed exactly once.
            Assert.Equal(1, upPresses);
        }

        //**************************************************
        // RULES
        //**************************************************

        [Fact]
        public void HealingStopsAtTheMaximumAndFurtherHealingFillsTheSubTank()
        {
            ShowTitle();
            // The sub tank A upgrade has to be in the save data before the room is entered, so the
            // title is shown first and EnterTestRoom is used.
            Data.UpdateCurrentSectionSubTankUpgradeState(new PlayerStatusData { HasSubTankA = true });
            EnterTestRoom(new Vector2Int(16, 0), scene => Floor(scene, -192, 576));
            PlayerStatus status = Player.PlayerStatus;

            // 3 - 2 + 1 leaves health at 2.
            status.LoseHealth(2);
            status.GainHealth(1);
            Assert.Equal(2, status.CurrentHealth);
            // This heal fills health to 3, and its extra points do not reach the sub tank.
            status.GainHealth(5);
            Assert.Equal(3, status.CurrentHealth);
            Assert.Equal(0, status.ReadOnlyPlayerStatusData.SubTankEnergyA);
            // Healing at full health goes into the sub tank: 2 points give 2.
            status.GainHealth(2);
            Assert.Equal(3, status.CurrentHealth);
            Assert.Equal(2, status.ReadOnlyPlayerStatusData.SubTankEnergyA);
        }

        [Fact]
        public void AJumpJustBeforeLandingIsBufferedButOneLongAfterLeavingTheGroundIsLost()
        {
            EnterRoom(new Vector2Int(16, 0), scene => Floor(scene, -192, 64));
            Hold(Jump);
            EngineLoop.Step();
            Release(Jump);

            // The second press comes while still falling and less than 6 pixels above the floor.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.y < 6 && Player.CurrentState == PlayerState.Falling, 120));
            Hold(Jump);
            EngineLoop.Step();
            Release(Jump);
            Assert.True(HighestDuring(40) > 8, "the buffered jump fires on landing");
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 120));

            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Falling, 120));
            // Twenty frames of falling after running off the edge are past the window in which a
            // late press still jumps.
            EngineLoop.Run(20);
            float y = PlayerPixels.y;
            Hold(Jump);
            // The peak over the next 20 frames must not rise above y from before the press.
            Assert.True(HighestDuring(20) <= y, "no jump once the coyote time is over");
        }

        [Fact]
        public void OnASteepSlopeThePlayerSlidesDownToItsFoot()
        {
            EnterRoom(new Vector2Int(16, 80), scene =>
            {
                Floor(scene, -192, 576);
                GameObject slope = new GameObject("Slope");
                slope.transform.SetParent(scene.GameArea.transform, false);
                slope.layer = GameHost.TerrainLayer;
                // Collider points are in local units, not pixels, so this triangle rises from its
                // foot on the right to a vertical side at x 0.
                slope.AddComponent<PolygonCollider2D>().points = new[] { Vector2.zero, new Vector2(4, 0), new Vector2(0, 4) };
            });

            // The player lands on the slope with a Slide clip, having started above it at (16,
            // 80).
            Assert.True(Physics.IsInSlope);
            Assert.Equal("Slide", PlayerClip);
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.y == 0, 120), "slides down without input");
            // At x 70 or more it has passed the slope's foot, which the message puts at 64 pixels.
            Assert.True(PlayerPixels.x >= 70, "at the foot of the slope (64 px)");
        }

        [Fact]
        public void ABlockClosingOnThePlayerCrushesIt()
        {
            GameObject block = null;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                // The block covers x 0 to 32 and y 0 to 32, where the player stands, but starts
                // inactive so the player can land first.
                block = GameHost.AddTerrain(scene.GameArea, "Crusher", new Rect(0, 0, 32, 32)).gameObject;
                block.SetActive(false);
            });
            EngineLoop.Run(10);
            Assert.Equal(PlayerState.Grounded, Player.CurrentState);

            // Turning the block on puts solid terrain around the player, which kills it within two
            // frames with health 0.
            block.SetActive(true);
            EngineLoop.Run(2);

            Assert.Equal(PlayerState.Dead, Player.CurrentState);
            Assert.Equal(0, Player.PlayerStatus.CurrentHealth);
        }
    }
}
