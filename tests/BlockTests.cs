/*
 * Tests for blocks, switches, lines, wicks and propellers in the game. Each test either builds a
 * small room with EnterRoom or opens a sandbox scene, then drives input through Hold, Press and
 * Release. It advances frames with EngineLoop.Run or RunUntil, where RunUntil stops once a
 * condition holds or a frame budget runs out. Objects the test needs later are caught in locals
 * inside the setup callback and read only after EnterRoom has returned, so the callback must have
 * run by then. Positions and rects are in pixels, and PlayerPixels is checked against their edges.
 */
using ObveRio.Creator;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.Host;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace ObveRio.LinkedMask.Tests
{
    public class BlockTests : TestGame
    {
        //**************************************************
        // JOBS
        //**************************************************

        [Fact]
        public void AnElectricalLineKillsWhileOnAndItsButtonTurnsItOff()
        {
            // Stays null until EnterRoom runs the callback, so the GetComponent call below depends
            // on that callback having filled it in.
            TestElectricalLineButton button = null;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                // The last argument here is 0f, while the intermittent-line test passes 1f and
                // expects that line to switch itself off and on.
                TestElectricalLine line = GameHost.AddElectricalLine(scene.GameArea, "ElectricalLine", new Rect(112, 0, 16, 64), 0f);
                GameHost.AddToEngineList(scene.Engine, "electricalLines", line);
                button = GameHost.AddElectricalLineButton(scene.GameArea, new Vector2Int(48, 0), line);
            });
            // The test expects this hitbox to be 4 pixels tall just after the stomp and 8 again
            // once the player is past the line.
            var hitbox = button.GetComponent<PixelPerfectBoxCollider2D>();

            Hold(MoveHorizontal);
            // Walking right from x 16 with no jump held reaches the line's left edge at 112 within
            // 90 frames.
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Dead, 90), "the line killed the player");
            // Input is released before the respawn wait, so the respawned player stays put until
            // the next Hold.
            Release(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 300), "the player respawned");

            Hold(MoveHorizontal);
            // Waiting until x 22 times the jump so that it comes down on the button, which sits at
            // x 48.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= 22, 90), "the player walks again");
            Press(Jump);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.ButtonUse), 60), "the button was stomped");
            // The idle sound is expected while the line is off, as in the intermittent test.
            Assert.True(IsSoundPlaying(Sound.ElectricalLineIdle));
            Assert.Equal(4, hitbox.PixelSize.y);
            // 144 lies beyond the line's right edge at 128 (112 + 16), so the player has crossed
            // it without dying.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x > 144, 90), "the player went through the line");
            Assert.NotEqual(PlayerState.Dead, Player.CurrentState);
            Assert.Equal(8, hitbox.PixelSize.y);
        }

        [Fact]
        public void AKaizoBlockAppearsWhenHitFromBelowAndStaysAfterACheckpointSave()
        {
            GameObject block = null;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                // The floor ends at x 160, where a death pit spans x 160..224. Walking right past
                // the checkpoint therefore ends in a fall and a respawn.
                Floor(scene, -192, 160);
                GameHost.AddDeathPit(scene.GameArea, new Rect(160, -96, 64, 32));
                // The block spans x 40..56 and y 40..56, so HitFromBelowAt(44) stops the player
                // under it.
                TestKaizoBlock kaizoBlock = GameHost.AddKaizoBlock(scene.GameArea, "KaizoBlock", new Rect(40, 40, 16, 16));
                GameHost.AddToEngineList(scene.Engine, "kaizoBlocks", kaizoBlock);
                // The checkpoint covers x 96..128 with its respawn point at (112, 0), which the
                // test checks after the respawn.
                GameHost.AddCheckpoint(scene, "Checkpoint", new Rect(96, 0, 32, 64), new Vector2Int(112, 0), 1, scene.StartingCameraBoundaries);
                block = kaizoBlock.gameObject.transform.Find("Block").gameObject;
            });
            // The visible "Block" child starts inactive; hitting it is what activates it.
            Assert.False(block.activeSelf);

            HitFromBelowAt(44);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.KaizoBlock), 30), "the hidden block was hit");
            Release(Jump);
            Assert.True(block.activeSelf);
            // After the hit the player is expected to fall within 10 frames instead of rising
            // further.
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Falling, 10), "the player was pushed down");

            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Dead, 120), "the player passed the checkpoint and fell");
            Release(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 300), "the player respawned");
            Assert.Equal(112, PlayerPixels.x);
            // The block was revealed before the checkpoint was reached, so it stays. Compare the
            // last test, where a block revealed after the checkpoint is hidden again.
            Assert.True(block.activeSelf);
        }

        [Fact]
        public void BlinkingBlocksVanishAndComeBack()
        {
            TestBlinkingBlocks blinkingBlock = null;
            // Start at x 48, above the gap between the floors at 32..64, where the blinking block
            // spans y -16..0. The player stands on its top at y 0.
            EnterRoom(new Vector2Int(48, 0), scene =>
            {
                Floor(scene, -192, 32);
                Floor(scene, 64, 576);
                // The pit floor's top is at y -48 (-64 + 16), which is the height the player is
                // expected to land at.
                GameHost.AddTerrain(scene.GameArea, "PitFloor", new Rect(32, -64, 32, 16));
                blinkingBlock = GameHost.AddBlinkingBlock(scene.GameArea, "BlinkingBlock", new Rect(32, -16, 32, 16), true, 1f, 1f);
            });
            var graphics = blinkingBlock.GetComponentInChildren<VisualSpriteAnimatorImplementation>();

            // Ten frames let the player settle on the block before the vanish is awaited.
            EngineLoop.Run(10);
            Assert.Equal(0, PlayerPixels.y);
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.y < 0, 120), "the block went from under the player");
            Assert.False(graphics.IsShowingSprite);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 60), "the player landed below");
            Assert.Equal(-48, PlayerPixels.y);
            Assert.True(EngineLoop.RunUntil(() => graphics.IsShowingSprite, 90), "the block came back");
            // Besides the sprite coming back, the collider is checked, so the block is solid again
            // and not only visible.
            Assert.True(blinkingBlock.GetComponent<PixelPerfectBoxCollider2D>().IsEnable);
        }

        [Fact]
        public void HittingASwitchFromBelowTurnsTheOnBlocksOffAndTheOffBlocksOn()
        {
            OnOffBlockController controller = null;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                // Switch at x 40..56 and a wall at 96..112 standing 64 tall; the third rect sits
                // at height 40 over x 128..160. The wall named OnBlock is the one the player walks
                // through after the hit.
                controller = GameHost.AddOnOffBlocks(scene.GameArea, new[] { new Rect(40, 40, 16, 16) }, new[] { new Rect(96, 0, 16, 64) },
                    new[] { new Rect(128, 40, 32, 16) });
                EngineLoop.SetSerializedField(scene.Engine, "onOffBlockController", controller);
            });
            GameObject onBlock = controller.transform.Find("OnBlock").gameObject;
            GameObject offBlock = controller.transform.Find("OffBlock").gameObject;
            Assert.True(onBlock.activeSelf);
            Assert.False(offBlock.activeSelf);

            HitFromBelowAt(44);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.OffBlockHit), 30), "the switch was hit");
            Release(Jump);
            Assert.False(onBlock.activeSelf);
            Assert.True(offBlock.activeSelf);
            // The switch's sprite animation is expected to change to "Off" after the hit.
            Assert.Equal("Off", controller.GetComponentInChildren<SpriteAnimator>().CurrentAnimationName);

            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x > 120, 90), "the player went through where the on block was");
        }

        [Fact]
        public void AStompedButtonWickBurnsAndOpensTheWallItIsWiredTo()
        {
            TestBlinkingBlocks wall = null;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                // A blinking block with both arguments 0f serves as a plain wall. Its TurnOff is
                // handed to the wick as the action to run.
                wall = GameHost.AddBlinkingBlock(scene.GameArea, "Wall", new Rect(112, 0, 16, 64), true, 0f, 0f);
                GameHost.AddToEngineList(scene.Engine, "buttonWick", GameHost.AddButtonWick(scene.GameArea, new Vector2Int(48, 0), wall.TurnOff));
            });
            var wallCollider = wall.GetComponent<PixelPerfectBoxCollider2D>();

            Hold(MoveHorizontal);
            // Six frames of walking before the jump make the player land on the button at x 48.
            EngineLoop.Run(6);
            Press(Jump);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.ButtonUse), 60), "the button was stomped");
            // The wall must still be solid right after the stomp; it goes only when the wick has
            // burnt, within 60 frames.
            Assert.True(wallCollider.IsEnable);
            Assert.True(EngineLoop.RunUntil(() => !wallCollider.IsEnable, 60), "the wick burnt and the wall went");
            // 136 lies past the wall's right edge at 128.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x > 136, 90), "the player went through");
        }

        [Fact]
        public void APropellerLiftsThePlayerInItsAirStream()
        {
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                GameHost.AddToEngineList(scene.Engine, "propellers", GameHost.AddPropeller(scene.GameArea, "Propeller", new Rect(48, 0, 32, 96)));
            });

            Hold(MoveHorizontal);
            // No jump is pressed, so any height above 48 comes from the propeller's stream (x
            // 48..80, up to 96).
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.y > 48, 90), "the air stream lifted the player");
        }

        //**************************************************
        // SANDBOX SCENES
        //**************************************************

        [Fact]
        public void InTheKaizoBlockSceneAJumpUnderTheHiddenBlockRevealsIt()
        {
            OpenScene(GameHost.TestKaizoBlockScene);

            HitFromBelowAt(42);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.KaizoBlock), 30), "the hidden block was hit");
            Assert.True(Object.FindObjectOfType<TestKaizoBlock>().gameObject.transform.Find("Block").gameObject.activeSelf);
        }

        [Fact]
        public void InTheOnOffSceneTheSwitchOverTheStartOpensTheWall()
        {
            OpenScene(GameHost.TestOnOffScene);

            // No walk first: the test expects the switch to be right above the start, so a held
            // jump reaches it.
            Hold(Jump);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.OffBlockHit), 30), "the switch was hit");
            Release(Jump);
            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x > 88, 90), "the player went through where the wall was");
        }

        [Fact]
        public void InTheElectricalLineSceneTheLineKillsThePlayer()
        {
            OpenScene(GameHost.TestElectricalLineScene);

            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Dead, 90), "the line killed the player");
        }

        //**************************************************
        // INTERMITTENT LINES AND CHECKPOINT RESETS
        //**************************************************

        [Fact]
        public void AnIntermittentLineTurnsItselfOffAndOnAgain()
        {
            PixelPerfectBoxCollider2D lineCollider = null;
            // The start at x 40 sits left of the line at x 64..80.
            EnterRoom(new Vector2Int(40, 0), scene =>
            {
                Floor(scene, -192, 576);
                TestElectricalLine line = GameHost.AddElectricalLine(scene.GameArea, "ElectricalLine", new Rect(64, 0, 16, 64), 1f);
                GameHost.AddToEngineList(scene.Engine, "electricalLines", line);
                lineCollider = line.GetComponent<PixelPerfectBoxCollider2D>();
            });
            Assert.True(EngineLoop.RunUntil(() => lineCollider.IsEnable, 70), "the line is on");
            Assert.True(EngineLoop.RunUntil(() => !lineCollider.IsEnable, 70), "the line turned itself off");
            Assert.True(IsSoundPlaying(Sound.ElectricalLineIdle));
            Hold(MoveHorizontal);
            // The 50-frame budget makes the player cross from 40 to past 88 while the line is off,
            // before it turns back on.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x > 88, 50), "the player went through the line while off");
            Assert.True(EngineLoop.RunUntil(() => lineCollider.IsEnable, 70), "the line turned itself on again");
            Assert.NotEqual(PlayerState.Dead, Player.CurrentState);
        }

        [Fact]
        public void ARespawnPutsTheSwitchesBackAsSavedAndHidesAKaizoBlockRevealedSince()
        {
            OnOffBlockController controller = null;
            GameObject kaizoBlock = null;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 288);
                GameHost.AddDeathPit(scene.GameArea, new Rect(288, -96, 64, 32));
                // The switches are at x 40 and 176, on either side of the checkpoint at 96..128.
                // The on and off blocks sit far left at y 64, out of the player's path.
                controller = GameHost.AddOnOffBlocks(scene.GameArea, new[] { new Rect(40, 40, 16, 16), new Rect(176, 40, 16, 16) },
                    new[] { new Rect(-160, 64, 16, 16) }, new[] { new Rect(-128, 64, 16, 16) });
                EngineLoop.SetSerializedField(scene.Engine, "onOffBlockController", controller);
                GameHost.AddCheckpoint(scene, "Checkpoint", new Rect(96, 0, 32, 64), new Vector2Int(112, 0), 1, scene.StartingCameraBoundaries);
                TestKaizoBlock block = GameHost.AddKaizoBlock(scene.GameArea, "KaizoBlock", new Rect(216, 40, 16, 16));
                GameHost.AddToEngineList(scene.Engine, "kaizoBlocks", block);
                kaizoBlock = block.gameObject.transform.Find("Block").gameObject;
            });
            GameObject onBlock = controller.transform.Find("OnBlock").gameObject;

            HitFromBelowAt(44);
            // The first hit turns the blocks off, and the second hit below turns them back on.
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.OffBlockHit), 30), "the first switch was hit");
            HitFromBelowAt(180);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.OnBlockHit), 30), "the second switch, past the checkpoint, was hit");
            HitFromBelowAt(220);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.KaizoBlock), 30), "the kaizo block was hit");
            Release(Jump);
            Assert.True(onBlock.activeSelf);
            Assert.True(kaizoBlock.activeSelf);

            // The floor ends at x 288 over a pit at 288..352, so walking on kills the player.
            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Dead, 90), "the player fell");
            Release(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 300), "the player respawned");
            // The checkpoint was passed after the first hit only, so the respawn restores the off
            // state and hides the kaizo block revealed after it.
            Assert.False(onBlock.activeSelf);
            Assert.True(controller.transform.Find("OffBlock").gameObject.activeSelf);
            Assert.False(kaizoBlock.activeSelf);
        }

        //**************************************************
        // HELPERS
        //**************************************************

        // Walks right to x (pixels), stops and holds jump.
        private static void HitFromBelowAt(int x)
        {
            // Releasing first ends a jump still held from an earlier call, so the player can land
            // before walking on.
            Release(Jump);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 60));
            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= x, 150));
            Release(MoveHorizontal);
            // Jump is left held; callers release it after hearing the hit sound.
            Hold(Jump);
        }
    }
}
