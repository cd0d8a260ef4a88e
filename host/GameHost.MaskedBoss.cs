/*
 * Builds the Tower 3 scenes around the Masked boss and registers each under its scene name. Each
 * section builder lays terrain rectangles on a stage section, then adds checkpoints, screen
 * changes, a door or a cinematic. The boss scene adds the arena floors, the gear platform and the
 * boss HUD, then asks MaskedBossAttackPrefabs for every attack prefab. It wires those, the end
 * cinematic and a BossActivityLog into the fight controller and the scene engine. All attacks
 * share one effects prefab and one alert prefab, and shared setters write the field groups several
 * attacks have in common, so changing a setter reaches every attack that calls it.
 */
using System.Collections.Generic;
using System.Linq;
using CustomBezierCurve;
using ObveRio.Creator;
using ObveRio.LinkedMask.Engine;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using static ObveRio.LinkedMask.Host.Placeholders;

namespace ObveRio.LinkedMask.Host
{
    /// <summary>
    /// Tower 3 and its Masked (rock) boss: the start section, the Hand room before the boss, the boss arena with its gear
    /// platform (the boss, its attacks, health widget, background blinks, intro and defeat cinematic), and the last
    /// corridor where the tower-completion cinematic leads to the credits. Positions and sizes are in pixels; a point a
    /// character is put at is the middle of its feet.
    /// </summary>
    public static partial class GameHost
    {
        /// <summary>
        /// The keys the four builders below are registered under in RegisterMaskedBossScenes.
        /// </summary>
        public const string Tower3StartScene = "Tower3StartScreen";
        public const string Tower3HandScene = "Tower3HandScreen";
        public const string Tower3BossKaizoScene = "Tower3BossKaizoScreen";
        public const string Tower3LastCorridorScene = "Tower3LastCorridorScreen";

        // The clips of TestMasked3AttacksAnimator's effects, and those whose frames hurt the player.
        private static readonly string[] MaskedEffectClips =
        {
            "Rock1", "Rock1Pullback", "Rock4", "Rock4Pullback", "Rock5", "Rock5Pullback",
            "Dust1", "Dust2", "Dust3", "Dust4", "Dust5", "Dust6", "Bullet1", "Bullet2", "Bullet3"
        };
        /// <summary>
        /// A subset of MaskedEffectClips. MaskedEffectsPrefab gives a hitbox only to the clips
        /// named here, so Dust2, Dust5, Dust6 and every Pullback clip are drawn without hurting.
        /// The check runs over the names in MaskedEffectClips, so a name listed only here changes
        /// nothing.
        /// </summary>
        private static readonly string[] MaskedDamagingClips = { "Rock1", "Rock4", "Rock5", "Dust1", "Dust3", "Dust4", "Bullet1", "Bullet2", "Bullet3" };

        /// <summary>The Tower 3 Masked boss's attack prefabs; each holds the set of attacks that may follow it.</summary>
        public sealed class MaskedBossAttacks
        {
            /// <summary>
            /// MaskedBossAttackPrefabs fills every field. The scene hands the fight controller only
            /// Attack1, AttackCinematic and FinalAttack; every other attack is tied in through the
            /// FollowedBy sets.
            /// </summary>
            public TestBossAttack Attack1;
            public TestBossAttack Attack2;
            public TestBossAttack Attack3;
            /// <summary>
            /// The OnPosition variants are separate prefabs that appear only in other attacks'
            /// follow-up sets: Attack3OnPosition after Attack6 or Run, and Attack7OnPosition after
            /// Attack3 or Jump.
            /// </summary>
            public TestBossAttack Attack3OnPosition;
            public TestBossAttack Attack4;
            public TestBossAttack Attack6;
            public TestBossAttack Attack7;
            public TestBossAttack Attack7OnPosition;
            public TestBossAttack Jump;
            public TestBossAttack Run;
            public TestBossAttack Spin;
            /// <summary>
            /// Neither of these two is listed as a follow-up of any attack. The fight controller
            /// holds them in its own cinematicAttack and finalAttack fields.
            /// </summary>
            public TestBossAttack AttackCinematic;
            public TestBossAttack FinalAttack;
        }

        static partial void RegisterMaskedBossScenes()
        {
            RegisterScene(Tower3StartScene, BuildTower3StartScene);
            RegisterScene(Tower3HandScene, BuildTower3HandScene);
            // The boss builder returns its attack prefabs, so a lambda wraps it and drops that
            // result, letting it register like the other builders, which return nothing.
            RegisterScene(Tower3BossKaizoScene, () => BuildTower3BossKaizoScene());
            RegisterScene(Tower3LastCorridorScene, BuildTower3LastCorridorScene);
        }

        //**************************************************
        // TOWER 3: THE SECTIONS AROUND THE BOSS
        //**************************************************

        // The player jumps in and poses (stage intro) and walks out through the right wall into the Hand room.
        private static void BuildTower3StartScene()
        {
            // The floor's top is y 0. It runs from x -128 to 608, reaching under both walls, and
            // the section rectangle spans x -16 to 464 and y -64 to 216.
            StageSectionScene scene = BuildStageSection(Stage.Tower3, StageSection.Start, new Vector2Int(-48, 0), new Rect(-16, -64, 480, 280));
            AddTerrain(scene.GameArea, "Floor", new Rect(-128, -64, 736, 64));
            AddTerrain(scene.GameArea, "LeftWall", new Rect(-160, -64, 32, 344));
            // The right wall's left face is at x 464, where the section rectangle ends (-16 +
            // 480), and it rises to y 216, the rectangle's top (-64 + 280). It is kept so it can
            // be passed to AddScreenChange.
            PixelPerfectBoxCollider2D rightWall = AddTerrain(scene.GameArea, "RightWall", new Rect(464, 0, 16, 216));
            // The checkpoint zone covers x -16 to 96 at floor level, and its point is x 48.
            AddCheckpoint(scene, "Checkpoint", new Rect(-16, 0, 112, 64), new Vector2Int(48, 0), 0, scene.StartingCameraBoundaries);
            // The exit zone spans x 432 to 448, 16 pixels short of the right wall's face, so the
            // player reaches it before touching the wall.
            AddScreenChange(scene.GameArea, new Rect(432, 0, 16, 64), rightWall, new Vector2Int(512, 0), StageSection.Hand);
        }

        // The room before the boss, its door opening on a start from its checkpoint; the way out leads to the boss.
        private static void BuildTower3HandScene()
        {
            // The Tower 1 section builder is reused with Stage.Tower3 for a 320-pixel room. It
            // hands back the room's right wall for the exit.
            StageSectionScene scene = BuildTower1Section<GameStageSectionScreenEngine>(StageSection.Hand, 320, out PixelPerfectBoxCollider2D rightWall, Stage.Tower3);
            // The door stands at x 288, just left of the exit zone (x 304 to 320), so the way out
            // lies past it.
            AddPreBossDoor(scene, new Vector2Int(288, 0));
            AddScreenChange(scene.GameArea, new Rect(304, 0, 16, 64), rightWall, new Vector2Int(352, 0), StageSection.BossKaizo);
        }

