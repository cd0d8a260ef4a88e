using System;
using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using ObveRio.Creator.Screens;
using ObveRio.LinkedMask.Engine;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using static ObveRio.LinkedMask.Host.Placeholders;
using Vector2Directions = ObveRio.Creator.Extensions.VectorExtensions.Vector2Directions;

namespace ObveRio.LinkedMask.Host
{
    /// <summary>
    /// The enemies: Girl Slime, FlyFlyDude, Jujujump, NorrisChuck, the Waka Mole holes, the Elementalist Eye and the
    /// Elementalist Guardian, and their sandbox scenes. Positions are in pixels; an enemy's position is the middle of
    /// its feet (the FlyFlyDude's and the Eye's, the middle of their body). Every enemy's body is on the enemy layer,
    /// where the player's weapons hit it.
    /// </summary>
    public static partial class GameHost
    {
        public const string TestGirlSlimeEnemyScene = "TestGirlSlimeEnemy";
        public const string TestWakaMoleScene = "TestWakaMoleScreen";
        public const string TestElementalistEyeScene = "TestElementalistEyeScreen";
        public const string TestElementalistGuardianScene = "TestElementalistGuardianScreen";
        public const string Tower2LearnScene = "Tower2LearnScreen";

        private const int EnemyCollisionLayers = (1 << TerrainLayer) | (1 << MovingPlatformLayer);

        static partial void RegisterEnemyScenes()
        {
            RegisterScene(TestGirlSlimeEnemyScene, BuildTestGirlSlimeEnemyScene);
            RegisterScene(TestWakaMoleScene, BuildTestWakaMoleScene);
            RegisterScene(TestElementalistEyeScene, BuildTestElementalistEyeScene);
            RegisterScene(TestElementalistGuardianScene, BuildTestElementalistGuardianScene);
            RegisterScene(Tower2LearnScene, BuildTower2LearnScene);
        }

        //**************************************************
        // TOWER 2: LEARN
        //**************************************************

        // After the last corridor, the room where the player tries the mask it won against the tower's creatures: a slime,
        // a mole hole, a hopper beside a NorrisChuck, a bat under a low roof, a guardian and an eye, a checkpoint half-way.
        private static void BuildTower2LearnScene()
        {
            StageSectionScene scene = BuildTower1Section<GameStageSectionScreenEngine>(StageSection.Learn, 1024, out PixelPerfectBoxCollider2D _, Stage.Tower2);
            AddToEngineList(scene.Engine, "enemies", AddGirlSlime(scene.GameArea, new Vector2Int(208, 0)));
            AddToEngineList(scene.Engine, "moleHoles", AddWakaMoleHole(scene.GameArea, new Vector2Int(352, 0)));
            AddCheckpoint(scene, "Checkpoint2", new Rect(432, 0, 32, 64), new Vector2Int(448, 0), 1, scene.StartingCameraBoundaries);
            AddToEngineList(scene.Engine, "enemies", AddJujujump(scene.GameArea, new Vector2Int(528, 0), true));
            AddToEngineList(scene.Engine, "enemies", AddNorrisChuck(scene.GameArea, new Vector2Int(576, 0)));
            AddTerrain(scene.GameArea, "BatRoof", new Rect(640, 48, 128, 16));
            AddToEngineList(scene.Engine, "enemies", AddFlyFlyDude(scene.GameArea, new Vector2Int(704, 40)));
            AddToEngineList(scene.Engine, "enemies", AddElementalistGuardian(scene.GameArea, new Vector2Int(832, 0)));
            AddToEngineList(scene.Engine, "enemies", AddElementalistEye(scene.GameArea, new Vector2Int(944, 48)));
        }

        //**************************************************
        // SANDBOX SCENES
        //**************************************************

