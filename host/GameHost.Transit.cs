using System.Collections.Generic;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using static ObveRio.LinkedMask.Host.Placeholders;
using Vector2Directions = ObveRio.Creator.Extensions.VectorExtensions.Vector2Directions;

namespace ObveRio.LinkedMask.Host
{
    /// <summary>
    /// The pieces that carry the player: pipes with their mouths and corners, raid rails (start ring, core rings, end
    /// ring), the trampoline and the conveyor belt, and the sandbox scenes of the pipes, the raid rails and the
    /// trampoline. Positions are in pixels; a point the player is put at is the middle of its feet.
    /// </summary>
    public static partial class GameHost
    {
        public const string TestPipesScene = "TestPipesScreen";
        public const string TestRaidScene = "TestRaidScreen";
        public const string TrampolineTestScene = "TrampolineTestScreen";

        static partial void RegisterTransitScenes()
        {
            RegisterScene(TestPipesScene, BuildTestPipesScene);
            RegisterScene(TestRaidScene, BuildTestRaidScene);
            RegisterScene(TrampolineTestScene, BuildTrampolineTestScene);
        }

        //**************************************************
        // SANDBOX SCENES
        //**************************************************

        // A pipe from the floor on the right of the start, turning up to a mouth on its top: in by walking right, out on
        // the top; in again by pressing down there, out at the floor.
        private static void BuildTestPipesScene()
        {
            PlayerSandbox sandbox = BuildPlayerSandbox<TestPipesScreenEngine>(SandboxRoomArea);
            Collider2D pipe = AddTerrain(sandbox.GameArea, "Pipe", new Rect(64, 0, 96, 32)).UnityBoxCollider2D;
            AddTerrain(sandbox.GameArea, "PipeUp", new Rect(128, 32, 32, 64));
            EngineLoop.SetSerializedField(sandbox.Engine, "pipeEntryPoint", new[]
            {
                AddPipeEntryPoint(sandbox.GameArea, "FloorMouth", new Vector2Int(56, 0), Vector2Directions.Right, pipe, new Vector2Int(48, 0), false),
                AddPipeEntryPoint(sandbox.GameArea, "TopMouth", new Vector2Int(144, 96), Vector2Directions.Down, pipe, new Vector2Int(144, 96), false)
            });
            EngineLoop.SetSerializedField(sandbox.Engine, "pipeCorners", new[]
            {
                AddPipeCorner(sandbox.GameArea, "Corner", new Vector2Int(144, 0), Vector2Directions.Left, Vector2Directions.Up)
            });
        }

        // A rail to the right above the floor: its start ring over the start (jump into it), a core ring half way, and the
        // end ring a step up from the rail before the right wall (a step up at the core reaches it).
        private static void BuildTestRaidScene()
        {
            PlayerSandbox sandbox = BuildPlayerSandbox<TestRaidScreenEngine>(SandboxRoomArea);
            EngineLoop.SetSerializedField(sandbox.Engine, "raidStartingPoints", new List<TestRaidStartingPoint>
            {
                AddRaidStartingPoint(sandbox.GameArea, "RaidStart", new Vector2Int(0, 48), Vector2Directions.Right)
            });
            EngineLoop.SetSerializedField(sandbox.Engine, "raidCores", new List<TestRaidCore>
            {
                AddRaidCore(sandbox.GameArea, "RaidCore", new Vector2Int(160, 48), Vector2Directions.Right)
            });
            EngineLoop.SetSerializedField(sandbox.Engine, "raidEndPoints", new List<TestRaidEndPoint>
            {
                AddRaidEndPoint(sandbox.GameArea, "RaidEnd", new Vector2Int(352, 80))
            });
        }

        // A trampoline on the floor to the right of the start.
        private static void BuildTrampolineTestScene()
        {
            PlayerSandbox sandbox = BuildPlayerSandbox<TrampolineTestScreenEngine>(SandboxRoomArea);
            AddTrampoline(sandbox.GameArea, "Trampoline", new Rect(48, 0, 32, 8), 700f);
        }

        //**************************************************
        // PIPES
        //**************************************************