        // Where the defeat cinematic leads: the player walks in and on to the pedestal, where the tower-completion
        // cinematic lifts it off to the credits.
        private static void BuildTower3LastCorridorScene()
        {
            // The corridor is built like the Hand room, but its right wall is not needed, so the
            // out value is discarded.
            StageSectionScene scene = BuildTower1Section<GameStageSectionScreenEngine>(StageSection.LastCorridor, 320, out PixelPerfectBoxCollider2D _, Stage.Tower3);
            // The pedestal spans x 208 to 256 and stands 8 pixels tall. The pedestal point (232,
            // 8) passed below is the middle of its top: 208 + 48 / 2 = 232.
            AddTerrain(scene.GameArea, "Pedestal", new Rect(208, 0, 48, 8));
            // The trigger strip is at x 128 to 144. The jump point at x 184 is 24 pixels short of
            // the pedestal's left edge, so the cinematic's jump carries the player up onto it.
            AddStageEndCinematic(scene.GameArea, new Rect(128, 0, 16, 64), new Vector2Int(184, 0), new Vector2Int(232, 8));
        }

        /// <summary>
        /// The tower-completion cinematic (TestStageEndCinematic): the player entering the trigger area walks to jumpPoint,
        /// jumps, walks on to the pedestal's pedestalPoint, where the pedestal's particles show; its mask comes off and its
        /// weapon hides, it floats 48 pixels up, then flies along a curve up and off to the right; the tower is saved as
        /// finished and the credits follow.
        /// </summary>
        public static TestStageEndCinematic AddStageEndCinematic(GameObject parent, Rect triggerArea, Vector2Int jumpPoint, Vector2Int pedestalPoint)
        {
            var cinematic = Child<TestStageEndCinematic>(parent, "StageEndCinematic");
            // The particles get their own child object, placed on the pedestal point, so they show
            // where the player lands rather than at the cinematic's origin.
            GameObject particles = Child(cinematic.gameObject, "PedestalParticles");
            particles.transform.position = PixelPosition(pedestalPoint.x, pedestalPoint.y);
            // The float-up target is the pedestal point raised 48 pixels. The same point is the
            // curve's first anchor and the moveUpPosition below, so the flight starts where the
            // float ends.
            var moveUp = new Vector2Int(pedestalPoint.x, pedestalPoint.y + 48);
            var curve = Child<PixelPerfectBezierCurve>(cinematic.gameObject, "BezierCurve");
            // There are two anchors: the float-up point and a point 160 right of and 240 above the
            // pedestal. For the corridor's pedestal (232, 8), they are (232, 56) and (392, 248).
            // Both get the same two handles.
            EngineLoop.SetSerializedField(curve, "anchorPoints", new[] { moveUp, new Vector2Int(pedestalPoint.x + 160, pedestalPoint.y + 240) }.Select((point, index) =>
            {
                // Each anchor is a child point of the curve object with a BezierPoint added. The
                // list order sets the curve's order, first anchor first.
                var anchor = Point(curve.gameObject, "Anchor" + index, point).gameObject.AddComponent<BezierPoint>();
                EngineLoop.SetSerializedField(anchor, "handle1", PixelPosition(-32, -64));
                EngineLoop.SetSerializedField(anchor, "handle2", PixelPosition(0, 64));
                return anchor;
            }).ToList());

            // The trigger uses a layer mask holding only the player's layer, so nothing else
            // starts the cinematic.
            EngineLoop.SetSerializedField(cinematic, "trigger", TriggerZone(cinematic.gameObject, "Trigger", triggerArea, 1 << PlayerLayer));
            EngineLoop.SetSerializedField(cinematic, "pedestalParticles", AddSpriteAnimator(particles, false, "Idle"));
            EngineLoop.SetSerializedField(cinematic, "jumpPosition", Point(cinematic.gameObject, "JumpPosition", jumpPoint));
            EngineLoop.SetSerializedField(cinematic, "walkEndPosition", Point(cinematic.gameObject, "WalkEndPosition", pedestalPoint));
            EngineLoop.SetSerializedField(cinematic, "jumpForce", 550f);
            EngineLoop.SetSerializedField(cinematic, "jumpTime", 0.2f);
            EngineLoop.SetSerializedField(cinematic, "waitMaskChangeTime", 0.5f);
            EngineLoop.SetSerializedField(cinematic, "waitMoveUpTime", 0.5f);
            EngineLoop.SetSerializedField(cinematic, "bezierCurve", curve);
            EngineLoop.SetSerializedField(cinematic, "moveUpPosition", Point(cinematic.gameObject, "MoveUpPosition", moveUp));
            EngineLoop.SetSerializedField(cinematic, "moveUpSpeedScale", 0.5f);
            EngineLoop.SetSerializedField(cinematic, "finalMovementTime", 1.5f);
            EngineLoop.SetSerializedField(cinematic, "waitForFinalMovementTime", 0.5f);
            EngineLoop.SetSerializedField(cinematic, "changeToStageSelectTime", 1f);
            return cinematic;
        }

        //**************************************************
        // TOWER 3: THE BOSS
        //**************************************************

