using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using static ObveRio.LinkedMask.Host.Placeholders;
using Vector2Directions = ObveRio.Creator.Extensions.VectorExtensions.Vector2Directions;

namespace ObveRio.LinkedMask.Host
{
    /// <summary>
    /// The platforms of the levels: the chain elevator, the moving platforms and their activation button, the floating
    /// platform, the platform-shooting gun and the sticky roof, and the elevator and moving platform sandbox scenes.
    /// Positions and sizes are in pixels.
    /// </summary>
    public static partial class GameHost
    {
        public const string TestElevatorScene = "TestElevatorScreen";
        public const string TestMovingPlatformScene = "TestMovingPlatformScreen";

        private const int ChainLinkPixels = 8;

        static partial void RegisterPlatformScenes()
        {
            RegisterScene(TestElevatorScene, BuildTestElevatorScene);
            RegisterScene(TestMovingPlatformScene, BuildTestMovingPlatformScene);
        }

        //**************************************************
        // SANDBOX SCENES
        //**************************************************

        // A ledge on the right of the start: one elevator goes up to it, the other down from its far end.
        private static void BuildTestElevatorScene()
        {
            PlayerSandbox sandbox = BuildPlayerSandbox<TestElevatorScreenEngine>(SandboxRoomArea);
            AddTerrain(sandbox.GameArea, "Ledge", new Rect(112, 0, 128, 96));
            EngineLoop.SetSerializedField(sandbox.Engine, "testElevatorOne", AddElevator(sandbox.GameArea, "ElevatorUp", new Rect(64, -8, 48, 8), 96, 200));
            EngineLoop.SetSerializedField(sandbox.Engine, "testElevatorTwo", AddElevator(sandbox.GameArea, "ElevatorDown", new Rect(240, 88, 48, 8), 0, 200));
        }

        // Both started by the button beside the start: a platform going right once from the end of a step, and one going up
        // and down from the floor.
        private static void BuildTestMovingPlatformScene()
        {
            PlayerSandbox sandbox = BuildPlayerSandbox<TestMovingPlatformScreenEngine>(SandboxRoomArea);
            AddTerrain(sandbox.GameArea, "Step", new Rect(48, 0, 48, 16));
            var platforms = new List<TestMovingPlatformSetup>
            {
                AddMovingPlatform(sandbox.GameArea, "RightPlatform", new Vector2Int(48, 8), PlatformTypes.Once, 2f, new Vector2Int(120, 16), new Vector2Int(264, 16)),
                AddMovingPlatform(sandbox.GameArea, "LiftPlatform", new Vector2Int(32, 8), PlatformTypes.PingPong, 2f, new Vector2Int(352, 0), new Vector2Int(352, 96))
            };
            AddMovingPlatformButton(sandbox.GameArea, new Vector2Int(32, 0), platforms.ToArray());
            EngineLoop.SetSerializedField(sandbox.Engine, "platforms", platforms);
        }

        //**************************************************
        // CHAIN ELEVATOR
        //**************************************************

