using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using UnityEngine.Events;
using static ObveRio.LinkedMask.Host.Placeholders;

namespace ObveRio.LinkedMask.Host
{
    /// <summary>
    /// The level's props and scripted events: prop rocks that may drop a heart, the health upgrade, the mask-fall event
    /// with its birds, the shrine, the breaking bridge rocks, the spin-button door, the ancient-door event, and the
    /// designers' triggers and timers with their UnityEvents; each built by one helper that the stage sections and the
    /// sandbox scenes share, and the sandbox scenes of the mask fall, the prop rocks and the broken bridge. Areas are in
    /// pixels.
    /// </summary>
    public static partial class GameHost
    {
        public const string TestMaskFallScene = "TestMaskFallScreen";
        public const string TestPropRocksScene = "TestPropRocksScreen";
        public const string TestBrokenBridgeScene = "TestBrokenBridgeScreen";

        static partial void RegisterEventScenes()
        {
            RegisterScene(TestMaskFallScene, BuildTestMaskFallScene);
            RegisterScene(TestPropRocksScene, BuildTestPropRocksScene);
            RegisterScene(TestBrokenBridgeScene, BuildTestBrokenBridgeScene);
        }

        //**************************************************
        // SANDBOX SCENES
        //**************************************************

        // The mask on a ledge to the right of the start; walking on loosens it, then drops it and scares the birds.
        private static void BuildTestMaskFallScene()
        {
            PlayerSandbox sandbox = BuildPlayerSandbox<TestMaskFallScreenEngine>(SandboxRoomArea);
            EngineLoop.SetSerializedField(sandbox.Engine, "maskFall", AddMaskFall(sandbox.GameArea, new Vector2Int(128, 64), new Rect(32, 0, 16, 32),
                new Rect(96, 0, 16, 32)));
        }

        // Three rocks on the floor to the right of the start.
        private static void BuildTestPropRocksScene()
        {
            PlayerSandbox sandbox = BuildPlayerSandbox<TestPropRocksScreenEngine>(SandboxRoomArea);
            for (int rock = 0; rock < 3; rock++)
            {
                AddPropRock(sandbox.GameArea, "PropRock" + rock, new Rect(48 + rock * 48, 0, 16, 16), 0.5f);
            }
        }

        // The start on a ledge; to its right the broken bridge rocks over a pit, then the other ledge.
        private static void BuildTestBrokenBridgeScene()
        {
            PlayerSandbox sandbox = BuildPlayerSandbox<TestBrokenBridgeScreenEngine>(new Rect(-192, -64, 704, 280));
            AddTerrain(sandbox.GameArea, "LeftLedge", new Rect(-192, -64, 224, 64));
            AddBridgeRockDrop(sandbox.GameArea, sandbox.Player, new Rect(32, -16, 64, 16), true);
            AddTerrain(sandbox.GameArea, "RightLedge", new Rect(96, -64, 416, 64));
        }

        //**************************************************
        // PROP ROCKS AND THEIR HEART
        //**************************************************

        /// <summary>
        /// A rock over the area that the player's attacks hit (the attackable layer): each hit cracks it, the last one
        /// blows it up, throwing debris, and with the probability drops a heart that heals whoever takes it.
        /// </summary>
        public static TestPropRock AddPropRock(GameObject parent, string name, Rect area, float healthDropProbability)
        {
            PixelPerfectBoxCollider2D box = PixelBox(parent, name, EnemyLayer, area, false);
            GameObject root = box.gameObject;
            var rock = root.AddComponent<TestPropRock>();
            EngineLoop.SetSerializedField(rock, "animator", AddSpriteAnimator(Child(root, "Graphics"), false, "Idle"));
            EngineLoop.SetSerializedField(rock, "explosionsPositions", new List<Transform>
            {
                Point(root, "ExplosionLeft", new Vector2Int((int)area.xMin + 4, (int)area.center.y)),
                Point(root, "ExplosionRight", new Vector2Int((int)area.xMax - 4, (int)area.center.y))
            });
            EngineLoop.SetSerializedField(rock, "boxCollider2D", box.UnityBoxCollider2D);
            EngineLoop.SetSerializedField(rock, "debrisParticlesPrefabs", new List<Rigidbody2D> { DebrisPrefab("PropRockDebris1"), DebrisPrefab("PropRockDebris2") });
            EngineLoop.SetSerializedField(rock, "explosionPrefab", SpriteAnimatorPrefab("PropRockExplosion", "Explode"));
            EngineLoop.SetSerializedField(rock, "audioPoint", root.transform);
            EngineLoop.SetSerializedField(rock, "healthDropPrefab", HeartPrefab());
            EngineLoop.SetSerializedField(rock, "healthDropProbability", healthDropProbability);
            EngineLoop.SetSerializedField(rock, "health", 2);
            EngineLoop.SetSerializedField(rock, "explosionsQuantity", 3);
            EngineLoop.SetSerializedField(rock, "explosionTime", 0.6f);
            EngineLoop.SetSerializedField(rock, "flickerTime", 0.05f);
            EngineLoop.SetSerializedField(rock, "originPosition", root.transform);
            EngineLoop.SetSerializedField(rock, "debrisQuantity", new MinMaxInt { min = 2, max = 4 });
            EngineLoop.SetSerializedField(rock, "debrisLaunchForce", new Vector2(120f, 480f));
            return rock;
        }