        /// <summary>
        /// The Masked boss's arena, 384 pixels wide with its floor's top at y 0, the middle of the floor (x 144 to 240) the
        /// gear platform: the boss intro fades in with the player at x 64 and the boss at x 320, then the fight starts; its
        /// final attack rides the platform up to y 96. Returns the boss's attack prefabs (a test may change them first).
        /// </summary>
        public static MaskedBossAttacks BuildTower3BossKaizoScene()
        {
            // The arena spans x 0 to 384 and y -40 to 176. The same rectangle's shape returns as
            // the end cinematic's area and the final attack's bottom camera zone.
            var arena = new Rect(0, -40, 384, 216);
            StageSectionScene scene = BuildStageSection<Tower3BossKaizoScreenEngine>(Stage.Tower3, StageSection.BossKaizo, new Vector2Int(16, 0), arena);
            // The left floor ends at x 144 and the right floor starts at x 240, both with tops at
            // y 0. The gap between them is the gear platform's. The right floor runs on to x 992,
            // under the end cinematic's area.
            AddTerrain(scene.GameArea, "LeftFloor", new Rect(-96, -64, 240, 64));
            AddTerrain(scene.GameArea, "RightFloor", new Rect(240, -64, 752, 64));
            // The shaft fills x 144 to 240 from y -64 to -32 under the platform. The platform
            // itself sits from y -16 to 0, flush with the floors.
            AddTerrain(scene.GameArea, "GearShaft", new Rect(144, -64, 96, 32));
            AddTerrain(scene.GameArea, "RightWall", new Rect(384, 0, 16, 216));
            // The checkpoint zone spans x 48 to 80 and its point is x 64, the same x the boss
            // intro puts the player at.
            AddCheckpoint(scene, "Checkpoint", new Rect(48, 0, 32, 32), new Vector2Int(64, 0), 0, scene.StartingCameraBoundaries);

            // The boss HUD goes under the engine's StageCanvas child, and a RectTransform is added
            // so it lays out as UI. Both the health widget and the end cinematic and intro get
            // this HUD object.
            Transform canvas = scene.Engine.transform.Find("StageCanvas");
            GameObject bossHud = Child(canvas.gameObject, "BossHUD");
            bossHud.AddComponent<RectTransform>();
            TestBossHealthWidget healthWidget = AddBossHealthWidget(bossHud, 8);
            // The widget is told which mask this boss wears, as the string Mask3.
            EngineLoop.SetSerializedField(healthWidget, "currentBossMask", "Mask3");
            // The boss stands at x 320, the right side point the attacks use. The player's intro
            // point is x 64, the left one.
            TestKaizoBoss boss = AddKaizoBoss(scene.GameArea, new Vector2Int(320, 0), healthWidget);
            boss.name = "MaskedBoss";
            // The platform's centre is x 192 and its bottom y -16. AddGearPlatform puts the gear
            // 32 pixels lower, at (192, -48).
            TestGearPlatform gearPlatform = AddGearPlatform(scene.GameArea, new Rect(144, -16, 96, 16), 1f, 0.1f);
            // The attacks are built after the arena and the platform, because the cinematic and
            // final attacks add their camera zones and rocks to this scene's game area.
            MaskedBossAttacks attacks = MaskedBossAttackPrefabs(scene);

            var fight = Child<TestMasked3BossFightController>(scene.GameArea, "BossFight");
            // The end cinematic's area is the arena's rectangle moved 512 pixels right, so it lies
            // to the right of the arena.
            TestKaizoBossEndCinematic endCinematic = AddBossEndCinematic(scene, bossHud, new Rect(512, -40, 384, 216));
            var text = new TextBoxData();
            EngineLoop.SetSerializedField(text, "lines", new List<string> { "The third mask crumbles to dust. Its power is yours." });
            EngineLoop.SetSerializedField(endCinematic, "textBoxData", text);
            // The fight opens with Attack1. Later attacks come from the follow-up sets, and the
            // cinematic attack comes after six attacks, as set below.
            EngineLoop.SetSerializedField(fight, "firstBossAttack", attacks.Attack1);
            EngineLoop.SetSerializedField(fight, "cinematicAttack", attacks.AttackCinematic);
            EngineLoop.SetSerializedField(fight, "finalAttack", attacks.FinalAttack);
            EngineLoop.SetSerializedField(fight, "timeBetweenAttacks", 1f);
            // The fight gets a single background, an Idle animator on its own child of the game
            // area.
            EngineLoop.SetSerializedField(fight, "backgrounds", new List<SpriteAnimator> { AddSpriteAnimator(Child(scene.GameArea, "ArenaBackground"), false, "Idle") });
            EngineLoop.SetSerializedField(fight, "gear", gearPlatform.GetComponentInChildren<TestGearMaterialAnimator>());
            // An empty list rather than null, so the fight has nothing extra to toggle.
            EngineLoop.SetSerializedField(fight, "otherGameObjects", new List<GameObject>());
            EngineLoop.SetSerializedField(fight, "mainCamera", scene.Camera);
            EngineLoop.SetSerializedField(fight, "defaultCameraBoundery", scene.StartingCameraBoundaries);
            EngineLoop.SetSerializedField(fight, "timeScaleAfterDeath", 0.25f);
            EngineLoop.SetSerializedField(fight, "timeScaleReductionPerFrame", 0.05f);
            EngineLoop.SetSerializedField(fight, "timeFadeToWhite", 1f);
            EngineLoop.SetSerializedField(fight, "timeToChangeScene", 0.5f);
            EngineLoop.SetSerializedField(fight, "attacksBeforeCinematic", 6);
            EngineLoop.SetSerializedField(fight, "endCinematic", endCinematic);
            // The intro's camera rectangle is the arena's shape raised 64 pixels (y 24 instead of
            // -40), and its player point is x 64.
            AddBossIntro(scene, bossHud, new Vector2Int(64, 0), new Rect(0, 24, 384, 216));

            // The engine is given the same boss and fight that the log below watches.
            EngineLoop.SetSerializedField(scene.Engine, "boss", boss);
            EngineLoop.SetSerializedField(scene.Engine, "bossFight", fight);
            // Three blinks are placed at x 64, 192 and 320 (64 + 128 × index) and y 144, over the
            // two side points and the centre.
            EngineLoop.SetSerializedField(scene.Engine, "blinks", Enumerable.Range(0, 3).Select(index => AddBackgroundBlink(scene.GameArea, new Vector2Int(64 + 128 * index, 144))).ToList());

            // The log is wired to the same boss and fight so it reports this scene's fight.
            var log = scene.Engine.gameObject.AddComponent<BossActivityLog>();
            EngineLoop.SetSerializedField(log, "boss", boss);
            EngineLoop.SetSerializedField(log, "bossFight", fight);
            return attacks;
        }

        /// <summary>
        /// The gear platform (TestGearPlatform) over the area, a moving platform the player rides, with the arena's gear
        /// turning on it: sent to a point, it sets off at initialSpeed and speeds up by speedDelta a step, on the pixel grid.
        /// </summary>
        public static TestGearPlatform AddGearPlatform(GameObject parent, Rect area, float initialSpeed, float speedDelta)
        {
            // The last argument is false here, where the trigger zones in the document pass true,
            // so the platform is a solid box. Its layer is the moving platform layer.
            PixelPerfectBoxCollider2D box = PixelBox(parent, "GearPlatform", MovingPlatformLayer, area, false);
            var platform = box.gameObject.AddComponent<TestGearPlatform>();
            // The gear is centred under the platform, 32 pixels below its bottom edge.
            AddGear(box.gameObject, new Vector2Int((int)area.center.x, (int)area.yMin - 32));
            EngineLoop.SetSerializedField(platform, "gearCollider", box);
            // The platform moves through the PixelPerfectTransform on the box's own object, which
            // keeps it on whole pixels.
            EngineLoop.SetSerializedField(platform, "gearTransform", box.GetComponent<PixelPerfectTransform>());
            EngineLoop.SetSerializedField(platform, "platformInitialSpeed", initialSpeed);
            EngineLoop.SetSerializedField(platform, "movementSpeedDelta", speedDelta);
            return platform;
        }

        /// <summary>A shine in the arena's background (TestMasked3BackgroundBlink), blinking one of its three clips every one to three seconds.</summary>
        public static TestMasked3BackgroundBlink AddBackgroundBlink(GameObject parent, Vector2Int position)
        {
            // Each blink is a new child named BackgroundBlink, so the three in the arena share
            // that name.
            var blink = Child<TestMasked3BackgroundBlink>(parent, "BackgroundBlink");
            blink.transform.position = PixelPosition(position.x, position.y);
            EngineLoop.SetSerializedField(blink, "animator", AddSpriteAnimator(blink.gameObject, false, "Shine1", "Shine2", "Shine3"));
            // The count matches the three clips given to the animator on the line before.
            EngineLoop.SetSerializedField(blink, "shineNumber", 3);
            EngineLoop.SetSerializedField(blink, "minTime", 1f);
            EngineLoop.SetSerializedField(blink, "maxTime", 3f);
            return blink;
        }

        //**************************************************
        // THE MASKED BOSS'S ATTACKS
        //**************************************************

