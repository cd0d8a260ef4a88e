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
    public class HazardTests : TestGame
    {
        private static Vector2 Pixels(Component piece)
        {
            return piece.transform.position * GameHost.PixelsPerUnit;
        }

        //**************************************************
        // WATER
        //**************************************************

        [Fact]
        public void ADropSplashesOnTheFloorAndGoesBackIntoItsPool()
        {
            OpenScene(GameHost.TestWaterEffectsScene);
            Transform dropsPool = GameObject.Find("DropsPool").transform;
            Transform splashesPool = GameObject.Find("SplashesPool").transform;

            TestWaterDrop drop = null;
            Assert.True(EngineLoop.RunUntil(() => (drop = dropsPool.GetComponentsInChildren<TestWaterDrop>().FirstOrDefault(falling => Pixels(falling).x < 0)) != null, 60),
                "a drop fell over the floor");
            Assert.True(EngineLoop.RunUntil(() => !drop.gameObject.activeSelf, 120), "the drop went back into its pool");
            SpriteAnimator splash = splashesPool.GetComponentsInChildren<SpriteAnimator>().Single(shown => Pixels(shown).x < 0);
            Assert.StartsWith("Splash", splash.CurrentAnimationName);
            Assert.InRange(Pixels(splash).y, -4, 0);
            Assert.True(EngineLoop.RunUntil(() => !splash.gameObject.activeSelf, 30), "the splash went back into its pool");
        }

        [Fact]
        public void ThePlayerWadingThroughThePondSplashesAndTheSplashFollowsIt()
        {
            OpenScene(GameHost.TestWaterEffectsScene);

            Hold(MoveHorizontal);
            TestWaterSplasher splasher = null;
            Assert.True(EngineLoop.RunUntil(() => (splasher = Object.FindObjectOfType<TestWaterSplasher>()) != null, 60), "the player went into the pond");
            SpriteAnimator splash = splasher.GetComponent<SpriteAnimator>();
            Assert.Equal("Splash3", splash.CurrentAnimationName);
            Assert.Equal(8, Pixels(splasher).y);
            float enteredX = Pixels(splasher).x;
            Assert.True(EngineLoop.RunUntil(() => Pixels(splasher).x > enteredX + 16, 60), "the splash followed the player");
            Assert.Equal("Splash1", splash.CurrentAnimationName);

            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x > 118, 60), "the player left the pond");
            Assert.True(splasher != null);
            Assert.True(EngineLoop.RunUntil(() => splasher == null, 31), "the splash was gone half a second after");
        }
    }
}