        /// <summary>
        /// A pipe's mouth with the player's feet at mouth: pushing in the direction there takes the player into the pipe
        /// (whose collider it passes through); coming along the pipe, the player is let out at exit. An exit-only mouth
        /// lets the player out but not back in.
        /// </summary>
        public static TestPipeEntryPoint AddPipeEntryPoint(GameObject parent, string name, Vector2Int mouth, Vector2Directions direction,
            Collider2D pipeCollider, Vector2Int exit, bool isExitOnly)
        {
            GameObject entry = Child(parent, name);
            entry.transform.position = PixelPosition(mouth.x, mouth.y);
            var entryPoint = entry.AddComponent<TestPipeEntryPoint>();
            EngineLoop.SetSerializedField(entryPoint, "visionField", TriggerZone(entry, "VisionField", new Rect(mouth.x - 8, mouth.y, 16, 24), 1 << PlayerLayer));
            EngineLoop.SetSerializedField(entryPoint, "direction", direction);
            EngineLoop.SetSerializedField(entryPoint, "audioPoint", entry.transform);
            EngineLoop.SetSerializedField(entryPoint, "pipeCollider", pipeCollider);
            EngineLoop.SetSerializedField(entryPoint, "objective", Point(entry, "Exit", exit));
            EngineLoop.SetSerializedField(entryPoint, "isExitOnly", isExitOnly);
            return entryPoint;
        }

        /// <summary>A pipe's corner, its feet point at corner, open on two sides: the player coming in through one goes out through the other.</summary>
        public static TestPipeCorner AddPipeCorner(GameObject parent, string name, Vector2Int corner, Vector2Directions opening1, Vector2Directions opening2)
        {
            GameObject cornerObject = Child(parent, name);
            cornerObject.transform.position = PixelPosition(corner.x, corner.y);
            var pipeCorner = cornerObject.AddComponent<TestPipeCorner>();
            EngineLoop.SetSerializedField(pipeCorner, "visionField", TriggerZone(cornerObject, "VisionField", new Rect(corner.x - 2, corner.y + 10, 4, 4), 1 << PlayerLayer));
            EngineLoop.SetSerializedField(pipeCorner, "direction1", opening1);
            EngineLoop.SetSerializedField(pipeCorner, "direction2", opening2);
            return pipeCorner;
        }

        //**************************************************
        // RAID RAILS
        //**************************************************

        /// <summary>A raid's start ring at center: the player entering it is launched through its middle in the direction.</summary>
        public static TestRaidStartingPoint AddRaidStartingPoint(GameObject parent, string name, Vector2Int center, Vector2Directions direction)
        {
            GameObject ring = Child(parent, name);
            ring.transform.position = PixelPosition(center.x, center.y);
            var startingPoint = ring.AddComponent<TestRaidStartingPoint>();
            EngineLoop.SetSerializedField(startingPoint, "visionField", TriggerZone(ring, "VisionField", new Rect(center.x - 8, center.y - 8, 16, 16), 1 << PlayerLayer));
            EngineLoop.SetSerializedField(startingPoint, "direction", direction);
            EngineLoop.SetSerializedField(startingPoint, "animator", AddSpriteAnimator(Child(ring, "Graphics"), false, "StartingCircle" + direction));
            EngineLoop.SetSerializedField(startingPoint, "audioPoint", ring.transform);
            return startingPoint;
        }

        /// <summary>
        /// A raid's core ring at center on a rail going in the direction: from 64 pixels before it the input hints show,
        /// from 32 before it the circle shows, and through its own 32 pixels the player may step once across the rail.
        /// </summary>
        public static TestRaidCore AddRaidCore(GameObject parent, string name, Vector2Int center, Vector2Directions direction)
        {
            GameObject ring = Child(parent, name);
            ring.transform.position = PixelPosition(center.x, center.y);
            var core = ring.AddComponent<TestRaidCore>();
            Vector2 along = direction.GetDirection();
            Vector2 across = new Vector2(Mathf.Abs(along.y), Mathf.Abs(along.x));
            EngineLoop.SetSerializedField(core, "movementField", TriggerZone(ring, "VisionField", RailArea(center, along, across, 16, 16), 1 << PlayerLayer));
            EngineLoop.SetSerializedField(core, "inputField", TriggerZone(ring, "VisionField", RailArea(center, along, across, 64, 16), 1 << PlayerLayer));
            EngineLoop.SetSerializedField(core, "circleField", TriggerZone(ring, "VisionField", RailArea(center, along, across, 32, 16), 1 << PlayerLayer));
            EngineLoop.SetSerializedField(core, "direction", direction);
            EngineLoop.SetSerializedField(core, "animator", AddSpriteAnimator(Child(ring, "Graphics"), false, "RaidCore" + direction));
            EngineLoop.SetSerializedField(core, "audioPoint", ring.transform);
            return core;
        }