        /// <summary>
        /// A chain elevator: a platform hanging from a fixture at fixtureY, with a button on its middle that sends it until
        /// its top is at targetY (and back, the next time), a death pit under it and one over its rider's head room, and
        /// the links of its chain from its top up to the fixture at its lowest.
        /// </summary>
        public static TestElevator AddElevator(GameObject parent, string name, Rect platformArea, int targetY, int fixtureY)
        {
            var elevator = Child<TestElevator>(parent, name);
            int centerX = (int)platformArea.center.x;
            int top = (int)platformArea.yMax;
            Transform fixture = Point(elevator.gameObject, "Fixture", new Vector2Int(centerX, fixtureY));

            PixelPerfectBoxCollider2D platform = PixelBox(elevator.gameObject, "Platform", MovingPlatformLayer, platformArea, false);
            platform.gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            platform.gameObject.AddComponent<PixelPerfectRigidbody2D>();
            var movingPlatform = platform.gameObject.AddComponent<MovingPlatform>();

            OnTrigger2DAction button = TriggerZone(platform.gameObject, "Button", new Rect(centerX - 8, top, 16, 8), 1 << PlayerLayer);
            int crushedLayers = (1 << PlayerLayer) | (1 << EnemyLayer);
            OnTrigger2DAction bottomDeathTrigger = TriggerZone(platform.gameObject, "DeathPitDown",
                new Rect(platformArea.xMin, platformArea.yMin - 8, platformArea.width, 8), crushedLayers);
            OnTrigger2DAction topDeathTrigger = TriggerZone(platform.gameObject, "DeathPitUp", new Rect(platformArea.xMin, top + 32, platformArea.width, 8), crushedLayers);

            GameObject chain = Child(platform.gameObject, "Chain");
            int lowestTop = Mathf.Min(top, targetY);
            List<TestChainLink> links = Enumerable.Range(0, (fixtureY - lowestTop) / ChainLinkPixels).Select(index =>
            {
                GameObject link = Child(chain, "Link" + index);
                link.transform.position = PixelPosition(centerX, top + index * ChainLinkPixels + ChainLinkPixels / 2);
                link.AddComponent<PixelPerfectTransform>();
                var chainLink = link.AddComponent<TestChainLink>();
                EngineLoop.SetSerializedField(chainLink, "spriteRenderer", link.AddComponent<SpriteRenderer>());
                return chainLink;
            }).ToList();

            EngineLoop.SetSerializedField(elevator, "animator", AddSpriteAnimator(fixture.gameObject, false, "Stopped", "Moving"));
            EngineLoop.SetSerializedField(elevator, "buttonTrigger", button);
            EngineLoop.SetSerializedField(elevator, "movingPlatform", movingPlatform);
            EngineLoop.SetSerializedField(elevator, "elevatorTransform", platform.transform);
            EngineLoop.SetSerializedField(elevator, "elevatorBaseTransform", Point(platform.gameObject, "Base", new Vector2Int(centerX, top)));
            EngineLoop.SetSerializedField(elevator, "targetTransform", Point(elevator.gameObject, "Target", new Vector2Int(centerX, targetY)));
            EngineLoop.SetSerializedField(elevator, "platformSpeed", 6f);
            EngineLoop.SetSerializedField(elevator, "deathPitDownCollider", bottomDeathTrigger.GetComponent<BoxCollider2D>());
            EngineLoop.SetSerializedField(elevator, "bottomDeathTrigger", bottomDeathTrigger);
            EngineLoop.SetSerializedField(elevator, "deathPitUpCollider", topDeathTrigger.GetComponent<BoxCollider2D>());
            EngineLoop.SetSerializedField(elevator, "topDeathTrigger", topDeathTrigger);
            EngineLoop.SetSerializedField(elevator, "buttonCollider", button.GetComponent<PixelPerfectBoxCollider2D>());
            EngineLoop.SetSerializedField(elevator, "fixtureTransform", fixture);
            EngineLoop.SetSerializedField(elevator, "linkChainRoot", chain.transform);
            EngineLoop.SetSerializedField(elevator, "chainLinks", links);
            EngineLoop.SetSerializedField(elevator, "buttonSpriteAnimator", AddSpriteAnimator(Child(button.gameObject, "Graphics"), false, "Idle", "Pressed"));
            EngineLoop.SetSerializedField(elevator, "stopAnimationCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, -1f), new Keyframe(1f, 0f)));
            EngineLoop.SetSerializedField(elevator, "stopAnimationDuration", 0.2f);
            EngineLoop.SetSerializedField(elevator, "stopMovementOffset", 2f / PixelsPerUnit);
            EngineLoop.SetSerializedField(elevator, "buttonAudioPoint", button.transform);
            EngineLoop.SetSerializedField(elevator, "platformAudioPoint", platform.transform);
            EngineLoop.SetSerializedField(elevator, "fixtureAudioPoint", fixture);
            return elevator;
        }

        //**************************************************
        // MOVING PLATFORMS AND THEIR BUTTON
        //**************************************************

        /// <summary>
        /// A platform of the given size that, once started, goes through the waypoints (the middle of its top at each) at
        /// speed units a second, starting at the first: "Off" until turned on, then "On" and "Moving".
        /// </summary>
        public static TestMovingPlatformSetup AddMovingPlatform(GameObject parent, string name, Vector2Int size, PlatformTypes platformType, float speed,
            params Vector2Int[] waypoints)
        {
            GameObject root = Child(parent, name);
            List<Transform> positions = waypoints.Select((waypoint, index) => Point(root, "Waypoint" + index, new Vector2Int(waypoint.x, waypoint.y - size.y / 2)))
                .ToList();
            Rect area = new Rect(waypoints[0].x - size.x / 2, waypoints[0].y - size.y, size.x, size.y);
            PixelPerfectBoxCollider2D box = PixelBox(root, "Platform", MovingPlatformLayer, area, false);
            box.gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            box.gameObject.AddComponent<PixelPerfectRigidbody2D>();
            var platform = box.gameObject.AddComponent<TestMovingPlatformSetup>();
            EngineLoop.SetSerializedField(platform, "platformType", platformType);
            EngineLoop.SetSerializedField(platform, "movementPositionList", new OptionalTransformList { UseValue = true, Value = positions });
            EngineLoop.SetSerializedField(platform, "movementSpeed", speed);
            EngineLoop.SetSerializedField(platform, "animator", AddSpriteAnimator(Child(box.gameObject, "Graphics"), false, "Off", "On", "Moving"));
            return platform;
        }

        /// <summary>A button standing at position: stomping it turns on the platforms.</summary>
        public static TestMovingPlatformActivationButton AddMovingPlatformButton(GameObject parent, Vector2Int position, params TestMovingPlatformSetup[] platforms)
        {
            var button = Child<TestMovingPlatformActivationButton>(parent, "PlatformButton");
            button.transform.position = PixelPosition(position.x, position.y);
            PixelPerfectBoxCollider2D colliderOn = PixelBox(button.gameObject, "ColliderOn", InteractiveLayer, new Rect(position.x - 8, position.y, 16, 8), false);
            PixelPerfectBoxCollider2D colliderOff = PixelBox(button.gameObject, "ColliderOff", InteractiveLayer, new Rect(position.x - 8, position.y, 16, 4), false);
            EngineLoop.SetSerializedField(button, "buttonAnimator", AddSpriteAnimator(Child(button.gameObject, "Graphics"), false, "On", "Off"));
            EngineLoop.SetSerializedField(button, "buttonColliderOn", colliderOn.gameObject.AddComponent<InteractiveJumpableTrigger>());
            EngineLoop.SetSerializedField(button, "buttonColliderOff", colliderOff.gameObject);
            EngineLoop.SetSerializedField(button, "linkedPlatform", platforms.ToList());
            EngineLoop.SetSerializedField(button, "doorButtonAudioPoint", button.transform);
            return button;
        }

        //**************************************************
        // FLOATING PLATFORM
        //**************************************************

        /// <summary>
        /// A platform bobbing over a gap between two walls: while the player is in the zone on either side it slides under
        /// the player, as far as the walls let it.
        /// </summary>
        public static TestFloatingPlatform AddFloatingPlatform(GameObject parent, string name, Rect platformArea, PixelPerfectBoxCollider2D leftWall,
            Rect leftZone, PixelPerfectBoxCollider2D rightWall, Rect rightZone)
        {
            GameObject root = Child(parent, name);
            root.transform.position = PixelPosition((int)platformArea.center.x, (int)platformArea.center.y);
            PixelPerfectBoxCollider2D box = PixelBox(root, "Platform", MovingPlatformLayer, platformArea, false);
            var platform = box.gameObject.AddComponent<TestFloatingPlatform>();
            int halfWidth = (int)platformArea.width / 2;
            EngineLoop.SetSerializedField(platform, "platformCollider", box);
            EngineLoop.SetSerializedField(platform, "platformTransform", box.GetComponent<PixelPerfectTransform>());
            EngineLoop.SetSerializedField(platform, "animator", AddSpriteAnimator(Child(box.gameObject, "Graphics"), false, "Idle"));
            EngineLoop.SetSerializedField(platform, "leftCollider", leftWall);
            EngineLoop.SetSerializedField(platform, "leftTrigger", TriggerZone(root, "LeftZone", leftZone, 1 << PlayerLayer));
            EngineLoop.SetSerializedField(platform, "leftRaycast", RayFan(box.gameObject, "RaycastLeft", Vector2Directions.Left, (int)platformArea.height,
                PixelPosition(-halfWidth, 0) + HalfPixelRight()));
            EngineLoop.SetSerializedField(platform, "rightCollider", rightWall);
            EngineLoop.SetSerializedField(platform, "rightTrigger", TriggerZone(root, "RightZone", rightZone, 1 << PlayerLayer));
            EngineLoop.SetSerializedField(platform, "rightRaycast", RayFan(box.gameObject, "RaycastRight", Vector2Directions.Right, (int)platformArea.height,
                PixelPosition(halfWidth, 0) - HalfPixelRight()));
            EngineLoop.SetSerializedField(platform, "floatingAnimation", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, -0.125f), new Keyframe(1f, 0f)));
            EngineLoop.SetSerializedField(platform, "floatingAnimationSpeed", 0.5f);
            EngineLoop.SetSerializedField(platform, "verticalDistanceInUnits", 1);
            EngineLoop.SetSerializedField(platform, "animationSpeed", 0.05f);
            EngineLoop.SetSerializedField(platform, "detectAsWallLayerMask", (LayerMask)(1 << TerrainLayer));
            return platform;
        }

