using System;
using System.Linq;
using ObveRio.Creator;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.Host;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace ObveRio.LinkedMask.Tests
{
    public class PlatformTests : TestGame
    {
        private static float Pixels(float units)
        {
            return units * GameHost.PixelsPerUnit;
        }

        /// <summary>Boots the game and enters a test room (see EnterTestRoom).</summary>
        private void EnterRoom(Vector2Int start, Action<GameHost.StageSectionScene> addLevel)
        {
            ShowTitle();
            EnterTestRoom(start, addLevel);
        }

        //**************************************************
        // JOBS
        //**************************************************

        [Fact]
        public void TheElevatorCarriesThePlayerDownToTheOtherEndAndCrushesTheTargetBelow()
        {
            GameObject target = null;
            EnterRoom(new Vector2Int(32, 96), scene =>
            {
                Floor(scene, -192, 576);
                GameHost.AddTerrain(scene.GameArea, "Ledge", new Rect(-192, 0, 256, 96));
                GameHost.AddToEngineList(scene.Engine, "elevators", GameHost.AddElevator(scene.GameArea, "Elevator", new Rect(64, 88, 48, 8), 0, 160));
                PixelPerfectBoxCollider2D box = GameHost.AddTerrain(scene.GameArea, "Target", new Rect(80, 0, 16, 24));
                box.gameObject.layer = GameHost.EnemyLayer;
                target = box.gameObject.AddComponent<TestDummyEnemy>().gameObject;
            });

            SpriteRenderer[] links = Object.FindObjectsOfType<TestChainLink>().Select(link => link.GetComponent<SpriteRenderer>()).ToArray();
            Assert.Contains(links, link => !link.enabled);

            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.ElevatorChainMovement), 120), "the button sent the elevator");
            Assert.True(Player.IsInmortal);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.ElevatorReachPosition), 90), "the elevator arrived");
            Release(MoveHorizontal);

            Assert.True(target == null, "the target under the elevator was crushed");
            Assert.Equal(0, PlayerPixels.y);
            Assert.All(links, link => Assert.True(link.enabled, "the whole chain hangs below the fixture"));
            Assert.False(Player.IsInmortal);
        }

        [Fact]
        public void AStompedButtonStartsItsPlatformWhichCarriesItsRider()
        {
            TestMovingPlatformSetup platform = null;
            EnterRoom(new Vector2Int(0, 0), scene =>
            {
                Floor(scene, -192, 64);
                Floor(scene, 224, 576);
                platform = GameHost.AddMovingPlatform(scene.GameArea, "Platform", new Vector2Int(48, 8), PlatformTypes.Once, 2f, new Vector2Int(88, 0), new Vector2Int(200, 0));
                GameHost.AddToEngineList(scene.Engine, "movingPlatforms", platform);
                GameHost.AddMovingPlatformButton(scene.GameArea, new Vector2Int(32, 0), platform);
            });

            Hold(MoveHorizontal);
            EngineLoop.Run(6);
            Press(Jump);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.ButtonUse), 60), "the button was stomped");
            Assert.True(IsSoundPlaying(Sound.PlatformTurnOn));
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= Pixels(platform.transform.position.x), 60), "the player caught up with the platform");
            Release(MoveHorizontal);
            EngineLoop.Run(10);
            float playerStart = PlayerPixels.x;
            float platformStart = Pixels(platform.transform.position.x);

            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.PlatformTurnOff), 240), "the platform reached its end");
            Assert.Equal(200, Pixels(platform.transform.position.x));
            Assert.InRange(PlayerPixels.x - playerStart, 200 - platformStart - 1, 200 - platformStart + 1);
            Assert.Equal(0, PlayerPixels.y);
        }
    }
}