        /// <summary>
        /// Every attack prefab of the Masked boss, for its 384-pixel arena (side points at x 64 and 320, centre 192, the
        /// centre band from 128 to 256), each followed by a set of attacks of which at least one can always start. The final
        /// attack's rocks and camera areas are the scene's.
        /// </summary>
        public static MaskedBossAttacks MaskedBossAttackPrefabs(StageSectionScene scene)
        {
            // A single effects prefab and a single alert prefab are shared by every attack below,
            // including the cinematic and final attacks, so a change to either reaches all of
            // them.
            TestMasked3AttacksAnimator effects = MaskedEffectsPrefab();
            TestKaizoElectricBossAttackEffects alert = AttackEffectsPrefab();
            // The jump curve rises from 0 to 1 at the half and falls back to 0, with slopes 4, 0
            // and -4, an arc. The rise curve eases from 0 to 1 and flattens at the end. The hover
            // curve stays at 1. The fall curve drops in a line from 1 to 0.
            var jump = new AnimationCurve(new Keyframe(0f, 0f, 4f, 4f), new Keyframe(0.5f, 1f, 0f, 0f), new Keyframe(1f, 0f, -4f, -4f));
            var rise = new AnimationCurve(new Keyframe(0f, 0f, 2f, 2f), new Keyframe(1f, 1f, 0f, 0f));
            var hover = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
            var fall = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            var attacks = new MaskedBossAttacks();

            // Turn to the player and strike.
            attacks.Attack1 = AttackPrefab<TestMasked3Attack1>("Attack1");

            // Outside the centre band: slam the ground, dust bursting in front.
            var attack2 = AttackPrefab<TestMasked3Attack2>("Attack2");
            // The limits are the centre band's edges, 192 ± 64.
            EngineLoop.SetSerializedField(attack2, "leftLimit", PixelPosition(128, 0));
            EngineLoop.SetSerializedField(attack2, "rightLimit", PixelPosition(256, 0));
            EngineLoop.SetSerializedField(attack2, "effectsAnimatorPrefab", effects);
            // The dust points sit behind the boss's position by 24 and 40 pixels in its local
            // space.
            EngineLoop.SetSerializedField(attack2, "dust3LocalPosition", PixelPosition(-24, 0));
            EngineLoop.SetSerializedField(attack2, "dust4LocalPosition", PixelPosition(-40, 0));
            EngineLoop.SetSerializedField(attack2, "dust3Time", 0.1f);
            EngineLoop.SetSerializedField(attack2, "effectsDamage", 1);
            attacks.Attack2 = attack2;

            // The player between the limits: jump to the nearest side, mark three targets and rain dust on them from above.
            var attack3 = AttackPrefab<TestMasked3Attack3>("Attack3");
            // Attack3 and Attack3OnPosition take their raining fields from the same setter, so the
            // targets and dust behave alike in both.
            SetRaining(attack3, rise, alert, effects);
            SetJumpDust(attack3);
            // The jump targets are the side points. The limits at 32 and 352 sit 32 pixels in from
            // each arena edge.
            EngineLoop.SetSerializedField(attack3, "leftJumpPosition", PixelPosition(64, 0));
            EngineLoop.SetSerializedField(attack3, "rightJumpPosition", PixelPosition(320, 0));
            EngineLoop.SetSerializedField(attack3, "leftLimit", PixelPosition(32, 0));
            EngineLoop.SetSerializedField(attack3, "rightLimit", PixelPosition(352, 0));
            EngineLoop.SetSerializedField(attack3, "firstJumpTime", 0.5f);
            EngineLoop.SetSerializedField(attack3, "attackCurve", hover);
            EngineLoop.SetSerializedField(attack3, "timeBeforFirstAttack", 0.3f);
            EngineLoop.SetSerializedField(attack3, "timeBetweenAttacks", 0.2f);
            EngineLoop.SetSerializedField(attack3, "landCurve", fall);
            EngineLoop.SetSerializedField(attack3, "landTime", 0.3f);
            EngineLoop.SetSerializedField(attack3, "timeForAnimationChange", 0.2f);
            attacks.Attack3 = attack3;
            // Attack3OnPosition takes the run fields from the shared setters. It keeps
            // SetRunning's minimumDistance of 2 because, unlike Run and Attack7, it sets no value
            // of its own afterwards.
            var attack3OnPosition = AttackPrefab<TestMasked3Attack3OnPosition>("Attack3OnPosition");
            SetRaining(attack3OnPosition, rise, alert, effects);
            SetJumpDust(attack3OnPosition);
            SetRunDust(attack3OnPosition);
            SetRunning(attack3OnPosition);
            EngineLoop.SetSerializedField(attack3OnPosition, "leftPosition", PixelPosition(64, 0));
            EngineLoop.SetSerializedField(attack3OnPosition, "rightPosition", PixelPosition(320, 0));
            EngineLoop.SetSerializedField(attack3OnPosition, "maxDistance", 4f);
            EngineLoop.SetSerializedField(attack3OnPosition, "fallAnimationCurve", fall);
            EngineLoop.SetSerializedField(attack3OnPosition, "jumpTime", 0.5f);
            EngineLoop.SetSerializedField(attack3OnPosition, "fallTime", 0.3f);
            EngineLoop.SetSerializedField(attack3OnPosition, "waitAttackTime", 0.3f);
            EngineLoop.SetSerializedField(attack3OnPosition, "timeBetweenShots", 0.2f);
            EngineLoop.SetSerializedField(attack3OnPosition, "finalAnimationTime", 0.3f);
            attacks.Attack3OnPosition = attack3OnPosition;

            // Jump onto the player and slam: rock waves run out both ways to the limits.
            var attack4 = AttackPrefab<TestMasked3Attack4>("Attack4");
            SetJumpDust(attack4);
            // The rock waves stop at x 48 and 336, while the particle limits below sit 16 pixels
            // in from each arena edge (16 and 368).
            EngineLoop.SetSerializedField(attack4, "leftAttack4Limit", PixelPosition(48, 0));
            EngineLoop.SetSerializedField(attack4, "rightAttack4Limit", PixelPosition(336, 0));
            EngineLoop.SetSerializedField(attack4, "jumpAnimation", rise);
            EngineLoop.SetSerializedField(attack4, "jumpTime", 0.5f);
            EngineLoop.SetSerializedField(attack4, "jumpHeight", 3f);
            EngineLoop.SetSerializedField(attack4, "fallAnimation", fall);
            EngineLoop.SetSerializedField(attack4, "fallTime", 0.2f);
            EngineLoop.SetSerializedField(attack4, "attackParticlePrefab", effects);
            EngineLoop.SetSerializedField(attack4, "leftParticleLimit", PixelPosition(16, 0));
            EngineLoop.SetSerializedField(attack4, "rightParticleLimit", PixelPosition(368, 0));
            EngineLoop.SetSerializedField(attack4, "attackDamage", 1);
            EngineLoop.SetSerializedField(attack4, "firstParticleDistance", 1f);
            EngineLoop.SetSerializedField(attack4, "particleDistance", 1f);
            EngineLoop.SetSerializedField(attack4, "particleHeight", 0f);
            attacks.Attack4 = attack4;

            // Stomp three times, faster each time, dust bursting at each.
            var attack6 = AttackPrefab<TestMasked3Attack6>("Attack6");
            // The count is given as a float, and attackSpeeds holds one speed per stomp. The two
            // must stay the same length.
            EngineLoop.SetSerializedField(attack6, "numberOfAttacks", 3f);
            EngineLoop.SetSerializedField(attack6, "attackSpeeds", new List<float> { 1f, 1.5f, 2f });
            EngineLoop.SetSerializedField(attack6, "effectAnimatorPrefab", effects);
            EngineLoop.SetSerializedField(attack6, "dustEffectLocalPosition", PixelPosition(-24, 0));
            EngineLoop.SetSerializedField(attack6, "dustDamage", 1);
            attacks.Attack6 = attack6;

            // Seven bullets, from a run to the side (boss and player on opposite halves) or where the boss stands.
            var attack7 = AttackPrefab<TestMasked3Attack7>("Attack7");
            // The shooting setter writes fields for seven bullets. Attack7 then sets its own
            // minimumDistance of 1, which replaces the 2 that SetRunning wrote just before.
            SetShooting(attack7, effects);
            SetRunDust(attack7);
            SetRunning(attack7);
            // The centre is the arena's middle, 384 / 2. The side points at 48 and 336 are 16
            // pixels outside the 64 and 320 the jump and raining attacks use.
            EngineLoop.SetSerializedField(attack7, "centerPosition", PixelPosition(192, 0));
            EngineLoop.SetSerializedField(attack7, "leftPosition", PixelPosition(48, 0));
            EngineLoop.SetSerializedField(attack7, "rightPosition", PixelPosition(336, 0));
            EngineLoop.SetSerializedField(attack7, "minimumDistance", 1f);
            EngineLoop.SetSerializedField(attack7, "movementDistance", 1f);
            EngineLoop.SetSerializedField(attack7, "movementTime", 0.3f);
            attacks.Attack7 = attack7;
            var attack7OnPosition = AttackPrefab<TestMasked3Attack7OnPosition>("Attack7OnPosition");
            SetShooting(attack7OnPosition, effects);
            EngineLoop.SetSerializedField(attack7OnPosition, "timeBetweenAttacks", 0.15f);
            attacks.Attack7OnPosition = attack7OnPosition;

            // Move: jump to another point and slide, run to a distant one and skid, or spin back and forth across the arena.
            List<Vector3> positions = new[] { 64, 128, 256, 320 }.Select(x => PixelPosition(x, 0)).ToList();
            // The movement attacks share one list of points: the two side points (64 and 320) and
            // the centre band's edges (128 and 256). The centre, 192, is not among them.
            var jumpAttack = AttackPrefab<TestMasked3Jump>("Jump");
            SetJumpDust(jumpAttack);
            EngineLoop.SetSerializedField(jumpAttack, "positions", positions);
            // Jump accepts a target 2 units away, while Run below needs 6, so Run only takes the
            // far points.
            EngineLoop.SetSerializedField(jumpAttack, "minimumDistance", 2f);
            EngineLoop.SetSerializedField(jumpAttack, "jumpAnimation", jump);
            EngineLoop.SetSerializedField(jumpAttack, "jumpTime", 0.5f);
            EngineLoop.SetSerializedField(jumpAttack, "jumpHeight", 3f);
            EngineLoop.SetSerializedField(jumpAttack, "slideDistance", 1f);
            EngineLoop.SetSerializedField(jumpAttack, "slideTime", 0.2f);
            EngineLoop.SetSerializedField(jumpAttack, "effectsAnimationPrefab", effects);
            EngineLoop.SetSerializedField(jumpAttack, "damage", 1);
            attacks.Jump = jumpAttack;
            var run = AttackPrefab<TestMasked3Run>("Run");
            SetRunDust(run);
            SetRunning(run);
            EngineLoop.SetSerializedField(run, "positions", positions);
            // This overrides the minimumDistance of 2 that SetRunning wrote two lines earlier.
            // Setting it before SetRunning would lose the 6.
            EngineLoop.SetSerializedField(run, "minimumDistance", 6f);
            EngineLoop.SetSerializedField(run, "dustAnimatorPrefab", effects);
            attacks.Run = run;
            var spin = AttackPrefab<TestMasked3Spin>("Spin");
            // Each slow-down point is 32 pixels short of its stopping point (80 to 48, and 304 to
            // 336), so the spin brakes over that stretch.
            EngineLoop.SetSerializedField(spin, "leftSlowDownPoint", PixelPosition(80, 0));
            EngineLoop.SetSerializedField(spin, "leftPosition", PixelPosition(48, 0));
            EngineLoop.SetSerializedField(spin, "rightSlowDownPoint", PixelPosition(304, 0));
            EngineLoop.SetSerializedField(spin, "rightPosition", PixelPosition(336, 0));
            EngineLoop.SetSerializedField(spin, "positions", positions);
            EngineLoop.SetSerializedField(spin, "bossInitialMovementSpeed", 2f);
            EngineLoop.SetSerializedField(spin, "bossMovementSpeed", 10f);
            EngineLoop.SetSerializedField(spin, "movementSpeedDelta", 0.5f);
            EngineLoop.SetSerializedField(spin, "slowDownMovementSpeed", 2f);
            EngineLoop.SetSerializedField(spin, "slowDownDelta", 0.5f);
            EngineLoop.SetSerializedField(spin, "startTime", 0.3f);
            EngineLoop.SetSerializedField(spin, "endTime", 0.3f);
            EngineLoop.SetSerializedField(spin, "effectAnimatorPrefab", effects);
            EngineLoop.SetSerializedField(spin, "dust4LocalPosition", PixelPosition(-16, 0));
            EngineLoop.SetSerializedField(spin, "dust3LocalPosition", PixelPosition(-24, 0));
            EngineLoop.SetSerializedField(spin, "dustTime", 0.2f);
            EngineLoop.SetSerializedField(spin, "effectDamage", 1);
            attacks.Spin = spin;

            // These two take the scene because they add camera zones and rocks to its game area.
            // They come after the shared curves and effects they reuse.
            attacks.AttackCinematic = MaskedCinematicAttackPrefab(scene, effects);
            attacks.FinalAttack = MaskedFinalAttackPrefab(scene, effects, jump, rise, fall);

            // Every set but Attack1's begins with Attack1, and Attack1 never follows itself.
            // Attack3 appears only after Attack1.
            FollowedBy(attacks.Attack1, attacks.Attack2, attacks.Attack3, attacks.Attack7, attacks.Jump, attacks.Run);
            FollowedBy(attacks.Attack2, attacks.Attack1, attacks.Attack4, attacks.Attack6, attacks.Spin);
            FollowedBy(attacks.Attack3, attacks.Attack1, attacks.Attack7OnPosition, attacks.Run);
            FollowedBy(attacks.Attack3OnPosition, attacks.Attack1, attacks.Attack4, attacks.Jump);
            FollowedBy(attacks.Attack4, attacks.Attack1, attacks.Attack2, attacks.Run);
            FollowedBy(attacks.Attack6, attacks.Attack1, attacks.Attack3OnPosition, attacks.Jump);
            FollowedBy(attacks.Attack7, attacks.Attack1, attacks.Attack4, attacks.Spin);
            FollowedBy(attacks.Attack7OnPosition, attacks.Attack1, attacks.Jump, attacks.Run);
            FollowedBy(attacks.Jump, attacks.Attack1, attacks.Attack2, attacks.Attack6, attacks.Attack7OnPosition);
            FollowedBy(attacks.Run, attacks.Attack1, attacks.Attack2, attacks.Attack3OnPosition, attacks.Attack7);
            FollowedBy(attacks.Spin, attacks.Attack1, attacks.Attack4, attacks.Jump);
            FollowedBy(attacks.AttackCinematic, attacks.Attack1, attacks.Run);
            FollowedBy(attacks.FinalAttack, attacks.Attack1, attacks.Run);
            return attacks;
        }