        //**************************************************
        // PLATFORM-SHOOTING GUN
        //**************************************************

        /// <summary>
        /// A gun block that, while the player is in its zone, shoots small platforms from the middle of its side in the
        /// direction; a platform flies until it meets the terrain and then goes back into the gun's pool.
        /// </summary>
        public static TestPlatformShootingGun AddPlatformShootingGun(GameObject parent, string name, Rect gunArea, Vector2Directions direction, Rect zone)
        {
            PixelPerfectBoxCollider2D box = PixelBox(parent, name, TerrainLayer, gunArea, false);
            var gun = box.gameObject.AddComponent<TestPlatformShootingGun>();
            Vector2 side = direction.GetDirection();
            Vector2 muzzle = gunArea.center + new Vector2(side.x * gunArea.width, side.y * gunArea.height) / 2;
            Transform attackPosition = Point(box.gameObject, "AttackInitialPosition", new Vector2Int((int)muzzle.x, (int)muzzle.y));
            EngineLoop.SetSerializedField(gun, "smallPlatformPrefab", SmallMovingPlatformPrefab());
            EngineLoop.SetSerializedField(gun, "attackInitialPosition", attackPosition);
            EngineLoop.SetSerializedField(gun, "gunCollider", box);
            EngineLoop.SetSerializedField(gun, "animator", AddSpriteAnimator(Child(box.gameObject, "Graphics"), false, "Idle", "Charging", "Shooting"));
            EngineLoop.SetSerializedField(gun, "effectAnimator", AddSpriteAnimator(Child(attackPosition.gameObject, "Effect"), false, "ShootingEffect"));
            EngineLoop.SetSerializedField(gun, "activationTrigger", TriggerZone(box.gameObject, "Zone", zone, 1 << PlayerLayer));
            EngineLoop.SetSerializedField(gun, "platformsPoolRoot", Child(box.gameObject, "PlatformsPool"));
            EngineLoop.SetSerializedField(gun, "timeBetweenShots", 1f);
            EngineLoop.SetSerializedField(gun, "platformMovementSpeed", 6f);
            EngineLoop.SetSerializedField(gun, "direction", direction);
            EngineLoop.SetSerializedField(gun, "platformsPoolCapacity", 2);
            return gun;
        }

