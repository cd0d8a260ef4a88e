/*
 * Drives the player through ladders, crushers, spikes, spin balls and spin blocks, either by
 * building a small room or by opening a sandbox scene. Each test then feeds held or pressed inputs
 * and steps the engine loop until a state, a sound or a position shows up. EnterRoom runs the
 * given callback before the test goes on, so props built there can be kept and read later. The
 * result of each EngineLoop.RunUntil is asserted, so a condition not met within its step limit
 * fails the test. Positions are compared in pixels, with the floor at y 0 and the player entering
 * at x 16.
 */
using System;
using System.Linq;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.Host;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace ObveRio.LinkedMask.Tests
{
    public class TraversalTests : TestGame
    {
        /// <summary>
        /// Spin is taken from the generated Rewired action ids, like the move and jump actions used
        /// below.
        /// </summary>
        private const int Spin = RewiredConsts.Action.GamePlay.SPIN;

        //**************************************************
        // LADDERS
        //**************************************************

        [Fact]
        public void UpAtALadderClimbsItAndAJumpLeavesIt()
        {
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                // The ladder spans x 48 to 80 and rises 96 pixels. It is built in the game area
                // and also registered in the engine's "ladders" list.
                GameHost.AddToEngineList(scene.Engine, "ladders", GameHost.AddLadder(scene.GameArea, new Rect(48, 0, 32, 96)));
            });

            Hold(MoveHorizontal);
            // Walking right from x 16 to x 58 puts the player 10 pixels inside the ladder's 48 to
            // 80 span, where holding up can start a climb.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= 58, 60));
            // Horizontal input is released first, so the player stands still over the ladder when
            // up is held.
            Release(MoveHorizontal);
            Hold(MoveVertical);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Climbing, 10));
            // Thirty more steps of climbing must lift the player above 16 pixels.
            EngineLoop.Run(30);
            Release(MoveVertical);
            Assert.True(PlayerPixels.y > 16, "climbed to " + PlayerPixels.y);

            // The state is checked straight after the press, with no extra steps, so the jump must
            // leave the ladder during the press itself.
            Press(Jump);
            Assert.Equal(PlayerState.Jumping, Player.CurrentState);
        }

        //**************************************************
        // CRUSHERS
        //**************************************************

        [Fact]
        public void ACrusherChargesWhenThePlayerIsUnderItAndCrushesThePlayer()
        {
            // Assigned by the room callback so the test can read the crusher's position
            // afterwards.
            TestCrusher crusher = null;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                // The crusher's box starts 48 pixels up, between x 48 and 80. Its final y is
                // compared with that starting 48.
                crusher = GameHost.AddCrusher(scene.GameArea, new Rect(48, 48, 32, 32), 48);
                GameHost.AddToEngineList(scene.Engine, "crushers", crusher);
            });

            Hold(MoveHorizontal);
            // Walking right brings the player under the crusher, and the activation sound is the
            // sign that it has charged.
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.CrusherActivated), 60), "the crusher charges");
            Release(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Dead, 60), "the player is crushed");
            // A y below the starting 48 shows that the crusher came down.
            Assert.True(Pixels(crusher).y < 48, "the crusher fell to " + Pixels(crusher).y);
        }

        [Fact]
        public void InTheCrusherSandboxTheCrushedPlayerRespawnsAtTheCheckpointWithTheCrusherBackUp()
        {
            // The sandbox scene brings its own crusher and checkpoint, so the crusher is looked up
            // rather than built.
            OpenScene(GameHost.TestCrusherScene);
            var crusher = Object.FindObjectOfType<TestCrusher>();

            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= 64, 120));
            Release(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Dead, 60), "the player is crushed");
            // The player dies before the landing sound plays, so the crusher is checked at rest at
            // (64, 0) only after that sound.
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.CrusherEnding), 30), "the crusher lands");
            Assert.Equal(new Vector2(64, 0), Pixels(crusher));

            // After respawning, the player stands at the checkpoint (-32, 0) and the crusher is
            // back up at (64, 48).
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 120), "the player respawns");
            Assert.Equal(new Vector2(-32, 0), PlayerPixels);
            Assert.Equal(new Vector2(64, 48), Pixels(crusher));
        }

        //**************************************************
        // SPIKES
        //**************************************************

        [Fact]
        public void WalkingIntoTheSpikesKillsThePlayer()
        {
            OpenScene(GameHost.TestSpikesScene);

            // Movement stays held to the end, and the walk must reach the spikes within 90 steps.
            // Death must leave health at exactly 0.
            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Dead, 90));
            Assert.Equal(0, Player.PlayerStatus.CurrentHealth);
        }

        //**************************************************
        // SPIN BALLS AND SPIN BLOCKS
        //**************************************************

        [Fact]
        public void ASpinJumpOntoTheSpinBallBouncesThePlayer()
        {
            OpenScene(GameHost.TestSpinBallScene);

            // Holding move and spin together makes the approach a spin jump, and the hit sound
            // marks contact with the ball.
            Hold(MoveHorizontal);
            Hold(Spin);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.SpinBallHit), 60), "the ball is hit");
            Release(MoveHorizontal);
            Release(Spin);
            // The player must rise above 24 pixels within 20 steps for the contact to count as a
            // bounce.
            Assert.True(HighestDuring(20) > 24, "the player bounces off the ball");
        }

        [Fact]
        public void APlainJumpOntoTheSpinBallFallsThroughIt()
        {
            OpenScene(GameHost.TestSpinBallScene);

            Hold(MoveHorizontal);
            // A plain jump held until the player falls must carry it through the ball onto the
            // floor at y 0, and the hit sound must never play.
            Hold(Jump);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Falling, 60));
            Release(Jump);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 60));
            Assert.Equal(0, PlayerPixels.y);
            Assert.False(IsSoundPlaying(Sound.SpinBallHit));
        }

        [Fact]
        public void AStompedSpinBlockBreaksThenComesBackAfterItsRespawnTime()
        {
            TestSpintBlock block = null;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                // The block covers x 40 to 72 and stands 16 pixels tall on the floor.
                block = GameHost.AddSpinBlock(scene.GameArea, new Rect(40, 0, 32, 16));
            });
            // The renderer is fetched before play, so the same object can be checked after the
            // block breaks and again after it comes back.
            var sprite = block.GetComponentInChildren<SpriteRenderer>();

            Hold(MoveHorizontal);
            Hold(Jump);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.PropRockDestroyed), 60), "the block breaks");
            Release(MoveHorizontal);
            Release(Jump);
            // Breaking disables the block's sprite and collider, and the same references must read
            // enabled again later.
            Assert.False(sprite.enabled);
            Assert.False(block.GetComponent<BoxCollider2D>().enabled);
            Assert.True(HighestDuring(20) > 24, "the player bounces off the block");

            // These 90 steps, on top of the 20 spent in HighestDuring, must cover the block's
            // respawn time.
            EngineLoop.Run(90);
            Assert.True(sprite.enabled);
            Assert.True(block.GetComponent<BoxCollider2D>().enabled);
        }

        [Fact]
        public void DyingAfterBreakingASpinBlockRespawnsThePlayerWithTheBlockWholeAndItsDebrisGone()
        {
            TestSpintBlock block = null;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                block = GameHost.AddSpinBlock(scene.GameArea, new Rect(40, 0, 32, 16));
                // Spikes just past the block, from x 80 to 128, catch the player after the bounce.
                GameHost.AddSpikes(scene.GameArea, new Rect(80, 0, 48, 16));
            });
            // Debris is counted by name prefix among live Rigidbody2D objects, so the count drops
            // as pieces are destroyed.
            Func<int> debris = () => Object.FindObjectsOfType<Rigidbody2D>().Count(body => body.name.StartsWith("SpinBlockDebris"));

            Hold(MoveHorizontal);
            Hold(Jump);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.PropRockDestroyed), 60), "the block breaks");
            // Jump is released but movement stays held, so the bounce carries the player forward
            // onto the spikes.
            Release(Jump);
            Assert.True(debris() > 0);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Dead, 60), "the player lands on the spikes");
            Release(MoveHorizontal);

            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 120), "the player respawns");
            // The respawn point is the room's entry point at x 16 on the floor.
            Assert.Equal(new Vector2(16, 0), PlayerPixels);
            Assert.True(block.GetComponentInChildren<SpriteRenderer>().enabled);
            Assert.True(block.GetComponent<BoxCollider2D>().enabled);
            // No debris may survive the respawn.
            Assert.Equal(0, debris());
        }
    }
}
