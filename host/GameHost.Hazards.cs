using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObveRio.Creator;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using static ObveRio.LinkedMask.Host.Placeholders;
using Vector2Directions = ObveRio.Creator.Extensions.VectorExtensions.Vector2Directions;

namespace ObveRio.LinkedMask.Host
{
    /// <summary>
    /// The hazards of the levels: the ice-block spawner and its sliding blocks, water drops and ponds, magma spring pipes
    /// turning the player into the magma ball, the magma tiles it bounces on, rising lava, the magma shine, and the water
    /// sandbox scene. Positions and sizes are in pixels.
    /// </summary>
    public static partial class GameHost
    {
        public const string TestWaterEffectsScene = "TestWaterEffectsScreen";

        public const int WaterLayer = 4; // Unity's Water layer

        private const string MagmaSpringTag = "MagmaSpring";

        static partial void RegisterHazardScenes()
        {
            RegisterScene(TestWaterEffectsScene, BuildTestWaterEffectsScene);
        }

        //**************************************************
        // SANDBOX SCENE
        //**************************************************

        // A pond on the floor to the right of the start, drops falling on the floor to the left and into the pond.
        private static void BuildTestWaterEffectsScene()
        {
            PlayerSandbox sandbox = BuildPlayerSandbox<TestWaterEffectsScreenEngine>(SandboxRoomArea);
            sandbox.Engine.gameObject.AddComponent<WaterActivityLog>();
            AddWaterPond(sandbox.GameArea, new Rect(48, 0, 64, 16));
            AddWaterDrops(sandbox.GameArea, new Vector2Int(-64, 128), new Vector2Int(80, 128));
        }

        //**************************************************
        // ICE-BLOCK SPAWNER
        //**************************************************

        /// <summary>
        /// A spawner that, while the player is in the zone, makes an ice block of blockTiles (16-pixel tiles, one of the
        /// spawner's sizes) appear at spawnPoint (the block's middle) every few seconds and pushes it in pushDirection:
        /// the block slides until it meets a wall, and explodes.
        /// </summary>
        public static TestIceBlockSpawner AddIceBlockSpawner(GameObject parent, string name, Rect zone, Vector2Int spawnPoint, Vector2 pushDirection,
            Vector2Int blockTiles)
        {
            var spawner = Child<TestIceBlockSpawner>(parent, name);
            Transform spawn = Point(spawner.gameObject, "SpawnPoint", spawnPoint);
            Type blockTypes = typeof(TestIceBlockSpawner).GetNestedType("BlockTypes", BindingFlags.NonPublic);
            SpriteAnimator explosionPrefab = SpriteAnimatorPrefab("IceBlockExplosion", "Explode");
            Rigidbody2D debrisPrefab = IceDebrisPrefab();
            foreach (string blockType in Enum.GetNames(blockTypes))
            {
                int[] tiles = blockType.Substring("Size".Length).Split('x').Select(int.Parse).ToArray();
                EngineLoop.SetSerializedField(spawner, "Block" + blockType + "Prefab",
                    IceBlockPrefab(new Vector2Int(tiles[0] * PixelsPerUnit, tiles[1] * PixelsPerUnit), explosionPrefab, debrisPrefab));
            }

            EngineLoop.SetSerializedField(spawner, "trigger", TriggerZone(spawner.gameObject, "Zone", zone, 1 << PlayerLayer));
            EngineLoop.SetSerializedField(spawner, "spawnerAnimator", AddSpriteAnimator(spawn.gameObject, false, "Idle", "Active"));
            EngineLoop.SetSerializedField(spawner, "spawnPoint", spawn);
            EngineLoop.SetSerializedField(spawner, "pushForce", 300f);
            EngineLoop.SetSerializedField(spawner, "pushDirection", pushDirection);
            EngineLoop.SetSerializedField(spawner, "spawnTime", 2f);
            EngineLoop.SetSerializedField(spawner, "blockType", Enum.Parse(blockTypes, "Size" + blockTiles.x + "x" + blockTiles.y));
            EngineLoop.SetSerializedField(spawner, "animationTime", 0.5f);
            EngineLoop.SetSerializedField(spawner, "preSpawnAnimationTime", 0.5f);
            EngineLoop.SetSerializedField(spawner, "iceSpawnParticlesPrefab", HitVisualEffectPrefab("IceSpawnParticle", "Particle1", "Particle2", "Particle3"));
            EngineLoop.SetSerializedField(spawner, "particlesPoolRoot", Child(spawner.gameObject, "ParticlesPool"));
            EngineLoop.SetSerializedField(spawner, "poolCapacity", 4);
            EngineLoop.SetSerializedField(spawner, "particlesPositions", new List<Transform>
            {
                Point(spawn.gameObject, "ParticleLeft", new Vector2Int(spawnPoint.x - 8, spawnPoint.y)),
                Point(spawn.gameObject, "ParticleRight", new Vector2Int(spawnPoint.x + 8, spawnPoint.y))
            });
            EngineLoop.SetSerializedField(spawner, "particleSpawnTime", 0.1f);
            return spawner;
        }