        // Charge (invulnerable) and send rock waves along the floor from the player's position: one hitting the player knocks
        // its mask off, throws a player dummy up and plays the cinematic, camera rising and falling, until its silent death.
        private static TestMasked3AttackCinematic MaskedCinematicAttackPrefab(StageSectionScene scene, TestMasked3AttacksAnimator effects)
        {
            // The attack holds several new prefabs: the player dummy (a Hit animator), the falling
            // mask (a body with an Idle animator) and the scene's two camera zones.
            var attack = AttackPrefab<TestMasked3AttackCinematic>("AttackCinematic");
            GameObject dummy = EngineLoop.CreatePrefab("PlayerDummy");
            AddSpriteAnimator(dummy, false, "Hit");
            GameObject mask = EngineLoop.CreatePrefab("MaskFall");
            mask.AddComponent<Rigidbody2D>();
            AddSpriteAnimator(mask, false, "Idle");
            // The centre zone spans y -40 to 68 and the top zone y 60 to 168, both 192 pixels wide
            // from x 96. Their colliders are disabled right after they are built, and the attack
            // holds them as fields.
            TestPixelPerfectCamera2DNumericBoundaries center = AddCameraZone(scene.GameArea, scene.Camera, "CenterCinematicBoundaries", new Rect(96, -40, 192, 108));
            TestPixelPerfectCamera2DNumericBoundaries top = AddCameraZone(scene.GameArea, scene.Camera, "TopCinematicBoundaries", new Rect(96, 60, 192, 108));
            center.BoxCollider2D.Disable();
            top.BoxCollider2D.Disable();
            EngineLoop.SetSerializedField(attack, "leftAttackLimit", PixelPosition(16, 0));
            EngineLoop.SetSerializedField(attack, "rightAttackLimit", PixelPosition(368, 0));
            EngineLoop.SetSerializedField(attack, "centerPosition", PixelPosition(192, 0));
            // The cinematic animation is placed at the arena's centre x, 68 pixels up, the centre
            // zone's top edge.
            EngineLoop.SetSerializedField(attack, "cinematicPrefabPosition", PixelPosition(192, 68));
            EngineLoop.SetSerializedField(attack, "chargeTime", 1f);
            EngineLoop.SetSerializedField(attack, "attackAnimationPrefab", effects);
            EngineLoop.SetSerializedField(attack, "attackParticleDistance", 1f);
            EngineLoop.SetSerializedField(attack, "particleHeight", 0f);
            EngineLoop.SetSerializedField(attack, "waitForMissAttackTime", 1f);
            EngineLoop.SetSerializedField(attack, "centerCinematicBoundery", center);
            EngineLoop.SetSerializedField(attack, "topCinematicBoundery", top);
            EngineLoop.SetSerializedField(attack, "cinematicAttackPrefab", SpriteAnimatorPrefab("CinematicAttack", "CinematicIntro", "InMidPosition", "Loop", "FastLoop", "PlayerDeath", "AttackFinish", "EndIdle"));
            // The dummy's PixelPerfectTransform is added here, and that component, not the
            // GameObject, is what the field holds.
            EngineLoop.SetSerializedField(attack, "playerDummy", dummy.AddComponent<PixelPerfectTransform>());
            EngineLoop.SetSerializedField(attack, "effectsAnimatorPrefab", effects);
            EngineLoop.SetSerializedField(attack, "specialEffectPrefab", SpriteAnimatorPrefab("SpecialEffect", "Idle"));
            EngineLoop.SetSerializedField(attack, "dustLocalPosition", new Vector2(-1f, 0f));
            EngineLoop.SetSerializedField(attack, "specialEffectLocalPosition", new Vector2(0f, 1f));
            // The mask prefab already has its Rigidbody2D. TestPropDebris is added last and handed
            // to the attack, with a force of 300 along (-1, 2), up and to the left.
            EngineLoop.SetSerializedField(attack, "maskFallPropPrefab", mask.AddComponent<TestPropDebris>());
            EngineLoop.SetSerializedField(attack, "maskFallForce", 300f);
            EngineLoop.SetSerializedField(attack, "maskForceDirection", new Vector2(-1f, 2f));
            EngineLoop.SetSerializedField(attack, "endChargeAttackTime", 0.3f);
            EngineLoop.SetSerializedField(attack, "movePlayerTime", 0.3f);
            EngineLoop.SetSerializedField(attack, "movePlayerHeight", 2f);
            EngineLoop.SetSerializedField(attack, "moveBossTime", 0.5f);
            EngineLoop.SetSerializedField(attack, "loopTime", 0.5f);
            EngineLoop.SetSerializedField(attack, "cameraHeight", 6f);
            EngineLoop.SetSerializedField(attack, "cameraUpTime", 0.5f);
            EngineLoop.SetSerializedField(attack, "cameraDownTime", 0.5f);
            EngineLoop.SetSerializedField(attack, "waitForFullSpeedTime", 0.3f);
            EngineLoop.SetSerializedField(attack, "waitForDeathTime", 0.5f);
            EngineLoop.SetSerializedField(attack, "afterDeathTime", 0.5f);
            EngineLoop.SetSerializedField(attack, "finalTime", 0.5f);
            EngineLoop.SetSerializedField(attack, "beforeSlowDownTime", 0.2f);
            EngineLoop.SetSerializedField(attack, "slowDownTime", 0.3f);
            // During the cinematic's slow-down, time runs at a quarter of normal speed, the same
            // value the fight uses after death.
            EngineLoop.SetSerializedField(attack, "slowDownTimeScale", 0.25f);
            return attack;
        }