        // A 16 x 8 pixel platform on the moving platform layer, stopped by the terrain.
        private static TestSmallMovingPlatform SmallMovingPlatformPrefab()
        {
            GameObject prefab = EngineLoop.CreatePrefab("SmallMovingPlatform");
            prefab.layer = MovingPlatformLayer;
            prefab.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            var rigidBody = prefab.AddComponent<PixelPerfectRigidbody2D>();
            prefab.AddComponent<BoxCollider2D>();
            prefab.AddComponent<PixelPerfectTransform>();
            var box = prefab.AddComponent<PixelPerfectBoxCollider2D>();
            box.PixelSize = new Vector2Int(16, 8);
            var platform = prefab.AddComponent<TestSmallMovingPlatform>();
            EngineLoop.SetSerializedField(platform, "platformAnimator", AddSpriteAnimator(Child(prefab, "Graphics"), false, "Idle"));
            EngineLoop.SetSerializedField(platform, "platformCollider", box);
            EngineLoop.SetSerializedField(platform, "rigidBody2D", rigidBody);
            EngineLoop.SetSerializedField(platform, "detectForCollisionLayerMask", (LayerMask)(1 << TerrainLayer));
            return platform;
        }

        //**************************************************
        // STICKY ROOF
        //**************************************************

        /// <summary>
        /// A sticky roof over the zone: the player coming into the zone while holding jump hangs from it, the feet along
        /// the vertices, and travels along them until jump is released or the end is reached.
        /// </summary>
        public static TestStickyRoof AddStickyRoof(GameObject parent, string name, Rect zone, params Vector2Int[] vertices)
        {
            OnTrigger2DAction trigger = TriggerZone(parent, name, zone, 1 << PlayerLayer);
            var roof = trigger.gameObject.AddComponent<TestStickyRoof>();
            EngineLoop.SetSerializedField(roof, "trigger", trigger);
            EngineLoop.SetSerializedField(roof, "vertices", vertices.Select((vertex, index) => Point(roof.gameObject, "Vertex" + index, vertex)).ToList());
            return roof;
        }
    }
}
