using System;
using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using ObveRio.Creator.Screens;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using UnityEngine.UI;
using static ObveRio.LinkedMask.Host.Placeholders;

namespace ObveRio.LinkedMask.Host
{
    /// <summary>
    /// The sandbox scenes a designer opens by name and plays without the game's flow: the player alone in a room (saw,
    /// slope, temple, mask skills), the test rooms, the lamps, and the background and 3D-model prototypes.
    /// </summary>
    public static partial class GameHost
    {
        public const string TestSawScene = "TestSawScreen";
        public const string TestSlopeScene = "TestSlopeScreen";
        public const string TestTempleScene = "TestTempleScreen";
        public const string TestMaskSkillsScene = "TestMaskSkillsScreen";
        public const string TestLampsScene = "TestLampsScreen";
        public const string TestRoomScene = "TestRoomScreen";
        public const string TestPixelPerfectCamera2DScene = "TestPixelPerfectCamera2DScreen";
        public const string TestScrollingBackgroundScene = "TestScrollingBackgroundScreen";
        public const string Test3DScene = "Test3DScreen";

        private static readonly Rect SandboxRoomArea = new Rect(-192, 0, 704, 216);

        /// <summary>The objects of a player sandbox scene.</summary>
        private sealed class PlayerSandbox
        {
            public SceneScreen Engine;
            public Player Player;
            public TestPixelPerfectCamera2D Camera;
            public GameObject GameArea;
        }

        static partial void RegisterSandboxScenes()
        {
            RegisterScene(TestSawScene, () => BuildPlayerSandbox<TestSawScreenEngine>(SandboxRoomArea));
            RegisterScene(TestSlopeScene, BuildTestSlopeScene);
            RegisterScene(TestTempleScene, BuildTestTempleScene);
            RegisterScene(TestMaskSkillsScene, () => BuildPlayerSandbox<TestMaskSkillsScreenEngine>(SandboxRoomArea));
            RegisterScene(TestLampsScene, BuildTestLampsScene);
            RegisterScene(TestRoomScene, BuildTestRoomScene);
            RegisterScene(TestPixelPerfectCamera2DScene, BuildTestPixelPerfectCamera2DScene);
            RegisterScene(TestScrollingBackgroundScene, BuildTestScrollingBackgroundScene);
            RegisterScene(Test3DScene, BuildTest3DScene);
        }

        //**************************************************
        // PLAYER SANDBOXES
        //**************************************************

        /// <summary>
        /// The screen engine of a sandbox scene (its "player" field set) with the player standing at pixel (0, 0) in a
        /// room over the area, and its camera.
        /// </summary>
        private static PlayerSandbox BuildPlayerSandbox<TEngine>(Rect roomArea) where TEngine : SceneScreen
        {
            var sandbox = new PlayerSandbox
            {
                Engine = new GameObject(typeof(TEngine).Name).AddComponent<TEngine>(),
                GameArea = new GameObject("GameArea")
            };
            AddRoom(sandbox.GameArea, "Room", roomArea);
            sandbox.Player = BuildPlayer(sandbox.GameArea, new Vector2Int(0, 0));
            sandbox.Camera = BuildCamera(sandbox.Player);
            EngineLoop.SetSerializedField(sandbox.Engine, "player", sandbox.Player);
            EngineLoop.SetSerializedField(sandbox.Engine.gameObject.AddComponent<PlayerActivityLog>(), "player", sandbox.Player);
            return sandbox;
        }

        /// <summary>A player sandbox whose engine resets it at a checkpoint around the start (the respawn a little left of it).</summary>
        private static PlayerSandbox BuildSandboxWithCheckpoint<TEngine>() where TEngine : SceneScreen
        {
            PlayerSandbox sandbox = BuildPlayerSandbox<TEngine>(SandboxRoomArea);
            var scene = new StageSectionScene { GameArea = sandbox.GameArea, CheckpointAreas = new List<CheckpointArea>() };
            AddCheckpoint(scene, "Checkpoint", new Rect(-48, 0, 64, 32), new Vector2Int(-32, 0), 0,
                AddCameraZone(sandbox.GameArea, sandbox.Camera, "CameraBoundaries", SandboxRoomArea));
            EngineLoop.SetSerializedField(sandbox.Engine, "mainCamera", sandbox.Camera);
            EngineLoop.SetSerializedField(sandbox.Engine, "checkpointController", AddCheckpointController(sandbox.Engine.gameObject, scene));
            return sandbox;
        }