        // At low health: run to the centre, charge while the gear platform carries the boss down and up to the top, rock
        // waves left and right along the floor below, spin, Attack4, Attack2 jumps, Attack6 stomps, then the platform back down.
        private static TestMasked3FinalAttack MaskedFinalAttackPrefab(StageSectionScene scene, TestMasked3AttacksAnimator effects, AnimationCurve jump,
            AnimationCurve rise, AnimationCurve fall)
        {
            var attack = AttackPrefab<TestMasked3FinalAttack>("FinalAttack");
            GameObject rocks = Child(scene.GameArea, "FinalAttackRocks");
            // Rocks builds four scene instances of the effects prefab. They start at fromX and
            // step by step, all on the floor and parented under FinalAttackRocks. With (128, -32)
            // they are at x 128, 96, 64 and 32, and with (256, 32) at x 256, 288, 320 and 352.
            List<TestMasked3AttacksAnimator> Rocks(int fromX, int step)
            {
                return Enumerable.Range(0, 4).Select(index =>
                {
                    // These are instances in the scene, not prefabs, so the final attack's prefab
                    // points at scene objects. They exist from the moment the scene is built.
                    TestMasked3AttacksAnimator rock = Object.Instantiate(effects, PixelPosition(fromX + step * index, 0), Quaternion.identity);
                    rock.transform.SetParent(rocks.transform);
                    return rock;
                }).ToList();
            }
            // Zone builds a camera zone in this scene and disables its collider, as
            // MaskedCinematicAttackPrefab does for its two zones.
            TestPixelPerfectCamera2DNumericBoundaries Zone(string name, Rect area)
            {
                TestPixelPerfectCamera2DNumericBoundaries zone = AddCameraZone(scene.GameArea, scene.Camera, name, area);
                zone.BoxCollider2D.Disable();
                return zone;
            }

            SetJumpDust(attack);
            SetRunDust(attack);
            EngineLoop.SetSerializedField(attack, "attackAnimatorPrefab", effects);
            EngineLoop.SetSerializedField(attack, "specialEffectPrefab", SpriteAnimatorPrefab("SpecialEffect", "Idle"));
            EngineLoop.SetSerializedField(attack, "introGearSpeed", 1f);
            EngineLoop.SetSerializedField(attack, "midGearSpeed", 2f);
            EngineLoop.SetSerializedField(attack, "finalGearSpeed", 3f);
            // The gear's top and bottom stops are both on the centre line x 192, at y 88 and y
            // -24.
            EngineLoop.SetSerializedField(attack, "gearTopPosition", PixelPosition(192, 88));
            EngineLoop.SetSerializedField(attack, "gearMoveDownPosition", PixelPosition(192, -24));
            // The whole-scene zone spans y -40 to 312, exactly covering the bottom zone (y -40 to
            // 176) and the top zone (y 96 to 312).
            EngineLoop.SetSerializedField(attack, "wholeSceneBoundary", Zone("WholeSceneBoundaries", new Rect(0, -40, 384, 352)));
            EngineLoop.SetSerializedField(attack, "topSceneBoundary", Zone("TopSceneBoundaries", new Rect(0, 96, 384, 216)));
            EngineLoop.SetSerializedField(attack, "bottomSceneBoundary", Zone("BottomSceneBoundaries", new Rect(0, -40, 384, 216)));
            EngineLoop.SetSerializedField(attack, "gearMovementSpeed", 6f);
            EngineLoop.SetSerializedField(attack, "centerPosition", PixelPosition(192, 0));
            EngineLoop.SetSerializedField(attack, "initialMovementSpeed", 2f);
            EngineLoop.SetSerializedField(attack, "bossMovementSpeed", 10f);
            EngineLoop.SetSerializedField(attack, "movementSpeedDelta", 0.5f);
            EngineLoop.SetSerializedField(attack, "breakTime", 0.3f);
            EngineLoop.SetSerializedField(attack, "breakDistance", 1f);
            EngineLoop.SetSerializedField(attack, "intialChargeTime", 0.5f);
            EngineLoop.SetSerializedField(attack, "chageDustLocalPosition", PixelPosition(0, 0));
            EngineLoop.SetSerializedField(attack, "chargeDustVelocity", new Vector2(4f, 0f));
            EngineLoop.SetSerializedField(attack, "chargeDustTime", 0.3f);
            EngineLoop.SetSerializedField(attack, "timeBeforeAttack3", 0.3f);
            // Each pattern is four characters long, as many as the rocks built on each side below.
            EngineLoop.SetSerializedField(attack, "rockAttacks", new List<string> { "X.X.", ".X.X" });
            EngineLoop.SetSerializedField(attack, "rocksFirstAttackLeft", Rocks(128, -32));
            EngineLoop.SetSerializedField(attack, "rocksFirstAttackRight", Rocks(256, 32));
            EngineLoop.SetSerializedField(attack, "timeBetweenRockSpawn", 0.15f);
            EngineLoop.SetSerializedField(attack, "timeBetweenRockAttack", 0.3f);
            EngineLoop.SetSerializedField(attack, "rocksDamage", 1);
            EngineLoop.SetSerializedField(attack, "timeBetweenExplosions", 0.1f);
            EngineLoop.SetSerializedField(attack, "timeBetweenShineAndDust2", 0.2f);
            EngineLoop.SetSerializedField(attack, "specialEffectLocalPosition", PixelPosition(0, 8));
            EngineLoop.SetSerializedField(attack, "spinStartTime", 0.3f);
            EngineLoop.SetSerializedField(attack, "spinDustTime", 0.2f);
            EngineLoop.SetSerializedField(attack, "spinMaxMovementSpeed", 10f);
            EngineLoop.SetSerializedField(attack, "spinMovementSpeedDelta", 0.5f);
            EngineLoop.SetSerializedField(attack, "spinSlowDownMovementSpeed", 2f);
            EngineLoop.SetSerializedField(attack, "spinSlowDownDelta", 0.5f);
            EngineLoop.SetSerializedField(attack, "spinEndTime", 0.3f);
            EngineLoop.SetSerializedField(attack, "dust4LocalPosition", PixelPosition(-16, 0));
            EngineLoop.SetSerializedField(attack, "dust3LocalPosition", PixelPosition(-24, 0));
            EngineLoop.SetSerializedField(attack, "effectDamage", 1);
            // The spin on top of the platform keeps 16-pixel margins: it stops at x 160 and 224,
            // slows at 176 and 208, and ends at 192, all at y 96, within the platform's width of
            // 144 to 240.
            EngineLoop.SetSerializedField(attack, "leftSlowDownPoint", PixelPosition(176, 96));
            EngineLoop.SetSerializedField(attack, "leftPosition", PixelPosition(160, 96));
            EngineLoop.SetSerializedField(attack, "rightSlowDownPoint", PixelPosition(208, 96));
            EngineLoop.SetSerializedField(attack, "rightPosition", PixelPosition(224, 96));
            EngineLoop.SetSerializedField(attack, "spinFinalPosition", PixelPosition(192, 96));
            // The final attack's Attack4 takes off from the platform's x 160 to 224 at y 96. Its
            // particle limits are still the floor's, 16 and 368 at y 0.
            EngineLoop.SetSerializedField(attack, "leftAttack4Limit", PixelPosition(160, 96));
            EngineLoop.SetSerializedField(attack, "rightAttack4Limit", PixelPosition(224, 96));
            EngineLoop.SetSerializedField(attack, "attack4JumpAnimationCurve", rise);
            EngineLoop.SetSerializedField(attack, "attack4JumpTime", 0.5f);
            EngineLoop.SetSerializedField(attack, "attack4JumpHeight", 2f);
            EngineLoop.SetSerializedField(attack, "attack4FallAnimationCurve", fall);
            EngineLoop.SetSerializedField(attack, "attack4FallTime", 0.2f);
            EngineLoop.SetSerializedField(attack, "attack4RockAnimationDurationScale", 1f);
            EngineLoop.SetSerializedField(attack, "attack4LeftParticleLimit", PixelPosition(16, 0));
            EngineLoop.SetSerializedField(attack, "attack4RightParticleLimit", PixelPosition(368, 0));
            EngineLoop.SetSerializedField(attack, "firstParticleDistance", 1f);
            EngineLoop.SetSerializedField(attack, "particleDistance", 1f);
            EngineLoop.SetSerializedField(attack, "particleHeight", 0f);
            EngineLoop.SetSerializedField(attack, "attack2JumpAnimationCurve", jump);
            EngineLoop.SetSerializedField(attack, "minJumpDistance", 1f);
            EngineLoop.SetSerializedField(attack, "attack2JumpTime", 0.4f);
            EngineLoop.SetSerializedField(attack, "attack2JumpHeight", 2f);
            EngineLoop.SetSerializedField(attack, "attack2SlideDistance", 0.5f);
            EngineLoop.SetSerializedField(attack, "attack2SlideTime", 0.2f);
            EngineLoop.SetSerializedField(attack, "attack2Position", PixelPosition(192, 96));
            EngineLoop.SetSerializedField(attack, "attack2Dust3LocalPosition", PixelPosition(-24, 0));
            EngineLoop.SetSerializedField(attack, "attack2Dust4LocalPosition", PixelPosition(-40, 0));
            EngineLoop.SetSerializedField(attack, "attack2DustTime", 0.1f);
            // Two jumps and two stomps, with attackSpeeds holding one speed per stomp, as in
            // Attack6's three.
            EngineLoop.SetSerializedField(attack, "numberOfAttacks", 2);
            EngineLoop.SetSerializedField(attack, "attack2RockAnimationsDurationScale", 1f);
            EngineLoop.SetSerializedField(attack, "attack2DurationScale", 1f);
            EngineLoop.SetSerializedField(attack, "attack6NumberOfAttacks", 2f);
            EngineLoop.SetSerializedField(attack, "attackSpeeds", new List<float> { 1f, 1.5f });
            EngineLoop.SetSerializedField(attack, "attack6DustEffectLocalPosition", PixelPosition(-24, 0));
            EngineLoop.SetSerializedField(attack, "attack6RocksDurationScale", 1f);
            EngineLoop.SetSerializedField(attack, "waitBeforeMoveDown", 0.3f);
            EngineLoop.SetSerializedField(attack, "waitBeforeAttackEnd", 0.3f);
            return attack;
        }