        // A piece of debris thrown up by a launch force and left to gravity.
        private static Rigidbody2D DebrisPrefab(string name)
        {
            GameObject prefab = EngineLoop.CreatePrefab(name);
            prefab.AddComponent<SpriteRenderer>().sprite = BlankSprite(name);
            return prefab.AddComponent<Rigidbody2D>();
        }

        // A heart, its feet at its position: it pops up a tile, falls to the terrain below, gives off health particles,
        // and flickers away after five seconds; the player touching it takes its point of health.
        private static TestHealthRecoveryItem HeartPrefab()
        {
            GameObject prefab = EngineLoop.CreatePrefab("HealthRecoveryItem");
            var heart = prefab.AddComponent<TestHealthRecoveryItem>();
            EngineLoop.SetSerializedField(heart, "onTrigger2DAction", TriggerZone(prefab, "PickUpZone", new Rect(-6, 0, 12, 12), 1 << PlayerLayer));
            EngineLoop.SetSerializedField(heart, "heartAnimator", AddSpriteAnimator(Child(prefab, "Graphics"), false, "Idle"));
            EngineLoop.SetSerializedField(heart, "audioPoint", prefab.transform);
            EngineLoop.SetSerializedField(heart, "effectSpawnPositions", new List<Transform>
            {
                Point(prefab, "EffectLeft", new Vector2Int(-4, 8)), Point(prefab, "EffectRight", new Vector2Int(4, 8))
            });
            EngineLoop.SetSerializedField(heart, "pixelTransform", prefab.AddComponent<PixelPerfectTransform>());
            EngineLoop.SetSerializedField(heart, "healthRecoveryValue", 1);
            EngineLoop.SetSerializedField(heart, "spawnParticleTime", 0.3f);
            EngineLoop.SetSerializedField(heart, "particlesVelocity", 0.5f);
            EngineLoop.SetSerializedField(heart, "particleEffectAnimationDurationScale", 1f);
            EngineLoop.SetSerializedField(heart, "raycastPosition", new List<Transform>
            {
                Point(prefab, "RayLeft", new Vector2Int(-4, 0)), Point(prefab, "RayRight", new Vector2Int(4, 0))
            });
            EngineLoop.SetSerializedField(heart, "terrainLayerMask", (LayerMask)(1 << TerrainLayer));
            EngineLoop.SetSerializedField(heart, "moveUpAnimationCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
            EngineLoop.SetSerializedField(heart, "moveUpTime", 0.2f);
            EngineLoop.SetSerializedField(heart, "moveUpDistance", 1f);
            EngineLoop.SetSerializedField(heart, "maxFallDistance", 4f);
            EngineLoop.SetSerializedField(heart, "despawnTime", 5f);
            EngineLoop.SetSerializedField(heart, "fallSpeed", 6f);
            EngineLoop.SetSerializedField(heart, "flickerTime", 0.05f);
            EngineLoop.SetSerializedField(heart, "totalFlickerTime", 1f);
            return heart;
        }

        //**************************************************
        // HEALTH UPGRADE
        //**************************************************

        /// <summary>A health upgrade standing at position: the player touching it gets a point more of health, for good.</summary>
        public static HealthUpgradeItem AddHealthUpgradeItem(GameObject parent, Vector2Int position)
        {
            OnTrigger2DAction trigger = TriggerZone(parent, "HealthUpgrade", new Rect(position.x - 8, position.y, 16, 16), 1 << PlayerLayer);
            var item = trigger.gameObject.AddComponent<HealthUpgradeItem>();
            EngineLoop.SetSerializedField(item, "onTrigger2DAction", trigger);
            EngineLoop.SetSerializedField(item, "animator", AddSpriteAnimator(Child(item.gameObject, "Graphics"), false, "Idle"));
            EngineLoop.SetSerializedField(item, "audioPoint", item.transform);
            return item;
        }

        //**************************************************
        // MASK FALL
        //**************************************************

        /// <summary>
        /// A mask lying at the position: the player walking into the first zone loosens it, into the second drops it; when it
        /// hits the ground, the four birds sitting to its right on the zones' floor fly off up and away.
        /// </summary>
        public static TestMaskFall AddMaskFall(GameObject parent, Vector2Int mask, Rect looseZone, Rect dropZone)
        {
            var maskFall = Child<TestMaskFall>(parent, "MaskFall");
            int floor = (int)looseZone.yMin;
            Transform maskTransform = Point(maskFall.gameObject, "Mask", mask);
            GameObject maskObject = maskTransform.gameObject;
            maskObject.AddComponent<Rigidbody2D>().simulated = false;

            Transform birds = Point(maskFall.gameObject, "Birds", new Vector2Int(mask.x + 32, floor));
            List<SpriteAnimator> birdAnimators = Enumerable.Range(0, 4).Select(bird =>
            {
                SpriteAnimator animator = AddSpriteAnimator(Child(birds.gameObject, "Bird" + bird), false, "Bird1", "Bird2", "Bird3", "Bird4", "BirdEnd");
                animator.transform.localPosition = PixelPosition(bird * 8, bird % 2 * 4);
                return animator;
            }).ToList();

            EngineLoop.SetSerializedField(maskFall, "looseMaskTrigger", TriggerZone(maskFall.gameObject, "LooseMaskZone", looseZone, 1 << PlayerLayer));
            EngineLoop.SetSerializedField(maskFall, "dropMaskTrigger", TriggerZone(maskFall.gameObject, "DropMaskZone", dropZone, 1 << PlayerLayer));
            EngineLoop.SetSerializedField(maskFall, "maskAnimator", AddSpriteAnimator(maskObject, false, "First", "AfterJump"));
            EngineLoop.SetSerializedField(maskFall, "maskTrailAnimator", AddSpriteAnimator(Child(maskObject, "Trail"), false, "Particle"));
            EngineLoop.SetSerializedField(maskFall, "birds", birds);
            EngineLoop.SetSerializedField(maskFall, "birdsSpritesCollection", birdAnimators);
            EngineLoop.SetSerializedField(maskFall, "maskRigidbody", maskObject.AddComponent<PixelPerfectRigidbody2D>());
            EngineLoop.SetSerializedField(maskFall, "birdsMovementTarget", Point(maskFall.gameObject, "BirdsTarget", new Vector2Int(mask.x + 224, floor + 128)));
            EngineLoop.SetSerializedField(maskFall, "audioPoint", maskTransform);
            EngineLoop.SetSerializedField(maskFall, "maskFallTimerTime", 0.5f);
            EngineLoop.SetSerializedField(maskFall, "birdsSpeed", 6f);
            EngineLoop.SetSerializedField(maskFall, "birdsEndIntervalSpeed", 0.1f);
            EngineLoop.SetSerializedField(maskFall, "birdsHideTime", 0.5f);
            EngineLoop.SetSerializedField(maskFall, "farPoint", 3);
            // The flock's climb in units a frame, fading out over its first two seconds.
            EngineLoop.SetSerializedField(maskFall, "birdsCurvedPath", new AnimationCurve(new Keyframe(0f, 0.04f), new Keyframe(2f, 0f)));
            EngineLoop.SetSerializedField(maskFall, "birdsCurveSpeed", 1f);
            return maskFall;
        }

        //**************************************************
        // SHRINE
        //**************************************************

        /// <summary>A shrine over the area: while the player is in it a prompt shows above it, and Up opens its text box with the lines.</summary>
        public static TestShrine AddShrine(GameObject parent, Rect area, params string[] lines)
        {
            OnTrigger2DAction trigger = TriggerZone(parent, "Shrine", area, 1 << PlayerLayer);
            var shrine = trigger.gameObject.AddComponent<TestShrine>();
            var textBox = new TextBoxData();
            EngineLoop.SetSerializedField(textBox, "lines", lines.ToList());
            EngineLoop.SetSerializedField(shrine, "triggerField", trigger);
            EngineLoop.SetSerializedField(shrine, "textBoxData", textBox);
            EngineLoop.SetSerializedField(shrine, "promptPrefab", SpriteAnimatorPrefab("ShrinePrompt", "Idle"));
            EngineLoop.SetSerializedField(shrine, "promptPosition", Point(shrine.gameObject, "PromptPosition", new Vector2Int((int)area.center.x, (int)area.yMax + 8)));
            return shrine;
        }

        //**************************************************
        // BREAKING BRIDGE ROCKS
        //**************************************************

        /// <summary>
        /// Loose bridge rocks over the area, solid to walk on: the player jumping off them while moving the way it is
        /// detected looking (right or left) breaks them into debris, and they are gone.
        /// </summary>
        public static TestBridgeRockDrop AddBridgeRockDrop(GameObject parent, Player player, Rect area, bool isDetectedLookingRight)
        {
            GameObject bridge = PixelBox(parent, "BridgeRocks", TriggerLayer, new Rect(area.xMin, area.yMax, area.width, 32), true).gameObject;
            AddTerrain(bridge, "Rocks", area);
            Transform origin = Point(bridge, "DebrisOrigin", new Vector2Int((int)area.center.x, (int)area.center.y));
            origin.gameObject.AddComponent<SpriteRenderer>().sprite = BlankSprite("BridgeRocks");

            // Its Awake reads the direction, so the fields are set before the object wakes, as a loaded scene's are.
            bridge.SetActive(false);
            var rockDrop = bridge.AddComponent<TestBridgeRockDrop>();
            EngineLoop.SetSerializedField(rockDrop, "player", player);
            EngineLoop.SetSerializedField(rockDrop, "debrisParticlesPrefabs", new List<Rigidbody2D> { DebrisPrefab("BridgeDebris1"), DebrisPrefab("BridgeDebris2") });
            EngineLoop.SetSerializedField(rockDrop, "originPosition", origin);
            EngineLoop.SetSerializedField(rockDrop, "debrisQuantity", new MinMaxInt { min = 3, max = 5 });
            EngineLoop.SetSerializedField(rockDrop, "debrisLaunchForce", new Vector2(120f, 240f));
            EngineLoop.SetSerializedField(rockDrop, "detectionLayerMask", (LayerMask)(1 << PlayerLayer));
            EngineLoop.SetSerializedField(rockDrop, "isDetectedLookingRight", isDetectedLookingRight);
            bridge.SetActive(true);
            return rockDrop;
        }

        //**************************************************
        // SPIN-BUTTON DOOR
        //**************************************************

        /// <summary>
        /// A spin button standing at button (16 x 8 pixels) and the door over the area: the player landing on the button
        /// spins it, each spin raising the door half a tile (the sixth a quarter); it lowers again a step at a time.
        /// </summary>
        public static TestSpinButtonDoorController AddSpinButtonDoor(GameObject parent, Player player, Vector2Int button, Rect doorArea)
        {
            var controller = Child<TestSpinButtonDoorController>(parent, "SpinButtonDoor");
            var buttonArea = new Rect(button.x - 8, button.y, 16, 8);
            PixelPerfectBoxCollider2D buttonCollider = AddTerrain(controller.gameObject, "SpinButton", buttonArea);
            GameObject buttonTop = PixelBox(buttonCollider.gameObject, "JumpableTop", InteractiveLayer, buttonArea, true).gameObject;
            PixelPerfectBoxCollider2D doorCollider = PixelBox(controller.gameObject, "Door", MovingPlatformLayer, doorArea, false);
            var door = doorCollider.gameObject.AddComponent<TestSpinDoor>();
            Vector2Int doorCenter = new Vector2Int((int)doorArea.center.x, (int)doorArea.center.y);
            Transform ceiling = Point(controller.gameObject, "DebrisOrigin", new Vector2Int(doorCenter.x, (int)doorArea.yMax));

            // Every frame of the button keeps its 16 x 8 pixel box.
            var buttonBox = ScriptableObject.CreateInstance<EffectsAnimationCollectionData>();
            EngineLoop.SetSerializedField(buttonBox, "effects", Enumerable.Range(0, 2).Select(frame => new EffectData
            {
                id = frame,
                keyPositions = new List<Vector2> { PixelPosition(-8, -4), PixelPosition(8, 3) }
            }).ToList());

            EngineLoop.SetSerializedField(controller, "player", player);
            EngineLoop.SetSerializedField(controller, "spinButton", AddSpriteAnimator(Child(buttonCollider.gameObject, "Graphics"), false, "1", "2", "3", "4", "5", "6"));
            EngineLoop.SetSerializedField(controller, "spinBottom", AddSpriteAnimator(Child(buttonCollider.gameObject, "Bottom"), false, "Rotation", "Initial"));
            EngineLoop.SetSerializedField(controller, "spinChain", AddSpriteAnimator(Child(controller.gameObject, "Chain"), false, "Chain"));
            EngineLoop.SetSerializedField(controller, "spinChainDoor", AddSpriteAnimator(Child(door.gameObject, "Chain1"), false, "On"));
            EngineLoop.SetSerializedField(controller, "spinChainDoor2", AddSpriteAnimator(Child(door.gameObject, "Chain2"), false, "On"));
            EngineLoop.SetSerializedField(controller, "spinChainDoor3", AddSpriteAnimator(Child(door.gameObject, "Chain3"), false, "On"));
            EngineLoop.SetSerializedField(controller, "jumpableTrigger", buttonTop.AddComponent<InteractiveJumpableTrigger>());
            EngineLoop.SetSerializedField(controller, "door", door);
            EngineLoop.SetSerializedField(controller, "doorTransform", doorCollider.Transform);
            EngineLoop.SetSerializedField(controller, "doorMoveTarget", Point(controller.gameObject, "DoorMoveTarget", doorCenter));
            EngineLoop.SetSerializedField(controller, "spinButtonCollider", buttonCollider);
            EngineLoop.SetSerializedField(controller, "doorCollider", doorCollider);
            EngineLoop.SetSerializedField(controller, "spinButtonEffectData", buttonBox);
            EngineLoop.SetSerializedField(controller, "hitCeiling1EffectPrefab", VisualEffectPrefab<VisualEffect>("DoorCeilingHit1Effect", "HitCeiling"));
            EngineLoop.SetSerializedField(controller, "hitCeiling2EffectPrefab", VisualEffectPrefab<VisualEffect>("DoorCeilingHit2Effect", "HitCeiling"));
            EngineLoop.SetSerializedField(controller, "hitCeilingRockEffectPrefab", SpriteAnimatorPrefab("DoorCeilingRock", "Rocks"));
            EngineLoop.SetSerializedField(controller, "debrisOrigin", ceiling);
            EngineLoop.SetSerializedField(controller, "audioPoint", controller.transform);
            EngineLoop.SetSerializedField(controller, "debufferTime", 1f);
            EngineLoop.SetSerializedField(controller, "bufferSpeed", 0.25f);
            EngineLoop.SetSerializedField(controller, "debufferSpeed", 0.25f);
            EngineLoop.SetSerializedField(controller, "instantDebufferSpeed", 0.1f);
            EngineLoop.SetSerializedField(controller, "chainsSpeedModifier", 1f);
            EngineLoop.SetSerializedField(controller, "fallRocksProbability", 0.5f);
            EngineLoop.SetSerializedField(controller, "maxNumberOfRocks", 3f);
            EngineLoop.SetSerializedField(controller, "maxTimeToFall", 0.3f);
            EngineLoop.SetSerializedField(controller, "minFallTime", 0.5f);
            EngineLoop.SetSerializedField(controller, "maxFallTime", 1f);
            EngineLoop.SetSerializedField(controller, "maxHorizontalDiference", 0.5f);
            EngineLoop.SetSerializedField(controller, "finalFlashes", 3);
            return controller;
        }

        //**************************************************
        // ANCIENT DOOR
        //**************************************************

        /// <summary>
        /// The ancient-door event, its zone 16 pixels wide from start on the floor: the player landing in it is taken over,
        /// the camera held to the screen around the door, walks on to a pedestal (32 pixels on), jumps on it, and the door
        /// behind opens; it then walks out through the door, past a wall at 176 pixels, leaving the current section for the
        /// next one at walkingIn and on to walkingFinal.
        /// </summary>
        public static TestAncientDoorEventController AddAncientDoorEvent(GameObject parent, Player player, TestPixelPerfectCamera2D camera, Vector2Int start,
            GameObject currentSection, GameObject nextSection, Vector2Int walkingIn, Vector2Int walkingFinal)
        {
            var controller = Child<TestAncientDoorEventController>(parent, "AncientDoorEvent");
            int x = start.x;
            int y = start.y;
            var cameraArea = new Rect(x - 64, y - 32, 384, 216);
            AddTerrain(controller.gameObject, "Pedestal", new Rect(x + 64, y, 32, 16));
            PixelPerfectBoxCollider2D wall = AddTerrain(controller.gameObject, "DoorLimit", new Rect(x + 176, y, 16, 96));
            SectionChange sectionChange = AddSectionChange(controller.gameObject, wall, new Rect(x + 224, y, 16, 64), currentSection, nextSection,
                new Vector2Int(x + 200, y), walkingIn, walkingFinal);
            GameObject door = Child(controller.gameObject, "Door");
            door.transform.position = PixelPosition(x + 144, y + 24);

            EngineLoop.SetSerializedField(controller, "player", player);
            EngineLoop.SetSerializedField(controller, "noTransitionNumericBoundaries", AddCameraZone(controller.gameObject, camera, "EventCameraStart", cameraArea));
            EngineLoop.SetSerializedField(controller, "numericBoundaries", AddCameraZone(controller.gameObject, camera, "EventCameraPan", cameraArea));
            EngineLoop.SetSerializedField(controller, "beginEventTrigger", TriggerZone(controller.gameObject, "BeginEventZone", new Rect(x, y, 16, 32), 1 << PlayerLayer));
            EngineLoop.SetSerializedField(controller, "ancientDoor", AddSpriteAnimator(door, false, "Open"));
            EngineLoop.SetSerializedField(controller, "doorShell", AddSpriteAnimator(Child(door, "Shell"), false, "Opening"));
            EngineLoop.SetSerializedField(controller, "pedestalParticles", AddSpriteAnimator(Child(controller.gameObject, "PedestalParticles"), false, "Idle"));
            EngineLoop.SetSerializedField(controller, "ancientDoorSymbol", AddSpriteAnimator(Child(door, "Symbol"), false, "Shine"));
            EngineLoop.SetSerializedField(controller, "pipesGlow1", AddSpriteAnimator(Child(controller.gameObject, "PipesGlow1"), false, "Glow1"));
            EngineLoop.SetSerializedField(controller, "pipesGlow2", AddSpriteAnimator(Child(controller.gameObject, "PipesGlow2"), false, "Glow2"));
            foreach (string dust in new[] { "A", "B" })
            {
                EngineLoop.SetSerializedField(controller, "dustOrigin" + dust, AddSpriteAnimator(Child(door, "Dust" + dust), false, "Dust1", "DustEnd1"));
            }
            foreach (string dust in new[] { "C", "D" })
            {
                EngineLoop.SetSerializedField(controller, "dustOrigin" + dust, AddSpriteAnimator(Child(door, "Dust" + dust), false, "Dust2", "DustEnd2"));
            }
            EngineLoop.SetSerializedField(controller, "sectionChange", sectionChange);
            EngineLoop.SetSerializedField(controller, "playerMovementTargetEntrance", Point(controller.gameObject, "EntranceTarget", new Vector2Int(x + 48, y)));
            EngineLoop.SetSerializedField(controller, "playerMovementTargetExit", Point(controller.gameObject, "ExitTarget", new Vector2Int(x + 160, y)));
            EngineLoop.SetSerializedField(controller, "audioPoint", door.transform);
            EngineLoop.SetSerializedField(controller, "pedestalJumpHorizontalAxis", 0.5f);
            EngineLoop.SetSerializedField(controller, "pedestalJumpForce", 550f);
            EngineLoop.SetSerializedField(controller, "pedestalJumpForceTime", 0.2f);
            EngineLoop.SetSerializedField(controller, "waitTimeBeforeAproach", 0.3f);
            EngineLoop.SetSerializedField(controller, "waitTimeBeforeEnterPedestalJump", 0.3f);
            EngineLoop.SetSerializedField(controller, "waitTimeBeforeParticleAnimation", 0.3f);
            EngineLoop.SetSerializedField(controller, "waitTimeBeforeSymbolAnimation", 0.3f);
            EngineLoop.SetSerializedField(controller, "waitTimeBeforePipesAnimation", 0.3f);
            EngineLoop.SetSerializedField(controller, "waitTimeBeforeDoorAnimation", 0.3f);
            EngineLoop.SetSerializedField(controller, "waitTimeBeforeExitPedestalJump", 0.3f);
            EngineLoop.SetSerializedField(controller, "waitTimeBeforeWalkingAway", 1.2f);
            EngineLoop.SetSerializedField(controller, "dustAnimationScale", 1f);
            EngineLoop.SetSerializedField(controller, "cameraPanningTime", 0.5f);
            return controller;
        }

        //**************************************************
        // SCRIPTING TRIGGERS AND TIMERS
        //**************************************************

        /// <summary>
        /// A zone over the area raising its enter and exit events for colliders with the tag, or for the player's layer when
        /// no tag is given; a one-use zone raises each once until the next checkpoint reset.
        /// </summary>
        public static TestOnTriggerEvent AddEventTrigger(GameObject parent, string name, Rect area, string objectTag, bool isOneUse, UnityAction onEnter,
            UnityAction onExit)
        {
            OnTrigger2DAction trigger = TriggerZone(parent, name, area, 1 << PlayerLayer);
            if (objectTag != null)
            {
                var tag = new Tag();
                EngineLoop.SetSerializedField(tag, "value", objectTag);
                EngineLoop.SetSerializedField(trigger, "objectTag", tag);
                EngineLoop.SetSerializedField(trigger, "layerMask", new OptionalLayerMask());
            }
            var triggerEvent = trigger.gameObject.AddComponent<TestOnTriggerEvent>();
            EngineLoop.SetSerializedField(triggerEvent, "trigger", trigger);
            EngineLoop.SetSerializedField(triggerEvent, "isOneUse", isOneUse);
            EngineLoop.SetSerializedField(triggerEvent, "onTriggerEnter", Event(onEnter));
            EngineLoop.SetSerializedField(triggerEvent, "onTriggerExit", Event(onExit));
            return triggerEvent;
        }

        /// <summary>A timer raising its start event and, time seconds later, its end event; it may start on its own (when play starts) and loop.</summary>
        public static TestEventTimer AddEventTimer(GameObject parent, string name, float time, bool autoStart, bool loopTimer, UnityAction onTimerStart,
            UnityAction onTimerEnd)
        {
            var timer = Child<TestEventTimer>(parent, name);
            EngineLoop.SetSerializedField(timer, "time", time);
            EngineLoop.SetSerializedField(timer, "autoStart", autoStart);
            EngineLoop.SetSerializedField(timer, "loopTimer", loopTimer);
            EngineLoop.SetSerializedField(timer, "onTimerStart", Event(onTimerStart));
            EngineLoop.SetSerializedField(timer, "onTimerEnd", Event(onTimerEnd));
            return timer;
        }

        /// <summary>A zone over the area raising its event whenever anything comes into it.</summary>
        public static TestTriggerAction AddTriggerAction(GameObject parent, string name, Rect area, UnityAction onTriggerEnter)
        {
            var action = PixelBox(parent, name, TriggerLayer, area, true).gameObject.AddComponent<TestTriggerAction>();
            EngineLoop.SetSerializedField(action, "onTriggerEnter", Event(onTriggerEnter));
            return action;
        }

        // A UnityEvent with the call a designer connects to it in the inspector (none when null).
        private static UnityEvent Event(UnityAction call)
        {
            var unityEvent = new UnityEvent();
            if (call != null)
            {
                unityEvent.AddListener(call);
            }
            return unityEvent;
        }
    }
}
