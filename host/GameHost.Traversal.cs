using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using static ObveRio.LinkedMask.Host.Placeholders;
using Vector2Directions = ObveRio.Creator.Extensions.VectorExtensions.Vector2Directions;

namespace ObveRio.LinkedMask.Host
{
    /// <summary>
    /// The pieces the player gets across a level with or over: ladders, crushers, spikes, spin balls and breakable spin
    /// blocks, each built by one helper that the stage sections and the sandbox scenes share, and the sandbox scenes
    /// of each piece. Areas are in pixels.
    /// </summary>
    public static partial class GameHost
    {
        public const string TestLadderScene = "TestLadderScreen";
        public const string TestCrusherScene = "TestCrusherScreen";
        public const string TestSpikesScene = "TestSpikesScreen";
        public const string TestSpinBallScene = "TestSpinBallScreen";

        static partial void RegisterTraversalScenes()
        {
            RegisterScene(TestLadderScene, BuildTestLadderScene);
            RegisterScene(TestCrusherScene, BuildTestCrusherScene);
            RegisterScene(TestSpikesScene, BuildTestSpikesScene);
            RegisterScene(TestSpinBallScene, BuildTestSpinBallScene);
        }

        //**************************************************
        // SANDBOX SCENES
        //**************************************************

        // A ladder to the right of the player's start.
        private static void BuildTestLadderScene()
        {
            PlayerSandbox sandbox = BuildPlayerSandbox<TestLadderScreenEngine>(SandboxRoomArea);
            EngineLoop.SetSerializedField(sandbox.Engine, "ladders", new List<TestLadder> { AddLadder(sandbox.GameArea, new Rect(48, 0, 32, 96)) });
        }

        // A crusher over the floor to the right of the start; a checkpoint around the start, the crushed player respawning on its left.
        private static void BuildTestCrusherScene()
        {
            PlayerSandbox sandbox = BuildSandboxWithCheckpoint<TestCrusherScreenEngine>();
            EngineLoop.SetSerializedField(sandbox.Engine, "crushers", new List<TestCrusher> { AddCrusher(sandbox.GameArea, new Rect(48, 48, 32, 32), 48) });
        }

        // A row of spikes on the floor to the right of the start.
        private static void BuildTestSpikesScene()
        {
            PlayerSandbox sandbox = BuildPlayerSandbox<TestSpikesScreenEngine>(SandboxRoomArea);
            EngineLoop.SetSerializedField(sandbox.Engine, "spikes", new List<TestSpike> { AddSpikes(sandbox.GameArea, new Rect(64, 0, 48, 16)) });
        }

        // A spin ball a short jump to the right of the start.
        private static void BuildTestSpinBallScene()
        {
            PlayerSandbox sandbox = BuildPlayerSandbox<TestSpinBallScreenEngine>(SandboxRoomArea);
            AddSpinBall(sandbox.GameArea, new Rect(40, 0, 32, 16));
        }

        //**************************************************
        // LADDER
        //**************************************************

        /// <summary>
        /// A ladder over the area, on the player's climb layer: a static moving platform (a moving ladder carries the
        /// climbing player) whose vision field, the same area, tells when the player is at the ladder.
        /// </summary>
        public static TestLadder AddLadder(GameObject parent, Rect area)
        {
            GameObject ladder = PixelBox(parent, "Ladder", LadderLayer, area, true).gameObject;
            ladder.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            ladder.AddComponent<PixelPerfectRigidbody2D>();
            var testLadder = ladder.AddComponent<TestLadder>();
            EngineLoop.SetSerializedField(testLadder, "ladderVisionField", PlayerTrigger(ladder, "VisionField", new Rect(-area.width / 2, -area.height / 2, area.width, area.height)));
            return testLadder;
        }

        /// <summary>A trigger over the area (pixels from the parent's position) that reports the player entering and leaving it.</summary>
        private static OnTrigger2DAction PlayerTrigger(GameObject parent, string name, Rect area)
        {
            GameObject zone = Child(parent, name);
            zone.layer = TriggerLayer;
            zone.transform.localPosition = PixelPosition((int)area.center.x, (int)area.center.y);
            zone.AddComponent<BoxCollider2D>().isTrigger = true;
            zone.AddComponent<PixelPerfectTransform>();
            zone.AddComponent<PixelPerfectBoxCollider2D>().PixelSize = new Vector2Int((int)area.width, (int)area.height);
            var trigger = zone.AddComponent<OnTrigger2DAction>();
            EngineLoop.SetSerializedField(trigger, "layerMask", new OptionalLayerMask { UseValue = true, Value = 1 << PlayerLayer });
            return trigger;
        }

        //**************************************************
        // CRUSHER
        //**************************************************