        // The boss's bullets, dust and rocks (TestMasked3AttacksAnimator): a body its velocity moves (no gravity), and a
        // 16 x 16 pixel hitbox that the damaging frames draw and that hurts the player touching it.
        private static TestMasked3AttacksAnimator MaskedEffectsPrefab()
        {
            GameObject prefab = EngineLoop.CreatePrefab("MaskedAttackEffect");
            // The effects sit on the trigger layer. Each one hurts the player through the trigger
            // made from its hitbox, not by being solid.
            prefab.layer = TriggerLayer;
            SpriteAnimator animator = AddSpriteAnimator(prefab, false);
            // The animator gets every clip in MaskedEffectClips as one numbered collection, so
            // clip names must match those the attacks play.
            EngineLoop.SetSerializedField(animator, "spriteAnimationCollection", NumberedClips(MaskedEffectClips));
            PixelPerfectBoxCollider2D box = HitboxCollider(prefab);
            var body = prefab.AddComponent<Rigidbody2D>();
            // No gravity acts on the body, so bullets and rocks move only by the velocity they are
            // given.
            body.gravityScale = 0f;
            var effects = prefab.AddComponent<TestMasked3AttacksAnimator>();
            EngineLoop.SetSerializedField(effects, "animator", animator);
            EngineLoop.SetSerializedField(effects, "attackTrigger", PlayerTrigger(box));
            EngineLoop.SetSerializedField(effects, "attackCollider", box);
            // Every frame of a damaging clip gets the rectangle from x -8 to 8 and from 0 to 16, a
            // 16-pixel square centred over the effect's point. Every other frame gets null,
            // meaning no hitbox.
            EngineLoop.SetSerializedField(effects, "attackEffects", FrameHitboxes(MaskedEffectClips, (clip, frame) =>
                MaskedDamagingClips.Contains(clip) ? new Rect(-8, 0, 16, 16) : (Rect?)null));
            EngineLoop.SetSerializedField(effects, "rigidBody2D", body);
            EngineLoop.SetSerializedField(effects, "numberOfBullets", 3);
            return effects;
        }

