/*
 * Builds small rooms through the inherited EnterRoom callback, laying a floor and adding hazards
 * through GameHost, and passes most of them to AddToEngineList under a list name. Each test then
 * drives input with Hold and Release and steps EngineLoop until a condition holds within a frame
 * budget. Assertions check pixel positions, player states, objects found by type and playing
 * sounds. The hazards are ice blocks, magma and the magma ball, rising lava, the camera's magma
 * shine, a checkpoint reset and water effects; the water tests open a prebuilt scene instead.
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
    public class HazardTests : TestGame
    {
        //**************************************************
        // ICE BLOCKS
        //**************************************************

        [Fact]
        public void ASpawnedIceBlockSlidesAndExplodesOnTheWall()
        {
            // The player starts at x 16. The spawner's rectangle spans x 32 to 96, its block is
            // expected at (128, 8) moving right, and the wall's left face is at x 256.
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                GameHost.AddTerrain(scene.GameArea, "Wall", new Rect(256, 0, 16, 64));
                GameHost.AddToEngineList(scene.Engine, "iceBlockSpawner", GameHost.AddIceBlockSpawner(scene.GameArea, "IceBlockSpawner",
                    new Rect(32, 0, 64, 32), new Vector2Int(128, 8), Vector2.right, new Vector2Int(1, 1)));
            });

            // Twenty frames of walking right from x 16 bring the player towards the spawner's
            // rectangle. The block must then appear within 240 frames.
            Hold(MoveHorizontal);
            EngineLoop.Run(20);
            Release(MoveHorizontal);
            TestIceBlock block = null;
            // The assignment inside the lambda keeps the block for later checks. On the first
            // frame it is found, it must be at its spawn point (128, 8).
            Assert.True(EngineLoop.RunUntil(() => (block = Object.FindObjectOfType<TestIceBlock>()) != null, 240), "a block was spawned");
            Assert.Equal(new Vector2(128, 8), Pixels(block));
            // The rock-destroyed sound marks the explosion. By then the block must have slid from
            // x 128 to between 246 and 249, that is 7 to 10 pixels short of the wall's face at
            // 256.
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.PropRockDestroyed), 180), "the block exploded");
            Assert.InRange(Pixels(block).x, 246, 249);
            // TestIceBlock is a Unity object, so the == null check uses Unity's overloaded
            // equality. It turns true once the object is destroyed, even though the local
            // reference is never cleared.
            Assert.True(EngineLoop.RunUntil(() => block == null, 90), "the block is gone");
        }

        //**************************************************
        // MAGMA
        //**************************************************

        /// <summary>
        /// Enters a room where the player starts before a pipe whose far end is a magma mouth over a magma pool (x 112 to
        /// 176), with what the test adds on the right of the pool, and walks into the pipe, coming out as the magma ball.
        /// </summary>
        private void EnterPipeAndComeOutAsTheMagmaBall(Action<GameHost.StageSectionScene> addRightOfThePool)
        {
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 112);
                // The death pit lies beneath the pool span, x 112 to 176, from y -96 to -64.
                GameHost.AddDeathPit(scene.GameArea, new Rect(112, -96, 64, 32));
                // The same pipe collider is passed both to the entry point at x 56 and to the
                // magma mouth at x 104 to 112, so both belong to one terrain block from x 64 to
                // 112.
                Collider2D pipe = GameHost.AddTerrain(scene.GameArea, "Pipe", new Rect(64, 0, 48, 32)).UnityBoxCollider2D;
                GameHost.AddToEngineList(scene.Engine, "pipeEntryPoint",
                    GameHost.AddPipeEntryPoint(scene.GameArea, "PipeMouth", new Vector2Int(56, 0), Vector2Directions.Right, pipe, new Vector2Int(48, 0), false));
                GameHost.AddToEngineList(scene.Engine, "magmaSpringPipes",
                    GameHost.AddMagmaSpringPipe(scene.GameArea, "MagmaMouth", pipe, new Rect(104, 0, 8, 32), new Vector2Int(128, 48)));
                // The magma fills x 112 to 176 from y -32 up to 0, level with the floor top on
                // either side.
                GameHost.AddToEngineList(scene.Engine, "magmaTiles", GameHost.AddMagma(scene.GameArea, new Rect(112, -32, 64, 32)));
                addRightOfThePool(scene);
            });

            Hold(MoveHorizontal);
            // Walking right from x 16 leads to the pipe mouth at x 56. The MagmaSpring state means
            // the player has become the ball.
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.MagmaSpring, 60), "the player went into the pipe");
            Release(MoveHorizontal);
            // The ball must appear at the mouth's point (128, 48), above the pool.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels == new Vector2(128, 48), 60), "the ball came out of the pipe");
        }

        [Fact]
        public void TheMagmaBallBouncesOnMagmaAndDiesOnTheFloor()
        {
            // The right-hand floor starts at x 176, where the magma ends.
            EnterPipeAndComeOutAsTheMagmaBall(scene => Floor(scene, 176, 576));

            // lowest starts at the ball's spawn height 48 and keeps the minimum y seen. The
            // condition turns true on the first frame the ball is above that minimum, which is the
            // bounce. Example: heights 48, 30, 10, -4, 2 leave lowest at -4 and stop the wait at
            // 2.
            float lowest = 48;
            Assert.True(EngineLoop.RunUntil(() => (lowest = Mathf.Min(lowest, PlayerPixels.y)) < PlayerPixels.y, 120), "the ball bounced");
            // A lowest point between -8 and 0 means the ball sank at most 8 pixels into magma
            // whose top is y 0.
            Assert.InRange(lowest, -8, 0);
            // The match is by name prefix, so a suffix such as "(Clone)" on the effect's name
            // still passes.
            Assert.Contains(Object.FindObjectsOfType<VisualEffect>(), effect => effect.name.StartsWith("SmallExplosionEffect"));
            // The peak during the next 30 frames must rise more than 16 pixels above the magma
            // top.
            Assert.True(HighestDuring(30) > 16, "the ball was thrown back up");

            // Holding right steers the ball over the right-hand floor. An x above 160 at death
            // shows the ball died at the pool's right edge or beyond, not in the middle of the
            // magma.
            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Dead, 120), "the ball touched the floor");
            Assert.True(PlayerPixels.x > 160, "died at " + PlayerPixels);
        }

        [Fact]
        public void TheMagmaBallGoingIntoAMagmaPipeComesOutOfItsFarMouthAsThePlayer()
        {
            // The second pipe block spans x 176 to 240 and y -32 to 64. The magma entrance covers
            // its left face at x 160 to 176, and a pipe entry point at (240, 16) faces left
            // towards the floor that resumes at x 240.
            EnterPipeAndComeOutAsTheMagmaBall(scene =>
            {
                Collider2D pipe = GameHost.AddTerrain(scene.GameArea, "PipeOut", new Rect(176, -32, 64, 96)).UnityBoxCollider2D;
                GameHost.AddToEngineList(scene.Engine, "magmaSpringPipes", GameHost.AddMagmaSpringPipeEntrance(scene.GameArea, "MagmaEntrance", pipe,
                    new Rect(160, 0, 16, 64), Vector2Directions.Right, new Vector2Int(160, 16), new Vector2Int(192, 16)));
                GameHost.AddToEngineList(scene.Engine, "pipeEntryPoint",
                    GameHost.AddPipeEntryPoint(scene.GameArea, "FarMouth", new Vector2Int(240, 16), Vector2Directions.Left, pipe, new Vector2Int(256, 16), true));
                Floor(scene, 240, 576);
            });

            Hold(MoveHorizontal);
            // Reaching the entrance switches the player to OnPipe. By that frame no
            // TestMagmaSpring may remain.
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.OnPipe, 90), "the ball went into the pipe");
            Assert.True(Object.FindObjectOfType<TestMagmaSpring>() == null, "the ball turned back into the player");
            Release(MoveHorizontal);
            // Grounded at y 0 with x from 246 to 256 puts the player on the floor just right of
            // the far mouth at x 240, up to the entry point's second position x 256.
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 120), "the player came out of the far mouth");
            Assert.Equal(0, PlayerPixels.y);
            Assert.InRange(PlayerPixels.x, 246, 256);
        }

        //**************************************************
        // RISING LAVA
        //**************************************************

        [Fact]
        public void TheLavaRisesFromItsStartTriggerAndStopsAtItsStopTrigger()
        {
            // This is declared outside the builder so that the callback can hand the created lava
            // back to the test body.
            TestRisingLava lava = null;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                // The lava covers the whole room width from y -96 to -32. Its start trigger is at
                // x 48 to 64 and its stop trigger at x 112 to 128.
                lava = GameHost.AddRisingLava(scene.GameArea, "RisingLava", new Rect(-192, -96, 768, 64), new Rect(48, 0, 16, 32),
                    new Rect(112, 0, 16, 32), 0);
                GameHost.AddToEngineList(scene.Engine, "risingLavas", lava);
            });
            // LavaRoot starts at y -32, the top edge of the lava rectangle.
            Transform lavaTop = lava.transform.Find("LavaRoot");
            Assert.Equal(-32, Pixels(lavaTop).y);

            Hold(MoveHorizontal);
            // Walking past x 48 enters the start trigger, and the lava must begin to climb within
            // 30 frames.
            Assert.True(EngineLoop.RunUntil(() => Pixels(lavaTop).y > -32, 30), "the lava rises");
            // x 120 lies inside the stop trigger (x 112 to 128).
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= 120, 60), "the player reached the stop trigger");
            Release(MoveHorizontal);
            // The height is read when the stop trigger is reached and must stay the same over the
            // next 30 frames. The range -31 to -1 shows the lava rose but stayed below the floor
            // top.
            float stoppedAt = Pixels(lavaTop).y;
            EngineLoop.Run(30);

            Assert.InRange(stoppedAt, -31, -1);
            Assert.Equal(stoppedAt, Pixels(lavaTop).y);
        }

        //**************************************************
        // MAGMA SHINE
        //**************************************************

        [Fact]
        public void TheMagmaShineOnTheCameraReachesTowardsThePlayerInItsZone()
        {
            TestMagmaShine shine = null;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                // The zone spans x 48 to 144, and the shine is attached to the camera's transform.
                shine = GameHost.AddMagmaShine(scene.GameArea, new Rect(48, 0, 96, 64), scene.Camera.transform);
                GameHost.AddToEngineList(scene.Engine, "magmaShines", shine);
            });
            Transform centre = shine.transform.Find("Shine");
            // The particles are gathered once, and the last of them is used later for the
            // direction check. Outside the zone, none of them may show a sprite.
            SpriteAnimator[] particles = centre.GetComponentsInChildren<SpriteAnimator>();
            Assert.All(particles, particle => Assert.False(particle.VisualSpriteAnimatorImplementation.IsShowingSprite));

            Hold(MoveHorizontal);
            // x 64 lies inside the zone. After 30 more frames, every particle must show.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= 64, 60));
            Release(MoveHorizontal);
            EngineLoop.Run(30);
            Assert.All(particles, particle => Assert.True(particle.VisualSpriteAnimatorImplementation.IsShowingSprite));
            Vector3 camera = Object.FindObjectOfType<TestPixelPerfectCamera2D>().transform.position;
            // The shine's centre must match the camera's world x and y converted to pixels.
            Assert.Equal(new Vector2(camera.x, camera.y) * GameHost.PixelsPerUnit, Pixels(centre));
            // The vector runs from the centre to a point 12 pixels above the player. The last
            // particle's local offset in pixels must share its horizontal sign and match its y to
            // 3 decimal places. Example: player (64, 0) and centre (80, 40) give (-16, -28), so
            // the particle needs a negative x and y -28.
            Vector2 towardsPlayer = PlayerPixels + new Vector2(0, 12) - Pixels(centre);
            Vector2 farParticle = particles.Last().transform.localPosition * GameHost.PixelsPerUnit;
            Assert.Equal(Mathf.Sign(towardsPlayer.x), Mathf.Sign(farParticle.x));
            Assert.Equal(towardsPlayer.y, farParticle.y, 3);

            Hold(MoveHorizontal);
            // Past x 144 the player has left the zone. By the frame x 150 is reached, every
            // particle must be hidden again.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= 150, 90), "the player left the zone");
            Assert.All(particles, particle => Assert.False(particle.VisualSpriteAnimatorImplementation.IsShowingSprite));
        }

        //**************************************************
        // CHECKPOINT RESET
        //**************************************************

        [Fact]
        public void ACheckpointResetSinksTheLavaThatKilledThePlayerAndClearsTheSpawnedIceBlocks()
        {
            TestRisingLava lava = null;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                // Here the spawner spans x 32 to 64, and its block spawns at (160, 8).
                GameHost.AddToEngineList(scene.Engine, "iceBlockSpawner", GameHost.AddIceBlockSpawner(scene.GameArea, "IceBlockSpawner",
                    new Rect(32, 0, 32, 32), new Vector2Int(160, 8), Vector2.right, new Vector2Int(1, 1)));
                // The start trigger is at x 96 to 112 and the stop trigger far off at x 512. Once
                // started, the lava is expected to reach and kill the player.
                lava = GameHost.AddRisingLava(scene.GameArea, "RisingLava", new Rect(-192, -96, 768, 64), new Rect(96, 0, 16, 32),
                    new Rect(512, 0, 16, 32), 16);
                GameHost.AddToEngineList(scene.Engine, "risingLavas", lava);
            });

            Hold(MoveHorizontal);
            // Stopping at x 48, inside the spawner, lets a block appear before the player walks on
            // to the start trigger at x 108.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= 48, 30));
            Release(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<TestIceBlock>() != null, 180), "a block was spawned");
            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= 108, 60), "the player started the lava");
            Release(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Dead, 120), "the lava killed the player");
            // The block still exists when the player dies, so the reset has something to clear.
            Assert.NotNull(Object.FindObjectOfType<TestIceBlock>());

            // After the respawn, LavaRoot must be back at -32 and no TestIceBlock may remain.
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 300), "the player respawned");
            Assert.Equal(-32, Pixels(lava.transform.Find("LavaRoot")).y);
            Assert.Null(Object.FindObjectOfType<TestIceBlock>());
        }

        //**************************************************
        // WATER
        //**************************************************

        [Fact]
        public void ADropSplashesOnTheFloorAndGoesBackIntoItsPool()
        {
            // The water scene is prebuilt, and its object pools are found by GameObject name.
            OpenScene(GameHost.TestWaterEffectsScene);
            Transform dropsPool = GameObject.Find("DropsPool").transform;
            Transform splashesPool = GameObject.Find("SplashesPool").transform;

            TestWaterDrop drop = null;
            // GetComponentsInChildren skips inactive children by default, so only drops in play
            // count. A negative pixel x marks a drop falling over the floor.
            Assert.True(EngineLoop.RunUntil(() => (drop = dropsPool.GetComponentsInChildren<TestWaterDrop>().FirstOrDefault(falling => Pixels(falling).x < 0)) != null, 60),
                "a drop fell over the floor");
            // Returning to the pool shows as the drop's GameObject being deactivated, not
            // destroyed.
            Assert.True(EngineLoop.RunUntil(() => !drop.gameObject.activeSelf, 120), "the drop went back into its pool");
            // Single demands exactly one active splash left of x 0. A second one there fails the
            // test.
            SpriteAnimator splash = splashesPool.GetComponentsInChildren<SpriteAnimator>().Single(shown => Pixels(shown).x < 0);
            Assert.StartsWith("Splash", splash.CurrentAnimationName);
            // The splash must sit at the floor surface, between y -4 and 0.
            Assert.InRange(Pixels(splash).y, -4, 0);
            Assert.True(EngineLoop.RunUntil(() => !splash.gameObject.activeSelf, 30), "the splash went back into its pool");
        }

        [Fact]
        public void ThePlayerWadingThroughThePondSplashesAndTheSplashFollowsIt()
        {
            OpenScene(GameHost.TestWaterEffectsScene);

            Hold(MoveHorizontal);
            TestWaterSplasher splasher = null;
            // The first TestWaterSplasher found marks the player's entry into the pond.
            Assert.True(EngineLoop.RunUntil(() => (splasher = Object.FindObjectOfType<TestWaterSplasher>()) != null, 60), "the player went into the pond");
            SpriteAnimator splash = splasher.GetComponent<SpriteAnimator>();
            // On entry the splash plays Splash3 at y 8. After it has followed the player 16
            // pixels, it must have switched to Splash1.
            Assert.Equal("Splash3", splash.CurrentAnimationName);
            Assert.Equal(8, Pixels(splasher).y);
            float enteredX = Pixels(splasher).x;
            Assert.True(EngineLoop.RunUntil(() => Pixels(splasher).x > enteredX + 16, 60), "the splash followed the player");
            Assert.Equal("Splash1", splash.CurrentAnimationName);

            // x 118 is past the pond. The splasher must still exist then and be destroyed within
            // 31 frames.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x > 118, 60), "the player left the pond");
            Assert.True(splasher != null);
            Assert.True(EngineLoop.RunUntil(() => splasher == null, 31), "the splash was gone half a second after");
        }
    }
}