        /// <summary>
        /// A crusher whose block fills the area and falls as far as the reach (pixels) below it when the player enters
        /// that space. The block is solid to the player (a moving platform layer) and falls until its own rays meet terrain;
        /// around it are its triggers: the space below (detection), the block (crushing), its sides and its top (damage).
        /// </summary>
        public static TestCrusher AddCrusher(GameObject parent, Rect area, int reach)
        {
            int width = (int)area.width;
            int height = (int)area.height;
            GameObject root = Child(parent, "Crusher");
            root.transform.position = PixelPosition((int)area.center.x, (int)area.yMin);
            root.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            var rigidBody = root.AddComponent<PixelPerfectRigidbody2D>();
            var physics = root.AddComponent<PixelPerfectPhysics2D>();
            var crusher = root.AddComponent<TestCrusher>();

            GameObject block = Child(root, "Block");
            block.layer = MovingPlatformLayer;
            block.transform.localPosition = PixelPosition(0, height / 2);
            block.AddComponent<BoxCollider2D>();
            block.AddComponent<PixelPerfectTransform>();
            var blockCollider = block.AddComponent<PixelPerfectBoxCollider2D>();
            blockCollider.PixelSize = new Vector2Int(width, height);

            EngineLoop.SetSerializedField(physics, "maxVelocity", 20f);
            EngineLoop.SetSerializedField(physics, "detectForCollisionLayerMask", 1 << TerrainLayer);
            EngineLoop.SetSerializedField(physics, "rigidBody2D", rigidBody);
            EngineLoop.SetSerializedField(physics, "boxCollider2D", blockCollider);
            EngineLoop.SetSerializedField(physics, "raycast2DUp", RayFan(root, "RaycastUp", Vector2Directions.Up, width, PixelPosition(0, height) - HalfPixelUp()));
            EngineLoop.SetSerializedField(physics, "raycast2DRight", RayFan(root, "RaycastRight", Vector2Directions.Right, height, PixelPosition(width / 2, height / 2) - HalfPixelRight()));
            EngineLoop.SetSerializedField(physics, "raycast2DDown", RayFan(root, "RaycastDown", Vector2Directions.Down, width, HalfPixelUp()));
            EngineLoop.SetSerializedField(physics, "raycast2DLeft", RayFan(root, "RaycastLeft", Vector2Directions.Left, height, PixelPosition(-width / 2, height / 2) + HalfPixelRight()));

            OnTrigger2DAction detectTrigger = PlayerTrigger(root, "DetectZone", new Rect(-width / 2, -reach, width, reach));
            GameObject jumpable = PixelBox(root, "Jumpable", InteractiveLayer, new Rect(area.xMin, area.yMin, width, height), true).gameObject;
            EngineLoop.SetSerializedField(crusher, "movementSpeed", 10f);
            EngineLoop.SetSerializedField(crusher, "returnToPositionMovementSpeed", 1f);
            EngineLoop.SetSerializedField(crusher, "direction", Vector2Directions.Down);
            EngineLoop.SetSerializedField(crusher, "maxPixelDistance", (float)reach);
            EngineLoop.SetSerializedField(crusher, "pixelMoveBackDistance", 4);
            EngineLoop.SetSerializedField(crusher, "moveBackTime", 0.3f);
            EngineLoop.SetSerializedField(crusher, "chrashedAnimationTime", 0.5f);
            EngineLoop.SetSerializedField(crusher, "pasiveDamage", 1);
            EngineLoop.SetSerializedField(crusher, "bounceBackTimeScale", 2f);
            EngineLoop.SetSerializedField(crusher, "detectTrigger", detectTrigger);
            EngineLoop.SetSerializedField(crusher, "collisionTrigger", PlayerTrigger(root, "CrushZone", new Rect(-width / 2, 0, width, height)));
            EngineLoop.SetSerializedField(crusher, "damageTrigger", PlayerTrigger(root, "SideDamageZone", new Rect(-width / 2 - 2, 0, width + 4, height)));
            EngineLoop.SetSerializedField(crusher, "topDamageTrigger", PlayerTrigger(root, "TopDamageZone", new Rect(-width / 2, height, width, 2)));
            EngineLoop.SetSerializedField(crusher, "jumpableTrigger", jumpable.AddComponent<InteractiveJumpableTrigger>());
            EngineLoop.SetSerializedField(crusher, "detectCollider", detectTrigger.GetComponent<PixelPerfectBoxCollider2D>());
            EngineLoop.SetSerializedField(crusher, "crusherCollider", blockCollider);
            EngineLoop.SetSerializedField(crusher, "physics2D", physics);
            EngineLoop.SetSerializedField(crusher, "animator", AddSpriteAnimator(Child(root, "Graphics"), false, "Down", "DownFalling", "Crushing"));
            EngineLoop.SetSerializedField(crusher, "explosionPrefab", SpriteAnimatorPrefab("CrusherExplosion", "Explode"));
            EngineLoop.SetSerializedField(crusher, "audioPoint", root.transform);
            EngineLoop.SetSerializedField(crusher, "explosionPoints", new List<Transform>
            {
                Point(root, "ExplosionLeft", new Vector2Int((int)area.xMin + 8, (int)area.center.y)),
                Point(root, "ExplosionRight", new Vector2Int((int)area.xMax - 8, (int)area.center.y))
            });
            EngineLoop.SetSerializedField(crusher, "flickerFrecuency", 10f);
            EngineLoop.SetSerializedField(crusher, "deathTime", 1f);
            EngineLoop.SetSerializedField(crusher, "explosionsTime", 0.5f);
            EngineLoop.SetSerializedField(crusher, "numberOfExplosions", 4);
            return crusher;
        }