        /// <summary>A room: its object at the middle of the area, a floor under the area and a wall on each side of it.</summary>
        private static GameObject AddRoom(GameObject parent, string name, Rect area)
        {
            GameObject room = Child(parent, name);
            room.transform.position = PixelPosition((int)area.center.x, (int)area.center.y);
            AddTerrain(room, "Floor", new Rect(area.xMin - 16, area.yMin - 32, area.width + 32, 32));
            AddTerrain(room, "LeftWall", new Rect(area.xMin - 16, area.yMin, 16, area.height));
            AddTerrain(room, "RightWall", new Rect(area.xMax, area.yMin, 16, area.height));
            return room;
        }

        // A gentle ramp up to a platform on the right of the start.
        private static void BuildTestSlopeScene()
        {
            PlayerSandbox sandbox = BuildPlayerSandbox<TestSlopeScreenEngine>(SandboxRoomArea);
            AddSlope(sandbox.GameArea, "Slope", new Rect(64, 0, 64, 16));
            AddTerrain(sandbox.GameArea, "Platform", new Rect(128, 0, 128, 16));
        }

        // A low roof to the right of the start, which a jump under it bumps into.
        private static void BuildTestTempleScene()
        {
            PlayerSandbox sandbox = BuildPlayerSandbox<TestTempleScreenEngine>(SandboxRoomArea);
            AddTerrain(sandbox.GameArea, "LowRoof", new Rect(32, 41, 64, 16));
        }

        /// <summary>A slope rising to the right over the area: a triangle on the terrain layer.</summary>
        public static PolygonCollider2D AddSlope(GameObject parent, string name, Rect area)
        {
            GameObject slope = Child(parent, name);
            slope.layer = TerrainLayer;
            slope.transform.position = PixelPosition((int)area.xMin, (int)area.yMin);
            var polygon = slope.AddComponent<PolygonCollider2D>();
            polygon.points = new[] { Vector2.zero, (Vector2)PixelPosition((int)area.width, 0), (Vector2)PixelPosition((int)area.width, (int)area.height) };
            return polygon;
        }

        // The hub room where the player starts, and a platforming room with steps to its right.
        private static void BuildTestRoomScene()
        {
            PlayerSandbox sandbox = BuildPlayerSandbox<TestRoomScreenEngine>(SandboxRoomArea);
            TestRoom hub = AddTestRoom(sandbox.GameArea.transform.Find("Room").gameObject, new Vector2Int(-96, 0));
            TestRoom platforming = AddTestRoom(AddRoom(sandbox.GameArea, "PlatformingRoom", new Rect(768, 0, 384, 216)), new Vector2Int(800, 0));
            AddTerrain(platforming.gameObject, "Step1", new Rect(880, 0, 48, 24));
            AddTerrain(platforming.gameObject, "Step2", new Rect(976, 0, 48, 48));
            EngineLoop.SetSerializedField(sandbox.Engine, "mainCameraTransform", sandbox.Camera.transform);
            EngineLoop.SetSerializedField(sandbox.Engine, "hubTestRoom", hub);
            EngineLoop.SetSerializedField(sandbox.Engine, "platformingTestRoom", platforming);
        }

        /// <summary>Makes a room a test room (the camera looks at its middle) with the player's start in it.</summary>
        private static TestRoom AddTestRoom(GameObject room, Vector2Int start)
        {
            var testRoom = room.AddComponent<TestRoom>();
            EngineLoop.SetSerializedField(testRoom, "startingPosition", Point(room, "StartingPosition", start));
            return testRoom;
        }

