/*
 * Builds the stage section scenes in code. BuildStageSection creates one section's screen engine,
 * player, camera, HUD, checkpoint controller and intro, and returns them in a StageSectionScene.
 * Scene builders such as BuildTower1StartScene then add level geometry under the returned GameArea
 * through AddTerrain, AddCheckpoint, AddCameraZone and the other helpers. Every position and size
 * is written in integer pixels and converted to world units by PixelPosition at 16 pixels per
 * unit, and PixelBox keeps each collider on that grid. Components are wired by giving
 * EngineLoop.SetSerializedField a field name as a string, so each string must match a field on the
 * target component. PlayerActivityLog, added to each section's engine object, prints the player's
 * state changes, walks and roof bumps to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObveRio.Creator;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.Engine;
using ObveRio.LinkedMask.GraphicInterface;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Test;
using SonicBloom.Koreo;
using UnityEngine;
using UnityEngine.UI;
using static ObveRio.LinkedMask.Host.Placeholders;
using Vector2Directions = ObveRio.Creator.Extensions.VectorExtensions.Vector2Directions;

namespace ObveRio.LinkedMask.Host
{
    /// <summary>
    /// The stage section scenes: the pixel-perfect settings asset, the player, its camera, the checkpoints and the
    /// level geometry of each section, wired to the section's screen engine. Positions and sizes are given in
    /// pixels (16 to a unit); every collider sits on the pixel grid.
    /// </summary>
    public static partial class GameHost
    {
        /// <summary>
        /// The scene name that RegisterStageScenes pairs with BuildTower1StartScene.
        /// </summary>
        public const string Tower1StartScene = "Tower1StartScreen";

        // Unity's user layers start at 8.
        public const int TerrainLayer = 8;
        /// <summary>
        /// Layer masks in this file are built as 1 &lt;&lt; layer, which for the player gives 1
        /// &lt;&lt; 9 = 512. Checkpoints, death pits, camera zones and section changes use that
        /// mask so they react to the player alone.
        /// </summary>
        public const int PlayerLayer = 9;
        /// <summary>
        /// Every trigger box made here goes on this layer: checkpoints, pits, camera zones, section
        /// changes and trigger zones. It is kept apart from TerrainLayer because the player's
        /// collision mask includes terrain but not triggers.
        /// </summary>
        public const int TriggerLayer = 10;
        /// <summary>
        /// Read only through the player's interactiveJumpLayerMask, 1 &lt;&lt; 11 = 2048.
        /// </summary>
        public const int InteractiveLayer = 11;
        /// <summary>
        /// Ice appears in the player's collision mask as well as in its own iceLayerMask, so ice
        /// floors block the player the same way terrain does.
        /// </summary>
        public const int IceLayer = 12;
        /// <summary>
        /// Read only through the player's climbLayerMask, 1 &lt;&lt; 13.
        /// </summary>
        public const int LadderLayer = 13;
        /// <summary>
        /// Included in the player's collision mask and in detectMovingObjectLayerMask, so a
        /// platform both blocks the player and is recognised as moving.
        /// </summary>
        public const int MovingPlatformLayer = 14;

        /// <summary>
        /// The number of pixels in one world unit; every pixel value in this file is divided by it.
        /// For example, 24 px is 1.5 units and one pixel is 0.0625 units.
        /// </summary>
        public const int PixelsPerUnit = 16;

        /// <summary>The objects of a stage section scene other than its level geometry, which goes under GameArea.</summary>
        public sealed class StageSectionScene
        {
            /// <summary>
            /// The section's screen engine, already given the player, camera, HUD, intro and
            /// checkpoint controller by BuildStageSection.
            /// </summary>
            public GameStageSectionScreenEngine Engine;
            /// <summary>
            /// Built under GameArea, standing at the section's playerStart.
            /// </summary>
            public Player Player;
            /// <summary>
            /// Follows the player's CameraTarget point.
            /// </summary>
            public TestPixelPerfectCamera2D Camera;
            /// <summary>
            /// The camera zone over the section's starting camera area. Tower1 passes it to both of
            /// its checkpoints, so a respawn restores these same camera limits.
            /// </summary>
            public TestPixelPerfectCamera2DNumericBoundaries StartingCameraBoundaries;
            /// <summary>
            /// The root of all level geometry. The player and the intro's LeftLimit wall are built
            /// under it as well.
            /// </summary>
            public GameObject GameArea;
            /// <summary>
            /// Appended to by AddCheckpoint. This same list object is what AddCheckpointController
            /// hands to the checkpoint controller, before any checkpoint exists.
            /// </summary>
            public List<CheckpointArea> CheckpointAreas;
        }

        /// <summary>
        /// Converts a pixel coordinate to world units at z = 0; for example, (24, -8) becomes (1.5,
        /// -0.5, 0). The divisor is cast to float so fractions are kept, since integer division
        /// would turn 24 / 16 into 1.
        /// </summary>
        public static Vector3 PixelPosition(int x, int y)
        {
            return new Vector3(x / (float)PixelsPerUnit, y / (float)PixelsPerUnit, 0f);
        }

        static partial void RegisterStageScenes()
        {
            // Sets up the pixel-perfect settings asset: a 384 x 216 pixel screen at 16 pixels per
            // unit, which shows 24 x 13.5 units of world at zoom 1.
            var pixelPerfect = ScriptableObject.CreateInstance<PixelPerfect>();
            EngineLoop.SetSerializedField(pixelPerfect, "resolution", new Vector2(384, 216));
            EngineLoop.SetSerializedField(pixelPerfect, "pixelsPerUnit", (float)PixelsPerUnit);
            EngineLoop.SetSerializedField(pixelPerfect, "zoom", 1f);
            // The two camera tags are held inside non-public fields of the asset. Each of those
            // fields is read by reflection, and its own 'value' field is then set. 'MainCamera'
            // matches the tag that BuildCamera gives the gameplay camera.
            EngineLoop.SetSerializedField(pixelPerfect.GetType().GetField("gameplayCameraTag", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pixelPerfect), "value", "MainCamera");
            EngineLoop.SetSerializedField(pixelPerfect.GetType().GetField("renderCameraTag", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pixelPerfect), "value", "RenderCamera");

            // This only pairs the scene name with its builder; the geometry is created by
            // BuildTower1StartScene, not here.
            RegisterScene(Tower1StartScene, BuildTower1StartScene);
        }

        /// <summary>
        /// Builds the stage intro dialog as a prefab whose sprite animator has one clip named after
        /// each Stage value. The dialog is stored in the dialogs data under
        /// stageIntroCinematicDialogPrefab.
        /// </summary>
        static partial void AddStageDialogs(GameDialogsData dialogs)
        {
            // The animator is added before the dialog component, so the dialog's 'animator' field
            // can be given it straight away.
            GameObject prefab = EngineLoop.CreatePrefab("StageIntroCinematicDialog");
            SpriteAnimator animator = AddSpriteAnimator(prefab, true, Enum.GetNames(typeof(Stage)));
            var dialog = prefab.AddComponent<TestStageIntroCinematicDialog>();
            EngineLoop.SetSerializedField(dialog, "animator", animator);
            EngineLoop.SetSerializedField(dialog, "inputGameMode", InputGameMode.Default);
            EngineLoop.SetSerializedField(dialogs, "stageIntroCinematicDialogPrefab", dialog);
        }

        /// <summary>
        /// Fills the visual effects controller with one prefab per effect, each a name paired with
        /// a single clip. Small explosions reuse the 'Explosion' clip of the full explosion.
        /// </summary>
        static partial void AddStageVisualEffects(TestVisualEffectsController visualEffectsController)
        {
            EngineLoop.SetSerializedField(visualEffectsController, "playerHitEffectPrefab", VisualEffectPrefab<VisualEffect>("PlayerHitEffect", "Hit"));
            EngineLoop.SetSerializedField(visualEffectsController, "blockedHitEffectPrefab", VisualEffectPrefab<VisualEffect>("BlockedHitEffect", "HitBlocked"));
            EngineLoop.SetSerializedField(visualEffectsController, "explosionEffectPrefab", VisualEffectPrefab<VisualEffect>("ExplosionEffect", "Explosion"));
            EngineLoop.SetSerializedField(visualEffectsController, "smallExplosionEffectPrefab", VisualEffectPrefab<VisualEffect>("SmallExplosionEffect", "Explosion"));
            EngineLoop.SetSerializedField(visualEffectsController, "mask4ParticleEffectPrefab", VisualEffectPrefab<VisualEffect>("Mask4ParticleEffect", "Particle"));
            AddParticleVisualEffects(visualEffectsController);
        }

        //**************************************************
        // TOWER 1: START
        //**************************************************

        // Room A: a floor with a step and a gap over a death pit, checkpoints before and after the gap, the tower's sword
        // and a training target before the step, a door on the right that swaps to room B (far to the right, with its own
        // camera area), whose right wall the player walks out through into the Entrance section.
        private static void BuildTower1StartScene()
        {
            // The section's starting camera area in pixels, spanning x -16..1104 and y -96..200.
            // Its right edge, 1104, is the left edge of DoorLimit, and its top, 200, is the door's
            // top, so room A's camera stops at the door.
            var roomArea = new Rect(-16, -96, 1120, 296);
            // The player starts at (-48, 0), standing on Floor1, whose top is at y = 0.
            // BuildStageSection also places the intro's LeftLimit wall at x -32..-16, against the
            // camera area's left edge.
            StageSectionScene scene = BuildStageSection(Stage.Tower1, StageSection.Start, new Vector2Int(-48, 0), roomArea);

            // Every floor in room A tops out at y = 0 (-64 + 64), so the respawn points and points
            // at y = 0 lie on the ground.
            GameObject roomA = Child(scene.GameArea, "RoomA");
            // The wall spans x -160..-128 and meets Floor1's left end at -128. Its 464 px height
            // reaches y 400, well above the camera area's top at 200.
            AddTerrain(roomA, "LeftWall", new Rect(-160, -64, 32, 464));
            AddTerrain(roomA, "Floor1", new Rect(-128, -64, 608, 64));
            // The step spans x 240..304 and stands 16 px above the floor.
            AddTerrain(roomA, "Step", new Rect(240, 0, 64, 16));
            // Floor2 spans x 528..1168, so it runs under and past the door at 1104 and the
            // walking-out point at 1144. The player has ground while leaving the room.
            AddTerrain(roomA, "Floor2", new Rect(528, -64, 640, 64));
            // The pit covers the 48 px gap between Floor1, which ends at 480, and Floor2, which
            // starts at 528. It sits at y -128..-96, below floor level, so a player falling
            // through the gap reaches it.
            AddDeathPit(roomA, new Rect(480, -128, 48, 32));
            // Checkpoint1 covers x -16..96 and respawns at (48, 0) with priority 0. Checkpoint2,
            // past the gap, covers x 560..640 and respawns at (600, 0) with priority 1. Both reuse
            // the starting camera zone, so a respawn in room A gets the same camera limits.
            AddCheckpoint(scene, "Checkpoint1", new Rect(-16, 0, 112, 64), new Vector2Int(48, 0), 0, scene.StartingCameraBoundaries);
            AddCheckpoint(scene, "Checkpoint2", new Rect(560, 0, 80, 64), new Vector2Int(600, 0), 1, scene.StartingCameraBoundaries);
            // The three points, at x 72, 120 and 144, all lie on Floor1 to the left of the step at
            // 240.
            AddTowerSwordAndTarget(scene, roomA, new Vector2Int(72, 0), new Vector2Int(120, 0), new Vector2Int(144, 0));

            // Room B sits far to the right, at x 1952..2592, outside room A's camera area. It
            // starts inactive, and the section change below moves the player between the two
            // rooms.
            GameObject roomB = Child(scene.GameArea, "RoomB");
            // Room B's walls are 360 px tall, from y -64 to 296.
            AddTerrain(roomB, "LeftWall", new Rect(1952, -64, 32, 360));
            AddTerrain(roomB, "Floor", new Rect(1984, -64, 672, 64));
            PixelPerfectBoxCollider2D rightWall = AddTerrain(roomB, "RightWall", new Rect(2560, -64, 32, 360));
            // Room B's own camera zone spans x 1984..2560, which is 124 to 160 units. It gives the
            // camera new limits once the player enters it.
            AddCameraZone(roomB, scene.Camera, "CameraZone", new Rect(1984, -64, 576, 296));
            // The trigger spans x 2528..2544, just left of the right wall at 2560. The right wall
            // is passed as the limit, and (2608, 0), beyond that wall, as the point the player
            // walks out to toward the Entrance section.
            AddScreenChange(roomB, new Rect(2528, 0, 16, 64), rightWall, new Vector2Int(2608, 0), StageSection.Entrance);
            // Deactivated only after all of its children exist, so nothing in room B runs until it
            // is activated.
            roomB.SetActive(false);

            // The door blocks x 1104..1120 from y 0 to 200. It is built on GameArea rather than in
            // either room, so it stays active whichever room is shown.
            PixelPerfectBoxCollider2D door = AddTerrain(scene.GameArea, "DoorLimit", new Rect(1104, 0, 16, 200));
            // The trigger just left of the door (x 1072..1088) starts the change. The points are:
            // the walk out past the door at 1144, the walk in at 2000 just inside room B's left
            // wall, and the final stop at 2064.
            AddSectionChange(scene.GameArea, door, new Rect(1072, 0, 16, 64), roomA, roomB, new Vector2Int(1144, 0),
                new Vector2Int(2000, 0), new Vector2Int(2064, 0));
        }

        //**************************************************
        // STAGE SECTION (engine, HUD, camera, checkpoints, intro, player)
        //**************************************************

        /// <summary>
        /// Builds what every stage section scene holds: the screen engine with its HUD and music, the player standing at
        /// playerStart, the camera limited to cameraArea, the checkpoint controller over GameArea, and the stage intro
        /// (the player jumps in from playerStart and poses), with a limit wall on the left of the camera area that is off
        /// during the intro. The level geometry is added under GameArea afterwards (AddTerrain, AddCheckpoint, ...).
        /// </summary>
        public static StageSectionScene BuildStageSection(Stage stage, StageSection section, Vector2Int playerStart, Rect cameraArea)
        {
            // Uses the base screen engine class; subclasses go through the generic overload.
            return BuildStageSection<GameStageSectionScreenEngine>(stage, section, playerStart, cameraArea);
        }

        /// <summary>The same, with a screen engine of the given class (GameKaizoScreenEngine, ...).</summary>
        public static StageSectionScene BuildStageSection<TEngine>(Stage stage, StageSection section, Vector2Int playerStart, Rect cameraArea)
            where TEngine : GameStageSectionScreenEngine
        {
            // The engine gets its own root object. The HUD canvas, checkpoint controller and intro
            // are built under it, and the activity log is added to it.
            var engine = new GameObject("StageSectionScreenEngine").AddComponent<TEngine>();
            EngineLoop.SetSerializedField(engine, "transitionInTime", 0.5f);
            EngineLoop.SetSerializedField(engine, "transitionOutTime", 0.5f);
            EngineLoop.SetSerializedField(engine, "audioPoint", engine.transform);
            EngineLoop.SetSerializedField(engine, "delayTimeToIntroCinematic", 0.5f);
            // Stage and section identify this section to the engine. The music below is named from
            // the stage's enum name, so Tower1 gives the song 'Tower1Music' with the value 60.
            EngineLoop.SetSerializedField(engine, "currentStage", stage);
            EngineLoop.SetSerializedField(engine, "currentStageSection", section);
            EngineLoop.SetSerializedField(engine, "gameMusicData", Music(stage.ToString(), Song(stage + "Music", 60f), true));

            var scene = new StageSectionScene
            {
                Engine = engine,
                GameArea = new GameObject("GameArea"),
                CheckpointAreas = new List<CheckpointArea>()
            };
            // The order matters here. BuildCamera looks up the player's CameraTarget child, and
            // the starting camera zone needs the camera, so the player, camera and zone must be
            // built in this order.
            scene.Player = BuildPlayer(scene.GameArea, playerStart);
            scene.Camera = BuildCamera(scene.Player);
            // The zone over cameraArea gives the camera its starting limits. For example, (-16,
            // -96, 1120, 296) becomes left -1, right 69, bottom -6 and top 12.5 units.
            scene.StartingCameraBoundaries = AddCameraZone(scene.GameArea, scene.Camera, "StartingCameraBoundaries", cameraArea);
            // The three strings are the engine's field names for the widgets. BuildHud returns the
            // HUD object, not the canvas above it.
            Transform hudRoot = BuildHud(engine, "healthAvatarWidget", "staminaWidget", "coinsWidget");
            // The HUD starts hidden, and the intro controller is given it below.
            hudRoot.gameObject.SetActive(false);

            // Built before any checkpoint exists. The list it receives is the one AddCheckpoint
            // later appends to.
            CheckpointController checkpointController = AddCheckpointController(engine.gameObject, scene);

            // The intro controller lives under the engine object, not under GameArea.
            var intro = Child<TestStageIntroCinematicController>(engine.gameObject, "StageIntro");
            // A 16 px wall just outside the camera area's left edge, as tall as the area; for
            // example, x -32..-16 when the left edge is -16. It is given to the intro as
            // leftColliderLimit.
            PixelPerfectBoxCollider2D leftLimit = AddTerrain(scene.GameArea, "LeftLimit",
                new Rect(cameraArea.xMin - 16, cameraArea.yMin, 16, cameraArea.height));
            EngineLoop.SetSerializedField(intro, "player", scene.Player);
            EngineLoop.SetSerializedField(intro, "sceneCamera", scene.Camera);
            EngineLoop.SetSerializedField(intro, "hud", hudRoot.gameObject);
            EngineLoop.SetSerializedField(intro, "leftColliderLimit", leftLimit);
            // The camera's starting point is the camera area's bottom-left corner, cast to whole
            // pixels. The player's starting point is playerStart. Both are created as points under
            // the intro object at world pixel positions.
            EngineLoop.SetSerializedField(intro, "cameraInitialPosition", Point(intro.gameObject, "CameraInitialPosition", new Vector2Int((int)cameraArea.x, (int)cameraArea.y)));
            EngineLoop.SetSerializedField(intro, "startingCameraBoundaries", scene.StartingCameraBoundaries);
            EngineLoop.SetSerializedField(intro, "playerInitialPosition", Point(intro.gameObject, "PlayerInitialPosition", playerStart));

            // The engine's references are set after the intro is fully wired, so every object they
            // point to already exists.
            EngineLoop.SetSerializedField(engine, "hudRoot", hudRoot);
            EngineLoop.SetSerializedField(engine, "player", scene.Player);
            EngineLoop.SetSerializedField(engine, "mainCamera", scene.Camera);
            EngineLoop.SetSerializedField(engine, "stageIntroCinematicController", intro);
            EngineLoop.SetSerializedField(engine, "checkpointController", checkpointController);
            // The activity log sits on the engine object and watches the same player the engine
            // does.
            EngineLoop.SetSerializedField(engine.gameObject.AddComponent<PlayerActivityLog>(), "player", scene.Player);
            return scene;
        }

        /// <summary>The checkpoint controller over the scene's game area and checkpoints (AddCheckpoint fills them).</summary>
        private static CheckpointController AddCheckpointController(GameObject parent, StageSectionScene scene)
        {
            // Looks at GameArea and at the scene's list of checkpoints. The timings are 0.5 s of
            // waiting before a 0.5 s transition in, and 0.3 s of waiting before a 0.5 s transition
            // out.
            var checkpointController = Child<CheckpointController>(parent, "CheckpointController");
            EngineLoop.SetSerializedField(checkpointController, "gameArea", scene.GameArea.transform);
            EngineLoop.SetSerializedField(checkpointController, "checkpointAreas", scene.CheckpointAreas);
            EngineLoop.SetSerializedField(checkpointController, "waitForTransitionIn", 0.5f);
            EngineLoop.SetSerializedField(checkpointController, "transitionInTime", 0.5f);
            EngineLoop.SetSerializedField(checkpointController, "waitForTransitionOut", 0.3f);
            EngineLoop.SetSerializedField(checkpointController, "transitionOutTime", 0.5f);
            return checkpointController;
        }

        private static TestPixelPerfectCamera2D BuildCamera(Player player)
        {
            // Tagged 'MainCamera', the same value set as gameplayCameraTag on the pixel-perfect
            // asset.
            var cameraObject = new GameObject("MainCamera");
            cameraObject.tag = "MainCamera";
            cameraObject.AddComponent<Camera>();
            // The camera gets a PixelPerfectTransform like every collider object here, plus the
            // follow component below.
            cameraObject.AddComponent<PixelPerfectTransform>();
            var camera = cameraObject.AddComponent<TestPixelPerfectCamera2D>();
            // Follows the player's CameraTarget, 16 px above its feet. Transform.Find returns null
            // when BuildPlayer has not created that child.
            EngineLoop.SetSerializedField(camera, "cameraTarget", player.transform.Find("CameraTarget"));
            EngineLoop.SetSerializedField(camera, "duration", 0.5f);
            // One pixel, which is 1/16 = 0.0625 units.
            EngineLoop.SetSerializedField(camera, "minimumDistance", 1f / PixelsPerUnit);
            EngineLoop.SetSerializedField(camera, "leftFocus", 0.1f);
            EngineLoop.SetSerializedField(camera, "rightFocus", 0.1f);
            EngineLoop.SetSerializedField(camera, "centerTargetOnStart", true);
            // A z of -10 keeps the camera in front of the z = 0 plane, where PixelPosition places
            // everything.
            EngineLoop.SetSerializedField(camera, "fixedZPosition", -10f);
            return camera;
        }

        /// <summary>The HUD's health/avatar, stamina and coins widgets on the engine's canvas, set in the engine's fields of the given names.</summary>
        private static Transform BuildHud(Component engine, string healthField, string staminaField, string coinsField)
        {
            // The canvas and HUD each get a RectTransform, which replaces the plain Transform as
            // UI objects need.
            GameObject canvas = Child(engine.gameObject, "StageCanvas");
            canvas.AddComponent<RectTransform>();
            GameObject hud = Child(canvas, "HUD");
            hud.AddComponent<RectTransform>();

            // The health widget is built first, then the stamina and coins widgets, each under the
            // HUD object.
            var health = Child<TestHealthAvatarWidget>(hud, "HealthAvatarWidget");
            EngineLoop.SetSerializedField(health, "background", Child<Image>(health.gameObject, "Background"));
            EngineLoop.SetSerializedField(health, "avatarFace", Child<Image>(health.gameObject, "Face"));
            // The tail animator gets one clip per TowerMask name except None, while the face
            // sprites below include None.
            EngineLoop.SetSerializedField(health, "avatarTailAnimator", AddSpriteAnimator(Child(health.gameObject, "Tail"), true,
                Enum.GetNames(typeof(TowerMask)).Where(mask => mask != TowerMask.None.ToString()).ToArray()));
            EngineLoop.SetSerializedField(health, "avatarTailExplosionAnimator", AddSpriteAnimator(Child(health.gameObject, "TailExplosion"), true, "OpenStart", "OpenEnd"));
            EngineLoop.SetSerializedField(health, "heartAnimator", AddSpriteAnimator(Child(health.gameObject, "Heart"), true, "Idle", "HPGet"));
            EngineLoop.SetSerializedField(health, "lowerLineHealth", Child<Image>(health.gameObject, "LowerLine"));
            // Eight health point images, HealthPoint1 to HealthPoint8, and eight background
            // sprites named HealthBackground1 to HealthBackground8.
            EngineLoop.SetSerializedField(health, "healthPoints", Enumerable.Range(1, 8).Select(point => Child<Image>(health.gameObject, "HealthPoint" + point)).ToList());
            EngineLoop.SetSerializedField(health, "backgroundSprites", Enumerable.Range(1, 8).Select(points => BlankSprite("HealthBackground" + points)).ToList());
            // One blank face sprite per TowerMask name with None included, for example 'FaceNone'.
            EngineLoop.SetSerializedField(health, "faceSprites", Enum.GetNames(typeof(TowerMask)).Select(mask => BlankSprite("Face" + mask)).ToList());
            EngineLoop.SetSerializedField(health, "audioPoint", health.transform);
            // Healing timing: 0.3 s before healing, 0.1 s per point, 0.3 s after, and 3 heart
            // flashes.
            EngineLoop.SetSerializedField(health, "upgradeDelayBeforeHealing", 0.3f);
            EngineLoop.SetSerializedField(health, "upgradeDelayAfterHealing", 0.3f);
            EngineLoop.SetSerializedField(health, "upgradeDurationPerPoint", 0.1f);
            EngineLoop.SetSerializedField(health, "upgradeHeartFlashes", 3);

            var stamina = Child<TestStaminaWidget>(hud, "StaminaWidget");
            var fill = Child<Image>(stamina.gameObject, "Fill");
            // The fill image is given a sprite before it is stored; the other images in the HUD
            // are left without one.
            fill.sprite = BlankSprite("StaminaFill");
            EngineLoop.SetSerializedField(stamina, "staminaFillImage", fill);
            EngineLoop.SetSerializedField(stamina, "fullStaminaIcon", Child<Image>(stamina.gameObject, "FullStaminaIcon"));
            EngineLoop.SetSerializedField(stamina, "staminaIconAnimator", AddSpriteAnimator(Child(stamina.gameObject, "StaminaIcon"), true, "FullStamina"));
            EngineLoop.SetSerializedField(stamina, "audioPoint", stamina.transform);
            EngineLoop.SetSerializedField(stamina, "subtractionSpeed", 0.05f);
            EngineLoop.SetSerializedField(stamina, "additionSpeed", 0.05f);

            var coins = Child<TestCoinsWidget>(hud, "CoinsWidget");
            // One child animator per Coin name, each with a single 'CoinGet' clip, plus ten slot
            // images, Slot1 to Slot10.
            EngineLoop.SetSerializedField(coins, "coins", Enum.GetNames(typeof(Coin)).Select(coin => AddSpriteAnimator(Child(coins.gameObject, coin), true, "CoinGet")).ToList());
            EngineLoop.SetSerializedField(coins, "slots", Enumerable.Range(1, 10).Select(slot => Child<Image>(coins.gameObject, "Slot" + slot)).ToList());
            EngineLoop.SetSerializedField(coins, "leftImage", Child<Image>(coins.gameObject, "LeftEnd"));
            EngineLoop.SetSerializedField(coins, "rightImage", Child<Image>(coins.gameObject, "RightEnd"));
            EngineLoop.SetSerializedField(coins, "hideCoinTimeInterval", 0.1f);
            EngineLoop.SetSerializedField(coins, "endCloseSpeed", 1f);

            // The widgets are stored under the field names the caller passes, so an engine class
            // with other field names can reuse this builder.
            EngineLoop.SetSerializedField(engine, healthField, health);
            EngineLoop.SetSerializedField(engine, staminaField, stamina);
            EngineLoop.SetSerializedField(engine, coinsField, coins);
            return hud.transform;
        }

        //**************************************************
        // LEVEL PIECES
        //**************************************************

        /// <summary>Adds a piece to one of the section engine's serialized lists (ladders, crushers, coins, ...).</summary>
        public static void AddToEngineList(GameStageSectionScreenEngine engine, string listName, object piece)
        {
            // Walks from the engine's runtime class up through its base classes, using
            // DeclaredOnly at each step. GetField on a derived type does not return private fields
            // declared on a base class, so a subclass engine finds a base-class list this way. For
            // example, a list declared on GameStageSectionScreenEngine is found on the second step
            // when the engine is a subclass.
            for (Type type = engine.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(listName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    ((System.Collections.IList)field.GetValue(engine)).Add(piece);
                    return;
                }
            }
            // Reached only when no class in the chain declares a field with that name.
            throw new ArgumentException("No list '" + listName + "' on " + engine.GetType().Name);
        }

        /// <summary>A trigger over the area that reports what on the layers enters and leaves it.</summary>
        private static OnTrigger2DAction TriggerZone(GameObject parent, string name, Rect area, int layers)
        {
            // A trigger box on TriggerLayer. The layers argument is a bit mask, for example 1 <<
            // PlayerLayer.
            var trigger = PixelBox(parent, name, TriggerLayer, area, true).gameObject.AddComponent<OnTrigger2DAction>();
            EngineLoop.SetSerializedField(trigger, "layerMask", new OptionalLayerMask { UseValue = true, Value = layers });
            return trigger;
        }

        /// <summary>A solid box the player stands on and is stopped by.</summary>
        public static PixelPerfectBoxCollider2D AddTerrain(GameObject parent, string name, Rect area)
        {
            // A non-trigger box on TerrainLayer, which the player's collision mask includes.
            return PixelBox(parent, name, TerrainLayer, area, false);
        }

        /// <summary>A checkpoint: entering its area saves every resettable and makes respawn the player's next start.</summary>
        public static CheckpointArea AddCheckpoint(StageSectionScene scene, string name, Rect area, Vector2Int respawn, int priority,
            TestPixelPerfectCamera2DNumericBoundaries cameraBoundaries)
        {
            // Always built under GameArea as a trigger, whichever room it belongs to.
            PixelPerfectBoxCollider2D box = PixelBox(scene.GameArea, name, TriggerLayer, area, true);
            var checkpoint = box.gameObject.AddComponent<CheckpointArea>();
            var flag = Child<TestCheckpointAnimation>(box.gameObject, "Flag");
            // The flag's animator has the clips 'Idle1', 'IdleToSave1' and 'Save1', and its sprite
            // is set to ChekpointSprite.Type1.
            EngineLoop.SetSerializedField(flag, "animator", AddSpriteAnimator(flag.gameObject, false, "Idle1", "IdleToSave1", "Save1"));
            EngineLoop.SetSerializedField(flag, "sprite", ChekpointSprite.Type1);
            var animation = new OptionalCheckpointAnimation { UseValue = true, Value = flag };
            // The priority is passed straight through; Tower1 gives its checkpoints 0 and 1 in the
            // order the player reaches them.
            EngineLoop.SetSerializedField(checkpoint, "priority", priority);
            // Detects only the player layer, mask 512.
            EngineLoop.SetSerializedField(checkpoint, "detectForAttackLayerMask", 1 << PlayerLayer);
            // The respawn point is a separate object named after the checkpoint, for example
            // 'Checkpoint1Respawn'. It is placed under GameArea at the respawn world pixel.
            EngineLoop.SetSerializedField(checkpoint, "playerStartingPosition", Point(scene.GameArea, name + "Respawn", respawn));
            EngineLoop.SetSerializedField(checkpoint, "startingCamera2DNumericBoundaries", cameraBoundaries);
            EngineLoop.SetSerializedField(checkpoint, "checkpointAnimation", animation);
            // Appended to the scene's list, the same list object already given to the checkpoint
            // controller.
            scene.CheckpointAreas.Add(checkpoint);
            return checkpoint;
        }

        /// <summary>A trigger that kills whatever hittable falls in.</summary>
        public static DeathPit AddDeathPit(GameObject parent, Rect area)
        {
            // A trigger box named 'DeathPit' that detects only the player layer.
            var pit = PixelBox(parent, "DeathPit", TriggerLayer, area, true).gameObject.AddComponent<DeathPit>();
            EngineLoop.SetSerializedField(pit, "detectForAttackLayerMask", 1 << PlayerLayer);
            return pit;
        }

        /// <summary>A zone whose area is also where the camera may look: the player entering it gives the camera its limits.</summary>
        public static TestPixelPerfectCamera2DNumericBoundaries AddCameraZone(GameObject parent, TestPixelPerfectCamera2D camera, string name, Rect area)
        {
            // The trigger box and the camera limits are the same rectangle, with each edge in
            // pixels divided by 16. For example, (1984, -64, 576, 296) gives left 124, right 160,
            // bottom -4 and top 14.5 units.
            var zone = PixelBox(parent, name, TriggerLayer, area, true).gameObject.AddComponent<TestPixelPerfectCamera2DNumericBoundaries>();
            EngineLoop.SetSerializedField(zone, "camera2D", camera);
            EngineLoop.SetSerializedField(zone, "detectForTriggerLayerMask", 1 << PlayerLayer);
            EngineLoop.SetSerializedField(zone, "topBoundary", area.yMax / (float)PixelsPerUnit);
            EngineLoop.SetSerializedField(zone, "bottomBoundary", area.yMin / (float)PixelsPerUnit);
            EngineLoop.SetSerializedField(zone, "leftBoundary", area.xMin / (float)PixelsPerUnit);
            EngineLoop.SetSerializedField(zone, "rightBoundary", area.xMax / (float)PixelsPerUnit);
            return zone;
        }

        private static SectionChange AddSectionChange(GameObject parent, PixelPerfectBoxCollider2D limit, Rect area, GameObject currentSection,
            GameObject nextSection, Vector2Int walkingOut, Vector2Int walkingIn, Vector2Int walkingFinal)
        {
            // A trigger on TriggerLayer that sees only the player. The limit argument is the
            // blocking door collider, not this trigger.
            var sectionChange = PixelBox(parent, "SectionChange", TriggerLayer, area, true).gameObject.AddComponent<SectionChange>();
            EngineLoop.SetSerializedField(sectionChange, "detectForAttackLayerMask", 1 << PlayerLayer);
            EngineLoop.SetSerializedField(sectionChange, "limitCollider2D", limit);
            // All three points go under parent at world pixel positions with fixed names. Two
            // section changes on the same parent would therefore produce points with the same
            // names.
            EngineLoop.SetSerializedField(sectionChange, "walkingOutPoint", Point(parent, "WalkingOutPoint", walkingOut));
            // Timings: 0.5 s out, a 0.3 s wait, then 0.5 s in.
            EngineLoop.SetSerializedField(sectionChange, "transitionOutTime", 0.5f);
            EngineLoop.SetSerializedField(sectionChange, "waitTimeBeforeTransitionIn", 0.3f);
            EngineLoop.SetSerializedField(sectionChange, "walkingInPoint", Point(parent, "WalkingInPoint", walkingIn));
            EngineLoop.SetSerializedField(sectionChange, "transitionInTime", 0.5f);
            EngineLoop.SetSerializedField(sectionChange, "walkingFinalPoint", Point(parent, "WalkingFinalPoint", walkingFinal));
            // The room objects being left and entered. In Tower1 these are roomA and roomB, with
            // roomB starting inactive.
            EngineLoop.SetSerializedField(sectionChange, "currentSection", currentSection);
            EngineLoop.SetSerializedField(sectionChange, "nextSection", nextSection);
            return sectionChange;
        }

        private static PixelPerfectBoxCollider2D PixelBox(GameObject parent, string name, int layer, Rect area, bool isTrigger)
        {
            // The box's position is the rectangle's centre, cast to whole pixels. For example,
            // Rect(-160, -64, 32, 464) centres at (-144, 168), which is (-9, 10.5) units. An odd
            // width or height gives a half-pixel centre, and the cast cuts that toward zero.
            GameObject box = Child(parent, name);
            box.layer = layer;
            box.transform.position = PixelPosition((int)area.center.x, (int)area.center.y);
            // The plain BoxCollider2D and PixelPerfectTransform are added before
            // PixelPerfectBoxCollider2D, which is then sized in whole pixels from the rectangle.
            box.AddComponent<BoxCollider2D>().isTrigger = isTrigger;
            box.AddComponent<PixelPerfectTransform>();
            var collider = box.AddComponent<PixelPerfectBoxCollider2D>();
            collider.PixelSize = new Vector2Int((int)area.width, (int)area.height);
            return collider;
        }

        private static Transform Point(GameObject parent, string name, Vector2Int pixels)
        {
            GameObject point = Child(parent, name);
            // Sets the world position, not the local one, so the given pixels are world pixels
            // whatever the parent's position.
            point.transform.position = PixelPosition(pixels.x, pixels.y);
            return point.transform;
        }

        //**************************************************
        // PLAYER
        //**************************************************

        /// <summary>
        /// The player (as its prefab holds it) standing at the given pixel: a 12 x 24 pixel body whose position is the
        /// middle of its feet, ray fans on its four sides, its graphics with a sprite set per mask, and its effects.
        /// </summary>
        public static Player BuildPlayer(GameObject parent, Vector2Int position)
        {
            // The root goes on PlayerLayer at the feet position.
            GameObject root = Child(parent, "Player");
            root.layer = PlayerLayer;
            root.transform.position = PixelPosition(position.x, position.y);
            // The body is kinematic, so the physics engine's forces and gravity do not move it.
            root.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            var rigidBody = root.AddComponent<PixelPerfectRigidbody2D>();
            var physics = root.AddComponent<PixelPerfectPhysics2D>();
            var movement = root.AddComponent<PlayerMovement>();
            var status = root.AddComponent<PlayerStatus>();
            var player = root.AddComponent<Player>();
            // The camera target sits 16 px above the feet in world pixels. The root must already
            // stand at position: moving it afterwards would carry this point along and add the
            // offset twice.
            Point(root, "CameraTarget", new Vector2Int(position.x, position.y + 16));

            GameObject body = Child(root, "Collider");
            body.layer = PlayerLayer;
            body.tag = "Player";
            // The body's centre is 12 px above the feet, so the 12 x 24 box spans x -6..6 and y
            // 0..24 around the root.
            body.transform.localPosition = PixelPosition(0, 12);
            body.AddComponent<BoxCollider2D>();
            body.AddComponent<PixelPerfectTransform>();
            var collider = body.AddComponent<PixelPerfectBoxCollider2D>();
            // Its box is a pixel short of the body, so a box cast of its size (the Mask2 blink) does not meet the ground it stands on.
            EngineLoop.SetSerializedField(collider, "usePixelSizeOffset", true);
            collider.PixelSize = new Vector2Int(12, 24);

            EngineLoop.SetSerializedField(physics, "gravity", -0.6f);
            EngineLoop.SetSerializedField(physics, "maxVelocity", 20f);
            EngineLoop.SetSerializedField(physics, "horizontalAirDrag", 0.3f);
            EngineLoop.SetSerializedField(physics, "horizontalGroundFriction", 0.6f);
            EngineLoop.SetSerializedField(physics, "fallGravityMultiplier", 1.5f);
            EngineLoop.SetSerializedField(physics, "interruptedForceGravityMultiplier", 3f);
            EngineLoop.SetSerializedField(physics, "slopeAcceleration", 0.2f);
            EngineLoop.SetSerializedField(physics, "slopeMomentumTimer", 0.1f);
            EngineLoop.SetSerializedField(physics, "maxSlopeMomentum", 4f);
            EngineLoop.SetSerializedField(physics, "minSlopeAngle", 30f);
            EngineLoop.SetSerializedField(physics, "iceInputRate", 0.2f);
            EngineLoop.SetSerializedField(physics, "iceFriction", 0.05f);
            // Ice mask 1 << 12 = 4096. The collision mask is terrain, ice and moving platforms:
            // 256 + 4096 + 16384 = 20736. Triggers are left out of it.
            EngineLoop.SetSerializedField(physics, "iceLayerMask", 1 << IceLayer);
            EngineLoop.SetSerializedField(physics, "detectForCollisionLayerMask", (1 << TerrainLayer) | (1 << IceLayer) | (1 << MovingPlatformLayer));
            EngineLoop.SetSerializedField(physics, "detectMovingObjectLayerMask", 1 << MovingPlatformLayer);
            EngineLoop.SetSerializedField(physics, "rigidBody2D", rigidBody);
            EngineLoop.SetSerializedField(physics, "boxCollider2D", collider);
            // Four fans run along the body's edges, each starting half a pixel inside the box. The
            // up fan is at y 24 - 0.5 and the down fan at y 0.5, each with 12 rays across the
            // body's width. The right fan is at x 6 - 0.5 and the left at x -6 + 0.5, each with 24
            // rays along the height, both centred at y 12.
            EngineLoop.SetSerializedField(physics, "raycast2DUp", RayFan(root, "RaycastUp", Vector2Directions.Up, 12, PixelPosition(0, 24) - HalfPixelUp()));
            EngineLoop.SetSerializedField(physics, "raycast2DRight", RayFan(root, "RaycastRight", Vector2Directions.Right, 24, PixelPosition(6, 12) - HalfPixelRight()));
            EngineLoop.SetSerializedField(physics, "raycast2DDown", RayFan(root, "RaycastDown", Vector2Directions.Down, 12, HalfPixelUp()));
            EngineLoop.SetSerializedField(physics, "raycast2DLeft", RayFan(root, "RaycastLeft", Vector2Directions.Left, 24, PixelPosition(-6, 12) + HalfPixelRight()));

            EngineLoop.SetSerializedField(movement, "physics2D", physics);
            // Movement values: speed 5, jump force 550, spin jump force 500, and a 0.15 s jump
            // buffer beside a 0.1 s coyote time.
            EngineLoop.SetSerializedField(movement, "movementSpeed", 5f);
            EngineLoop.SetSerializedField(movement, "jumpForce", 550f);
            EngineLoop.SetSerializedField(movement, "lowJumpTime", 0.1f);
            EngineLoop.SetSerializedField(movement, "spinJumpForce", 500f);
            EngineLoop.SetSerializedField(movement, "lowSpinJumpTime", 0.1f);
            EngineLoop.SetSerializedField(movement, "distanceFromGround", 8);
            EngineLoop.SetSerializedField(movement, "jumpBufferTimer", 0.15f);
            EngineLoop.SetSerializedField(movement, "coyoteTimeTimer", 0.1f);
            EngineLoop.SetSerializedField(movement, "raidMovementSpeedScale", 2f);
            // The raid distances are given as whole pixels: 32 to the side and 16 forward.
            EngineLoop.SetSerializedField(movement, "pixelDistanceSideOnRaid", 32);
            EngineLoop.SetSerializedField(movement, "pixelDistanceForwardOnRaid", 16);
            EngineLoop.SetSerializedField(movement, "horizontalRaidForceTime", 0.2f);
            EngineLoop.SetSerializedField(movement, "verticalRaidForceTime", 0.3f);
            EngineLoop.SetSerializedField(movement, "climbingMovementSpeedScale", 0.6f);
            EngineLoop.SetSerializedField(movement, "pipesMovementSpeedScale", 1.5f);
            EngineLoop.SetSerializedField(movement, "stickyRoofExitForceTime", 0.1f);

            WeaponsData weapons = BuildWeaponsData();
            EngineLoop.SetSerializedField(status, "staminaGainRate", 0.5f);
            EngineLoop.SetSerializedField(status, "weaponsData", weapons);
            EngineLoop.SetSerializedField(status, "keyPrefab", KeyPrefab());
            // Set to 1/12, about 0.0833, per health point.
            EngineLoop.SetSerializedField(status, "TankPercentagePerHealthPoint", 1f / 12f);
            EngineLoop.SetSerializedField(status, "subTankPickUpTime", 1f);

            EngineLoop.SetSerializedField(player, "playerMovement", movement);
            EngineLoop.SetSerializedField(player, "playerStatus", status);
            // The audio point is 12 px above the feet, at the body's centre. Like CameraTarget, it
            // depends on the root already having been placed.
            EngineLoop.SetSerializedField(player, "audioPoint", Point(root, "AudioPoint", new Vector2Int(position.x, position.y + 12)));
            EngineLoop.SetSerializedField(player, "animator", BuildPlayerAnimator(root));
            EngineLoop.SetSerializedField(player, "playerStateDependencyData", PlayerStateDependencies());
            EngineLoop.SetSerializedField(player, "interactiveJumpLayerMask", 1 << InteractiveLayer);
            EngineLoop.SetSerializedField(player, "interactiveMaxResults", 4);
            // Each hit tolerance is two pixels, 2/16 = 0.125 units.
            EngineLoop.SetSerializedField(player, "hitFromBottomDetectionTolerance", 2f / PixelsPerUnit);
            EngineLoop.SetSerializedField(player, "hitFromTopDetectionTolerance", 2f / PixelsPerUnit);
            EngineLoop.SetSerializedField(player, "hitFromSideDetectionTolerance", 2f / PixelsPerUnit);
            EngineLoop.SetSerializedField(player, "raidTrailPrefab", SpriteAnimatorPrefab("RaidTrail", "RaidTrail"));
            EngineLoop.SetSerializedField(player, "raidCirclePrefab", SpriteAnimatorPrefab("RaidCircle", "Circle"));
            EngineLoop.SetSerializedField(player, "raidInputsPrefab", SpriteAnimatorPrefab("RaidInputs", "Vertical", "Horizontal"));
            // These limits are whole pixels (ints), unlike the tolerances above, which are in
            // units.
            EngineLoop.SetSerializedField(player, "topPixelsLimit", 4);
            EngineLoop.SetSerializedField(player, "horizontalPixelLimit", 4);
            EngineLoop.SetSerializedField(player, "lowerPixelsLimit", 4);
            EngineLoop.SetSerializedField(player, "climbLayerMask", 1 << LadderLayer);
            EngineLoop.SetSerializedField(player, "climbBufferTime", 0.2f);
            EngineLoop.SetSerializedField(player, "pipeAccessCooldown", 0.3f);
            EngineLoop.SetSerializedField(player, "defaultStickyRoofSpeed", 3f);
            EngineLoop.SetSerializedField(player, "stickyRoofMovementSpeedScale", 1f);
            EngineLoop.SetSerializedField(player, "timeBetweenSlopeAnimations", 0.2f);
            EngineLoop.SetSerializedField(player, "slopeAnimationPixelDistance", 4);
            EngineLoop.SetSerializedField(player, "stageIntroJumpForce", 450f);
            EngineLoop.SetSerializedField(player, "stageIntroJumpForceTime", 0.2f);
            EngineLoop.SetSerializedField(player, "waitTimeBeforePose", 0.3f);
            EngineLoop.SetSerializedField(player, "waitTimeBeforeDialog", 0.3f);
            EngineLoop.SetSerializedField(player, "waitTimeDuringPose", 1f);
            EngineLoop.SetSerializedField(player, "waitTimeAfterPose", 0.3f);
            EngineLoop.SetSerializedField(player, "deathEffectPrefab", DeathEffectPrefab());
            EngineLoop.SetSerializedField(player, "jumpEffectPrefab", VisualEffectPrefab<VisualEffect>("JumpEffect", "Jump"));
            EngineLoop.SetSerializedField(player, "jumpRunEffectPrefab", VisualEffectPrefab<VisualEffect>("JumpRunEffect", "JumpRun"));
            EngineLoop.SetSerializedField(player, "spinHitEffectPrefab", VisualEffectPrefab<VisualEffect>("SpinHitEffect", "SpinHit"));
            EngineLoop.SetSerializedField(player, "doubleJumpAnimationPrefab", VisualEffectPrefab<VisualEffect>("DoubleJumpEffect", "DoubleJump"));
            EngineLoop.SetSerializedField(player, "blinkAnimationPrefab", VisualEffectPrefab<VisualEffect>("BlinkEffect", "Blink"));
            EngineLoop.SetSerializedField(player, "poseShineEffectPrefab", VisualEffectPrefab<VisualEffect>("PoseShineEffect", "Shine"));
            EngineLoop.SetSerializedField(player, "hitCeiling1EffectPrefab", VisualEffectPrefab<VisualEffect>("HitCeiling1Effect", "HitCeiling"));
            // Both ceiling-hit effects use the same 'HitCeiling' clip under different prefab
            // names.
            EngineLoop.SetSerializedField(player, "hitCeiling2EffectPrefab", VisualEffectPrefab<VisualEffect>("HitCeiling2Effect", "HitCeiling"));
            EngineLoop.SetSerializedField(player, "hitCeilingRockEffectPrefab", SpriteAnimatorPrefab("HitCeilingRock", "Rocks"));
            EngineLoop.SetSerializedField(player, "slopeEffectPrefab", SpriteAnimatorPrefab("SlopeEffect", "Particle1", "Particle2"));
            EngineLoop.SetSerializedField(player, "maskChangeParticle", AddSpriteAnimator(Child(root, "MaskChangeParticle"), false, "Particle"));
            // Invincibility lasts 1.5 s at 10 flickers per second.
            EngineLoop.SetSerializedField(player, "invincibilityDuration", 1.5f);
            EngineLoop.SetSerializedField(player, "flickersPerSecond", 10f);
            EngineLoop.SetSerializedField(player, "fallRocksProbability", 0.5f);
            EngineLoop.SetSerializedField(player, "maxNumberOfRocks", 3f);
            EngineLoop.SetSerializedField(player, "maxTimeToFall", 0.3f);
            EngineLoop.SetSerializedField(player, "minFallTime", 0.5f);
            EngineLoop.SetSerializedField(player, "maxFallTime", 1f);
            EngineLoop.SetSerializedField(player, "maxHorizontalDiference", 0.5f);
            EngineLoop.SetSerializedField(player, "mask4ChargeAnimator", BuildMask4Charge(root));
            // An empty child under the player that serves as the effects pools' root.
            EngineLoop.SetSerializedField(player, "effectsPoolsRoot", Child(root, "EffectsPools"));
            EngineLoop.SetSerializedField(player, "radialMenu", BuildRadialMenu(root));
            EngineLoop.SetSerializedField(player, "controllerDeadZone", 0.25f);
            // Weapons, masks and the magma spring are attached only after all of the player's own
            // fields have been set.
            AddWeaponAndMaskParts(player);
            AddMagmaSpring(player);
            return player;
        }

        private static Vector3 HalfPixelUp()
        {
            // Half a pixel, 0.5/16 = 0.03125 units, used to start the ray fans at pixel centres.
            return new Vector3(0f, 0.5f / PixelsPerUnit, 0f);
        }

        private static Vector3 HalfPixelRight()
        {
            return new Vector3(0.5f / PixelsPerUnit, 0f, 0f);
        }

        // A fan of one-pixel rays along one side of the body, starting half a pixel inside it (pixel centres).
        private static PixelPerfectRaycast2D RayFan(GameObject root, string name, Vector2Directions direction, int numberOfPixels, Vector3 localPosition)
        {
            GameObject fan = Child(root, name);
            // Set relative to the player root, unlike Point, which sets world positions.
            fan.transform.localPosition = localPosition;
            fan.AddComponent<PixelPerfectTransform>();
            var raycast = fan.AddComponent<PixelPerfectRaycast2D>();
            // One ray per pixel along the side, each ray one pixel long.
            EngineLoop.SetSerializedField(raycast, "numberOfPixels", numberOfPixels);
            EngineLoop.SetSerializedField(raycast, "rayDistance", 1);
            EngineLoop.SetSerializedField(raycast, "direction", direction);
            return raycast;
        }

        private static PlayerAnimator BuildPlayerAnimator(GameObject root)
        {
            GameObject graphics = Child(root, "Graphics");
            // The clip names are the PlayerAnimation enum names. The same list is given to the
            // animator and to every sprite collection.
            string[] clips = Enum.GetNames(typeof(PlayerAnimation));
            SpriteAnimator spriteAnimator = AddSpriteAnimator(graphics, false, clips);
            var animationData = ScriptableObject.CreateInstance<TestPlayerAnimationData>();
            // One pair per PlayerSpriteCollection value, each built from the same clip names.
            EngineLoop.SetSerializedField(animationData, "dataSpriteCollectionPair", Enum.GetValues(typeof(PlayerSpriteCollection)).Cast<PlayerSpriteCollection>()
                .Select(collection => new TestPairNameSpriteCollectionData(collection, Clips(clips))).ToList());

            var animator = graphics.AddComponent<PlayerAnimator>();
            EngineLoop.SetSerializedField(animator, "animator", spriteAnimator);
            EngineLoop.SetSerializedField(animator, "playerAnimationData", animationData);
            EngineLoop.SetSerializedField(animator, "topPosition", Child(graphics, "Top").transform);
            EngineLoop.SetSerializedField(animator, "centerPosition", Child(graphics, "Center").transform);
            EngineLoop.SetSerializedField(animator, "bottomPosition", Child(graphics, "Bottom").transform);
            EngineLoop.SetSerializedField(animator, "abovePosition", Child(graphics, "Above").transform);
            EngineLoop.SetSerializedField(animator, "topLeftPosition", Child(graphics, "TopLeft").transform);
            EngineLoop.SetSerializedField(animator, "topRightPosition", Child(graphics, "TopRight").transform);
            EngineLoop.SetSerializedField(animator, "underPlayerPosition", Child(graphics, "UnderPlayer").transform);
            // Local offsets in pixels, matched by index to the seven points created above: top (0,
            // 24), centre (0, 12), bottom at the feet, above (0, 32), top-left (-6, 24), top-right
            // (6, 24), and under the player at (0, -4).
            Vector3[] positions =
            {
                PixelPosition(0, 24), PixelPosition(0, 12), Vector3.zero, PixelPosition(0, 32), PixelPosition(-6, 24),
                PixelPosition(6, 24), PixelPosition(0, -4)
            };
            // GetChild(index) assumes the seven points are Graphics' first seven children, in the
            // order they were created. Any child added to Graphics before them would shift every
            // offset to the wrong point.
            for (int index = 0; index < positions.Length; index++)
            {
                graphics.transform.GetChild(index).localPosition = positions[index];
            }
            return animator;
        }

        // Each state lists the states it may change to (the Dead state leaves only through the silent reset; a player
        // that stomped a spin button stays on it until it jumps off).
        private static PlayerStateDependencyData PlayerStateDependencies()
        {
            // Twelve target states. The dictionary below filters this list for the states that use
            // it.
            PlayerState[] airborne = { PlayerState.Grounded, PlayerState.Jumping, PlayerState.Falling, PlayerState.Raiding, PlayerState.Climbing,
                PlayerState.OnPipe, PlayerState.Dead, PlayerState.Cinematic, PlayerState.WallGrab, PlayerState.FeatherFalling,
                PlayerState.StickyRoof, PlayerState.MagmaSpring };
            // Worked counts: Grounded gets the twelve minus itself and WallGrab, plus
            // ButtonSpinning, for 11 states. Jumping gets the other 11. Falling gets the other 11
            // plus ButtonSpinning, for 12. Dead and IceFloor map to empty lists.
            var goesTo = new Dictionary<PlayerState, PlayerState[]>
            {
                [PlayerState.Grounded] = airborne.Where(state => state != PlayerState.Grounded && state != PlayerState.WallGrab)
                    .Append(PlayerState.ButtonSpinning).ToArray(),
                [PlayerState.Jumping] = airborne.Where(state => state != PlayerState.Jumping).ToArray(),
                [PlayerState.Falling] = airborne.Where(state => state != PlayerState.Falling).Append(PlayerState.ButtonSpinning).ToArray(),
                [PlayerState.Raiding] = new[] { PlayerState.Grounded, PlayerState.Jumping, PlayerState.Falling, PlayerState.Dead, PlayerState.Cinematic },
                [PlayerState.Climbing] = new[] { PlayerState.Grounded, PlayerState.Jumping, PlayerState.Falling, PlayerState.WallGrab, PlayerState.Dead, PlayerState.Cinematic },
                [PlayerState.OnPipe] = new[] { PlayerState.Grounded, PlayerState.Jumping, PlayerState.Falling, PlayerState.MagmaSpring, PlayerState.Dead, PlayerState.Cinematic },
                [PlayerState.Dead] = new PlayerState[0],
                [PlayerState.Cinematic] = new[] { PlayerState.Grounded, PlayerState.Dead },
                [PlayerState.ButtonSpinning] = new[] { PlayerState.Jumping, PlayerState.Dead, PlayerState.Cinematic },
                [PlayerState.WallGrab] = new[] { PlayerState.Grounded, PlayerState.Jumping, PlayerState.Falling, PlayerState.Dead, PlayerState.Cinematic },
                [PlayerState.FeatherFalling] = new[] { PlayerState.Grounded, PlayerState.Jumping, PlayerState.Falling, PlayerState.WallGrab, PlayerState.Dead, PlayerState.Cinematic },
                [PlayerState.StickyRoof] = new[] { PlayerState.Grounded, PlayerState.Jumping, PlayerState.Falling, PlayerState.Dead, PlayerState.Cinematic },
                [PlayerState.MagmaSpring] = new[] { PlayerState.Grounded, PlayerState.Jumping, PlayerState.Falling, PlayerState.OnPipe, PlayerState.Dead },
                [PlayerState.IceFloor] = new PlayerState[0]
            };

            // The entry class is a non-public nested type of PlayerStateDependencyData. It is
            // found by name and built with Activator.CreateInstance(type, true), which allows a
            // non-public constructor.
            Type entryType = typeof(PlayerStateDependencyData).GetNestedType("PlayerStateDependency", BindingFlags.NonPublic);
            var entries = new List<object>();
            foreach (KeyValuePair<PlayerState, PlayerState[]> state in goesTo)
            {
                object entry = Activator.CreateInstance(entryType, true);
                EngineLoop.SetSerializedField(entry, "playerState", state.Key);
                // Each state's targets are copied into a new List before being set on the entry.
                EngineLoop.SetSerializedField(entry, "goesTo", state.Value.ToList());
                entries.Add(entry);
            }
            var data = ScriptableObject.CreateInstance<PlayerStateDependencyData>();
            // All entries go into one list on a new PlayerStateDependencyData instance.
            EngineLoop.SetSerializedField(data, "playerStateDependencies", entries);
            return data;
        }

        private static TestMask4Animation BuildMask4Charge(GameObject root)
        {
            var charge = Child<TestMask4Animation>(root, "Mask4Charge");
            EngineLoop.SetSerializedField(charge, "animator", AddSpriteAnimator(charge.gameObject, false, "Charging", "Charged"));
            // The charging and charged names match the two clips given to the charge animator.
            EngineLoop.SetSerializedField(charge, "chargingAnimationName", "Charging");
            EngineLoop.SetSerializedField(charge, "chargedAnimationName", "Charged");
            // The decharge scale is 0.5, and the charge animation is hidden after 0.5 s.
            EngineLoop.SetSerializedField(charge, "dechargeDurationScale", 0.5f);
            EngineLoop.SetSerializedField(charge, "hideChargeAnimationTime", 0.5f);
            EngineLoop.SetSerializedField(charge, "flameCreateAnimationName", "FlameCreate");
            EngineLoop.SetSerializedField(charge, "flameIdleAnimationName", "FlameIdle");
            return charge;
        }

        // The menu itself (its slots and what they equip) belongs to the weapons and masks; the player only opens and hides it.
        private static TestRadialMenu BuildRadialMenu(GameObject root)
        {
            var menu = Child<TestRadialMenu>(root, "RadialMenu");
            GameObject cursor = Child(menu.gameObject, "Cursor");
            // Layer 5 is Unity's built-in UI layer.
            cursor.layer = 5;
            cursor.AddComponent<BoxCollider2D>().isTrigger = true;
            var cursorTransform = cursor.AddComponent<PixelPerfectTransform>();
            var cursorCollider = cursor.AddComponent<PixelPerfectBoxCollider2D>();
            // The cursor's trigger is 4 x 4 pixels.
            cursorCollider.PixelSize = new Vector2Int(4, 4);
            EngineLoop.SetSerializedField(menu, "menuAnimator", AddSpriteAnimator(Child(menu.gameObject, "Menu"), false, "Open", "Idle"));
            // The cursor graphics get the clips Slot1 to Slot8, one per menu slot.
            EngineLoop.SetSerializedField(menu, "cursorAnimator", AddSpriteAnimator(Child(cursor, "CursorGraphics"), false,
                Enumerable.Range(1, 8).Select(slot => "Slot" + slot).ToArray()));
            EngineLoop.SetSerializedField(menu, "cursor", cursorTransform);
            EngineLoop.SetSerializedField(menu, "cursorCollider", cursorCollider);
            // The cursor distance is 1 unit, 16 px, and the stick dead zone 0.25 matches the
            // player's own controllerDeadZone.
            EngineLoop.SetSerializedField(menu, "cursorDistance", 1f);
            EngineLoop.SetSerializedField(menu, "controllerDeadZone", 0.25f);
            return menu;
        }

        //**************************************************
        // EFFECT PREFABS
        //**************************************************

        private static T VisualEffectPrefab<T>(string name, string clip) where T : VisualEffect
        {
            // Each effect is its own prefab with a single clip. The clip's name is both the
            // animator's clip and the effect's clipName.
            GameObject prefab = EngineLoop.CreatePrefab(name);
            SpriteAnimator animator = AddSpriteAnimator(prefab, false, clip);
            var effect = prefab.AddComponent<T>();
            EngineLoop.SetSerializedField(effect, "animator", animator);
            EngineLoop.SetSerializedField(effect, "clipName", clip);
            return effect;
        }

        private static SpriteAnimator SpriteAnimatorPrefab(string name, params string[] clips)
        {
            // Returns the animator on the prefab's root object, not a separate component.
            return AddSpriteAnimator(EngineLoop.CreatePrefab(name), false, clips);
        }

        // The death burst: its second frame throws the grounded or airborne particles and the spike particles.
        private static PlayerDeadVisualEffect DeathEffectPrefab()
        {
            var effect = VisualEffectPrefab<PlayerDeadVisualEffect>("PlayerDeathEffect", "Death");
            EngineLoop.SetSerializedField(effect, "groundedAnimator", AddSpriteAnimator(Child(effect.gameObject, "Grounded"), false, "GroundParticle"));
            EngineLoop.SetSerializedField(effect, "airborneAnimator", AddSpriteAnimator(Child(effect.gameObject, "Airborne"), false, "AirParticle"));
            // addedEffectsData and particlesData each get a separate instance from
            // SecondFrameEffects, with equal contents.
            EngineLoop.SetSerializedField(effect, "addedEffectsData", SecondFrameEffects());
            EngineLoop.SetSerializedField(effect, "particlesData", SecondFrameEffects());
            EngineLoop.SetSerializedField(effect, "spikeParticles", new List<SpriteAnimator> { AddSpriteAnimator(Child(effect.gameObject, "Spikes"), false, "PlayParticle") });
            return effect;
        }

        private static EffectsAnimationCollectionData SecondFrameEffects()
        {
            // Effect id 0 has an empty position list, and id 1 a single position at the origin.
            var effects = ScriptableObject.CreateInstance<EffectsAnimationCollectionData>();
            EngineLoop.SetSerializedField(effects, "effects", new List<EffectData>
            {
                new EffectData { id = 0, keyPositions = new List<Vector2>() },
                new EffectData { id = 1, keyPositions = new List<Vector2> { Vector2.zero } }
            });
            return effects;
        }
    }

    /// <summary>
    /// The host's report of what the player does in a stage section (like the "== Scene" lines): each change of the
    /// player's state, and while grounded each start of a walk (its direction) and each stop (a sixth of a second
    /// without moving), with the player's position in pixels; and each bump of its head on a roof (the ceiling-hit effect).
    /// </summary>
    public sealed class PlayerActivityLog : MonoBehaviour
    {
        /// <summary>
        /// Counted in frames rather than seconds, so how long it takes to report a stop depends on
        /// the frame rate.
        /// </summary>
        private const int FramesToStop = 10;
        /// <summary>
        /// A horizontal move per frame above this many pixels is treated as a still frame, not a
        /// walking step.
        /// </summary>
        private const float MaxWalkPixelsPerFrame = 8f;

        /// <summary>
        /// The player's non-public 'state' field, looked up once and shared by every log.
        /// LateUpdate does nothing while the field reads null.
        /// </summary>
        internal static readonly FieldInfo StateField = typeof(Player).GetField("state", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Set by BuildStageSection when it adds this component.
        /// </summary>
        [SerializeField] private Player player;

        /// <summary>
        /// The last text printed. It stays null until the first log, which is how LateUpdate
        /// recognises its first frame.
        /// </summary>
        private string lastActivity;
        /// <summary>
        /// The walk suffix appended only for the Grounded state: empty, ', walking right' or ',
        /// walking left'.
        /// </summary>
        private string walk = string.Empty;
        /// <summary>
        /// The x position in pixels at the previous LateUpdate.
        /// </summary>
        private float lastX;
        /// <summary>
        /// The number of frames in a row without a walking step.
        /// </summary>
        private int framesStill;

        private void Start()
        {
            // Subscribes once, in Start. The player field must already be set by then.
            player.PlayerMovement.PixelPhysics2D.OnHitRoof += ReportHitRoof;
        }

        private void ReportHitRoof()
        {
            // World units times 16 gives pixels, and the :0 format rounds them to whole pixels.
            Vector3 position = player.transform.position * GameHost.PixelsPerUnit;
            Console.WriteLine($"== Player hit the roof at ({position.x:0}, {position.y:0}) px, {Time.time:0.00}s");
        }

        private void LateUpdate()
        {
            // Nothing is tracked or printed until the player's state field holds a value.
            if (StateField.GetValue(player) == null)
            {
                return;
            }

            Vector3 position = player.transform.position * GameHost.PixelsPerUnit;
            // On the first frame the previous x is set to the current x, so the first frame counts
            // as still rather than as a walk from x = 0.
            if (lastActivity == null)
            {
                lastX = position.x;
            }
            // A jump of more than a few pixels in one frame is a teleport (respawn, room change), not a walk.
            framesStill = position.x == lastX || Mathf.Abs(position.x - lastX) > MaxWalkPixelsPerFrame ? framesStill + 1 : 0;
            // Worked example: x goes 100, then 102, then stays at 102. The step to 102 resets
            // framesStill to 0 and sets ', walking right'. Ten unchanged frames later framesStill
            // reaches 10 and the suffix is cleared. A jump from 100 to 400 counts as a still
            // frame.
            if (framesStill == 0)
            {
                walk = position.x > lastX ? ", walking right" : ", walking left";
            }
            else if (framesStill >= FramesToStop)
            {
                walk = string.Empty;
            }
            // Walking is tracked in every state, not only while grounded.
            lastX = position.x;

            // The suffix is shown only while Grounded, so landing during a run can print the
            // direction in the same frame.
            string activity = player.CurrentState + (player.CurrentState == PlayerState.Grounded ? walk : string.Empty);
            // Only changes are printed; the same state and walk text as on the last print prints
            // nothing.
            if (activity == lastActivity)
            {
                return;
            }

            lastActivity = activity;
            // Prints the activity with the position in whole pixels and the game time in seconds.
            Console.WriteLine($"== Player {activity} at ({position.x:0}, {position.y:0}) px, {Time.time:0.00}s");
        }
    }
}
