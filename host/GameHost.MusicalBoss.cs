/*
 * Builds two scenes in code and registers each under its name: the tower-two musical boss fight
 * and the intro level's end. The musical scene is a stage section whose objects are created as
 * children, then wired into the fight controller, the boss, its attacks and the spheres through
 * serialized field names given as strings, so each name must match the receiving component's field
 * exactly. All of the fight's timing lives in one Koreography song built here from seconds: phase
 * beats, back-to-back spans carrying a 0-to-1 curve, and zero-length events carrying integers. The
 * controller pairs the event IDs it is given with the positions, curves and lists set beside them.
 * A log component listens for the phase events and prints the boss's position at each new phase,
 * and prints each attack effect when it starts showing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CustomBezierCurve;
using ObveRio.Creator;
using ObveRio.LinkedMask.Engine;
using ObveRio.LinkedMask.Test;
using SonicBloom.Koreo;
using UnityEngine;
using static ObveRio.LinkedMask.Host.Placeholders;

namespace ObveRio.LinkedMask.Host
{
    /// <summary>
    /// Tower 2's musical boss, whose whole fight its song choreographs (the elevator up to the stage, the boss's
    /// presentation, the battle, the spheres, the run, then the Kaizo boss), and the intro level's end. Positions and
    /// sizes are in pixels.
    /// </summary>
    public static partial class GameHost
    {
        public const string Tower2BossMusicalScene = "Tower2BossMusicalScreen";
        public const string IntroStartScene = "IntroStartScreen";

        // The song's tracks (event IDs): the phases' starts, then what each moves or plays.
        public const string MusicalPhase1EventID = "Phase1";
        public const string MusicalPhase2EventID = "Phase2";
        public const string MusicalPhase3EventID = "Phase3";
        public const string MusicalPhase4EventID = "Phase4";
        public const string MusicalPhase5EventID = "Phase5";
        public const string MusicalBattleEndsEventID = "Battle Ends";
        /// <summary>
        /// The track IDs from here on are private. Only the phase and Battle Ends IDs above are
        /// public, because MusicalBossActivityLog reads the phase IDs.
        /// </summary>
        private const string CameraUpEventID = "CameraUp";
        private const string RiseEventID = "Rise";
        private const string ScrewSpeedUpEventID = "ScrewSpeedUp";
        private const string ScrewSpeedEventID = "ScrewSpeed";
        private const string PresentEventID = "Present";
        private const string NamePlateEventID = "NamePlate";
        private const string ForegroundLoopEventID = "ForegroundLoop";
        private const string BackgroundSpeedEventID = "BackgroundSpeed";
        private const string DanceEventID = "Dance";
        private const string DanceChangeEventID = "DanceChange";
        private const string BossCurveEventID = "BossCurve";
        private const string SphereBossCurveEventID = "SphereBossCurve";
        private const string RunCurveEventID = "RunCurve";
        private const string BossPoseEventID = "BossPose";
        private const string AttackPositionEventID = "AttackPosition";
        private const string AttackClipsEventID = "AttackClips";
        private const string ThunderEventID = "Thunder";
        private const string ThunderClipsEventID = "ThunderClips";
        private const string SphereDirectionEventID = "SphereDirection";
        private const string SweepPositionEventID = "SweepPosition";
        private const string SweepClipsEventID = "SweepClips";
        private const string RunStepEventID = "RunStep";
        private const string RunStepClipsEventID = "RunStepClips";

        // Each phase's start, in seconds of the song ("Battle Ends" last).
        public static readonly float[] MusicalPhaseSeconds = { 0.1f, 4f, 9f, 15f, 19.5f, 23f };

        /// <summary>
        /// Maps each scene name to the method that builds that scene.
        /// </summary>
        static partial void RegisterMusicalBossScenes()
        {
            RegisterScene(Tower2BossMusicalScene, BuildTower2BossMusicalScene);
            RegisterScene(IntroStartScene, BuildIntroStartScene);
        }

        //**************************************************
        // TOWER 2: THE MUSICAL BOSS
        //**************************************************

        // The arena is the camera's width; the throne room (phase 1) and the elevator's stage (phases 2 to 5) share it, one
        // shown at a time, both with their floor's top at y 0. The player and the boss rise on the song's first beats, the
        // player drops on to the stage where the fight's checkpoint is, and the boss attacks from the stage's three points.
        private static void BuildTower2BossMusicalScene()
        {
            // The arena spans x 0 to 384 and y -40 to 176. The camera target made in
            // AddMusicalBoss is the same rect moved up 64 px (y 24), so the camera rises by the
            // same 64 px that the player, boss and screw rise in phase 1.
            var arena = new Rect(0, -40, 384, 216);
            // The player starts at (64, 0), the same point where playerPhase1's rise begins, so
            // the rise does not jump the player.
            StageSectionScene scene = BuildStageSection<Tower2BossMusicalScreenEngine>(Stage.Tower2, StageSection.BossMusical, new Vector2Int(64, 0), arena);
            // The checkpoint area spans x 80 to 112 and is centred on its respawn x of 96. That is
            // also where playerPhase2 lands, so a restart puts the player where the phase-2 drop
            // ends.
            AddCheckpoint(scene, "Checkpoint", new Rect(80, 0, 32, 32), new Vector2Int(96, 0), 0, scene.StartingCameraBoundaries);

            // Both floors are 64 px thick with their top at y 0. The throne floor covers the whole
            // arena, but the stage only covers x 32 to 352, which leaves a 32 px gap on each side
            // above the death pit at y -128 to -96.
            GameObject throne = Child(scene.GameArea, "ThroneRoot");
            AddTerrain(throne, "ThroneFloor", new Rect(0, -64, 384, 64));
            GameObject elevator = Child(scene.GameArea, "ElevatorRoot");
            AddTerrain(elevator, "StageFloor", new Rect(32, -64, 320, 64));
            // The death pit and the walls sit under the elevator root, but the controller also
            // gets each of them as a root of its own (elevatorDeathPitRoot,
            // elevatorBoundariesRoot).
            GameObject deathPit = Child(elevator, "ElevatorDeathPitRoot");
            AddDeathPit(deathPit, new Rect(-32, -128, 448, 32));
            GameObject boundaries = Child(elevator, "ElevatorBoundariesRoot");
            // The walls stand just outside the arena, at x -16 to 0 and 384 to 400, and rise 216
            // px from the floor's top.
            AddTerrain(boundaries, "LeftWall", new Rect(-16, 0, 16, 216));
            AddTerrain(boundaries, "RightWall", new Rect(384, 0, 16, 216));

            // The screw is made before the fight so that the same Animator can go to both the
            // fight controller and the scene's engine.
            var screwAnimator = Child<Animator>(scene.GameArea, "Screw");
            Boss2MusicalController controller = AddMusicalBoss(scene, throne, elevator, deathPit, boundaries, screwAnimator);
            EngineLoop.SetSerializedField(scene.Engine, "screwAnimator", screwAnimator);
            EngineLoop.SetSerializedField(scene.Engine, "musicalController", controller);
            // Passing true to GetComponentInChildren also finds the boss while its object is
            // inactive. The log goes on the engine's object and gets the Boss2Controller that
            // AddMusicalBossCharacter created.
            EngineLoop.SetSerializedField(scene.Engine.gameObject.AddComponent<MusicalBossActivityLog>(), "boss", controller.GetComponentInChildren<Boss2Controller>(true));
        }

        /// <summary>
        /// The musical fight (Boss2MusicalController) in the section: the boss, its attacks and spheres, the viewers dancing
        /// on the three scrolling backgrounds, and the song whose events choreograph it all (MusicalSong).
        /// </summary>
        public static Boss2MusicalController AddMusicalBoss(StageSectionScene scene, GameObject throne, GameObject elevator, GameObject deathPit,
            GameObject boundaries, Animator screwAnimator)
        {
            var controller = Child<Boss2MusicalController>(scene.GameArea, "MusicalBossFight");
            // Every part of the fight below, whether boss, points, curves or backgrounds, is
            // created under this controller's object.
            GameObject root = controller.gameObject;
            // The boss starts at (320, 0), where bossPhase1's rise begins.
            Boss2Controller boss = AddMusicalBossCharacter(root, new Vector2Int(320, 0));
            GameObject namePlate = AddSpriteAnimator(Child(root, "BossNamePresentation"), false, "Idle").gameObject;
            Transform foreground = Child(root, "ForegroundPhase2").transform;
            Transform movingForeground = Child(root, "MovingForegroundPhase2").transform;

            // The Koreography from MusicalSong becomes the controller's music data. Its track
            // names are the event IDs set in the fields below.
            EngineLoop.SetSerializedField(controller, "gameMusicData", Music("Tower2BossMusical", MusicalSong(), false));
            EngineLoop.SetSerializedField(controller, "audioPoint", root.transform);
            EngineLoop.SetSerializedField(controller, "throneRoot", throne);
            EngineLoop.SetSerializedField(controller, "elevatorRoot", elevator);
            // The engine must have a StageCanvas child that itself has a HUD child. Transform.Find
            // returns null when the name is missing, and the chained call then throws.
            EngineLoop.SetSerializedField(controller, "hudRoot", scene.Engine.transform.Find("StageCanvas").Find("HUD").gameObject);
            EngineLoop.SetSerializedField(controller, "elevatorDeathPitRoot", deathPit);
            EngineLoop.SetSerializedField(controller, "elevatorBoundariesRoot", boundaries);
            EngineLoop.SetSerializedField(controller, "camera2D", scene.Camera);
            EngineLoop.SetSerializedField(controller, "player", scene.Player);
            EngineLoop.SetSerializedField(controller, "boss", boss);
            EngineLoop.SetSerializedField(controller, "screw", screwAnimator.gameObject);
            EngineLoop.SetSerializedField(controller, "screwAnimator", screwAnimator);
            EngineLoop.SetSerializedField(controller, "bossNamePresentation", namePlate);
            EngineLoop.SetSerializedField(controller, "foregroundPhase2", foreground);
            EngineLoop.SetSerializedField(controller, "movingForegroundPhase2", movingForeground);
            EngineLoop.SetSerializedField(controller, "musicStartDelay", 0.5f);

            // The viewers: small ones far behind, big ones in the tube's far and near layers, each layer scrolling down.
            string[] layers = { "smallViewerDancers", "bigFarViewerDancers", "bigNearViewerDancers" };
            string[] backgrounds = { "smallViewerDancersBackground", "tubeBackgroundFarBackground", "tubeBackgroundNearBackground" };
            // Each pass makes one parallax layer and its two dancers. The layer is stored under
            // backgrounds[layer] and the dancers under layers[layer], so the two arrays must keep
            // the same length and order. The dancers' x is 64 + 96 * layer and 256 + 32 * layer:
            // 64 and 256 for layer 0, 160 and 288 for layer 1, and 256 and 320 for layer 2, all at
            // y 120.
            for (int layer = 0; layer < layers.Length; layer++)
            {
                // The layer's scrolling is switched on by the two fields set next. The dancers are
                // made as children of the layer, so they move with it.
                BackgroundParallax background = AddParallaxLayer(root, null, backgrounds[layer], Vector2.zero, 0f);
                EngineLoop.SetSerializedField(background, "useScrolling", true);
                EngineLoop.SetSerializedField(background, "scrollDirection", Vector2.down);
                EngineLoop.SetSerializedField(controller, backgrounds[layer], background);
                EngineLoop.SetSerializedField(controller, layers[layer], new List<ViewerDancer>
                {
                    AddViewerDancer(background.gameObject, new Vector2Int(64 + 96 * layer, 120)),
                    AddViewerDancer(background.gameObject, new Vector2Int(256 + 32 * layer, 120))
                });
            }

            // Phase 1: the throne room rises, the camera with it.
            EngineLoop.SetSerializedField(controller, "startPhase1EventID", MusicalPhase1EventID);
            EngineLoop.SetSerializedField(controller, "numericBoundariesPhase1EventID", CameraUpEventID);
            EngineLoop.SetSerializedField(controller, "numericBoundariesPhase1Starting", scene.StartingCameraBoundaries);
            // The target is the arena moved up 64 px, from y -40 to y 24, which matches the rise
            // of the player, boss and screw on the Rise span.
            EngineLoop.SetSerializedField(controller, "numericBoundariesPhase1Target", AddCameraZone(root, scene.Camera, "RisenCameraBoundaries", new Rect(0, 24, 384, 216)));
            // All three rise 64 px over the single Rise span (0.5 to 3.5 s), so their spacing
            // stays the same. The screw goes from 48 px below the floor's top to 16 px above it.
            SetMove(controller, root, "playerPhase1", RiseEventID, new Vector2Int(64, 0), new Vector2Int(64, 64));
            SetMove(controller, root, "bossPhase1", RiseEventID, new Vector2Int(320, 0), new Vector2Int(320, 64));
            SetMove(controller, root, "screwPhase1", RiseEventID, new Vector2Int(192, -48), new Vector2Int(192, 16));
            EngineLoop.SetSerializedField(controller, "screwAnimatorPhase1EventID", ScrewSpeedUpEventID);
            // This field takes a plain list of ranges. The phase-2 speed fields instead take the
            // controller's nested list type, built by MinMaxFloatList.
            EngineLoop.SetSerializedField(controller, "screwAnimatorPhase1TargetSpeeds", new List<MinMaxFloat> { new MinMaxFloat { min = 0f, max = 1f } });

            // Phase 2: on the elevator's stage the player drops in, the boss floats down, its name plate rises, the viewers scroll by.
            EngineLoop.SetSerializedField(controller, "startPhase2EventID", MusicalPhase2EventID);
            // The foreground, player, boss and screw all move over the single Present span, 4.1 to
            // 5 s. The moving foreground instead crosses x 0 to 384, the arena's width, over
            // ForegroundLoop's two spans.
            SetMove(controller, root, "foregroundPhase2", PresentEventID, new Vector2Int(192, -96), new Vector2Int(192, -32));
            SetMove(controller, root, "movingForegroundPhase2", ForegroundLoopEventID, new Vector2Int(0, -32), new Vector2Int(384, -32));
            // The player drops 48 px onto the stage at x 96, the checkpoint's respawn point. The
            // boss comes down from y 96 to y 48, the height at which its phase-3 curves start and
            // end.
            SetMove(controller, root, "playerPhase2", PresentEventID, new Vector2Int(96, 48), new Vector2Int(96, 0));
            SetMove(controller, root, "bossPhase2", PresentEventID, new Vector2Int(288, 96), new Vector2Int(288, 48));
            EngineLoop.SetSerializedField(controller, "bossNamePresentationPhase2EventID", NamePlateEventID);
            EngineLoop.SetSerializedField(controller, "bossNamePhase2StartingPosition", Point(root, "BossNameStart", new Vector2Int(192, -32)));
            // There are two targets, one for each of NamePlate's spans (5 to 6.5 s and 6.5 to 8
            // s). The plate rises from y -32 to y 24, then returns to its starting y.
            EngineLoop.SetSerializedField(controller, "bossNamePhase2TargetPositions", new List<Transform> { Point(root, "BossNameShown", new Vector2Int(192, 24)), Point(root, "BossNameGone", new Vector2Int(192, -32)) });
            SetMove(controller, root, "screwPhase2", PresentEventID, new Vector2Int(192, -48), new Vector2Int(192, -16));
            EngineLoop.SetSerializedField(controller, "screwAnimatorPhase2EventID", ScrewSpeedEventID);
            EngineLoop.SetSerializedField(controller, "screwAnimatorPhase2TargetRotationSpeeds", MinMaxFloatList(1f, 2f));
            // The field names are built by appending Phase2EventID and Phase2TargetRotationSpeeds
            // to each entry, so these prefixes must match the controller's fields exactly. They
            // are not the same strings as the background names used in the layer loop above.
            foreach (string background in new[] { "smallViewerDancersBackground", "tubeBackgroundFar", "tubeBackgroundNear" })
            {
                EngineLoop.SetSerializedField(controller, background + "Phase2EventID", BackgroundSpeedEventID);
                // Each background gets the range 0 to 32 for the single BackgroundSpeed span, 4.1
                // to 8 s.
                EngineLoop.SetSerializedField(controller, background + "Phase2TargetRotationSpeeds", MinMaxFloatList(0f, 32f));
            }

            // Phase 3: the battle on the stage; phase 4: the spheres; phase 5: the run; then the Kaizo boss.
            EngineLoop.SetSerializedField(controller, "startPhase3EventID", MusicalPhase3EventID);
            EngineLoop.SetSerializedField(controller, "bossCurvePhase3EventID", BossCurveEventID);
            // There is one curve for each BossCurve span (9 to 11 s, then 11 to 13 s). The boss
            // flies from x 288 to x 96 and back, starting and ending at y 48.
            EngineLoop.SetSerializedField(controller, "bossPhase3Beziers", new List<PixelPerfectBezierCurve>
            {
                BossCurve(root, "BossCurve3A", new Vector2Int(288, 48), new Vector2Int(96, 48)),
                BossCurve(root, "BossCurve3B", new Vector2Int(96, 48), new Vector2Int(288, 48))
            });
            EngineLoop.SetSerializedField(controller, "bossPointsPhase3EventID", BossPoseEventID);
            EngineLoop.SetSerializedField(controller, "attackPointsPhase3EventID", AttackPositionEventID);
            EngineLoop.SetSerializedField(controller, "thunderAttackPhase3EventID", ThunderEventID);
            EngineLoop.SetSerializedField(controller, "startPhase4EventID", MusicalPhase4EventID);
            EngineLoop.SetSerializedField(controller, "sphereDirectionChangePhase4EventID", SphereDirectionEventID);
            EngineLoop.SetSerializedField(controller, "bossMovementCurvesPhase4EventID", SphereBossCurveEventID);
            // The spawner sits at (192, 32), so its three spheres stand at x 144, 192 and 240.
            EngineLoop.SetSerializedField(controller, "attack6ASpawner", AddMusicalBossSphereSpawner(root, new Vector2Int(192, 32)));
            // Both lists hold two entries, and the SphereDirection track's integer payloads are 0
            // and 1.
            EngineLoop.SetSerializedField(controller, "phase4SphereAttackDirections", new List<Vector2> { Vector2.left, Vector2.right });
            EngineLoop.SetSerializedField(controller, "phase4SphereAttackSpeed", new List<float> { 1f, 1f });
            EngineLoop.SetSerializedField(controller, "attack2PositionsPhase4EventID", SweepPositionEventID);
            // This is the single curve for SphereBossCurve's only span, 15 to 17 s. It runs from
            // (288, 48), the boss's phase-3 height, to (192, 96) above the middle of the stage.
            EngineLoop.SetSerializedField(controller, "bossPhase4Bezier", new List<PixelPerfectBezierCurve> { BossCurve(root, "BossCurve4", new Vector2Int(288, 48), new Vector2Int(192, 96)) });
            EngineLoop.SetSerializedField(controller, "startPhase5EventID", MusicalPhase5EventID);
            EngineLoop.SetSerializedField(controller, "bossMovementCurvesPhase5EventID", RunCurveEventID);
            EngineLoop.SetSerializedField(controller, "bossAnimationCurvesPhase5EventID", RunStepClipsEventID);
            EngineLoop.SetSerializedField(controller, "bossAnimationIntegersPhase5EventID", RunStepEventID);
            // The run starts at (352, 0), which is the first step curve's start. The three
            // RunCurve spans (20.5 to 21, 21 to 21.5, 21.5 to 22 s) take the boss along the floor
            // to x 288, 208 and 128 in turn.
            EngineLoop.SetSerializedField(controller, "phase5InitialPosition", Point(root, "Phase5InitialPosition", new Vector2Int(352, 0)));
            EngineLoop.SetSerializedField(controller, "bossPhase5Bezier", new List<PixelPerfectBezierCurve>
            {
                BossCurve(root, "RunStep1", new Vector2Int(352, 0), new Vector2Int(288, 0)),
                BossCurve(root, "RunStep2", new Vector2Int(288, 0), new Vector2Int(208, 0)),
                BossCurve(root, "RunStep3", new Vector2Int(208, 0), new Vector2Int(128, 0))
            });
            EngineLoop.SetSerializedField(controller, "phase5StepsToFlipCount", new List<int> { 3 });
            EngineLoop.SetSerializedField(controller, "phase5StartEffectsStep", 2);
            // This is set to the Battle Ends ID, whose single event at 23 s is the last event in
            // the song.
            EngineLoop.SetSerializedField(controller, "startTestEventID", MusicalBattleEndsEventID);
            return controller;
        }

        /// <summary>
        /// The musical boss (Boss2Controller) standing at the pixel: its graphics floating over it on a sine, its 24 x 32
        /// body that hurts the player touching it, its attacks (Attack7A, Attack3 and the Attack6A thunder appear at the
        /// stage's three points, two Attack2 sweeps over the stage) and the dust, shadows and lightning of its run.
        /// </summary>
        public static Boss2Controller AddMusicalBossCharacter(GameObject parent, Vector2Int position)
        {
            // The ten clip names go both to NumberedClips for the animator and to FrameHitboxes
            // for the boss, so a name added here gets its frames and its hitboxes together.
            string[] clips = { "PostCinematic", "Idle2", "Idle3", "Attack2", "Attack3", "Attack5.1", "Attack5.2", "StandTeleport", "PreCinematicTeleport", "PreCinematicStand" };
            GameObject root = Child(parent, "MusicalBoss");
            root.transform.position = PixelPosition(position.x, position.y);
            GameObject graphics = Child(root, "Graphics");
            SpriteAnimator animator = AddSpriteAnimator(graphics, false);
            EngineLoop.SetSerializedField(animator, "spriteAnimationCollection", NumberedClips(clips));
            // The body is a child of the root, not of the graphics. The floating set up below
            // moves the sprite but leaves the hitbox where it is.
            PixelPerfectBoxCollider2D body = HitboxCollider(Child(root, "Body"));
            body.gameObject.layer = TriggerLayer;

            // The sine pattern is added on the root, but its target transform is only the
            // graphics.
            var floating = root.AddComponent<MoveInSinPattern>();
            EngineLoop.SetSerializedField(floating, "targetTransform", graphics.transform);
            EngineLoop.SetSerializedField(floating, "resetDistance", 1f);
            EngineLoop.SetSerializedField(floating, "vertical", new TestKey.SinSetup { speed = 3f, magnitude = 0.25f });
            EngineLoop.SetSerializedField(floating, "forceFactor", 0.1f);
            EngineLoop.SetSerializedField(floating, "dragFactor", 0.8f);

            var boss = root.AddComponent<Boss2Controller>();
            EngineLoop.SetSerializedField(boss, "moveInSinPattern", floating);
            EngineLoop.SetSerializedField(boss, "animator", animator);
            // Every frame of every clip gets a 24 x 32 hitbox centred on the boss's x (x -12 to
            // 12, y 0 to 32). The one exception is frame 1 of StandTeleport, which gets no hitbox.
            EngineLoop.SetSerializedField(boss, "animationsEffectsData", FrameHitboxes(clips, (clip, frame) => clip == "StandTeleport" && frame == 1 ? (Rect?)null : new Rect(-12, 0, 24, 32)));
            EngineLoop.SetSerializedField(boss, "boxCollider", body);
            EngineLoop.SetSerializedField(boss, "damageTrigger", PlayerTrigger(body));
            EngineLoop.SetSerializedField(boss, "damage", 1);
            // These four attack prefabs are destroyed when they end. Each one plays its two clips
            // in order, and only frames of the second clip hurt (see MusicalAttackPrefab).
            EngineLoop.SetSerializedField(boss, "attack3Prefab", MusicalAttackPrefab("Attack3", true, "Charge", "Strike"));
            EngineLoop.SetSerializedField(boss, "attack7APrefab", MusicalAttackPrefab("Attack7A", true, "Charge", "Shot"));
            EngineLoop.SetSerializedField(boss, "attack6APrefab", MusicalAttackPrefab("Attack6A", true, "Warning", "Thunder"));
            EngineLoop.SetSerializedField(boss, "attack6BPrefab", MusicalAttackPrefab("Attack6B", true, "Warning", "Thunder"));
            EngineLoop.SetSerializedField(boss, "dustEffectPrefab", SpriteAnimatorPrefab("MusicalBossDust", "Dust4"));
            EngineLoop.SetSerializedField(boss, "phase3FirstAttack", AttackClipsEventID);
            EngineLoop.SetSerializedField(boss, "phase3ThunderAttack", ThunderClipsEventID);
            EngineLoop.SetSerializedField(boss, "phase3FirstAttackLastAttackCounter", 2);
            EngineLoop.SetSerializedField(boss, "phase3SecondAttackAttacksCounter", 1);
            EngineLoop.SetSerializedField(boss, "phase3ThirdAttackFinalAttackCounter", 1);
            EngineLoop.SetSerializedField(boss, "phase3FourthAttackFinalAttackCounter", 1);
            EngineLoop.SetSerializedField(boss, "phase3FifthAttackFinalAttackCounter", 1);
            EngineLoop.SetSerializedField(boss, "phase3SixthAttackFinalAttackCounter", 1);
            EngineLoop.SetSerializedField(boss, "phase3SeventhAttackFinalAttackCounter", 1);
            // The three attack points and the two thunder points are created under the given
            // parent, not under the boss's root, so they stay fixed while the boss moves. The
            // thunder points at x 144 and 240 lie halfway between the attack points at 96, 192 and
            // 288.
            EngineLoop.SetSerializedField(boss, "phase3FirstAttackPositions", new List<Transform>
            {
                Point(parent, "AttackPointLeft", new Vector2Int(96, 0)), Point(parent, "AttackPointMiddle", new Vector2Int(192, 0)), Point(parent, "AttackPointRight", new Vector2Int(288, 0))
            });
            EngineLoop.SetSerializedField(boss, "phase3ThunderPositions", new List<Transform> { Point(parent, "Thunder1", new Vector2Int(144, 0)), Point(parent, "Thunder2", new Vector2Int(240, 0)) });
            EngineLoop.SetSerializedField(boss, "phase4Attack2Curves", SweepClipsEventID);
            EngineLoop.SetSerializedField(boss, "phase4FirstAttackCounter", 1);
            EngineLoop.SetSerializedField(boss, "phase4SecondAttackCounter", 1);
            EngineLoop.SetSerializedField(boss, "phase4TotalAttackCounter", 2);
            // The two sweeps are instances placed in the scene rather than prefabs for the boss to
            // spawn. Both are centred on x 192, one at the floor (y 0) and one 40 px above it, and
            // both have destroyOnEnd false. Each is renamed, replacing the name Instantiate would
            // give, so the log tells SweepLow and SweepHigh apart.
            var sweeps = new List<MusicalElectricBossAttackEffects>();
            foreach ((string name, int y) in new[] { ("SweepLow", 0), ("SweepHigh", 40) })
            {
                MusicalElectricBossAttackEffects sweep = UnityEngine.Object.Instantiate(MusicalAttackPrefab("Attack2", false, "Sweep"), parent.transform);
                sweep.name = name;
                sweep.gameObject.transform.position = PixelPosition(192, y);
                sweeps.Add(sweep);
            }
            EngineLoop.SetSerializedField(boss, "phase4Attacks", sweeps);
            // The run's effect prefab has three clips: Shadow1, Shadow2 and Effect. The three
            // offsets below go through PixelPosition, but phase5DistanceBetweenDust4 is passed as
            // a plain float.
            EngineLoop.SetSerializedField(boss, "phase5EffectsPrefab", SpriteAnimatorPrefab("MusicalBossRunEffect", "Shadow1", "Shadow2", "Effect"));
            EngineLoop.SetSerializedField(boss, "phase5ShadowLocalPosition", PixelPosition(16, 0));
            EngineLoop.SetSerializedField(boss, "phase5LightingLocalPosition", PixelPosition(0, 32));
            EngineLoop.SetSerializedField(boss, "phase5Dust4LocalPosition", PixelPosition(8, 0));
            EngineLoop.SetSerializedField(boss, "phase5DistanceBetweenDust4", 2f);
            return boss;
        }

        // An attack effect of the musical boss: its clips play one a span of its track's events; the last one (the strike)
        // hurts the player touching it through a 16 x 32 pixel hitbox, or a 64 x 8 one for the sweep.
        private static MusicalElectricBossAttackEffects MusicalAttackPrefab(string name, bool destroyOnEnd, params string[] clips)
        {
            // Each call creates a new prefab object, so two calls with the same name produce two
            // separate prefabs.
            GameObject prefab = EngineLoop.CreatePrefab(name);
            prefab.layer = TriggerLayer;
            SpriteAnimator animator = AddSpriteAnimator(prefab, false);
            EngineLoop.SetSerializedField(animator, "spriteAnimationCollection", NumberedClips(clips));
            PixelPerfectBoxCollider2D box = HitboxCollider(prefab);
            var effect = prefab.AddComponent<MusicalElectricBossAttackEffects>();
            // The hitbox is chosen once per prefab. Attack2 gets 64 x 8, spanning x -32 to 32 and
            // y 0 to 8; every other name gets 16 x 32, spanning x -8 to 8 and y 0 to 32.
            Rect hitbox = name == "Attack2" ? new Rect(-32, 0, 64, 8) : new Rect(-8, 0, 16, 32);
            EngineLoop.SetSerializedField(effect, "animator", animator);
            EngineLoop.SetSerializedField(effect, "boxCollider2D", box);
            // Only frames of the last clip get the hitbox. For Attack3, whose clips are Charge
            // then Strike, the Charge frames have none and the Strike frames can hurt. Attack2 has
            // the single clip Sweep, which is also the last, so every one of its frames can hurt.
            EngineLoop.SetSerializedField(effect, "effectsCollection", FrameHitboxes(clips, (clip, frame) => clip == clips.Last() ? hitbox : (Rect?)null));
            EngineLoop.SetSerializedField(effect, "attackTrigger", PlayerTrigger(box));
            EngineLoop.SetSerializedField(effect, "damage", 1);
            // clipNames keeps the order the clips were given in, which is the same order used for
            // the numbered clips.
            EngineLoop.SetSerializedField(effect, "clipNames", clips.ToList());
            EngineLoop.SetSerializedField(effect, "destroyOnEnd", destroyOnEnd);
            EngineLoop.SetSerializedField(effect, "audioPoint", prefab.transform);
            return effect;
        }

        // The phase-4 sphere spawner over the stage: three spheres side by side, which the song moves left and right.
        private static TestMusicalBoss2MaskedAttack6ASpawner AddMusicalBossSphereSpawner(GameObject parent, Vector2Int position)
        {
            string[] clips = { "Spawn", "Idle" };
            GameObject root = Child(parent, "SphereSpawner");
            root.transform.position = PixelPosition(position.x, position.y);
            var spheres = new List<TestMusicalBossAttack6A2>();
            for (int index = 0; index < 3; index++)
            {
                GameObject sphereObject = Child(root, "Sphere" + (index + 1));
                sphereObject.layer = TriggerLayer;
                // index - 1 takes the values -1, 0 and 1, so with the spawner at x 192 the spheres
                // stand at x 144, 192 and 240, 48 px apart, all at the spawner's y.
                sphereObject.transform.position = PixelPosition(position.x + 48 * (index - 1), position.y);
                SpriteAnimator animator = AddSpriteAnimator(sphereObject, false);
                EngineLoop.SetSerializedField(animator, "spriteAnimationCollection", NumberedClips(clips));
                PixelPerfectBoxCollider2D box = HitboxCollider(sphereObject);
                var sphere = sphereObject.AddComponent<TestMusicalBossAttack6A2>();
                EngineLoop.SetSerializedField(sphere, "animator", animator);
                EngineLoop.SetSerializedField(sphere, "boxCollider", box);
                // Spawn frames have no hitbox. Only Idle frames get the 16 x 16 box, spanning x -8
                // to 8 and y 0 to 16.
                EngineLoop.SetSerializedField(sphere, "animationData", FrameHitboxes(clips, (clip, frame) => clip == "Idle" ? new Rect(-8, 0, 16, 16) : (Rect?)null));
                EngineLoop.SetSerializedField(sphere, "attackTrigger", PlayerTrigger(box));
                EngineLoop.SetSerializedField(sphere, "damage", 1);
                spheres.Add(sphere);
            }
            // The sphere list is filled before it is set, so the spawner receives all three
            // spheres. The spawner's PixelPerfectTransform is added to the same root.
            var spawner = root.AddComponent<TestMusicalBoss2MaskedAttack6ASpawner>();
            EngineLoop.SetSerializedField(spawner, "pixelTransform", root.AddComponent<PixelPerfectTransform>());
            EngineLoop.SetSerializedField(spawner, "spheres", spheres);
            EngineLoop.SetSerializedField(spawner, "spawnTime", 0.3f);
            return spawner;
        }

        // A viewer dancing on the beat in front of its scrolling background.
        private static ViewerDancer AddViewerDancer(GameObject background, Vector2Int position)
        {
            GameObject dancerObject = Child(background, "ViewerDancer");
            dancerObject.transform.position = PixelPosition(position.x, position.y);
            // Enumerable.Range(1, 9) yields 1 to 9, so the dancer's clips are Dancing1 to
            // Dancing9.
            AddSpriteAnimator(dancerObject, false, Enumerable.Range(1, 9).Select(dance => "Dancing" + dance).ToArray());
            var dancer = dancerObject.AddComponent<ViewerDancer>();
            // Each dancer reads the Dance and DanceChange tracks, which MusicalSong fills from 4 s
            // to the end of the song.
            EngineLoop.SetSerializedField(dancer, "dancingEventID", DanceEventID);
            EngineLoop.SetSerializedField(dancer, "danceChangeEventID", DanceChangeEventID);
            return dancer;
        }

        // A move of the controller's "<name>EventID" / "<name>StartingPosition" / "<name>TargetPositions" fields: one span of the track from one point to the other.
        private static void SetMove(Boss2MusicalController controller, GameObject root, string name, string eventID, Vector2Int from, Vector2Int to)
        {
            EngineLoop.SetSerializedField(controller, name + "EventID", eventID);
            // The point objects are named name + Start and name + Target under the root. With one
            // target, the move covers one span of its track.
            EngineLoop.SetSerializedField(controller, name + "StartingPosition", Point(root, name + "Start", from));
            EngineLoop.SetSerializedField(controller, name + "TargetPositions", new List<Transform> { Point(root, name + "Target", to) });
        }

        // The controller's own list type of speed ranges, holding one range.
        private static object MinMaxFloatList(float min, float max)
        {
            // The nested type is not public, so it is looked up by reflection with
            // BindingFlags.NonPublic. If the type were renamed, GetNestedType would return null
            // and Activator.CreateInstance would throw. The type needs a constructor with no
            // parameters.
            object list = Activator.CreateInstance(typeof(Boss2MusicalController).GetNestedType("MinMaxFloatList", BindingFlags.NonPublic));
            EngineLoop.SetSerializedField(list, "values", new List<MinMaxFloat> { new MinMaxFloat { min = min, max = max } });
            return list;
        }

        // A curve the boss flies or runs along, arching 32 pixels above the straight line between the points.
        private static PixelPerfectBezierCurve BossCurve(GameObject parent, string name, Vector2Int from, Vector2Int to)
        {
            // The curve's anchors are its two children, Start then End. Start's outgoing handle
            // and End's incoming handle both point 32 px up.
            var curve = Child<PixelPerfectBezierCurve>(parent, name);
            var start = Child<BezierPoint>(curve.gameObject, "Start");
            start.transform.position = PixelPosition(from.x, from.y);
            EngineLoop.SetSerializedField(start, "handle2", PixelPosition(0, 32));
            var end = Child<BezierPoint>(curve.gameObject, "End");
            end.transform.position = PixelPosition(to.x, to.y);
            EngineLoop.SetSerializedField(end, "handle1", PixelPosition(0, 32));
            EngineLoop.SetSerializedField(curve, "anchorPoints", new List<BezierPoint> { start, end });
            return curve;
        }

        /// <summary>
        /// The boss's song (24 seconds, 120 beats a minute), the scene's choreography: the rise (phase 1), the presentation
        /// (phase 2) and the viewers' dance on every beat, the battle (phase 3: the boss's flights and poses, its strikes on
        /// the beat at the stage's points, two thunders), the spheres and sweeps (phase 4), the run (phase 5), "Battle Ends".
        /// </summary>
        private static Koreography MusicalSong()
        {
            // The song lasts 24 s. The last Dance span ends at 24 s, and Battle Ends fires at 23
            // s.
            Koreography song = Song("Tower2BossMusical", 24f);
            // phase[0] to phase[4] are the first beats of Phase1 to Phase5, and phase[5] (23 s) is
            // the Battle Ends beat. Changing one of these values moves only that phase's first
            // event, not the other tracks timed around it.
            float[] phase = MusicalPhaseSeconds;
            // At 0.1 s, Phase1 fires just after the song starts, before CameraUp at 0.2 s and the
            // Rise span that begins at 0.5 s.
            AddBeats(song.AddTrack(MusicalPhase1EventID), phase[0]);
            AddBeats(song.AddTrack(CameraUpEventID), 0.2f);
            AddSpans(song.AddTrack(RiseEventID), 0.5f, 3.5f);
            AddSpans(song.AddTrack(ScrewSpeedUpEventID), 0.5f, 3.5f);
            AddSpans(song.AddTrack(ScrewSpeedEventID), 4.5f, 8f);
            AddBeats(song.AddTrack(MusicalPhase2EventID), phase[1]);
            AddSpans(song.AddTrack(PresentEventID), 4.1f, 5f);
            // Three seconds give two spans here: 5 to 6.5 s and 6.5 to 8 s.
            AddSpans(song.AddTrack(NamePlateEventID), 5f, 6.5f, 8f);
            AddSpans(song.AddTrack(ForegroundLoopEventID), 4.1f, 6f, 8f);
            AddSpans(song.AddTrack(BackgroundSpeedEventID), 4.1f, 8f);
            // Range(8, 41) gives beats 8 to 48, which times 0.5 s is 41 points from 4 s to 24 s.
            // AddSpans turns these into 40 half-second spans, one per beat at 120 beats a minute.
            // DanceChange uses Range(8, 40), beats 8 to 47 (4 to 23.5 s), so a change falls at the
            // start of each dance span.
            AddSpans(song.AddTrack(DanceEventID), Enumerable.Range(8, 41).Select(beat => beat * 0.5f).ToArray());
            AddBeats(song.AddTrack(DanceChangeEventID), Enumerable.Range(8, 40).Select(beat => beat * 0.5f).ToArray());

            // Phase3 fires three times, at 9, 12 and 13.5 s. The log prints only the first,
            // because its phase number does not change.
            AddBeats(song.AddTrack(MusicalPhase3EventID), phase[2], 12f, 13.5f);
            // Each attack position is set 0.1 s before the Phase3 beat that follows it (9, 12 and
            // 13.5 s), with the values 1, 3 and 2 in that order.
            AddInts(song.AddTrack(AttackPositionEventID), (8.9f, 1), (11.9f, 3), (13.4f, 2));
            // Range(18, 12) gives beats 18 to 29, or 9 s to 14.5 s. These 12 points make 11
            // half-second attack spans.
            AddSpans(song.AddTrack(AttackClipsEventID), Enumerable.Range(18, 12).Select(beat => beat * 0.5f).ToArray());
            // This gives 14 poses, one every 0.4 s from 9.25 s to 14.45 s, so they fall off the
            // half-second beat.
            AddBeats(song.AddTrack(BossPoseEventID), Enumerable.Range(0, 14).Select(beat => 9.25f + 0.4f * beat).ToArray());
            AddBeats(song.AddTrack(ThunderEventID), 10f, 12.5f);
            // There are five thunder clip spans: 10 to 10.5, 10.5 to 11 and 11 to 12.5 s from the
            // first thunder, then 12.5 to 13 and 13 to 13.5 s from the second.
            AddSpans(song.AddTrack(ThunderClipsEventID), 10f, 10.5f, 11f, 12.5f, 13f, 13.5f);
            AddSpans(song.AddTrack(BossCurveEventID), 9f, 11f, 13f);

            // Phase4 fires at 15 and 19 s. Each sweep position is set 0.1 s before a sweep span
            // begins (15 s and 17 s), and the five seconds on SweepClips make four one-second
            // spans.
            AddBeats(song.AddTrack(MusicalPhase4EventID), phase[3], 19f);
            AddInts(song.AddTrack(SweepPositionEventID), (14.9f, 1), (16.9f, 2));
            AddSpans(song.AddTrack(SweepClipsEventID), 15f, 16f, 17f, 18f, 19f);
            AddInts(song.AddTrack(SphereDirectionEventID), (16f, 0), (17.5f, 1));
            AddSpans(song.AddTrack(SphereBossCurveEventID), 15f, 17f);

            AddBeats(song.AddTrack(MusicalPhase5EventID), phase[4], 20f);
            // The three RunStep integers fall on the starts of the three RunCurve and RunStepClips
            // spans (20.5, 21 and 21.5 s), one for each step curve.
            AddInts(song.AddTrack(RunStepEventID), (20.5f, 1), (21f, 2), (21.5f, 1));
            AddSpans(song.AddTrack(RunStepClipsEventID), 20.5f, 21f, 21.5f, 22f);
            AddSpans(song.AddTrack(RunCurveEventID), 20.5f, 21f, 21.5f, 22f);
            AddBeats(song.AddTrack(MusicalBattleEndsEventID), phase[5]);
            return song;
        }

        // Back-to-back spans between the given seconds, each with a curve running from 0 to 1 over it.
        private static void AddSpans(KoreographyTrack track, params float[] seconds)
        {
            // The loop stops at the last second, which only ends a span: n seconds give n - 1
            // spans, and fewer than two give none. Seconds become samples by multiplying by
            // MusicFrequency and truncating toward zero, and each curve rises from 0 to 1 over its
            // span's normalized time.
            for (int index = 0; index + 1 < seconds.Length; index++)
            {
                track.AddEvent(new KoreographyEvent
                {
                    StartSample = (int)(seconds[index] * MusicFrequency),
                    EndSample = (int)(seconds[index + 1] * MusicFrequency),
                    CurvePayload = AnimationCurve.Linear(0f, 0f, 1f, 1f)
                });
            }
        }

        /// <summary>
        /// Each pair becomes a one-off event whose start and end are the same sample, with the
        /// integer carried as its payload. The pairs are added in the order given.
        /// </summary>
        private static void AddInts(KoreographyTrack track, params (float second, int value)[] beats)
        {
            foreach ((float second, int value) in beats)
            {
                int sample = (int)(second * MusicFrequency);
                track.AddEvent(new KoreographyEvent { StartSample = sample, EndSample = sample, IntPayload = value });
            }
        }

        //**************************************************
        // INTRO: THE LEVEL'S END
        //**************************************************

        // The intro level: the player jumps in and poses, and walking right reaches the level's end, which walks the
        // player out, saves the level finished and shows the stage select.
        private static void BuildIntroStartScene()
        {
            // The player starts at x -48, left of the checkpoint area. The camera rect spans x -16
            // to 464 and y -64 to 216.
            StageSectionScene scene = BuildStageSection(Stage.Intro, StageSection.Start, new Vector2Int(-48, 0), new Rect(-16, -64, 480, 280));
            // The floor runs from x -128 to 608. The left wall covers x -160 to -128 and rises 344
            // px from y -64 to y 280.
            AddTerrain(scene.GameArea, "Floor", new Rect(-128, -64, 736, 64));
            AddTerrain(scene.GameArea, "LeftWall", new Rect(-160, -64, 32, 344));
            AddCheckpoint(scene, "Checkpoint", new Rect(-16, 0, 112, 64), new Vector2Int(48, 0), 0, scene.StartingCameraBoundaries);
            // The end trigger is a 16 px strip at x 320 to 336. The end point at x 432 lies past
            // the trigger but still inside the camera rect.
            AddIntroLevelEnd(scene.GameArea, new Rect(320, 0, 16, 64), new Vector2Int(432, 0));
        }

        /// <summary>The level's end: the player entering the area walks on by itself to the end point's x.</summary>
        public static TestIntroLevelEnd AddIntroLevelEnd(GameObject parent, Rect area, Vector2Int endPosition)
        {
            // 1 << PlayerLayer is a layer mask with only the player's layer bit set.
            OnTrigger2DAction trigger = TriggerZone(parent, "IntroLevelEnd", area, 1 << PlayerLayer);
            var levelEnd = trigger.gameObject.AddComponent<TestIntroLevelEnd>();
            EngineLoop.SetSerializedField(levelEnd, "trigger", trigger);
            // The end point is created under the parent, not under the trigger object.
            EngineLoop.SetSerializedField(levelEnd, "endPosition", Point(parent, "IntroEndPosition", endPosition));
            return levelEnd;
        }
    }

    /// <summary>
    /// The host's report of the musical boss's fight (as BossActivityLog's): each phase event the song fires (with the
    /// boss's position then), and each attack the boss shows, with its position in pixels.
    /// </summary>
    public sealed class MusicalBossActivityLog : MonoBehaviour
    {
        /// <summary>
        /// Battle Ends is not in this list, so only five phases are reported. Index + 1 gives the
        /// phase number, from 1 to 5.
        /// </summary>
        private static readonly string[] PhaseEventIDs =
        {
            GameHost.MusicalPhase1EventID, GameHost.MusicalPhase2EventID, GameHost.MusicalPhase3EventID, GameHost.MusicalPhase4EventID, GameHost.MusicalPhase5EventID
        };

        [SerializeField] private Boss2Controller boss;

        /// <summary>
        /// This holds the attacks that are currently showing. An attack is printed when it enters
        /// the set, and it can be printed again after it has left it.
        /// </summary>
        private readonly HashSet<MusicalElectricBossAttackEffects> shownAttacks = new HashSet<MusicalElectricBossAttackEffects>();
        /// <summary>
        /// This is the last phase printed. It is 0 before any phase event, and LateUpdate prints
        /// nothing while it stays 0.
        /// </summary>
        private int phase;

        private void Start()
        {
            for (int index = 0; index < PhaseEventIDs.Length; index++)
            {
                // These are copied on each pass because a for loop's index is one variable shared
                // by every lambda made in the loop. Without the copies, every handler would see
                // the index's final value.
                int eventPhase = index + 1;
                string eventID = PhaseEventIDs[index];
                Koreographer.Instance.RegisterForEvents(PhaseEventIDs[index], _ =>
                {
                    // Repeated events of the same phase print only once. A new phase number
                    // replaces the stored one, and that new phase prints once.
                    if (eventPhase == phase)
                    {
                        return;
                    }
                    phase = eventPhase;
                    // Positions are in world units. Multiplying by PixelsPerUnit converts them to
                    // pixels, and the 0 format prints them rounded to whole numbers.
                    Vector3 position = boss.transform.position * GameHost.PixelsPerUnit;
                    Console.WriteLine($"== Song event {eventID}, the boss at ({position.x:0}, {position.y:0}) px, {Time.time:0.00}s");
                });
            }
        }

        private void LateUpdate()
        {
            if (phase == 0)
            {
                return;
            }

            // This scans every frame for active attack effects, which include the two sweep
            // instances and any spawned copies.
            foreach (MusicalElectricBossAttackEffects attack in FindObjectsOfType<MusicalElectricBossAttackEffects>())
            {
                bool shown = attack.GetComponent<VisualSpriteAnimatorImplementation>().IsShowingSprite;
                // HashSet.Add returns false when the attack is already in the set, so an attack
                // that stays shown across many frames prints once. When it stops showing it is
                // removed, so its next showing prints again.
                if (shown && shownAttacks.Add(attack))
                {
                    Vector3 position = attack.gameObject.transform.position * GameHost.PixelsPerUnit;
                    // Spawned copies carry the (Clone) suffix that Instantiate adds, and it is
                    // stripped from the printed name.
                    Console.WriteLine($"== Boss {attack.name.Replace("(Clone)", string.Empty)} at ({position.x:0}, {position.y:0}) px, {Time.time:0.00}s");
                }
                else if (!shown)
                {
                    shownAttacks.Remove(attack);
                }
            }
        }
    }
}