        //**************************************************
        // LAMPS
        //**************************************************

        // Three lamps whose light plays by itself.
        private static void BuildTestLampsScene()
        {
            new GameObject("TestLampsScreenEngine").AddComponent<TestLampsScreenEngine>();
            for (int lamp = 1; lamp <= 3; lamp++)
            {
                GameObject lampObject = new GameObject("Lamp" + lamp);
                lampObject.transform.position = PixelPosition(lamp * 96 - 192, 64);
                lampObject.AddComponent<TestLamp>();
                AddSpriteAnimator(lampObject, false, "Light");
                var autoPlay = lampObject.AddComponent<AutoPlaySpriteAnimator>();
                EngineLoop.SetSerializedField(autoPlay, "clipName", "Light");
                EngineLoop.SetSerializedField(autoPlay, "playForward", true);
            }
        }

        //**************************************************
        // BACKGROUNDS AND 3D MODELS
        //**************************************************

        // A long floor the camera follows the player along, with three parallax layers (the far one scrolling its texture).
        private static void BuildTestPixelPerfectCamera2DScene()
        {
            var roomArea = new Rect(-192, 0, 2240, 216);
            PlayerSandbox sandbox = BuildPlayerSandbox<TestPixelPerfectCamera2DScreenEngine>(roomArea);
            AddCameraZone(sandbox.GameArea, sandbox.Camera, "CameraBoundaries", roomArea);

            var log = sandbox.Engine.gameObject.AddComponent<BackgroundActivityLog>();
            GameObject backgrounds = new GameObject("Backgrounds");
            var layers = new List<BackgroundParallax>
            {
                AddParallaxLayer(backgrounds, log, "FarLayer", new Vector2(0.75f, 0.75f), 8f),
                AddParallaxLayer(backgrounds, log, "MiddleLayer", new Vector2(0.5f, 0.5f), 0f),
                AddParallaxLayer(backgrounds, log, "NearLayer", new Vector2(0.25f, 0.25f), 0f)
            };
            EngineLoop.SetSerializedField(sandbox.Engine, "backgroundParallaxes", layers);
            EngineLoop.SetSerializedField(sandbox.Engine, "camera2D", sandbox.Camera);
        }

        /// <summary>A background layer moving by the camera's moves times speedScale; a scrolling speed (pixels a second) also scrolls its texture. The log (if any) watches it.</summary>
        public static BackgroundParallax AddParallaxLayer(GameObject parent, BackgroundActivityLog log, string name, Vector2 speedScale, float scrollingSpeed)
        {
            var layer = Child<BackgroundParallax>(parent, name);
            var sprite = Child<SpriteRenderer>(layer.gameObject, "Sprite");
            sprite.sprite = BlankSprite(name);
            EngineLoop.SetSerializedField(layer, "speedScale", speedScale);
            EngineLoop.SetSerializedField(layer, "useScrolling", scrollingSpeed != 0f);
            EngineLoop.SetSerializedField(layer, "backgrounds", new List<SpriteRenderer> { sprite });
            EngineLoop.SetSerializedField(layer, "scrollingSpeed", scrollingSpeed);
            EngineLoop.SetSerializedField(layer, "scrollDirection", Vector2.right);
            log?.Watch(name, layer.transform, scrollingSpeed != 0f ? sprite.material : null);
            return layer;
        }

