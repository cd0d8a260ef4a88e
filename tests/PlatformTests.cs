/*
 * Integration tests that drive the game loop frame by frame to check platform mechanics:
 * elevators, button-started platforms, floating platforms, a platform-shooting gun, a sticky roof,
 * two prebuilt sandbox scenes and a checkpoint reset. Most tests build a room through EnterRoom,
 * whose callback places terrain and props with GameHost and registers each prop in an engine list
 * by name. They then hold or press inputs and wait with EngineLoop.RunUntil for a sound, state or
 * position, asserting on its result so an exhausted frame budget fails the test. Room layouts are
 * given in pixels, so transform positions in units go through Pixels before any comparison.
 */
using System;
using System.Linq;
using ObveRio.Creator;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.Host;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Vector2Directions = ObveRio.Creator.Extensions.VectorExtensions.Vector2Directions;

namespace ObveRio.LinkedMask.Tests
{
    public class PlatformTests : TestGame
    {
        /// <summary>
        /// Converts world units to pixels so transform positions can be compared with the pixel
        /// coordinates used to build rooms; a platform at x 6.5 units reads as 6.5 * PixelsPerUnit
        /// pixels.
        /// </summary>
        private static float Pixels(float units)
        {
            return units * GameHost.PixelsPerUnit;
        }

