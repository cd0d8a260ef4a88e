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
    }
}