        // The player's room behind two scrolling sprites, a scrolling canvas backdrop and a backdrop that stays with the camera.
        private static void BuildTestScrollingBackgroundScene()
        {
            PlayerSandbox sandbox = BuildPlayerSandbox<TestScrollingBackgroundScreenEngine>(SandboxRoomArea);
            var log = sandbox.Engine.gameObject.AddComponent<BackgroundActivityLog>();

            var scrolling = new GameObject("ScrollingBackgrounds").AddComponent<TestSpriteScrollingBackgrounds>();
            var pairs = new List<PairSpriteRendererFloat>();
            foreach (var (name, pixelsPerSecond) in new[] { ("Clouds", 4f), ("Mist", 12f) })
            {
                var sprite = Child<SpriteRenderer>(scrolling.gameObject, name);
                sprite.sprite = BlankSprite(name);
                pairs.Add(new PairSpriteRendererFloat(sprite, pixelsPerSecond));
                log.Watch(name, null, sprite.material);
            }
            EngineLoop.SetSerializedField(scrolling, "backgrounds", pairs);
            EngineLoop.SetSerializedField(scrolling, "scrollDirection", Vector2.right);

            GameObject canvas = new GameObject("Canvas");
            canvas.AddComponent<RectTransform>();
            var backdrop = UiChild<Image>(canvas, "Backdrop");
            var canvasScrolling = backdrop.gameObject.AddComponent<TestCanvasScrollingBackground>();
            EngineLoop.SetSerializedField(canvasScrolling, "scrollingBackdrop", backdrop);
            EngineLoop.SetSerializedField(canvasScrolling, "scroll", new Vector2(1f, 0.5f));
            EngineLoop.SetSerializedField(canvasScrolling, "scrollSpeed", 0.05f);

            var sky = new GameObject("Sky").AddComponent<TestParallaxBackground>();
            EngineLoop.SetSerializedField(sky, "cameraTransform", sandbox.Camera.transform);
            log.Watch("Sky", sky.transform, null);
        }

        // The tower and triangles models stepping their textures, and the animated gear.
        private static void BuildTest3DScene()
        {
            var engine = new GameObject("Test3DScreenEngine").AddComponent<Test3DScreenEngine>();
            var log = engine.gameObject.AddComponent<BackgroundActivityLog>();
            EngineLoop.SetSerializedField(engine, "gearAnimator", new GameObject("Gear").AddComponent<Animator>());

            var tower = new GameObject("Tower").AddComponent<TowerTextureAnimation>();
            tower.animDelay = 0.2f;
            log.Watch("Tower", null, tower.gameObject.AddComponent<SkinnedMeshRenderer>().material);

            var triangles = new GameObject("Triangles").AddComponent<TrianglesTextureAnimation>();
            triangles.animDelay = 0.2f;
            log.Watch("Triangles", null, triangles.gameObject.AddComponent<SkinnedMeshRenderer>().material);
            EngineLoop.SetSerializedField(engine, "trianglesAnimator", triangles.gameObject.AddComponent<Animator>());
        }
    }

    /// <summary>
    /// The host's report of what moves in a background scene (like the "== Player" lines): each change of a watched
    /// layer's position, in pixels, or of its material's texture offset.
    /// </summary>
    public sealed class BackgroundActivityLog : MonoBehaviour
    {
        private static readonly int MainTexture = Shader.PropertyToID("_MainTex");

        private readonly List<(string name, Func<string> read)> watched = new List<(string, Func<string>)>();
        private readonly Dictionary<string, string> lastValues = new Dictionary<string, string>();

        /// <summary>Watches the layer's position (when a transform is given) and its texture offset (when a material is given).</summary>
        public void Watch(string name, Transform layer, Material material)
        {
            if (layer != null)
            {
                watched.Add((name + " at", () =>
                {
                    Vector3 pixels = layer.position * GameHost.PixelsPerUnit;
                    return $"({pixels.x:0}, {pixels.y:0}) px";
                }));
            }
            if (material != null)
            {
                watched.Add((name + " texture offset", () =>
                {
                    Vector2 offset = material.GetTextureOffset(MainTexture);
                    return $"({offset.x:0.000}, {offset.y:0.000})";
                }));
            }
        }

        private void LateUpdate()
        {
            foreach ((string name, Func<string> read) in watched)
            {
                string value = read();
                if (lastValues.TryGetValue(name, out string last) && last == value)
                {
                    continue;
                }
                lastValues[name] = value;
                Console.WriteLine($"== Background {name} {value}, {Time.time:0.00}s");
            }
        }
    }
}