        // The dust of a jump's take-off and of its landing on either side.
        private static void SetJumpDust(TestBossAttack attack)
        {
            // The take-off dust sits at the boss's point, and the landing dust 8 pixels to either
            // side.
            EngineLoop.SetSerializedField(attack, "jumpAnimationLocalPosition", PixelPosition(0, 0));
            EngineLoop.SetSerializedField(attack, "fallAnimationLocalPositionLeft", PixelPosition(-8, 0));
            EngineLoop.SetSerializedField(attack, "fallAnimationLocalPositionRight", PixelPosition(8, 0));
        }

        // The dust of a run: puffs behind the running boss, and the skid and its pebbles at the stop.
        private static void SetRunDust(TestBossAttack attack)
        {
            // The run puffs appear 8 pixels ahead in local space. The skid dust appears 16 pixels
            // back, and the pebbles 16 back and 4 up, varying by up to 2 pixels.
            EngineLoop.SetSerializedField(attack, "runDustAnimationLocalPosition", PixelPosition(8, 0));
            EngineLoop.SetSerializedField(attack, "runDustEffectInitialTime", 0.1f);
            EngineLoop.SetSerializedField(attack, "timeBetweenDustAnimations", 0.15f);
            EngineLoop.SetSerializedField(attack, "breakAnimationLocalPosition", PixelPosition(-16, 0));
            EngineLoop.SetSerializedField(attack, "dust5LocalPosition", PixelPosition(-16, 4));
            EngineLoop.SetSerializedField(attack, "dust5PixelRange", 2);
            EngineLoop.SetSerializedField(attack, "dust5Time", 0.1f);
        }

        // A run to another point: the boss speeds up from a slow start and brakes before the point.
        private static void SetRunning(TestBossAttack attack)
        {
            // These are defaults for every run. A caller that wants other values must set them
            // after this call, as Run and Attack7 do with minimumDistance.
            EngineLoop.SetSerializedField(attack, "minimumDistance", 2f);
            EngineLoop.SetSerializedField(attack, "bossInitialMovementSpeed", 2f);
            EngineLoop.SetSerializedField(attack, "bossMovementSpeed", 10f);
            EngineLoop.SetSerializedField(attack, "movementSpeedDelta", 0.5f);
            EngineLoop.SetSerializedField(attack, "breakDistance", 1f);
            EngineLoop.SetSerializedField(attack, "breakTime", 0.3f);
        }

        // Three targets marked on the floor around the player and dust rained on them from above.
        private static void SetRaining(TestBossAttack attack, AnimationCurve rise, TestKaizoElectricBossAttackEffects alert, TestMasked3AttacksAnimator effects)
        {
            // The same rise curve and jump height of 3 serve both raining attacks. The shots are 2
            // apart, and the dust starts 8 above a target at floor height.
            EngineLoop.SetSerializedField(attack, "jumpAnimationCurve", rise);
            EngineLoop.SetSerializedField(attack, "jumpHeight", 3f);
            EngineLoop.SetSerializedField(attack, "attackTime", 0.6f);
            EngineLoop.SetSerializedField(attack, "alertEffectPrefab", alert);
            EngineLoop.SetSerializedField(attack, "attackAnimatorPrefab", effects);
            EngineLoop.SetSerializedField(attack, "targetHeight", 0f);
            EngineLoop.SetSerializedField(attack, "attackHeight", 8f);
            EngineLoop.SetSerializedField(attack, "distanceBetweenShots", 2f);
            EngineLoop.SetSerializedField(attack, "attackDamage", 1);
        }

        // Seven bullets shot one after another, each a little higher or lower than the last.
        private static void SetShooting(TestBossAttack attack, TestMasked3AttacksAnimator effects)
        {
            // Bullets start 16 pixels back and 16 up from the boss in local space, and the shoot
            // dust appears 16 back at floor level.
            EngineLoop.SetSerializedField(attack, "attackDamage", 1);
            EngineLoop.SetSerializedField(attack, "attackLocalPosition", PixelPosition(-16, 16));
            EngineLoop.SetSerializedField(attack, "attacksPrefab", effects);
            EngineLoop.SetSerializedField(attack, "bulletsTime", 3f);
            EngineLoop.SetSerializedField(attack, "bulletsVelocity", 8f);
            EngineLoop.SetSerializedField(attack, "shootDustEffectLocalPosition", PixelPosition(-16, 0));
            EngineLoop.SetSerializedField(attack, "effectSpeed", 2f);
            EngineLoop.SetSerializedField(attack, "shootDustTime", 0.1f);
            EngineLoop.SetSerializedField(attack, "timeBeforeAttackEnd", 0.5f);
            EngineLoop.SetSerializedField(attack, "numberOfAttacks", 7);
            // The loop builds the field names from the bullet number, timeBeforeAttack1 to 7 and
            // attack1PositionDiference to 7, so its bound must stay equal to numberOfAttacks.
            for (int bullet = 1; bullet <= 7; bullet++)
            {
                EngineLoop.SetSerializedField(attack, "timeBeforeAttack" + bullet, 0.15f);
                // (bullet % 3 - 1) × 0.5 gives offsets of 0, 0.5 and -0.5 in turn. Bullet 1 gives
                // 1 % 3 = 1, so 0; bullet 2 gives 0.5; bullet 3 gives -0.5; and bullets 4 to 7
                // repeat this as 0, 0.5, -0.5, 0.
                EngineLoop.SetSerializedField(attack, "attack" + bullet + "PositionDiference", new Vector2(0f, (bullet % 3 - 1) * 0.5f));
            }
        }
    }
}