        // A solid block of the size on the moving platform layer (riders are carried), its middle at its position, sliding
        // without gravity until its side rays meet the terrain.
        private static TestIceBlock IceBlockPrefab(Vector2Int size, SpriteAnimator explosionPrefab, Rigidbody2D debrisPrefab)
        {
            GameObject prefab = EngineLoop.CreatePrefab("IceBlock" + size.x / PixelsPerUnit + "x" + size.y / PixelsPerUnit);
            prefab.layer = MovingPlatformLayer;
            var rigidBody = prefab.AddComponent<Rigidbody2D>();
            rigidBody.gravityScale = 0f;
            prefab.AddComponent<BoxCollider2D>();
            prefab.AddComponent<PixelPerfectTransform>();
            var box = prefab.AddComponent<PixelPerfectBoxCollider2D>();
            box.PixelSize = size;
            var block = prefab.AddComponent<TestIceBlock>();
            EngineLoop.SetSerializedField(block, "rigidBody2D", rigidBody);
            EngineLoop.SetSerializedField(block, "blockCollider", box);
            EngineLoop.SetSerializedField(block, "blockSprite", Child<SpriteRenderer>(prefab, "Graphics"));
            EngineLoop.SetSerializedField(block, "audioPoint", prefab.transform);
            EngineLoop.SetSerializedField(block, "spawnTime", 0.5f);
            EngineLoop.SetSerializedField(block, "flickerTime", 0.05f);
            // Its side rays reach 3 pixels out, more than a step's slide (2 pixels), so no wall slips between two steps.
            PixelPerfectRaycast2D leftRays = RayFan(prefab, "RaycastLeft", Vector2Directions.Left, size.y, PixelPosition(-size.x / 2, 0) + HalfPixelRight());
            PixelPerfectRaycast2D rightRays = RayFan(prefab, "RaycastRight", Vector2Directions.Right, size.y, PixelPosition(size.x / 2, 0) - HalfPixelRight());
            EngineLoop.SetSerializedField(leftRays, "rayDistance", 3);
            EngineLoop.SetSerializedField(rightRays, "rayDistance", 3);
            EngineLoop.SetSerializedField(block, "leftRaycasts", new List<PixelPerfectRaycast2D> { leftRays });
            EngineLoop.SetSerializedField(block, "rightRaycast", new List<PixelPerfectRaycast2D> { rightRays });
            EngineLoop.SetSerializedField(block, "checkForCollisionLayerMask", (LayerMask)(1 << TerrainLayer));
            EngineLoop.SetSerializedField(block, "explosionsPositions", new List<Transform>
            {
                Point(prefab, "ExplosionLeft", new Vector2Int(-size.x / 4, 0)),
                Point(prefab, "ExplosionRight", new Vector2Int(size.x / 4, 0))
            });
            EngineLoop.SetSerializedField(block, "explosionPrefab", explosionPrefab);
            EngineLoop.SetSerializedField(block, "explosionsQuantity", 3);
            EngineLoop.SetSerializedField(block, "explosionTime", 0.6f);
            EngineLoop.SetSerializedField(block, "debrisParticlesPrefabs", new List<Rigidbody2D> { debrisPrefab });
            EngineLoop.SetSerializedField(block, "originPosition", prefab.transform);
            EngineLoop.SetSerializedField(block, "debrisQuantity", new MinMaxInt { min = 2, max = 4 });
            EngineLoop.SetSerializedField(block, "debrisLaunchForce", new Vector2(100f, 300f));
            return block;
        }