        // The part of a 32-pixel wide rail from behind pixels before center to ahead pixels after it.
        private static Rect RailArea(Vector2Int center, Vector2 along, Vector2 across, int behind, int ahead)
        {
            Vector2 from = center - along * behind - across * 16;
            Vector2 to = center + along * ahead + across * 16;
            return new Rect(Mathf.Min(from.x, to.x), Mathf.Min(from.y, to.y), Mathf.Abs(to.x - from.x), Mathf.Abs(to.y - from.y));
        }

        /// <summary>A raid's end ring at center: the player reaching it leaves the rail with a push onwards.</summary>
        public static TestRaidEndPoint AddRaidEndPoint(GameObject parent, string name, Vector2Int center)
        {
            GameObject ring = Child(parent, name);
            ring.transform.position = PixelPosition(center.x, center.y);
            var endPoint = ring.AddComponent<TestRaidEndPoint>();
            EngineLoop.SetSerializedField(endPoint, "visionField", TriggerZone(ring, "VisionField", new Rect(center.x - 8, center.y - 8, 16, 16), 1 << PlayerLayer));
            EngineLoop.SetSerializedField(endPoint, "animator", AddSpriteAnimator(Child(ring, "Graphics"), false, "EndCircle"));
            return endPoint;
        }

        //**************************************************
        // TRAMPOLINE AND CONVEYOR BELT
        //**************************************************

        /// <summary>A trampoline over the area: the player landing or walking on it is thrown up with the force.</summary>
        public static TestTrampoline AddTrampoline(GameObject parent, string name, Rect area, float force)
        {
            var trampoline = PixelBox(parent, name, TriggerLayer, area, true).gameObject.AddComponent<TestTrampoline>();
            EngineLoop.SetSerializedField(trampoline, "detectLayerMask", 1 << PlayerLayer);
            EngineLoop.SetSerializedField(trampoline, "detectCharacters", CharacterTypes.Player);
            EngineLoop.SetSerializedField(trampoline, "forceValue", force);
            EngineLoop.SetSerializedField(trampoline, "bounceDirection", Vector2.up);
            EngineLoop.SetSerializedField(trampoline, "jumpTimer", 0.2f);
            EngineLoop.SetSerializedField(trampoline, "animator", AddSpriteAnimator(Child(trampoline.gameObject, "Graphics"), false, "Idle", "Pressed"));
            EngineLoop.SetSerializedField(trampoline, "audioPoint", trampoline.transform);
            return trampoline;
        }

        /// <summary>A conveyor belt over the area, a tile every 16 pixels: whoever stands on it is carried left or right at the speed (units a second).</summary>
        public static TestConveyorBelt AddConveyorBelt(GameObject parent, string name, Rect area, Vector2Directions direction, float speed)
        {
            PixelPerfectBoxCollider2D box = PixelBox(parent, name, MovingPlatformLayer, area, false);
            var belt = box.gameObject.AddComponent<TestConveyorBelt>();
            var tiles = new List<SpriteAnimator>();
            for (int x = 0; x < area.width; x += PixelsPerUnit)
            {
                SpriteAnimator tile = AddSpriteAnimator(Child(belt.gameObject, "Tile"), false, "Left", "Right");
                tile.transform.position = PixelPosition((int)area.xMin + x + PixelsPerUnit / 2, (int)area.center.y);
                tiles.Add(tile);
            }
            EngineLoop.SetSerializedField(belt, "beltTiles", tiles);
            EngineLoop.SetSerializedField(belt, "beltCollider", box);
            EngineLoop.SetSerializedField(belt, "movementSpeed", speed);
            EngineLoop.SetSerializedField(belt, "initialDirection", direction.ToString());
            return belt;
        }
    }
}
