/*
 * Drives sample scenes through the TestGame harness and steps the engine frame by frame with
 * EngineLoop to check how each scene behaves in play. Each test opens its scene by name and finds
 * objects with GameObject.Find or FindObjectsOfType. It gives input with Hold, Release or
 * EngineLoop.SetKey, runs a fixed number of frames or waits for a condition, and then asserts on
 * the result. Results are read as pixel positions (world units times GameHost.PixelsPerUnit),
 * material texture offsets, animator frames or lines in the log.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ObveRio.Creator;
using ObveRio.LinkedMask.Host;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace ObveRio.LinkedMask.Tests
{
    public class SandboxTests : TestGame
    {
        /// <summary>
        /// Property id of the main texture, looked up once and passed to GetTextureOffset on both
        /// strip materials.
        /// </summary>
        private static readonly int MainTexture = Shader.PropertyToID("_MainTex");

        [Fact]
        public void ASceneOpenedByNameBootsTheGameAndItsEngineLetsThePlayerWalk()
        {
            // The asserts that follow show that opening a scene by name is enough to create the
            // App singleton, make that scene active and leave the player grounded.
            OpenScene(GameHost.TestSawScene);
            Assert.NotNull(App.Instance);
            Assert.Equal(GameHost.TestSawScene, ActiveScene);
            Assert.Equal(PlayerState.Grounded, Player.CurrentState);

            Hold(MoveHorizontal);
            // Thirty frames of held right input must leave the player beyond x = 30 pixels.
            EngineLoop.Run(30);
            Release(MoveHorizontal);

            Assert.True(PlayerPixels.x > 30, "the player walked right");
        }

        [Fact]
        public void TheTestRoomHandlersMoveThePlayerAndTheCameraBetweenTheRooms()
        {
            OpenScene(GameHost.TestRoomScene);
            var engine = Object.FindObjectOfType<TestRoomScreenEngine>();
            Transform camera = Camera.main.transform;
            // Sorting by x makes rooms[0] the leftmost room, where the player starts, and rooms[1]
            // the next one, which the platforming handler loads.
            TestRoom[] rooms = Object.FindObjectsOfType<TestRoom>().OrderBy(room => room.transform.position.x).ToArray();
            Assert.Equal(rooms[0].StartingPosition.position, Player.transform.position);

            engine.LoadPlatformingTestRoomInspectorHandler();
            EngineLoop.Run(5);
            Assert.Equal(rooms[1].StartingPosition.position, Player.transform.position);
            // The casts drop z, so only the camera's position in the plane is compared with the
            // room's.
            Assert.Equal((Vector2)rooms[1].transform.position, (Vector2)camera.position);

            engine.LoadHubTestRoomInspectorHandler();
            EngineLoop.Run(5);
            Assert.Equal(rooms[0].StartingPosition.position, Player.transform.position);
            Assert.Equal((Vector2)rooms[0].transform.position, (Vector2)camera.position);
        }

        [Fact]
        public void AParallaxLayerMovesByTheCameraMoveTimesItsSpeedOnThePixelGrid()
        {
            OpenScene(GameHost.TestPixelPerfectCamera2DScene);
            Transform camera = Camera.main.transform;
            Transform layer = GameObject.Find("MiddleLayer").transform;
            float cameraStart = camera.position.x * GameHost.PixelsPerUnit;
            float layerStart = layer.position.x * GameHost.PixelsPerUnit;

            Hold(MoveHorizontal);
            // Every frame is checked, not just the last, so a single frame off the grid fails: the
            // layer's pixel x must equal its rounded value to three decimals.
            for (int frame = 0; frame < 90; frame++)
            {
                EngineLoop.Step();
                float layerPixels = layer.position.x * GameHost.PixelsPerUnit;
                Assert.Equal(Mathf.Round(layerPixels), layerPixels, 3);
            }
            Release(MoveHorizontal);

            float cameraMove = camera.position.x * GameHost.PixelsPerUnit - cameraStart;
            float layerMove = layer.position.x * GameHost.PixelsPerUnit - layerStart;
            Assert.True(cameraMove > 60, "the camera followed the player");
            // This implies a layer speed of one half: for a camera move of 80 pixels, the layer
            // must move between 39 and 41.
            Assert.InRange(layerMove, cameraMove * 0.5f - 1f, cameraMove * 0.5f + 1f);
        }

        [Fact]
        public void TheTextureStripsStepThroughTheirColumns()
        {
            OpenScene(GameHost.Test3DScene);
            Material tower = GameObject.Find("Tower").GetComponent<Renderer>().material;
            Material triangles = GameObject.Find("Triangles").GetComponent<Renderer>().material;
            var towerColumns = new List<int>();
            var triangleColumns = new List<int>();
            // A sample is taken before each 12-frame run. The first entry is therefore the state
            // right after the scene opened, and the twelve samples span 132 frames.
            for (int step = 0; step < 12; step++)
            {
                towerColumns.Add(Mathf.RoundToInt(tower.GetTextureOffset(MainTexture).x * 11));
                triangleColumns.Add(Mathf.RoundToInt(triangles.GetTextureOffset(MainTexture).x * 4));
                EngineLoop.Run(12);
            }

            // The tower advances one column per sample and wraps from 11 back to 1, while the
            // triangles go from column 0 up to 3 and back down.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 1 }, towerColumns);
            Assert.Equal(new[] { 0, 1, 2, 3, 2, 1, 0, 1, 2, 3, 2, 1 }, triangleColumns);
        }

        [Fact]
        public void TheLampsLightPlaysByItself()
        {
            OpenScene(GameHost.TestLampsScene);

            // Each lamp's animator is read from the TestLamp's own object; the scene must hold
            // exactly three lamps.
            SpriteAnimator[] lights = Object.FindObjectsOfType<TestLamp>().Select(lamp => lamp.GetComponent<SpriteAnimator>()).ToArray();
            Assert.Equal(3, lights.Length);
            Assert.All(lights, light => Assert.Equal("Light", light.CurrentAnimationName));
            int firstFrame = lights[0].SpriteIndex;
            // No input is given, so a changed frame on the first lamp after six frames shows that
            // the Light clip plays on its own.
            EngineLoop.Run(6);
            Assert.NotEqual(firstFrame, lights[0].SpriteIndex);
        }

        [Fact]
        public void PressingROnTheTitleReloadsIt()
        {
            ShowTitle();

            // The key is held for exactly one step and then released, so a single press is enough
            // to trigger the reload.
            EngineLoop.SetKey(KeyCode.R, true);
            EngineLoop.Step();
            EngineLoop.SetKey(KeyCode.R, false);
            // The log is expected to hold the initializing line once from the first showing and
            // once more from the reload, within 60 frames.
            Assert.True(EngineLoop.RunUntil(() => Regex.Matches(Log.ToString(), "Finish Initializing Scene: TitleScreen").Count == 2, 60), "the title is shown again");

            Assert.Equal(GameHost.TitleScene, ActiveScene);
            // A reload must not leave a second App behind.
            Assert.Single(Object.FindObjectsOfType<App>());
        }
    }
}