        private static Rigidbody2D IceDebrisPrefab()
        {
            GameObject prefab = EngineLoop.CreatePrefab("IceDebris");
            prefab.AddComponent<SpriteRenderer>().sprite = BlankSprite("IceDebris");
            return prefab.AddComponent<Rigidbody2D>();
        }

        //**************************************************
        // WATER
        //**************************************************

        /// <summary>
        /// Drops falling from each origin (a few pixels either side of it, every half second to second): a drop splashes
        /// where it meets the terrain, the player or a pond, and goes back into the pool.
        /// </summary>
        public static TestWaterDropController AddWaterDrops(GameObject parent, params Vector2Int[] origins)
        {
            var controller = Child<TestWaterDropController>(parent, "WaterDrops");
            List<TestWaterDropOrigin> dropOrigins = origins.Select((origin, index) =>
            {
                var dropOrigin = Point(controller.gameObject, "Origin" + index, origin).gameObject.AddComponent<TestWaterDropOrigin>();
                EngineLoop.SetSerializedField(dropOrigin, "drippingPositionRange", new MinMaxFloat { min = -4f / PixelsPerUnit, max = 4f / PixelsPerUnit });
                EngineLoop.SetSerializedField(dropOrigin, "drippingFrecuencyRange", new MinMaxFloat { min = 0.5f, max = 1f });
                return dropOrigin;
            }).ToList();
            EngineLoop.SetSerializedField(controller, "dropsPoolRoot", Child(controller.gameObject, "DropsPool"));
            EngineLoop.SetSerializedField(controller, "splashesPoolRoot", Child(controller.gameObject, "SplashesPool"));
            EngineLoop.SetSerializedField(controller, "dropPrefab", WaterDropPrefab());
            EngineLoop.SetSerializedField(controller, "splashPrefab", SpriteAnimatorPrefab("WaterSplash", "Splash1", "Splash2", "Splash3"));
            EngineLoop.SetSerializedField(controller, "dropsOrigins", dropOrigins);
            EngineLoop.SetSerializedField(controller, "dropsPoolCapacity", 4);
            return controller;
        }

        // A 2 x 4 pixel drop falling under gravity.
        private static TestWaterDrop WaterDropPrefab()
        {
            GameObject prefab = EngineLoop.CreatePrefab("WaterDrop");
            prefab.AddComponent<Rigidbody2D>();
            var box = prefab.AddComponent<BoxCollider2D>();
            box.size = new Vector2(2, 4) / PixelsPerUnit;
            var drop = prefab.AddComponent<TestWaterDrop>();
            EngineLoop.SetSerializedField(drop, "dropAnimator", AddSpriteAnimator(prefab, false, "WaterDrop1", "WaterDrop2"));
            EngineLoop.SetSerializedField(drop, "boxCollider2D", box);
            EngineLoop.SetSerializedField(drop, "detectNormalCollisionLayerMask", (LayerMask)(1 << TerrainLayer));
            EngineLoop.SetSerializedField(drop, "detectSpecialCollisionLayerMask", (LayerMask)(1 << PlayerLayer));
            EngineLoop.SetSerializedField(drop, "detectTriggerCollisionLayerMask", (LayerMask)(1 << WaterLayer));
            return drop;
        }

        /// <summary>Water over the area: whatever body of the player or an enemy goes in splashes, and splashes as it moves through.</summary>
        public static TestWaterPond AddWaterPond(GameObject parent, Rect area)
        {
            var pond = PixelBox(parent, "WaterPond", WaterLayer, area, true).gameObject.AddComponent<TestWaterPond>();
            GameObject splasherPrefab = EngineLoop.CreatePrefab("WaterSplasher");
            var splasher = splasherPrefab.AddComponent<TestWaterSplasher>();
            EngineLoop.SetSerializedField(splasher, "spriteAnimator", AddSpriteAnimator(splasherPrefab, false, "Splash1", "Splash2", "Splash3"));
            EngineLoop.SetSerializedField(splasher, "afterSplashDelay", 0.2f);
            EngineLoop.SetSerializedField(pond, "splasherPrefab", splasher);
            EngineLoop.SetSerializedField(pond, "splashPositionOffsetX", 0.5f);
            EngineLoop.SetSerializedField(pond, "detectionLayerMask", (LayerMask)((1 << PlayerLayer) | (1 << EnemyLayer)));
            return pond;
        }