        // A slime walking on the floor to the right of the start, one on a ledge above it turning at the ledge's ends, and
        // one riding a platform that goes up and down beyond the ledge.
        private static void BuildTestGirlSlimeEnemyScene()
        {
            PlayerSandbox sandbox = BuildPlayerSandbox<TestGirlSlimeEnemyEngine>(SandboxRoomArea);
            AddLedge(sandbox.GameArea, "Ledge", new Rect(96, 48, 128, 16));
            TestMovingPlatformSetup lift = AddMovingPlatform(sandbox.GameArea, "Lift", new Vector2Int(48, 8), PlatformTypes.PingPong, 1f,
                new Vector2Int(352, 32), new Vector2Int(352, 112));
            EngineLoop.SetSerializedField(lift, "autoStart", true);
            EngineLoop.SetSerializedField(sandbox.Engine, "testGirlSlimes", new List<TestEnemy>
            {
                AddGirlSlime(sandbox.GameArea, new Vector2Int(192, 0)),
                AddGirlSlime(sandbox.GameArea, new Vector2Int(160, 64)),
                AddGirlSlime(sandbox.GameArea, new Vector2Int(352, 32))
            });
            EngineLoop.SetSerializedField(sandbox.Engine, "movingPlatforms", new List<MovingPlatform> { lift });
        }

        // A mole hole on the floor to the right of the start, and a checkpoint around the start.
        private static void BuildTestWakaMoleScene()
        {
            PlayerSandbox sandbox = BuildSandboxWithCheckpoint<TestWakaMoleScreenEngine>();
            EngineLoop.SetSerializedField(sandbox.Engine, "moleHoles", new List<TestWakaMoleHole> { AddWakaMoleHole(sandbox.GameArea, new Vector2Int(160, 0)) });
        }

        // An eye floating to the right of the start, and a checkpoint around the start.
        private static void BuildTestElementalistEyeScene()
        {
            PlayerSandbox sandbox = BuildSandboxWithCheckpoint<TestElementalistEyeScreenEngine>();
            EngineLoop.SetSerializedField(sandbox.Engine, "elementalistEye", new List<TestElementalistEye> { AddElementalistEye(sandbox.GameArea, new Vector2Int(224, 48)) });
        }

        // A guardian standing on the floor to the right of the start, facing it, and a checkpoint around the start.
        private static void BuildTestElementalistGuardianScene()
        {
            PlayerSandbox sandbox = BuildSandboxWithCheckpoint<TestElementalistGuardianScreenEngine>();
            EngineLoop.SetSerializedField(sandbox.Engine, "enemies", new List<TestEnemy> { AddElementalistGuardian(sandbox.GameArea, new Vector2Int(224, 0)) });
        }

        //**************************************************
        // LEDGE
        //**************************************************

        /// <summary>
        /// A ledge over the area whose top corners are rounded off, two pixels each way, as the game's tiles are: an enemy
        /// walking on it feels the slope of a corner under its front and turns there.
        /// </summary>
        public static PolygonCollider2D AddLedge(GameObject parent, string name, Rect area)
        {
            GameObject ledge = Child(parent, name);
            ledge.layer = TerrainLayer;
            ledge.transform.position = PixelPosition((int)area.xMin, (int)area.yMin);
            int width = (int)area.width;
            int height = (int)area.height;
            var polygon = ledge.AddComponent<PolygonCollider2D>();
            polygon.points = new[]
            {
                PixelPosition(0, 0), PixelPosition(width, 0), PixelPosition(width, height - 2), PixelPosition(width - 2, height),
                PixelPosition(2, height), PixelPosition(0, height - 2)
            }.Select(point => (Vector2)point).ToArray();
            return polygon;
        }

        //**************************************************
        // GIRL SLIME
        //**************************************************

        /// <summary>
        /// A 16 x 16 slime walking left from position, turning at walls and ledges: touching it hurts, a stomp bounces off
        /// it and a spin stomp kills it.
        /// </summary>
        public static TestGirlSlime AddGirlSlime(GameObject parent, Vector2Int position)
        {
            TestGirlSlime slime = AddEnemyWithPhysics<TestGirlSlime>(parent, "GirlSlime", position, new Vector2Int(16, 16), 1, 2f);
            EngineLoop.SetSerializedField(slime, "jumpableTrigger", AddJumpableTop(slime.gameObject, position, new Vector2Int(16, 16)));
            EngineLoop.SetSerializedField(slime, "slimeTrigger", TriggerZone(slime.gameObject, "ContactZone",
                new Rect(position.x - 6, position.y, 12, 12), 1 << PlayerLayer));
            EngineLoop.SetSerializedField(slime, "onHitDamage", 1);
            return slime;
        }

