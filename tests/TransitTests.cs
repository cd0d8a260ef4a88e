/*
 * Checks pipes, raid rails, the trampoline and conveyor belts by driving the player with held or
 * pressed input and asserting PlayerState, pixel position, playing sounds and the raid trail. Some
 * tests open prebuilt test scenes with OpenScene; others build a room with EnterRoom, whose
 * callback adds floor, terrain and pieces and registers pipe mouths, corners and raid starts in
 * the engine's lists by name. Expected positions are in pixels from PlayerPixels, with y 0 at the
 * floor's top.
 */
using System;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.Host;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using Xunit;
using Vector2Directions = ObveRio.Creator.Extensions.VectorExtensions.Vector2Directions;

namespace ObveRio.LinkedMask.Tests
{
    public class TransitTests : TestGame
    {
        /// <summary>
        /// The trail counts as present while a child named RaidTrail(Clone) hangs under the player.
        /// </summary>
        private static bool PlayerHasRaidTrail
        {
            get { return Player.transform.Find("RaidTrail(Clone)") != null; }
        }

        //**************************************************
        // PIPES
        //**************************************************

        [Fact]
        public void APipeCarriesThePlayerRoundItsCornerFromOneMouthToTheOther()
        {
            OpenScene(GameHost.TestPipesScene);
            // A one-frame left press and 30 frames of play leave the player grounded at x 52
            // before the walk right starts.
            TeleportPlayer(52);
            Press(MoveHorizontal, -1f);
            EngineLoop.Run(30);
            Assert.Equal(PlayerState.Grounded, Player.CurrentState);

            // Holding right walks the player into the floor mouth; the hold is released once the
            // player is on the pipe, because the pipe carries it from there.
            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.OnPipe, 120), "the player goes into the pipe");
            Release(MoveHorizontal);
            Assert.True(IsSoundPlaying(Sound.PipeEnter));
            Assert.True(EngineLoop.RunUntil(() => !Player.Animator.IsShowingSprite, 30), "hidden inside the pipe");

            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 180), "out on the pipe's top");
            // The player comes out on top of the upright part at (144, 96), visible again.
            Assert.Equal(new Vector2(144, 96), PlayerPixels);
            Assert.True(Player.Animator.IsShowingSprite);
            Assert.True(IsSoundPlaying(Sound.PipeExit));

            EngineLoop.Run(30);
            // Holding down for a single frame is enough to enter the top mouth; the state is
            // checked right after the release.
            Hold(MoveVertical, -1f);
            EngineLoop.Step();
            Release(MoveVertical);
            Assert.Equal(PlayerState.OnPipe, Player.CurrentState);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 180), "out at the floor");
            Assert.Equal(new Vector2(48, 0), PlayerPixels);
        }

        [Fact]
        public void AnExitOnlyMouthLetsThePlayerOutButNotBackIn()
        {
            // Pipe collider spans x 64 to 160 and the upright part x 128 to 160, y 32 to 96, with
            // the corner at (144, 0) turning the path up; TopMouth differs from FloorMouth in
            // taking true as its last argument.
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                Collider2D pipe = GameHost.AddTerrain(scene.GameArea, "Pipe", new Rect(64, 0, 96, 32)).UnityBoxCollider2D;
                GameHost.AddTerrain(scene.GameArea, "PipeUp", new Rect(128, 32, 32, 64));
                GameHost.AddToEngineList(scene.Engine, "pipeEntryPoint",
                    GameHost.AddPipeEntryPoint(scene.GameArea, "FloorMouth", new Vector2Int(56, 0), Vector2Directions.Right, pipe, new Vector2Int(48, 0), false));
                GameHost.AddToEngineList(scene.Engine, "pipeEntryPoint",
                    GameHost.AddPipeEntryPoint(scene.GameArea, "TopMouth", new Vector2Int(144, 96), Vector2Directions.Down, pipe, new Vector2Int(144, 96), true));
                GameHost.AddToEngineList(scene.Engine, "pipeCorners",
                    GameHost.AddPipeCorner(scene.GameArea, "Corner", new Vector2Int(144, 0), Vector2Directions.Left, Vector2Directions.Up));
            });

            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.OnPipe, 120), "the player goes into the pipe");
            Release(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 240), "out on the pipe's top");
            Assert.Equal(96, PlayerPixels.y);

            // After the exit, holding down for 30 frames leaves the player grounded at the same
            // spot, so that mouth does not take it back in.
            EngineLoop.Run(30);
            Vector2 outside = PlayerPixels;
            Hold(MoveVertical, -1f);
            EngineLoop.Run(30);
            Release(MoveVertical);
            Assert.Equal(PlayerState.Grounded, Player.CurrentState);
            Assert.Equal(outside, PlayerPixels);
        }

        //**************************************************
        // RAID RAILS
        //**************************************************

        [Fact]
        public void AStartRingLaunchesThePlayerAlongItsRailIntoAWallThatKillsItAndTheCheckpointPutsItBackOnItsFeet()
        {
            // The wall spans x 160 to 192 and the ring sits at (16, 48), facing right along the
            // floor.
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                GameHost.AddTerrain(scene.GameArea, "Wall", new Rect(160, 0, 32, 96));
                GameHost.AddToEngineList(scene.Engine, "raidStartingPoints",
                    GameHost.AddRaidStartingPoint(scene.GameArea, "RaidStart", new Vector2Int(16, 48), Vector2Directions.Right));
            });

            Press(Jump);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Raiding, 30), "the ring takes the player");
            Assert.True(IsSoundPlaying(Sound.Raiding));
            Assert.True(PlayerHasRaidTrail);
            // The rail carries the player 12 pixels below the ring, at y 36.
            Assert.Equal(new Vector2(16, 36), PlayerPixels);
            EngineLoop.Run(30);
            // 30 frames moving from x 16 to between 90 and 100 is about 2.5 to 2.8 pixels per
            // frame, at a constant height.
            Assert.InRange(PlayerPixels.x, 90, 100);
            Assert.Equal(36, PlayerPixels.y);

            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Dead, 60), "the wall kills");
            Assert.Equal(0, Player.PlayerStatus.CurrentHealth);

            // Respawn at the start checkpoint (16, 0) also removes the trail and clears IsRaiding.
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 300), "respawned");
            Assert.Equal(new Vector2(16, 0), PlayerPixels);
            Assert.False(PlayerHasRaidTrail);
            Assert.False(Player.PlayerMovement.IsRaiding);
        }

        [Fact]
        public void ACoreRingLetsThePlayerStepAcrossTheRailToTheEndRingWhichLetsItGo()
        {
            OpenScene(GameHost.TestRaidScene);

            Press(Jump);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Raiding, 30), "the ring takes the player");
            Assert.True(EngineLoop.RunUntil(() => Player.IsInRaidInputArea, 60), "the core's input hints");
            // A vertical press inside the core's input area steps the player 32 pixels up the
            // rail, from y 36 to 68.
            Press(MoveVertical);
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.y != 36, 60), "the step");
            Assert.True(IsSoundPlaying(Sound.RaidCore));
            Assert.Equal(68, PlayerPixels.y);

            // After the end ring lets the player go, it lands beyond x 352, carried on past the
            // ring.
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState != PlayerState.Raiding, 120), "the end ring lets go");
            Assert.True(IsSoundPlaying(Sound.RaidEnd));
            Assert.False(PlayerHasRaidTrail);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 120), "lands");
            Assert.True(PlayerPixels.x > 352, "pushed on past the ring");
        }

        //**************************************************
        // TRAMPOLINE AND CONVEYOR BELT
        //**************************************************

        [Fact]
        public void TheTrampolineBouncesThePlayerUp()
        {
            OpenScene(GameHost.TrampolineTestScene);

            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Jumping, 90), "thrown up");
            Release(MoveHorizontal);
            Assert.True(IsSoundPlaying(Sound.TrampolineBounce));
            // Within 30 frames the peak feet height must go above 36 pixels, which is how high a
            // tapped jump reaches.
            Assert.True(HighestDuring(30) > 36, "higher than a tapped jump");
        }

        [Fact]
        public void AConveyorBeltCarriesThePlayerStandingOnIt()
        {
            // The belt's rect puts its top at y 0, flush with the floors on either side, and its
            // right end at x 96.
            EnterRoom(new Vector2Int(32, 0), scene =>
            {
                Floor(scene, -192, 0);
                GameHost.AddConveyorBelt(scene.GameArea, "Belt", new Rect(0, -16, 96, 16), Vector2Directions.Right, 2f);
                Floor(scene, 96, 576);
            });

            float start = PlayerPixels.x;
            EngineLoop.Run(30);
            // Standing still, the player is moved 16 pixels in 30 frames by the belt alone.
            Assert.Equal(start + 16, PlayerPixels.x);
            // Once past the belt's end, the player stops at exactly x 102 and stays there.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= 102, 120), "carried to the end");
            EngineLoop.Run(30);
            Assert.Equal(102, PlayerPixels.x);
        }

        [Fact]
        public void ABeltTurnedTheOtherWayRunsItsFirstWayAgainAfterACheckpointReset()
        {
            // The belt is captured from the room callback, so the test can reverse it after the
            // room is built.
            TestConveyorBelt belt = null;
            EnterRoom(new Vector2Int(32, 0), scene =>
            {
                belt = GameHost.AddConveyorBelt(scene.GameArea, "Belt", new Rect(0, -16, 96, 16), Vector2Directions.Right, 2f);
                GameHost.AddDeathPit(scene.GameArea, new Rect(-64, -96, 64, 32));
                Floor(scene, 96, 576);
            });

            // With no floor left of x 0, the reversed belt carries the player off its left end
            // into the pit below.
            belt.ChangeDirection();
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Dead, 240), "carried left into the pit");

            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 300), "respawned");
            // After the respawn at (32, 0), the belt moves the player right again, so the
            // checkpoint reset restored its first direction.
            Assert.Equal(new Vector2(32, 0), PlayerPixels);
            EngineLoop.Run(30);
            Assert.True(PlayerPixels.x > 40, "carried right again");
        }
    }
}