        //**************************************************
        // MAGMA
        //**************************************************

        /// <summary>
        /// What the player prefab holds for the magma ball: the ball (a circle a pixel past the body all round, touching
        /// anything solid kills it) with its trail, and the ball's speeds.
        /// </summary>
        public static void AddMagmaSpring(Player player)
        {
            GameObject prefab = EngineLoop.CreatePrefab("MagmaSpring");
            prefab.layer = PlayerLayer;
            prefab.tag = MagmaSpringTag;
            var circle = prefab.AddComponent<CircleCollider2D>();
            circle.offset = PixelPosition(0, 12);
            circle.radius = 13f / PixelsPerUnit;
            var collision = prefab.AddComponent<TestOnCollision2DAction>();
            EngineLoop.SetSerializedField(collision, "layerMask", new OptionalLayerMask
            {
                UseValue = true,
                Value = (1 << TerrainLayer) | (1 << IceLayer) | (1 << MovingPlatformLayer)
            });
            var spring = prefab.AddComponent<TestMagmaSpring>();
            EngineLoop.SetSerializedField(spring, "animator", AddSpriteAnimator(prefab, false, "Start", "StartToIdle", "Idle"));
            EngineLoop.SetSerializedField(spring, "springCollider", circle);
            EngineLoop.SetSerializedField(spring, "springCollision", collision);
            EngineLoop.SetSerializedField(spring, "trailEffectPrefab", HitVisualEffectPrefab("MagmaTrailEffect", "MagmaEffect1", "MagmaEffect2"));
            EngineLoop.SetSerializedField(spring, "effectsPoolCapacity", 6);
            EngineLoop.SetSerializedField(spring, "trailDistance", 8f / PixelsPerUnit);
            EngineLoop.SetSerializedField(spring, "trailMaxPerpendicularDistance", 0.5f);
            EngineLoop.SetSerializedField(spring, "trailMovementSpeed", 1f);

            EngineLoop.SetSerializedField(player, "magmaSpringPrefab", spring);
            EngineLoop.SetSerializedField(player, "magmaSpringTrailTime", 0.1f);
            EngineLoop.SetSerializedField(player.PlayerMovement, "magmaPipesAnimationsMovementSpeedScale", 1f);
            EngineLoop.SetSerializedField(player.PlayerMovement, "magmaSpringGravityScale", 0.5f);
            EngineLoop.SetSerializedField(player.PlayerMovement, "magmaSpringMovementSpeedScale", 0.8f);
        }

        /// <summary>
        /// The magma mouth of a pipe: the player coming along the pipe into the zone leaves it as the magma ball, drawn out
        /// to exitPoint, and falls from there.
        /// </summary>
        public static TestMagmaSpringPipe AddMagmaSpringPipe(GameObject parent, string name, Collider2D pipeCollider, Rect mouthZone, Vector2Int exitPoint)
        {
            OnTrigger2DAction mouth = TriggerZone(parent, name, mouthZone, 1 << PlayerLayer);
            var pipe = mouth.gameObject.AddComponent<TestMagmaSpringPipe>();
            EngineLoop.SetSerializedField(pipe, "exitPipeTrigger", new OptionalOnTrigger2DAction { UseValue = true, Value = mouth });
            EngineLoop.SetSerializedField(pipe, "pipeCollider", pipeCollider);
            EngineLoop.SetSerializedField(pipe, "exitFinalPosition", Point(pipe.gameObject, "ExitPoint", exitPoint));
            return pipe;
        }