        /// <summary>
        /// Enters a room where the player starts beside a button, before a gap over a death pit that its platform crosses
        /// from x 104 to x 216, and stomps the button.
        /// </summary>
        private TestMovingPlatformSetup EnterGapAndStompTheButton()
        {
            // Stays null until EnterRoom runs the scene callback, which assigns the created
            // platform so the helper can return it.
            TestMovingPlatformSetup platform = null;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 80);
                Floor(scene, 240, 576);
                // The pit spans x 80 to 240, exactly the gap between the floor ending at 80 and
                // the one starting at 240, and sits 64 to 96 pixels below floor level.
                GameHost.AddDeathPit(scene.GameArea, new Rect(80, -96, 160, 32));
                platform = GameHost.AddMovingPlatform(scene.GameArea, "Platform", new Vector2Int(48, 8), PlatformTypes.Once, 2f,
                    new Vector2Int(104, 0), new Vector2Int(216, 0));
                // A prop is placed in the engine's list named movingPlatforms right after it is
                // created; every test here registers its props this way.
                GameHost.AddToEngineList(scene.Engine, "movingPlatforms", platform);
                GameHost.AddMovingPlatformButton(scene.GameArea, new Vector2Int(48, 0), platform);
            });

            // The player starts at x 16 and the button is at x 48, so six frames of running
            // followed by a jump land it on the button.
            Hold(MoveHorizontal);
            EngineLoop.Run(6);
            Press(Jump);
            // The ButtonUse sound is the only sign the test waits for that the stomp registered.
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.ButtonUse), 60), "the button was stomped");
            // MoveHorizontal is still held on return; each caller releases it when it suits the
            // scenario.
            return platform;
        }

        //**************************************************
        // JOBS
        //**************************************************

        [Fact]
        public void TheElevatorCarriesThePlayerDownToTheOtherEndAndCrushesTheTargetBelow()
        {
            GameObject target = null;
            // The player starts on the ledge top at y 96; the elevator's 48 x 8 box at x 64 ends
            // at y 96, level with the ledge's right edge, and the target stands on the floor under
            // it at x 80 to 96.
            EnterRoom(new Vector2Int(32, 96), scene =>
            {
                Floor(scene, -192, 576);
                GameHost.AddTerrain(scene.GameArea, "Ledge", new Rect(-192, 0, 256, 96));
                GameHost.AddToEngineList(scene.Engine, "elevators", GameHost.AddElevator(scene.GameArea, "Elevator", new Rect(64, 88, 48, 8), 0, 160));
                PixelPerfectBoxCollider2D box = GameHost.AddTerrain(scene.GameArea, "Target", new Rect(80, 0, 16, 24));
                // The enemy layer and the dummy enemy component give the block an enemy for the
                // descending elevator to crush.
                box.gameObject.layer = GameHost.EnemyLayer;
                target = box.gameObject.AddComponent<TestDummyEnemy>().gameObject;
            });

            // Links are gathered before the ride so the same renderers can be checked after it; at
            // least one starts hidden.
            SpriteRenderer[] links = Object.FindObjectsOfType<TestChainLink>().Select(link => link.GetComponent<SpriteRenderer>()).ToArray();
            Assert.Contains(links, link => !link.enabled);

            Hold(MoveHorizontal);
            // The chain movement sound marks the elevator setting off after the player walked onto
            // it.
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.ElevatorChainMovement), 120), "the button sent the elevator");
            Assert.True(Player.IsInmortal);
            // The x at departure is kept because the final position must match it: the ride only
            // changes y, from 96 down to the floor at 0, even though MoveHorizontal stays held
            // until arrival.
            float rideX = PlayerPixels.x;
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.ElevatorReachPosition), 90), "the elevator arrived");
            Release(MoveHorizontal);

            // Unity's overloaded equality makes a destroyed GameObject compare equal to null,
            // which is how the crushed target is detected.
            Assert.True(target == null, "the target under the elevator was crushed");
            Assert.Equal(new Vector2(rideX, 0), PlayerPixels);
            Assert.All(links, link => Assert.True(link.enabled, "the whole chain hangs below the fixture"));
            // Immortality lasts only for the ride and is off again once the elevator has arrived.
            Assert.False(Player.IsInmortal);
        }

        [Fact]
        public void AStompedButtonStartsItsPlatformWhichCarriesItsRider()
        {
            TestMovingPlatformSetup platform = EnterGapAndStompTheButton();
            Assert.True(IsSoundPlaying(Sound.PlatformTurnOn));
            // The player keeps running after the stomp until its x reaches the moving platform's
            // position, i.e. it is on board.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= Pixels(platform.transform.position.x), 60), "the player caught up with the platform");
            Release(MoveHorizontal);
            // Ten idle frames let the player settle before both start positions are taken.
            EngineLoop.Run(10);
            float playerStart = PlayerPixels.x;
            float platformStart = Pixels(platform.transform.position.x);

            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.PlatformTurnOff), 240), "the platform reached its end");
            // The platform stops exactly on its end point, x 216.
            Assert.Equal(216, Pixels(platform.transform.position.x));
            // The rider must have moved the same distance as the platform, within one pixel; if
            // the platform was measured at x 136, the player must have moved 79 to 81 pixels.
            Assert.InRange(PlayerPixels.x - playerStart, 216 - platformStart - 1, 216 - platformStart + 1);
            // y 0 shows the player stayed on top of the platform at floor height rather than
            // falling into the pit.
            Assert.Equal(0, PlayerPixels.y);
        }

        [Fact]
        public void TheFloatingPlatformSlidesUnderThePlayerStandingAtItsEdgeAndCarriesItAcross()
        {
            TestFloatingPlatform platform = null;
            EnterRoom(new Vector2Int(0, 0), scene =>
            {
                // The left floor spans x -192 to 64 and the right one x 224 to 576, both with
                // their top at y 0; the 32-pixel floating platform starts in the gap at x 160 with
                // its top also at y 0.
                PixelPerfectBoxCollider2D leftFloor = GameHost.AddTerrain(scene.GameArea, "LeftFloor", new Rect(-192, -32, 256, 32));
                PixelPerfectBoxCollider2D rightFloor = GameHost.AddTerrain(scene.GameArea, "RightFloor", new Rect(224, -32, 352, 32));
                platform = GameHost.AddFloatingPlatform(scene.GameArea, "FloatingPlatform", new Rect(160, -8, 32, 8), leftFloor, new Rect(32, 0, 32, 32),
                    rightFloor, new Rect(224, 0, 32, 32));
                GameHost.AddToEngineList(scene.Engine, "floatingPlatforms", platform);
            });

            Hold(MoveHorizontal);
            // x 54 is just short of the left floor's edge at 64, where the player stops and waits.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= 54, 60));
            Release(MoveHorizontal);
            EngineLoop.Run(20);
            // Within 20 frames the platform has come from x 160 to x 80, beside the waiting
            // player.
            Assert.Equal(80, Pixels(platform.transform.position.x));

            Hold(MoveHorizontal);
            // Tracks the lowest y seen during the crossing; starts at 0 so only a dip below floor
            // level lowers it.
            float lowest = 0;
            Assert.True(EngineLoop.RunUntil(() =>
            {
                lowest = Mathf.Min(lowest, PlayerPixels.y);
                return PlayerPixels.x >= 240;
            }, 180), "the player crossed the gap");
            // The player may sink at most 2 pixels while stepping on and riding, so the platform
            // really carried it instead of letting it fall.
            Assert.InRange(lowest, -2, 0);
            // After the crossing the platform rests at x 208.
            Assert.Equal(208, Pixels(platform.transform.position.x));
        }

        [Fact]
        public void TheGunShootsPlatformsWhileThePlayerIsInItsZoneAndTakesThemBackIntoItsPool()
        {
            TestPlatformShootingGun gun = null;
            EnterRoom(new Vector2Int(-64, 0), scene =>
            {
                Floor(scene, -192, 576);
                GameHost.AddTerrain(scene.GameArea, "Wall", new Rect(144, 0, 16, 64));
                // The gun fires right from x 32 towards the wall at x 144; its zone covers x -32
                // to 16, while the player starts outside it at x -64.
                gun = GameHost.AddPlatformShootingGun(scene.GameArea, "Gun", new Rect(32, 0, 16, 16), Vector2Directions.Right, new Rect(-32, 0, 48, 32));
                GameHost.AddToEngineList(scene.Engine, "platformShootingGuns", gun);
            });
            // Passing true includes inactive children, which is what pooled, unfired platforms
            // are.
            TestSmallMovingPlatform[] pool = gun.GetComponentsInChildren<TestSmallMovingPlatform>(true);
            Assert.Equal(2, pool.Length);
            // Sixty frames with the player outside the zone must not activate any pooled platform.
            EngineLoop.Run(60);
            Assert.All(pool, platform => Assert.False(platform.gameObject.activeSelf));

            Hold(MoveHorizontal);
            // x -24 is inside the zone's span of -32 to 16.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= -24, 60));
            Release(MoveHorizontal);
            TestSmallMovingPlatform shot = null;
            // The assignment inside the predicate keeps the first pooled platform found active, so
            // the following checks follow that one shot.
            Assert.True(EngineLoop.RunUntil(() => (shot = pool.FirstOrDefault(platform => platform.gameObject.activeSelf)) != null, 90), "a platform was shot");
            float shotX = Pixels(shot.transform.position.x);
            Assert.True(EngineLoop.RunUntil(() => !shot.gameObject.activeSelf, 90), "the platform met the wall and went back into the pool");
            // From the gun to the wall the shot covers 80 to 96 pixels before it is deactivated
            // back into the pool.
            Assert.InRange(Pixels(shot.transform.position.x) - shotX, 80, 96);

            Hold(MoveHorizontal, -1f);
            // Walking left past x -40 takes the player out of the zone, whose left edge is at -32.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x < -40, 60));
            Release(MoveHorizontal);
            // Shots already in flight are allowed to finish and return to the pool first.
            Assert.True(EngineLoop.RunUntil(() => pool.All(platform => !platform.gameObject.activeSelf), 120));
            EngineLoop.Run(90);
            Assert.All(pool, platform => Assert.False(platform.gameObject.activeSelf, "no shot once the player left the zone"));
        }

        [Fact]
        public void TheStickyRoofHoldsThePlayerWhileJumpIsHeldAndLetsGoWhenReleased()
        {
            EnterRoom(new Vector2Int(0, 0), scene =>
            {
                Floor(scene, -192, 576);
                // The roof terrain spans y 48 to 64; the sticky strip occupies y 40 to 48 right
                // below it, and its path runs from x -64 to 160 at y 24.
                GameHost.AddTerrain(scene.GameArea, "Roof", new Rect(-64, 48, 224, 16));
                GameHost.AddToEngineList(scene.Engine, "stickyRoofs", GameHost.AddStickyRoof(scene.GameArea, "StickyRoof", new Rect(-64, 40, 224, 8),
                    new Vector2Int(-64, 24), new Vector2Int(160, 24)));
            });

            Hold(MoveHorizontal);
            // Jump must stay held to stick; releasing it is what makes the player let go.
            Hold(Jump);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.StickyRoof, 60), "the player stuck to the roof");
            Release(MoveHorizontal);
            // Taken after MoveHorizontal is released, so any further travel comes from the roof
            // itself.
            float x = PlayerPixels.x;
            EngineLoop.Run(30);
            Assert.Equal(PlayerState.StickyRoof, Player.CurrentState);
            // The player hangs at y 24, the height of the sticky roof's path points.
            Assert.Equal(24, PlayerPixels.y);
            Assert.True(PlayerPixels.x > x + 16, "the player travelled along the roof");

            Release(Jump);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 60), "the player let go and landed");
            Assert.Equal(0, PlayerPixels.y);
        }

        //**************************************************
        // SANDBOX SCENES
        //**************************************************

        [Fact]
        public void InTheElevatorSceneTheFirstElevatorLiftsThePlayerToTheLedge()
        {
            OpenScene(GameHost.TestElevatorScene);

            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.ElevatorChainMovement), 90), "the player stepped on the button");
            float rideX = PlayerPixels.x;
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.ElevatorReachPosition), 90), "the elevator arrived");
            Release(MoveHorizontal);
            EngineLoop.Run(5);

            // The first elevator lifts the player from the floor to the ledge height of y 96
            // without moving it sideways.
            Assert.Equal(new Vector2(rideX, 96), PlayerPixels);
        }

        [Fact]
        public void InTheMovingPlatformSceneTheButtonStartsBothPlatforms()
        {
            OpenScene(GameHost.TestMovingPlatformScene);
            TestMovingPlatformSetup[] platforms = Object.FindObjectsOfType<TestMovingPlatformSetup>();
            // Transform positions are Vector3 structs, so these are copies that keep the starting
            // values after the platforms move.
            Vector3[] starts = platforms.Select(platform => platform.transform.position).ToArray();

            Hold(MoveHorizontal);
            EngineLoop.Run(12);
            Press(Jump);
            Release(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.ButtonUse), 60), "the button was stomped");
            EngineLoop.Run(30);

            Assert.Equal(2, platforms.Length);
            // Zip pairs each platform with its own starting position; every platform must have
            // left its start within 30 frames of the stomp.
            Assert.All(platforms.Zip(starts), pair => Assert.NotEqual(pair.Second, pair.First.transform.position));
        }

        //**************************************************
        // CHECKPOINT RESET
        //**************************************************

        [Fact]
        public void ACheckpointResetPutsAMovedPlatformAndItsStompedButtonBack()
        {
            TestMovingPlatformSetup platform = EnterGapAndStompTheButton();
            Release(MoveHorizontal);
            // ColliderOn is a child of the button; it turns inactive when the button is stomped
            // and active again when the button is reset.
            GameObject buttonOn = Object.FindObjectOfType<TestMovingPlatformActivationButton>().transform.Find("ColliderOn").gameObject;
            Assert.False(buttonOn.activeSelf);
            EngineLoop.Run(60);
            // Above 116 means the platform has moved more than 12 pixels from its start at 104, so
            // the gap is open again.
            Assert.True(Pixels(platform.transform.position.x) > 116, "the platform left");

            Hold(MoveHorizontal);
            // With the platform gone, running on drops the player into the pit below the gap.
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Dead, 90), "the player fell into the gap");
            Release(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 300), "the player respawned");

            // After the respawn the platform is back on its start x 104 and stopped, and the
            // button is unpressed again.
            Assert.Equal(104, Pixels(platform.transform.position.x));
            Assert.False(platform.IsMoving);
            Assert.True(buttonOn.activeSelf);
        }
    }
}