        //**************************************************
        // FLYFLYDUDE
        //**************************************************

        /// <summary>
        /// A 16 x 16 bat hanging with its middle at position: the player passing under it wakes it, it drops, then flies to
        /// the player's side and hangs under the roof there (the first flat roof from 2 to 8 tiles away, 4 tiles up at
        /// most), or flies straight on with a wave when there is none. Touching it hurts, a stomp hurts it, a spin stomp
        /// kills it.
        /// </summary>
        public static TestFlyFlyDude AddFlyFlyDude(GameObject parent, Vector2Int position)
        {
            TestFlyFlyDude bat = AddEnemy<TestFlyFlyDude>(parent, "FlyFlyDude", position, new Vector2Int(16, 16), 2, true);
            var pixelTransform = bat.gameObject.AddComponent<PixelPerfectTransform>();
            OnTrigger2DAction vision = TriggerZone(bat.gameObject, "VisionField", new Rect(position.x - 16, position.y - 96, 32, 88), 1 << PlayerLayer);
            OnTrigger2DAction attack = TriggerZone(bat.gameObject, "AttackField", new Rect(position.x - 6, position.y - 6, 12, 12), 1 << PlayerLayer);
            EngineLoop.SetSerializedField(bat, "visionField", vision);
            EngineLoop.SetSerializedField(bat, "visionFieldCollider", vision.GetComponent<PixelPerfectBoxCollider2D>());
            EngineLoop.SetSerializedField(bat, "attackField", attack);
            EngineLoop.SetSerializedField(bat, "attackCollider", attack.GetComponent<PixelPerfectBoxCollider2D>());
            EngineLoop.SetSerializedField(bat, "jumpTrigger", AddJumpableTop(bat.gameObject, new Vector2Int(position.x, position.y - 8), new Vector2Int(16, 16)));
            EngineLoop.SetSerializedField(bat, "pixelTransform", pixelTransform);
            EngineLoop.SetSerializedField(bat, "timeBetweenAttacks", 1f);
            EngineLoop.SetSerializedField(bat, "attackDamage", 1);
            EngineLoop.SetSerializedField(bat, "wakeUpFallPixelDistance", 8);
            EngineLoop.SetSerializedField(bat, "wakeUpAnimationCurve", AnimationCurve.Linear(0f, 0f, 1f, -1f));
            EngineLoop.SetSerializedField(bat, "waitTime", 0.3f);
            EngineLoop.SetSerializedField(bat, "startingFlyingDistance", 2);
            EngineLoop.SetSerializedField(bat, "maxFlyingDistance", 8);
            EngineLoop.SetSerializedField(bat, "lookForRoofDistance", 4f);
            EngineLoop.SetSerializedField(bat, "raycastPositionDistance", 0f);
            EngineLoop.SetSerializedField(bat, "lookForCollisionTries", 2);
            EngineLoop.SetSerializedField(bat, "jumpDamage", 1);
            EngineLoop.SetSerializedField(bat, "bezierCurvePointDistance", 2f);
            EngineLoop.SetSerializedField(bat, "totalFlyTime", 1f);
            EngineLoop.SetSerializedField(bat, "detectForCollisionLayerMask", (LayerMask)EnemyCollisionLayers);
            EngineLoop.SetSerializedField(bat, "landingDistanceFromRoof", 0.5f);
            EngineLoop.SetSerializedField(bat, "defaultFlightHeight", 0.5f);
            EngineLoop.SetSerializedField(bat, "defaultFlightCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, -1f), new Keyframe(1f, 0f)));
            EngineLoop.SetSerializedField(bat, "defaultMovementSpeed", 3f);
            EngineLoop.SetSerializedField(bat, "defaultAnimationTime", 1f);
            return bat;
        }

        //**************************************************
        // JUJUJUMP
        //**************************************************

        /// <summary>
        /// A 16 x 16 hopper walking left from position (or hopping on, when it starts jumping), turning at walls: touching it
        /// pushes and hurts the player; while hopping it pushes NorrisChucks and kills slimes and bats it touches. A stomp
        /// hurts it; hit in the air, it stops hopping and falls.
        /// </summary>
        public static TestJujujump AddJujujump(GameObject parent, Vector2Int position, bool startsJumping)
        {
            TestJujujump hopper = AddEnemyWithPhysics<TestJujujump>(parent, "Jujujump", position, new Vector2Int(16, 16), 3, 0f);
            OnTrigger2DAction contact = TriggerZone(hopper.gameObject, "ContactZone", new Rect(position.x - 6, position.y, 12, 12),
                (1 << PlayerLayer) | (1 << EnemyLayer));
            EngineLoop.SetSerializedField(hopper, "startsJumping", startsJumping);
            EngineLoop.SetSerializedField(hopper, "jumpHorizontalMovementSpeed", 2f);
            EngineLoop.SetSerializedField(hopper, "jumpForce", 550f);
            EngineLoop.SetSerializedField(hopper, "jumpForceTime", 0.1f);
            EngineLoop.SetSerializedField(hopper, "groundHorizontalMovementSpeed", 1.5f);
            EngineLoop.SetSerializedField(hopper, "jujujumpTrigger", contact);
            EngineLoop.SetSerializedField(hopper, "jujujumpCollider", contact.GetComponent<PixelPerfectBoxCollider2D>());
            EngineLoop.SetSerializedField(hopper, "jumpableTrigger", AddJumpableTop(hopper.gameObject, position, new Vector2Int(16, 16)));
            EngineLoop.SetSerializedField(hopper, "attackDamage", 1);
            EngineLoop.SetSerializedField(hopper, "pushForce", 300f);
            EngineLoop.SetSerializedField(hopper, "pushForceTimer", 0.2f);
            EngineLoop.SetSerializedField(hopper, "damageOnJump", 1);
            EngineLoop.SetSerializedField(hopper, "damageOnSpinJump", 2);
            return hopper;
        }

        //**************************************************
        // NORRISCHUCK
        //**************************************************

        /// <summary>A 16 x 24 heavy enemy standing at position: it falls, and pushes and bounces move it.</summary>
        public static TestNorrisChuck AddNorrisChuck(GameObject parent, Vector2Int position)
        {
            return AddEnemyWithPhysics<TestNorrisChuck>(parent, "NorrisChuck", position, new Vector2Int(16, 24), 3, 0f);
        }

        //**************************************************
        // WAKA MOLE
        //**************************************************

        /// <summary>
        /// A mole hole in the floor at position: the first time the player comes within 64 pixels, a mole rises out of it,
        /// hops out and runs after the player, turning with a skid when the player passes it and bouncing back off walls.
        /// Touching the mole hurts; a stomp kills it.
        /// </summary>
        public static TestWakaMoleHole AddWakaMoleHole(GameObject parent, Vector2Int position)
        {
            var hole = Child<TestWakaMoleHole>(parent, "WakaMoleHole");
            hole.transform.position = PixelPosition(position.x, position.y);
            EngineLoop.SetSerializedField(hole, "visionFieldTrigger", TriggerZone(hole.gameObject, "VisionField",
                new Rect(position.x - 64, position.y, 128, 48), 1 << PlayerLayer));
            EngineLoop.SetSerializedField(hole, "wakaMolePrefab", WakaMolePrefab());
            EngineLoop.SetSerializedField(hole, "animator", AddSpriteAnimator(Child(hole.gameObject, "Graphics"), false, "Hole", "Hidden", "FacingUp"));
            EngineLoop.SetSerializedField(hole, "moleSpawnPosition", Point(hole.gameObject, "MoleSpawnPosition", new Vector2Int(position.x, position.y - 16)));
            EngineLoop.SetSerializedField(hole, "moleFinalPosition", Point(hole.gameObject, "MoleFinalPosition", new Vector2Int(position.x, position.y + 8)));
            EngineLoop.SetSerializedField(hole, "moleWakeUpTime", 0.5f);
            return hole;
        }

        private static TestWakaMole WakaMolePrefab()
        {
            TestWakaMole mole = AddEnemyWithPhysics<TestWakaMole>(EngineLoop.CreatePrefab("WakaMole"), "Mole", new Vector2Int(0, 0), new Vector2Int(16, 16), 1, 3f);
            EngineLoop.SetSerializedField(mole, "initialForceMagnitude", 300f);
            EngineLoop.SetSerializedField(mole, "flipDistanceOffset", 0.5f);
            EngineLoop.SetSerializedField(mole, "flipForceMagnitude", 200f);
            EngineLoop.SetSerializedField(mole, "flipForceTime", 0.1f);
            EngineLoop.SetSerializedField(mole, "moleTrigger", TriggerZone(mole.gameObject, "ContactZone", new Rect(-6, 0, 12, 12), (1 << PlayerLayer) | (1 << EnemyLayer)));
            EngineLoop.SetSerializedField(mole, "moleDamage", 1);
            EngineLoop.SetSerializedField(mole, "hitWallForceDirection", new Vector2(1f, 1f));
            EngineLoop.SetSerializedField(mole, "hitWallForceMagnitude", 200f);
            EngineLoop.SetSerializedField(mole, "hitWallForceTime", 0.1f);
            EngineLoop.SetSerializedField(mole, "jumpableTrigger", AddJumpableTop(mole.gameObject, new Vector2Int(0, 0), new Vector2Int(16, 16)));
            return mole;
        }

        //**************************************************
        // ELEMENTALIST EYE
        //**************************************************

        /// <summary>
        /// A 16 x 16 eye floating with its middle at position, three projectiles circling it 16 pixels out: while the player
        /// is within 96 pixels it watches the player, and within 64 it launches a projectile at the player each second; the
        /// projectiles come back two seconds after the last one left. Touching the eye or a projectile hurts.
        /// </summary>
        public static TestElementalistEye AddElementalistEye(GameObject parent, Vector2Int position)
        {
            TestElementalistEye eye = AddEnemy<TestElementalistEye>(parent, "ElementalistEye", position, new Vector2Int(16, 16), 3, true);
            GameObject body = eye.transform.Find("Body").gameObject;
            GameObject orbit = Child(body, "Orbit");
            EngineLoop.SetSerializedField(eye, "pixelAnimationDistance", 2);
            EngineLoop.SetSerializedField(eye, "pixelTransform", body.GetComponent<PixelPerfectTransform>());
            EngineLoop.SetSerializedField(eye, "animationCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)));
            EngineLoop.SetSerializedField(eye, "projectileTransform", Enumerable.Range(1, 3).Select(index => Child(orbit, "Projectile" + index).transform).ToList());
            EngineLoop.SetSerializedField(eye, "colliderTrigger", TriggerZone(body, "ContactZone", new Rect(position.x - 6, position.y - 6, 12, 12), 1 << PlayerLayer));
            EngineLoop.SetSerializedField(eye, "visionField", TriggerZone(eye.gameObject, "VisionField", new Rect(position.x - 96, position.y - 64, 192, 128), 1 << PlayerLayer));
            EngineLoop.SetSerializedField(eye, "attackField", TriggerZone(eye.gameObject, "AttackField", new Rect(position.x - 64, position.y - 64, 128, 128), 1 << PlayerLayer));
            EngineLoop.SetSerializedField(eye, "projectilePrefab", ElementalistProjectilePrefab());
            EngineLoop.SetSerializedField(eye, "onHitDamage", 1);
            EngineLoop.SetSerializedField(eye, "projectilesPixelDistance", 16);
            EngineLoop.SetSerializedField(eye, "projectilesAngularSpeed", 2f);
            EngineLoop.SetSerializedField(eye, "projectilesAngularSpeedAttack", 4f);
            EngineLoop.SetSerializedField(eye, "projectilesRespawnTime", 2f);
            EngineLoop.SetSerializedField(eye, "attacksPerSecond", 1f);
            return eye;
        }

        // A 6 x 6 pixel projectile ("Create", then "Projectile") that explodes on the player or the terrain, leaving its
        // tower's trail while it flies.
        private static TestElementalistProjectile ElementalistProjectilePrefab()
        {
            GameObject prefab = EngineLoop.CreatePrefab("ElementalistProjectile");
            prefab.layer = TriggerLayer;
            prefab.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            var rigidBody = prefab.AddComponent<PixelPerfectRigidbody2D>();
            prefab.AddComponent<BoxCollider2D>().isTrigger = true;
            var pixelTransform = prefab.AddComponent<PixelPerfectTransform>();
            var box = prefab.AddComponent<PixelPerfectBoxCollider2D>();
            var trigger = prefab.AddComponent<OnTrigger2DAction>();
            EngineLoop.SetSerializedField(trigger, "layerMask", new OptionalLayerMask { UseValue = true, Value = (1 << PlayerLayer) | (1 << TerrainLayer) });

            var projectile = prefab.AddComponent<TestElementalistProjectile>();
            EngineLoop.SetSerializedField(projectile, "animator", AddSpriteAnimator(prefab, false, "Create", "Projectile"));
            EngineLoop.SetSerializedField(projectile, "colliderData", Hitbox(new Rect(-3, -3, 6, 6)));
            EngineLoop.SetSerializedField(projectile, "colliderTrigger", trigger);
            EngineLoop.SetSerializedField(projectile, "boxCollider", box);
            EngineLoop.SetSerializedField(projectile, "pixelTransform", pixelTransform);
            EngineLoop.SetSerializedField(projectile, "towerEffectPrefab", SpriteAnimatorPrefab("ElementalistTrail", Enum.GetNames(typeof(ElementalistTrails))));
            EngineLoop.SetSerializedField(projectile, "explosionPrefab", SpriteAnimatorPrefab("ElementalistExplosion", "Explode"));
            EngineLoop.SetSerializedField(projectile, "rigidBody2D", rigidBody);
            EngineLoop.SetSerializedField(projectile, "movementSpeed", 6f);
            EngineLoop.SetSerializedField(projectile, "damage", 1);
            return projectile;
        }

        //**************************************************
        // ELEMENTALIST GUARDIAN
        //**************************************************

        /// <summary>
        /// A 16 x 32 guardian standing at position, solid, facing left: the player within 96 pixels wakes it, and it sends a
        /// wave along the ground ahead every two seconds, six tiles long, that hurts what it touches; it sleeps again two
        /// seconds after the player left. Walking into it or landing on it hurts; a spin stomp bounces off it.
        /// </summary>
        public static TestElementalistGuardian AddElementalistGuardian(GameObject parent, Vector2Int position)
        {
            var size = new Vector2Int(16, 32);
            TestElementalistGuardian guardian = AddEnemy<TestElementalistGuardian>(parent, "ElementalistGuardian", position, size, 3, false);
            GameObject root = guardian.gameObject;
            var area = new Rect(position.x - size.x / 2, position.y, size.x, size.y);
            AddTerrain(root, "Block", area);
            OnTrigger2DAction vision = TriggerZone(root, "VisionField", new Rect(position.x - 96, position.y, 192, 64), 1 << PlayerLayer);
            OnTrigger2DAction top = TriggerZone(root, "TopDamageZone", new Rect(area.xMin, area.yMax, area.width, 2), 1 << PlayerLayer);
            OnTrigger2DAction sides = TriggerZone(root, "DamageZone", new Rect(area.xMin - 2, area.yMin, area.width + 4, area.height), 1 << PlayerLayer);
            EngineLoop.SetSerializedField(guardian, "visionField", vision);
            EngineLoop.SetSerializedField(guardian, "topDamageTrigger", top);
            EngineLoop.SetSerializedField(guardian, "damageTrigger", sides);
            EngineLoop.SetSerializedField(guardian, "visionFieldCollider", vision.GetComponent<PixelPerfectBoxCollider2D>());
            EngineLoop.SetSerializedField(guardian, "damageCollider", sides.GetComponent<PixelPerfectBoxCollider2D>());
            EngineLoop.SetSerializedField(guardian, "topDamageCollider", top.GetComponent<PixelPerfectBoxCollider2D>());
            EngineLoop.SetSerializedField(guardian, "attackInitialPosition", Point(root, "AttackInitialPosition", new Vector2Int(position.x - 24, position.y + 24)));
            EngineLoop.SetSerializedField(guardian, "attackerPrefab", ElementalistAttackerPrefab());
            // A falling player meets what it passes within the step ahead, and stands on the block in the step it lands on it, so
            // the top it can stomp is the half tile over the block, not the block's own top.
            EngineLoop.SetSerializedField(guardian, "jumpableTrigger", AddJumpableTop(root, new Vector2Int(position.x, position.y + size.y), new Vector2Int(size.x, 8)));
            EngineLoop.SetSerializedField(guardian, "damage", 1);
            EngineLoop.SetSerializedField(guardian, "sleepTime", 2f);
            EngineLoop.SetSerializedField(guardian, "attacksPerSecond", 0.5f);
            EngineLoop.SetSerializedField(guardian, "attackLength", 6);
            EngineLoop.SetSerializedField(guardian, "attackAnimationTime", 0.4f);
            return guardian;
        }

        // The wave: it looks two tiles down for the ground, plays an attack there, and when that ends steps a tile on.
        private static TestElementalistAttacker ElementalistAttackerPrefab()
        {
            GameObject prefab = EngineLoop.CreatePrefab("ElementalistAttacker");
            var attacker = prefab.AddComponent<TestElementalistAttacker>();
            EngineLoop.SetSerializedField(attacker, "attackPrefab", ElementalistAttackPrefab());
            EngineLoop.SetSerializedField(attacker, "pixelTransform", prefab.AddComponent<PixelPerfectTransform>());
            EngineLoop.SetSerializedField(attacker, "detectCollisionLayerMask", (LayerMask)EnemyCollisionLayers);
            EngineLoop.SetSerializedField(attacker, "detectForParentLayerMask", (LayerMask)(1 << MovingPlatformLayer));
            EngineLoop.SetSerializedField(attacker, "numberOfTilesDown", 2);
            return attacker;
        }

        // One tile of the wave: its tower's clip, with a 16 x 16 hitbox on the ground that hurts the player and enemies.
        private static TestElementalistAttack ElementalistAttackPrefab()
        {
            GameObject prefab = EngineLoop.CreatePrefab("ElementalistAttack");
            prefab.layer = TriggerLayer;
            prefab.AddComponent<BoxCollider2D>().isTrigger = true;
            prefab.AddComponent<PixelPerfectTransform>();
            var box = prefab.AddComponent<PixelPerfectBoxCollider2D>();
            var trigger = prefab.AddComponent<OnTrigger2DAction>();
            EngineLoop.SetSerializedField(trigger, "layerMask", new OptionalLayerMask { UseValue = true, Value = (1 << PlayerLayer) | (1 << EnemyLayer) });

            var attack = prefab.AddComponent<TestElementalistAttack>();
            EngineLoop.SetSerializedField(attack, "animator", AddSpriteAnimator(prefab, false, Enum.GetNames(typeof(ElementalistTrails))));
            EngineLoop.SetSerializedField(attack, "animationEffect", Hitbox(new Rect(-8, 0, 16, 16)));
            EngineLoop.SetSerializedField(attack, "attackCollider", box);
            EngineLoop.SetSerializedField(attack, "attackTrigger", trigger);
            return attack;
        }

        //**************************************************
        // ENEMY PARTS
        //**************************************************

        /// <summary>
        /// An enemy of the given size at position, facing left: its body on the enemy layer (from its feet up, or
        /// round its middle), its graphics with a clip for each enemy animation, and its stats.
        /// </summary>
        private static T AddEnemy<T>(GameObject parent, string name, Vector2Int position, Vector2Int size, int maxHP, bool centered)
            where T : TestEnemy
        {
            GameObject root = Child(parent, name);
            root.transform.position = PixelPosition(position.x, position.y);
            int bottom = centered ? position.y - size.y / 2 : position.y;
            PixelPerfectBoxCollider2D body = PixelBox(root, "Body", EnemyLayer, new Rect(position.x - size.x / 2, bottom, size.x, size.y), false);

            GameObject graphics = Child(body.gameObject, "Graphics");
            var animator = graphics.AddComponent<TestEnemyAnimator>();
            EngineLoop.SetSerializedField(animator, "animator", AddSpriteAnimator(graphics, false, Enum.GetNames(typeof(EnemyAnimations))));

            var enemy = root.AddComponent<T>();
            EngineLoop.SetSerializedField(enemy, "animator", animator);
            EngineLoop.SetSerializedField(enemy, "enemyCollider", body);
            EngineLoop.SetSerializedField(enemy, "audioPoint", root.transform);
            EngineLoop.SetSerializedField(enemy, "maxHP", maxHP);
            EngineLoop.SetSerializedField(enemy, "deathTime", 0.5f);
            EngineLoop.SetSerializedField(enemy, "flickersPerSecond", 10f);
            return enemy;
        }

        /// <summary>
        /// An enemy standing at position whose body falls, is carried by the platforms and moves at movementSpeed (units a
        /// second), stopped by the terrain and the platforms, with a fan of rays on each side of its body.
        /// </summary>
        private static T AddEnemyWithPhysics<T>(GameObject parent, string name, Vector2Int position, Vector2Int size, int maxHP, float movementSpeed)
            where T : TestEnemyWithPhysics
        {
            T enemy = AddEnemy<T>(parent, name, position, size, maxHP, false);
            GameObject root = enemy.gameObject;
            root.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            var rigidBody = root.AddComponent<PixelPerfectRigidbody2D>();
            var physics = root.AddComponent<PixelPerfectPhysics2D>();
            EngineLoop.SetSerializedField(physics, "gravity", -0.6f);
            EngineLoop.SetSerializedField(physics, "maxVelocity", 20f);
            EngineLoop.SetSerializedField(physics, "horizontalAirDrag", 0.3f);
            EngineLoop.SetSerializedField(physics, "horizontalGroundFriction", 0.6f);
            EngineLoop.SetSerializedField(physics, "fallGravityMultiplier", 1.5f);
            EngineLoop.SetSerializedField(physics, "interruptedForceGravityMultiplier", 3f);
            EngineLoop.SetSerializedField(physics, "slopeAcceleration", 0.2f);
            EngineLoop.SetSerializedField(physics, "minSlopeAngle", 30f);
            EngineLoop.SetSerializedField(physics, "detectForCollisionLayerMask", EnemyCollisionLayers);
            EngineLoop.SetSerializedField(physics, "detectMovingObjectLayerMask", 1 << MovingPlatformLayer);
            EngineLoop.SetSerializedField(physics, "rigidBody2D", rigidBody);
            EngineLoop.SetSerializedField(physics, "boxCollider2D", enemy.transform.Find("Body").GetComponent<PixelPerfectBoxCollider2D>());
            EngineLoop.SetSerializedField(physics, "raycast2DUp", RayFan(root, "RaycastUp", Vector2Directions.Up, size.x, PixelPosition(0, size.y) - HalfPixelUp()));
            EngineLoop.SetSerializedField(physics, "raycast2DRight", RayFan(root, "RaycastRight", Vector2Directions.Right, size.y,
                PixelPosition(size.x / 2, size.y / 2) - HalfPixelRight()));
            EngineLoop.SetSerializedField(physics, "raycast2DDown", RayFan(root, "RaycastDown", Vector2Directions.Down, size.x, HalfPixelUp()));
            EngineLoop.SetSerializedField(physics, "raycast2DLeft", RayFan(root, "RaycastLeft", Vector2Directions.Left, size.y,
                PixelPosition(-size.x / 2, size.y / 2) + HalfPixelRight()));
            EngineLoop.SetSerializedField(enemy, "physics2D", physics);
            EngineLoop.SetSerializedField(enemy, "movementSpeed", movementSpeed);
            return enemy;
        }

        /// <summary>A box over the enemy's body, on the player's interactive layer, that tells when the player lands on it.</summary>
        private static InteractiveJumpableTrigger AddJumpableTop(GameObject enemy, Vector2Int position, Vector2Int size)
        {
            return PixelBox(enemy, "JumpableTop", InteractiveLayer, new Rect(position.x - size.x / 2, position.y, size.x, size.y), true)
                .gameObject.AddComponent<InteractiveJumpableTrigger>();
        }

        // A hitbox over the area (pixels from the object's position) on both frames of every placeholder clip.
        private static EffectsAnimationCollectionData Hitbox(Rect area)
        {
            var hitbox = ScriptableObject.CreateInstance<EffectsAnimationCollectionData>();
            EngineLoop.SetSerializedField(hitbox, "effects", Enumerable.Range(0, 2).Select(frame => new EffectData
            {
                id = frame,
                keyPositions = new List<Vector2> { PixelPosition((int)area.xMin, (int)area.yMin), PixelPosition((int)area.xMax, (int)area.yMax - 1) }
            }).ToList());
            return hitbox;
        }
    }
}