        /// <summary>
        /// The magma mouth of a pipe the ball goes into: the ball coming into the zone is drawn to initialPoint, shrinks, goes
        /// on to finalPoint in the pipe and turns back into the player, who goes along the pipe in the direction.
        /// </summary>
        public static TestMagmaSpringPipe AddMagmaSpringPipeEntrance(GameObject parent, string name, Collider2D pipeCollider, Rect mouthZone,
            Vector2Directions direction, Vector2Int initialPoint, Vector2Int finalPoint)
        {
            OnTrigger2DAction mouth = MagmaBallZone(parent, name, mouthZone);
            var pipe = mouth.gameObject.AddComponent<TestMagmaSpringPipe>();
            EngineLoop.SetSerializedField(pipe, "enterPipeTrigger", new OptionalOnTrigger2DAction { UseValue = true, Value = mouth });
            EngineLoop.SetSerializedField(pipe, "pipeCollider", pipeCollider);
            EngineLoop.SetSerializedField(pipe, "direction", direction);
            EngineLoop.SetSerializedField(pipe, "enterPipeInitialPosition", Point(pipe.gameObject, "InitialPoint", initialPoint));
            EngineLoop.SetSerializedField(pipe, "enterPipeFinalPosition", Point(pipe.gameObject, "FinalPoint", finalPoint));
            return pipe;
        }

        /// <summary>Magma over the area: the magma ball falling in is thrown back up with a small explosion.</summary>
        public static TestMagma AddMagma(GameObject parent, Rect area)
        {
            OnTrigger2DAction trigger = MagmaBallZone(parent, "Magma", area);
            var magma = trigger.gameObject.AddComponent<TestMagma>();
            EngineLoop.SetSerializedField(magma, "springTrigger", trigger);
            EngineLoop.SetSerializedField(magma, "pushDirection", Vector2.up);
            EngineLoop.SetSerializedField(magma, "pushForce", 600f);
            EngineLoop.SetSerializedField(magma, "pushForceTime", 0.2f);
            return magma;
        }

        /// <summary>A trigger over the area that reports the magma ball (by its tag) entering and leaving it.</summary>
        private static OnTrigger2DAction MagmaBallZone(GameObject parent, string name, Rect area)
        {
            var trigger = PixelBox(parent, name, TriggerLayer, area, true).gameObject.AddComponent<OnTrigger2DAction>();
            var tag = new Tag();
            EngineLoop.SetSerializedField(tag, "value", MagmaSpringTag);
            EngineLoop.SetSerializedField(trigger, "objectTag", tag);
            return trigger;
        }

        //**************************************************
        // RISING LAVA
        //**************************************************

        /// <summary>
        /// Lava over the area, deadly to the player, with a tile on its top each 16 pixels: the player entering startZone
        /// makes it rise until its top is at topY, entering stopZone halts it.
        /// </summary>
        public static TestRisingLava AddRisingLava(GameObject parent, string name, Rect area, Rect startZone, Rect stopZone, int topY)
        {
            var lava = Child<TestRisingLava>(parent, name);
            GameObject root = Point(lava.gameObject, "LavaRoot", new Vector2Int((int)area.center.x, (int)area.yMax)).gameObject;
            var rootTransform = root.AddComponent<PixelPerfectTransform>();
            DeathPit pit = AddDeathPit(root, area);
            List<SpriteAnimator> tiles = Enumerable.Range(0, (int)area.width / PixelsPerUnit).Select(tile =>
            {
                GameObject tileObject = Point(root, "Tile" + tile, new Vector2Int((int)area.xMin + tile * PixelsPerUnit + PixelsPerUnit / 2, (int)area.yMax - 8)).gameObject;
                return AddSpriteAnimator(tileObject, false, "Idle");
            }).ToList();
            EngineLoop.SetSerializedField(lava, "lavaTileRoot", rootTransform);
            EngineLoop.SetSerializedField(lava, "lavaCollider", pit.GetComponent<PixelPerfectBoxCollider2D>());
            EngineLoop.SetSerializedField(lava, "startTrigger", TriggerZone(lava.gameObject, "StartZone", startZone, 1 << PlayerLayer));
            EngineLoop.SetSerializedField(lava, "stopTrigger", TriggerZone(lava.gameObject, "StopZone", stopZone, 1 << PlayerLayer));
            EngineLoop.SetSerializedField(lava, "lavaTiles", tiles);
            EngineLoop.SetSerializedField(lava, "movementPoints", new List<Transform> { Point(lava.gameObject, "Top", new Vector2Int((int)area.center.x, topY)) });
            EngineLoop.SetSerializedField(lava, "movementSpeed", 2f);
            return lava;
        }

        //**************************************************
        // MAGMA SHINE
        //**************************************************