        //**************************************************
        // SPIKES
        //**************************************************

        /// <summary>Spikes over the area that kill the player at a touch: a "Spike" animator for each 16 pixels of width.</summary>
        public static TestSpike AddSpikes(GameObject parent, Rect area)
        {
            PixelPerfectBoxCollider2D box = PixelBox(parent, "Spikes", TriggerLayer, area, true);
            for (int tile = 0; tile < (int)area.width / PixelsPerUnit; tile++)
            {
                GameObject spike = Child(box.gameObject, "Spike" + tile);
                spike.transform.localPosition = PixelPosition(tile * PixelsPerUnit + PixelsPerUnit / 2 - (int)area.width / 2, 0);
                AddSpriteAnimator(spike, false, "Spike");
            }
            var spikes = box.gameObject.AddComponent<TestSpike>();
            EngineLoop.SetSerializedField(spikes, "detectForAttackLayerMask", 1 << PlayerLayer);
            EngineLoop.SetSerializedField(spikes, "isOneHitKill", true);
            EngineLoop.SetSerializedField(spikes, "boxCollider2D", box);
            return spikes;
        }

        //**************************************************
        // SPIN BALL AND SPIN BLOCK
        //**************************************************

        /// <summary>A spin ball over the area, on the player's interactive layer: a spin jump landing on it bounces again.</summary>
        public static TestSpinBall AddSpinBall(GameObject parent, Rect area)
        {
            GameObject ball = PixelBox(parent, "SpinBall", InteractiveLayer, area, true).gameObject;
            var spinBall = ball.AddComponent<TestSpinBall>();
            EngineLoop.SetSerializedField(spinBall, "animator", AddSpriteAnimator(Child(ball, "Graphics"), false, "Hitted"));
            EngineLoop.SetSerializedField(spinBall, "interactiveJumpableTrigger", ball.AddComponent<InteractiveJumpableTrigger>());
            EngineLoop.SetSerializedField(spinBall, "spinBallAudioPoint", ball.transform);
            return spinBall;
        }

        /// <summary>
        /// A solid block over the area that breaks when the player lands on it (its top on the interactive layer), throws
        /// explosions and debris, and comes back after a second, flickering.
        /// </summary>
        public static TestSpintBlock AddSpinBlock(GameObject parent, Rect area)
        {
            PixelPerfectBoxCollider2D blockCollider = AddTerrain(parent, "SpinBlock", area);
            GameObject block = blockCollider.gameObject;
            var spriteRenderer = Child<SpriteRenderer>(block, "Graphics");
            spriteRenderer.sprite = BlankSprite("SpinBlock");
            GameObject top = PixelBox(block, "JumpableTop", InteractiveLayer, area, true).gameObject;
            GameObject debris = EngineLoop.CreatePrefab("SpinBlockDebris");
            debris.AddComponent<SpriteRenderer>().sprite = BlankSprite("SpinBlockDebris");

            var spinBlock = block.AddComponent<TestSpintBlock>();
            EngineLoop.SetSerializedField(spinBlock, "blockCollider", blockCollider);
            EngineLoop.SetSerializedField(spinBlock, "spriteRenderer", spriteRenderer);
            EngineLoop.SetSerializedField(spinBlock, "jumpTrigger", top.AddComponent<InteractiveJumpableTrigger>());
            EngineLoop.SetSerializedField(spinBlock, "respawnTime", 1f);
            EngineLoop.SetSerializedField(spinBlock, "flickerTime", 0.05f);
            EngineLoop.SetSerializedField(spinBlock, "totalFlickerTime", 0.3f);
            EngineLoop.SetSerializedField(spinBlock, "explosionsPositions", new List<Transform>
            {
                Point(block, "ExplosionLeft", new Vector2Int((int)area.xMin + 4, (int)area.center.y)),
                Point(block, "ExplosionRight", new Vector2Int((int)area.xMax - 4, (int)area.center.y))
            });
            EngineLoop.SetSerializedField(spinBlock, "explosionPrefab", SpriteAnimatorPrefab("SpinBlockExplosion", "Explode"));
            EngineLoop.SetSerializedField(spinBlock, "audioPoint", block.transform);
            EngineLoop.SetSerializedField(spinBlock, "debrisParticlesPrefabs", new List<Rigidbody2D> { debris.AddComponent<Rigidbody2D>() });
            EngineLoop.SetSerializedField(spinBlock, "originPosition", Point(block, "DebrisOrigin", new Vector2Int((int)area.center.x, (int)area.center.y)));
            EngineLoop.SetSerializedField(spinBlock, "debrisQuantity", new MinMaxInt { min = 2, max = 4 });
            EngineLoop.SetSerializedField(spinBlock, "debrisLaunchForce", new Vector2(100f, 300f));
            EngineLoop.SetSerializedField(spinBlock, "explosionsQuantity", 3);
            EngineLoop.SetSerializedField(spinBlock, "explosionTime", 0.3f);
            return spinBlock;
        }
    }
}