        /// <summary>
        /// A shine centred on the camera while the player is in the zone: eight particles on a line through the camera's
        /// middle, the far ones reaching towards the player.
        /// </summary>
        public static TestMagmaShine AddMagmaShine(GameObject parent, Rect zone, Transform cameraTransform)
        {
            OnTrigger2DAction trigger = TriggerZone(parent, "MagmaShineZone", zone, 1 << PlayerLayer);
            var shine = trigger.gameObject.AddComponent<TestMagmaShine>();
            var shineTransform = Child<PixelPerfectTransform>(shine.gameObject, "Shine");
            float[] radii = { -5f, -4f, -3f, -2f, 2f, 3f, 4f, 5f };
            EngineLoop.SetSerializedField(shine, "triggerField", trigger);
            EngineLoop.SetSerializedField(shine, "shineTransform", shineTransform);
            EngineLoop.SetSerializedField(shine, "cameraTransform", cameraTransform);
            EngineLoop.SetSerializedField(shine, "maxHeight", 3f);
            EngineLoop.SetSerializedField(shine, "minHeight", -3f);
            EngineLoop.SetSerializedField(shine, "shineParticles", radii.Select((radius, index) =>
                AddSpriteAnimator(Child(shineTransform.gameObject, "Shine" + (index + 1)), false, "Shine1", "Shine2", "Shine3", "Shine4")).ToList());
            EngineLoop.SetSerializedField(shine, "particlesRadius", radii.ToList());
            return shine;
        }
    }

    /// <summary>
    /// The host's report of a water scene (like the "== Player" lines): each splash shown, of a drop or round a body in a
    /// pond, with its clip and its position in pixels.
    /// </summary>
    public sealed class WaterActivityLog : MonoBehaviour
    {
        private readonly Dictionary<SpriteAnimator, string> shownClips = new Dictionary<SpriteAnimator, string>();

        private void LateUpdate()
        {
            foreach (SpriteAnimator splash in FindObjectsOfType<SpriteAnimator>().Where(animator => animator.CurrentAnimationName.StartsWith("Splash")))
            {
                string clip = splash.VisualSpriteAnimatorImplementation.IsShowingSprite ? splash.CurrentAnimationName : null;
                if (shownClips.TryGetValue(splash, out string shownClip) && shownClip == clip)
                {
                    continue;
                }
                shownClips[splash] = clip;
                if (clip != null)
                {
                    Vector3 pixels = splash.transform.position * GameHost.PixelsPerUnit;
                    Console.WriteLine($"== Splash {clip} at ({Mathf.RoundToInt(pixels.x)}, {Mathf.RoundToInt(pixels.y)}) px, {Time.time:0.00}s");
                }
            }
        }
    }

    /// <summary>
    /// The host's report of the hazards that no sound shows: a rising lava starting and stopping, with its top in pixels,
    /// and loose bridge rocks dropping.
    /// </summary>
    public sealed class HazardActivityLog : MonoBehaviour
    {
        private static readonly FieldInfo IsMovingField = typeof(TestRisingLava).GetField("isMoving", BindingFlags.Instance | BindingFlags.NonPublic);
        private readonly Dictionary<TestRisingLava, bool> movingLavas = new Dictionary<TestRisingLava, bool>();
        private readonly List<TestBridgeRockDrop> bridges = new List<TestBridgeRockDrop>();

        private void Start()
        {
            foreach (TestRisingLava lava in FindObjectsOfType<TestRisingLava>())
            {
                movingLavas[lava] = false;
            }
            bridges.AddRange(FindObjectsOfType<TestBridgeRockDrop>());
        }

        private void LateUpdate()
        {
            foreach (TestRisingLava lava in movingLavas.Keys.ToList())
            {
                bool isMoving = (bool)IsMovingField.GetValue(lava);
                if (movingLavas[lava] != isMoving)
                {
                    int top = Mathf.RoundToInt(lava.transform.Find("LavaRoot").position.y * GameHost.PixelsPerUnit);
                    Console.WriteLine($"== Lava {lava.name} {(isMoving ? "rising" : "stopped")}, its top at {top} px, {Time.time:0.00}s");
                }
                movingLavas[lava] = isMoving;
            }
            for (int dropped = bridges.RemoveAll(bridge => bridge == null); dropped > 0; dropped--)
            {
                Console.WriteLine($"== Bridge rocks dropped, {Time.time:0.00}s");
            }
        }
    }
}
