using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObveRio.Creator;
using ObveRio.LinkedMask.Engine;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using static ObveRio.LinkedMask.Host.Placeholders;

namespace ObveRio.LinkedMask.Host
{
    /// <summary>
    /// Tower 2 and its Kaizo electric boss: the sections the stage select leads through (Start, Entrance, Isolated, Kaizo with its
    /// rotating pillar, the Hand room before the boss), the boss arena (the boss, its attacks, health widget, gear,
    /// intro and defeat cinematic), the last corridor and the empty throne room that follow the defeat, and the stage
    /// intro's sandbox scene. Positions and sizes are in pixels; a point a character is put at is the middle of its feet.
    /// </summary>
    public static partial class GameHost
    {
        public const string Tower2StartScene = "Tower2StartScreen";
        public const string Tower2EntranceScene = "Tower2EntranceScreen";
        public const string Tower2IsolatedScene = "Tower2IsolatedScreen";
        public const string Tower2KaizoScene = "Tower2KaizoScreen";
        public const string Tower2HandScene = "Tower2HandScreen";
        public const string Tower2BossKaizoScene = "Tower2BossKaizoScreen";
        public const string Tower2LastCorridorScene = "Tower2LastCorridorScreen";
        public const string Tower2EmptyThroneScene = "Tower2EmptyThroneScreen";
        public const string TestStageIntroCinematicScene = "TestStageIntroCinematicScreen";

        private static readonly string[] KaizoBossClips = Enum.GetNames(typeof(TestKaizoBossAnimations));

        /// <summary>The Tower 2 Kaizo boss's attack prefabs; each holds the set of attacks that may follow it.</summary>
        public sealed class KaizoElectricBossAttacks
        {
            public TestBossAttack Attack1;
            public TestBossAttack BlinkOut;
            public TestBossAttack Attack2;
            public TestBossAttack Attack2Short;
            public TestBossAttack Attack3;
            public TestBossAttack Attack4;
            public TestBossAttack Drift;
            public TestBossAttack AttackCinematic;
            public TestBossAttack FinalAttack;
        }

        static partial void RegisterBossScenes()
        {
            RegisterScene(Tower2StartScene, BuildTower2StartScene);
            RegisterScene(Tower2EntranceScene, BuildTower2EntranceScene);
            RegisterScene(Tower2IsolatedScene, BuildTower2IsolatedScene);
            RegisterScene(Tower2KaizoScene, BuildTower2KaizoScene);
            RegisterScene(Tower2HandScene, BuildTower2HandScene);
            RegisterScene(Tower2BossKaizoScene, () => BuildTower2BossKaizoScene());
            RegisterScene(Tower2LastCorridorScene, BuildTower2LastCorridorScene);
            RegisterScene(Tower2EmptyThroneScene, BuildTower2EmptyThroneScene);
            RegisterScene(TestStageIntroCinematicScene, BuildTestStageIntroCinematicScene);
        }

        //**************************************************
        // TOWER 2: THE SECTIONS BEFORE THE BOSS
        //**************************************************

        // The player jumps in and poses (stage intro), picks up the tower's sword on the way and walks out through the
        // right wall into the Entrance.
        private static void BuildTower2StartScene()
        {
            StageSectionScene scene = BuildStageSection(Stage.Tower2, StageSection.Start, new Vector2Int(-48, 0), new Rect(-16, -64, 480, 280));
            AddTerrain(scene.GameArea, "Floor", new Rect(-128, -64, 736, 64));
            AddTerrain(scene.GameArea, "LeftWall", new Rect(-160, -64, 32, 344));
            PixelPerfectBoxCollider2D rightWall = AddTerrain(scene.GameArea, "RightWall", new Rect(464, 0, 16, 216));
            AddCheckpoint(scene, "Checkpoint", new Rect(-16, 0, 112, 64), new Vector2Int(48, 0), 0, scene.StartingCameraBoundaries);
            AddTowerSwordAndTarget(scene, scene.GameArea, new Vector2Int(72, 0), new Vector2Int(120, 0), new Vector2Int(160, 0));
            var swordText = new TextBoxData();
            EngineLoop.SetSerializedField(swordText, "lines", new List<string> { "You got the Electric Tower Sword!", "Press Attack to swing it." });
            EngineLoop.SetSerializedField(scene.GameArea.GetComponentInChildren<TestPickableWeapon>(), "textBoxData", swordText);
            AddScreenChange(scene.GameArea, new Rect(432, 0, 16, 64), rightWall, new Vector2Int(512, 0), StageSection.Entrance);
        }

        // The Puzzle checkpoint's section (a hard checkpoint: from then on the stage select opens the checkpoint select).
        private static void BuildTower2EntranceScene()
        {
            StageSectionScene scene = BuildTower1Section<GameStageSectionScreenEngine>(StageSection.Entrance, 320, out PixelPerfectBoxCollider2D rightWall, Stage.Tower2);
            AddScreenChange(scene.GameArea, new Rect(304, 0, 16, 64), rightWall, new Vector2Int(352, 0), StageSection.Isolated);
        }

        // The Kaizo checkpoint's section (a hard checkpoint, as the Entrance).
        private static void BuildTower2IsolatedScene()
        {
            StageSectionScene scene = BuildTower1Section<GameStageSectionScreenEngine>(StageSection.Isolated, 320, out PixelPerfectBoxCollider2D rightWall, Stage.Tower2);
            AddScreenChange(scene.GameArea, new Rect(304, 0, 16, 64), rightWall, new Vector2Int(352, 0), StageSection.Kaizo);
        }

        // A long room in front of the tower's rotating pillar, which turns as the camera moves along it.
        private static void BuildTower2KaizoScene()
        {
            StageSectionScene scene = BuildTower1Section<GameStageSectionScreenEngine>(StageSection.Kaizo, 768, out PixelPerfectBoxCollider2D rightWall, Stage.Tower2);
            AddKaizoPillar(scene);
            AddScreenChange(scene.GameArea, new Rect(752, 0, 16, 64), rightWall, new Vector2Int(800, 0), StageSection.Hand);
            // As in every Kaizo section the engine resets the coins widget, which must have started: the scene holds its HUD shown.
            scene.Engine.transform.Find("StageCanvas").Find("HUD").gameObject.SetActive(true);
        }

        // The room before the boss (the Hand Room checkpoint, a hard checkpoint): the boss's sparks crackle over its door
        // until the boss is defeated, the door opens when the player starts here from the checkpoint select, and the way
        // out leads to the boss, or once it is defeated to the empty throne room.
        private static void BuildTower2HandScene()
        {
            StageSectionScene scene = BuildTower1Section<GameStageSectionScreenEngine>(StageSection.Hand, 320, out PixelPerfectBoxCollider2D rightWall, Stage.Tower2);
            AddPreBossDoor(scene, new Vector2Int(288, 0));
            AddBossSparks(scene.GameArea, new Vector2Int(288, 56));
            ScreenChange wayOut = AddScreenChange(scene.GameArea, new Rect(304, 0, 16, 64), rightWall, new Vector2Int(352, 0), StageSection.BossMusical);
            EngineLoop.SetSerializedField(wayOut, "nextStageIfBossDefeated", StageSection.EmptyThrone);
        }

        //**************************************************
        // TOWER 2: THE BOSS
        //**************************************************

        /// <summary>
        /// The Kaizo boss's arena, 384 pixels wide (the camera's width) with its floor's top at y 0: the boss intro fades in
        /// from white with the player at x 64 and the boss at x 320, then the fight starts; the defeat cinematic plays in its
        /// final scene further right. Returns the boss's attack prefabs, which may still be changed until the fight starts.
        /// </summary>
        public static KaizoElectricBossAttacks BuildTower2BossKaizoScene()
        {
            var arena = new Rect(0, -40, 384, 216);
            // The player stands outside the checkpoint until the intro puts it there, so that the checkpoint sees it enter.
            StageSectionScene scene = BuildStageSection<Tower2BossKaizoScreenEngine>(Stage.Tower2, StageSection.BossKaizo, new Vector2Int(16, 0), arena);
            AddTerrain(scene.GameArea, "Floor", new Rect(-96, -64, 1088, 64));
            AddTerrain(scene.GameArea, "RightWall", new Rect(384, 0, 16, 216));
            AddCheckpoint(scene, "Checkpoint", new Rect(48, 0, 32, 32), new Vector2Int(64, 0), 0, scene.StartingCameraBoundaries);

            Transform canvas = scene.Engine.transform.Find("StageCanvas");
            GameObject bossHud = Child(canvas.gameObject, "BossHUD");
            bossHud.AddComponent<RectTransform>();
            TestKaizoBoss boss = AddKaizoBoss(scene.GameArea, new Vector2Int(320, 0), AddBossHealthWidget(bossHud, 8));
            KaizoElectricBossAttacks attacks = KaizoElectricBossAttackPrefabs();
            GameObject lights = AddSpriteAnimator(Child(scene.GameArea, "ArenaLights"), false, "Idle").gameObject;
            TestMasked2BossFightController bossFight = AddKaizoBossFight(scene, attacks, AddGear(scene.GameArea, new Vector2Int(192, 160)),
                new List<GameObject> { lights }, AddBossEndCinematic(scene, bossHud, new Rect(512, -40, 384, 216)));
            AddBossIntro(scene, bossHud, new Vector2Int(64, 0), new Rect(0, 24, 384, 216));
            EngineLoop.SetSerializedField(scene.Engine, "boss", boss);
            EngineLoop.SetSerializedField(scene.Engine, "bossFight", bossFight);

            var log = scene.Engine.gameObject.AddComponent<BossActivityLog>();
            EngineLoop.SetSerializedField(log, "boss", boss);
            EngineLoop.SetSerializedField(log, "bossFight", bossFight);
            return attacks;
        }

        /// <summary>
        /// The boss (TestKaizoBoss) standing at the pixel, facing left: its graphics, its body (which the player's weapons
        /// hit and which hurts the player touching it) and its attack hitbox, both drawn by the frames it shows, and the
        /// health widget it keeps up to date. 8 health, the final attack at 3, 1 damage a hit.
        /// </summary>
        public static TestKaizoBoss AddKaizoBoss(GameObject parent, Vector2Int position, TestBossHealthWidget healthWidget)
        {
            GameObject root = Child(parent, "KaizoBoss");
            root.transform.position = PixelPosition(position.x, position.y);
            var pixelTransform = root.AddComponent<PixelPerfectTransform>();
            TestKaizoElectricBossAnimator animator = KaizoBossAnimator(Child(root, "Graphics"), root.transform);

            // Each hitbox object sits at the feet; the frames give its box.
            var feet = new Rect(position.x - 8, position.y - 8, 16, 16);
            PixelPerfectBoxCollider2D body = PixelBox(root, "Body", EnemyLayer, feet, true);
            PixelPerfectBoxCollider2D attack = PixelBox(root, "AttackHitbox", TriggerLayer, feet, true);

            var boss = root.AddComponent<TestKaizoBoss>();
            EngineLoop.SetSerializedField(boss, "audioPoint", root.transform);
            EngineLoop.SetSerializedField(boss, "bossAnimator", animator);
            EngineLoop.SetSerializedField(boss, "pixelPerfectTransform", pixelTransform);
            EngineLoop.SetSerializedField(boss, "bossCollider", body);
            EngineLoop.SetSerializedField(boss, "bossAttackCollider", attack);
            EngineLoop.SetSerializedField(boss, "bossAttackTrigger", PlayerTrigger(attack));
            EngineLoop.SetSerializedField(boss, "bossColliderTrigger", PlayerTrigger(body));
            // Shown, the boss is 24 x 32 pixels; its strikes reach 32 pixels in front of it.
            EngineLoop.SetSerializedField(boss, "bossColliderAnimationData", FrameHitboxes(KaizoBossClips, (clip, frame) =>
                clip == "None" || clip == "BlinkedOut" || clip == "FinalHit" || clip == "Death" ? (Rect?)null : new Rect(-12, 0, 24, 32)));
            EngineLoop.SetSerializedField(boss, "bossAttacksAnimationData", FrameHitboxes(KaizoBossClips, (clip, frame) =>
            {
                switch (clip)
                {
                    case "Attack1":
                    case "Attack3End":
                        return frame == 1 ? new Rect(-44, 0, 32, 32) : (Rect?)null;
                    case "Attack2":
                        return new Rect(-24, 0, 36, 32);
                    case "Fall":
                        return new Rect(-16, 0, 32, 16);
                    default:
                        return null;
                }
            }));
            EngineLoop.SetSerializedField(boss, "healthWidget", healthWidget);
            EngineLoop.SetSerializedField(boss, "maxHealth", 8);
            EngineLoop.SetSerializedField(boss, "lowHealthWarning", 3);
            EngineLoop.SetSerializedField(boss, "bossAttackDamage", 1);
            EngineLoop.SetSerializedField(boss, "projectileObjective", Point(root, "ProjectileObjective", new Vector2Int(position.x, position.y + 16)));
            return boss;
        }

        /// <summary>The boss's health on its HUD: its mask's tail (Mask2), its heart and one pip a health point.</summary>
        public static TestBossHealthWidget AddBossHealthWidget(GameObject bossHud, int healthPoints)
        {
            var widget = UiChild<TestBossHealthWidget>(bossHud, "BossHealthWidget");
            EngineLoop.SetSerializedField(widget, "avatarTailAnimator", AddSpriteAnimator(Child(widget.gameObject, "Tail"), true,
                Enumerable.Range(1, 6).Select(mask => "Mask" + mask).ToArray()));
            EngineLoop.SetSerializedField(widget, "heartAnimator", AddSpriteAnimator(Child(widget.gameObject, "Heart"), true, "Idle"));
            EngineLoop.SetSerializedField(widget, "healthPoints", Enumerable.Range(1, healthPoints)
                .Select(point => UiChild<UnityEngine.UI.Image>(widget.gameObject, "BossHealthPoint" + point)).ToList());
            EngineLoop.SetSerializedField(widget, "currentBossMask", "Mask2");
            return widget;
        }

        /// <summary>
        /// The fight (TestMasked2BossFightController) over the section's game area: the first attack, the cinematic and
        /// final ones, a second between attacks, the arena's background and gear, the objects hidden during the
        /// cinematic attack, time slowing to a quarter at the boss's death and the defeat cinematic. The sixth attack is the
        /// cinematic one while the boss's health is high.
        /// </summary>
        public static TestMasked2BossFightController AddKaizoBossFight(StageSectionScene scene, KaizoElectricBossAttacks attacks,
            TestGearMaterialAnimator gear, List<GameObject> hiddenDuringCinematic, TestKaizoBossEndCinematic endCinematic)
        {
            var fight = Child<TestMasked2BossFightController>(scene.GameArea, "BossFight");
            SpriteAnimator background = AddSpriteAnimator(Child(scene.GameArea, "ArenaBackground"), false,
                "Idle", "Fading", "IdleElectric", "Electric1", "Electric2", "Electric3", "Electric4");
            EngineLoop.SetSerializedField(fight, "firstBossAttack", attacks.Attack1);
            EngineLoop.SetSerializedField(fight, "cinematicAttack", attacks.AttackCinematic);
            EngineLoop.SetSerializedField(fight, "finalAttack", attacks.FinalAttack);
            EngineLoop.SetSerializedField(fight, "timeBetweenAttacks", 1f);
            EngineLoop.SetSerializedField(fight, "backgrounds", new List<SpriteAnimator> { background });
            EngineLoop.SetSerializedField(fight, "gear", gear);
            EngineLoop.SetSerializedField(fight, "otherGameObjects", hiddenDuringCinematic);
            EngineLoop.SetSerializedField(fight, "mainCamera", scene.Camera);
            EngineLoop.SetSerializedField(fight, "defaultCameraBoundery", scene.StartingCameraBoundaries);
            EngineLoop.SetSerializedField(fight, "timeScaleAfterDeath", 0.25f);
            EngineLoop.SetSerializedField(fight, "timeScaleReductionPerFrame", 0.05f);
            EngineLoop.SetSerializedField(fight, "timeFadeToWhite", 1f);
            EngineLoop.SetSerializedField(fight, "timeToChangeScene", 0.5f);
            EngineLoop.SetSerializedField(fight, "attacksBeforeCinematic", 6);
            EngineLoop.SetSerializedField(fight, "endCinematic", endCinematic);
            return fight;
        }

        /// <summary>
        /// The gear turning behind the arena (TestGearMaterialAnimator): its texture goes light, fading, dark as the boss's
        /// final attack darkens the arena, and back; its animator's speed turns it.
        /// </summary>
        public static TestGearMaterialAnimator AddGear(GameObject parent, Vector2Int position)
        {
            GameObject gearObject = Child(parent, "Gear");
            gearObject.transform.position = PixelPosition(position.x, position.y);
            var gear = gearObject.AddComponent<TestGearMaterialAnimator>();
            EngineLoop.SetSerializedField(gear, "gearMaterial", gearObject.AddComponent<SkinnedMeshRenderer>());
            EngineLoop.SetSerializedField(gear, "gearAnimator", gearObject.AddComponent<Animator>());
            EngineLoop.SetSerializedField(gear, "textures", new[] { "GearLight", "GearFading", "GearDark" }
                .Select(name => (Texture)new Texture2D(16, 16) { name = name }).ToList());
            EngineLoop.SetSerializedField(gear, "frameChangeTime", 0.1f);
            return gear;
        }

        /// <summary>
        /// The boss intro in place of the stage intro: the HUDs hidden, the camera looking at the initial area and the
        /// player at playerPosition, then (the fight start sound playing) a fade from white onto the section's camera area,
        /// the HUDs shown and play starting.
        /// </summary>
        public static TestCinematicBossIntro AddBossIntro(StageSectionScene scene, GameObject bossHud, Vector2Int playerPosition, Rect initialCameraArea)
        {
            EngineLoop.SetSerializedField(scene.Engine, "stageIntroCinematicController", null);
            UnityEngine.Object.Destroy(scene.Engine.transform.Find("StageIntro").gameObject);

            var intro = Child<TestCinematicBossIntro>(scene.Engine.gameObject, "BossIntro");
            TestPixelPerfectCamera2DNumericBoundaries initialBoundaries = AddCameraZone(intro.gameObject, scene.Camera, "InitialCameraBoundaries", initialCameraArea);
            initialBoundaries.BoxCollider2D.Disable();
            EngineLoop.SetSerializedField(intro, "player", scene.Player);
            EngineLoop.SetSerializedField(intro, "sceneCamera", scene.Camera);
            EngineLoop.SetSerializedField(intro, "backgrounds", new List<BackgroundParallax>());
            EngineLoop.SetSerializedField(intro, "audioPoint", intro.transform);
            EngineLoop.SetSerializedField(intro, "playerHUD", scene.Engine.transform.Find("StageCanvas").Find("HUD").gameObject);
            EngineLoop.SetSerializedField(intro, "bossHUD", bossHud);
            EngineLoop.SetSerializedField(intro, "cameraInitialPosition", Point(intro.gameObject, "CameraInitialPosition",
                new Vector2Int((int)initialCameraArea.center.x, (int)initialCameraArea.center.y)));
            EngineLoop.SetSerializedField(intro, "playerInitialPosition", Point(intro.gameObject, "PlayerInitialPosition", playerPosition));
            EngineLoop.SetSerializedField(intro, "initialCameraBoundery", initialBoundaries);
            EngineLoop.SetSerializedField(intro, "finalCameraBoundery", scene.StartingCameraBoundaries);
            EngineLoop.SetSerializedField(intro, "transitionTime", 0.5f);
            EngineLoop.SetSerializedField(intro, "waitTime", 0.5f);
            EngineLoop.SetSerializedField(scene.Engine, "cinematicBossIntro", intro);
            return intro;
        }

        /// <summary>
        /// The defeat cinematic (TestKaizoBossEndCinematic) in its final scene: the camera limited to that area, where the
        /// player and boss dummies play their death, the HUDs hidden, a text box, the final image, then the last corridor.
        /// </summary>
        public static TestKaizoBossEndCinematic AddBossEndCinematic(StageSectionScene scene, GameObject bossHud, Rect finalScene)
        {
            GameObject root = Child(scene.GameArea, "BossEndCinematic");
            var cinematic = root.AddComponent<TestKaizoBossEndCinematic>();
            SpriteAnimator playerDummy = AddSpriteAnimator(Child(root, "PlayerDummy"), false, "BossDeath");
            playerDummy.transform.position = PixelPosition((int)finalScene.x + 128, 0);
            SpriteAnimator bossDummy = AddSpriteAnimator(Child(root, "BossDummy"), false, "Death");
            bossDummy.transform.position = PixelPosition((int)finalScene.x + 256, 0);
            SpriteAnimator finalImage = AddSpriteAnimator(Child(root, "FinalImage"), false, "Idle", "FadeOff");
            finalImage.transform.position = PixelPosition((int)finalScene.center.x, (int)finalScene.center.y);
            TestPixelPerfectCamera2DNumericBoundaries boundaries = AddCameraZone(root, scene.Camera, "FinalSceneBoundaries", finalScene);
            boundaries.BoxCollider2D.Disable();
            var text = new TextBoxData();
            EngineLoop.SetSerializedField(text, "lines", new List<string> { "The second mask's lightning fades. Its power is yours." });

            EngineLoop.SetSerializedField(cinematic, "playerDummy", playerDummy);
            EngineLoop.SetSerializedField(cinematic, "bossDummy", bossDummy);
            EngineLoop.SetSerializedField(cinematic, "finalImage", finalImage);
            EngineLoop.SetSerializedField(cinematic, "finalSceneBoundary", boundaries);
            EngineLoop.SetSerializedField(cinematic, "playerHUD", scene.Engine.transform.Find("StageCanvas").Find("HUD").gameObject);
            EngineLoop.SetSerializedField(cinematic, "bossHUD", bossHud);
            EngineLoop.SetSerializedField(cinematic, "transitionInTime", 0.5f);
            EngineLoop.SetSerializedField(cinematic, "waitForTextTime", 1f);
            EngineLoop.SetSerializedField(cinematic, "transitionOutTime", 0.5f);
            EngineLoop.SetSerializedField(cinematic, "transitionToEndTime", 0.5f);
            EngineLoop.SetSerializedField(cinematic, "finalImageTime", 1f);
            EngineLoop.SetSerializedField(cinematic, "textBoxData", text);
            return cinematic;
        }

        //**************************************************
        // TOWER 2: AFTER THE BOSS
        //**************************************************

        // Where the defeat cinematic leads: arriving here gives the player the tower's mask (Mask2). The Last Corridor
        // checkpoint's section (a hard checkpoint).
        private static void BuildTower2LastCorridorScene()
        {
            StageSectionScene scene = BuildTower1Section<GameStageSectionScreenEngine>(StageSection.LastCorridor, 320, out PixelPerfectBoxCollider2D rightWall, Stage.Tower2);
            AddScreenChange(scene.GameArea, new Rect(304, 0, 16, 64), rightWall, new Vector2Int(352, 0), StageSection.Learn);
        }

        // The throne room once the boss is defeated (the Hand room leads here then): the player walks in under the still
        // gear, or coming from the Kaizo section finds the gear turning backwards; its way out leads to the last corridor.
        private static void BuildTower2EmptyThroneScene()
        {
            var walkingIn = new Vector2Int(-24, 0);
            var walkingFinal = new Vector2Int(48, 0);
            StageSectionScene scene = BuildStageSection(Stage.Tower2, StageSection.EmptyThrone, walkingIn, new Rect(0, -64, 384, 280));
            var intro = AddZoneIntro<TestEmptyThroneRoomIntroCinematic>(scene, walkingIn, walkingFinal);
            EngineLoop.SetSerializedField(intro, "gear", AddGear(scene.GameArea, new Vector2Int(192, 160)));
            AddTerrain(scene.GameArea, "Floor", new Rect(-96, -64, 576, 64));
            AddTerrain(scene.GameArea, "LeftWall", new Rect(-112, 0, 16, 216));
            PixelPerfectBoxCollider2D rightWall = AddTerrain(scene.GameArea, "RightWall", new Rect(384, 0, 16, 216));
            AddTerrain(scene.GameArea, "Throne", new Rect(176, 0, 32, 24));
            AddCheckpoint(scene, "Checkpoint", new Rect(32, 0, 48, 64), walkingFinal, 0, scene.StartingCameraBoundaries);
            AddScreenChange(scene.GameArea, new Rect(368, 0, 16, 64), rightWall, new Vector2Int(416, 0), StageSection.LastCorridor);
        }

        //**************************************************
        // SANDBOX SCENE
        //**************************************************

        // The player in a room, jumping in from the left at the tower's entry and posing with the Tower 2 intro dialog.
        private static void BuildTestStageIntroCinematicScene()
        {
            PlayerSandbox sandbox = BuildPlayerSandbox<TestStageIntroCinematicScreenEngine>(SandboxRoomArea);
            var intro = Child<TestStageIntroCinematicController>(sandbox.Engine.gameObject, "StageIntro");
            EngineLoop.SetSerializedField(intro, "player", sandbox.Player);
            EngineLoop.SetSerializedField(intro, "sceneCamera", sandbox.Camera);
            EngineLoop.SetSerializedField(intro, "backgrounds", new List<BackgroundParallax>());
            EngineLoop.SetSerializedField(intro, "hud", Child(sandbox.Engine.gameObject, "HUD"));
            EngineLoop.SetSerializedField(intro, "leftColliderLimit", AddTerrain(sandbox.GameArea, "LeftLimit", new Rect(-128, 0, 16, 216)));
            EngineLoop.SetSerializedField(intro, "cameraInitialPosition", Point(intro.gameObject, "CameraInitialPosition", new Vector2Int(0, 108)));
            EngineLoop.SetSerializedField(intro, "startingCameraBoundaries", AddCameraZone(sandbox.GameArea, sandbox.Camera, "CameraBoundaries", SandboxRoomArea));
            EngineLoop.SetSerializedField(intro, "playerInitialPosition", Point(intro.gameObject, "PlayerInitialPosition", new Vector2Int(-160, 0)));
            EngineLoop.SetSerializedField(sandbox.Engine, "stageIntroCinematicController", intro);
            EngineLoop.SetSerializedField(sandbox.Engine, "stage", Stage.Tower2);
        }

        //**************************************************
        // PIECES OF THE TOWER 2 SECTIONS
        //**************************************************

        /// <summary>
        /// The rotating pillar of a Kaizo section (TestKaizoPillar), following the section's camera: it turns, and its nine
        /// background layers scroll the other way, while the camera moves sideways. The section's zone intro starts the layers.
        /// </summary>
        public static TestKaizoPillar AddKaizoPillar(StageSectionScene scene)
        {
            var pillar = Child<TestKaizoPillar>(scene.GameArea, "KaizoPillar");
            GameObject backgroundRoot = Child(scene.GameArea, "KaizoPillarBackgrounds");
            string[] layerNames = { "Top5", "Top4", "Top3", "Top2", "Middle", "Bottom2", "Bottom3", "Bottom4", "Bottom5" };
            List<BackgroundParallax> layers = layerNames.Select(name => AddParallaxLayer(backgroundRoot, null, "Background" + name, Vector2.zero, 1f)).ToList();
            for (int index = 0; index < layers.Count; index++)
            {
                EngineLoop.SetSerializedField(pillar, "background" + layerNames[index], layers[index]);
            }
            EngineLoop.SetSerializedField(pillar, "pillarAnimators", new List<Animator> { Child<Animator>(pillar.gameObject, "Pillar") });
            EngineLoop.SetSerializedField(pillar, "trianglesAnimators", new List<Animator> { Child<Animator>(pillar.gameObject, "Triangles") });
            EngineLoop.SetSerializedField(pillar, "backgroundRoot", backgroundRoot.transform);
            EngineLoop.SetSerializedField(pillar, "speedScale", 1f);
            EngineLoop.SetSerializedField(pillar, "trianglesRotationSpeed", 0.5f);
            EngineLoop.SetSerializedField(pillar, "parallaxMiddleScrollingSpeed", 4f);
            EngineLoop.SetSerializedField(pillar, "parallax2ScrollingSpeed", 8f);
            EngineLoop.SetSerializedField(pillar, "parallax3ScrollingSpeed", 12f);
            EngineLoop.SetSerializedField(pillar, "parallax4ScrollingSpeed", 16f);
            EngineLoop.SetSerializedField(pillar, "parallax5ScrollingSpeed", 20f);
            EngineLoop.SetSerializedField(scene.Engine.transform.Find("ZoneIntro").GetComponent<ZoneIntroCinematicController>(), "backgrounds", layers);
            EngineLoop.SetSerializedField(scene.Engine, "kaizoPillar", pillar);
            return pillar;
        }

        /// <summary>The door into the boss's room, standing at the pixel: it opens ("Open") when the section starts from its hard checkpoint.</summary>
        public static TestPreBossDoor AddPreBossDoor(StageSectionScene scene, Vector2Int position)
        {
            GameObject doorObject = Child(scene.GameArea, "PreBossDoor");
            doorObject.transform.position = PixelPosition(position.x, position.y);
            var door = doorObject.AddComponent<TestPreBossDoor>();
            EngineLoop.SetSerializedField(door, "animator", AddSpriteAnimator(Child(doorObject, "Graphics"), false, "Open"));
            EngineLoop.SetSerializedField(door, "clipName", "Open");
            EngineLoop.SetSerializedField(scene.Engine, "preBossDoor", door);
            return door;
        }

        /// <summary>The boss's sparks at the pixel (DeactivateOnBossDeathVisualEffect): crackling until the tower's boss is defeated, hidden after.</summary>
        public static DeactivateOnBossDeathVisualEffect AddBossSparks(GameObject parent, Vector2Int position)
        {
            GameObject sparksObject = Child(parent, "BossSparks");
            sparksObject.transform.position = PixelPosition(position.x, position.y);
            var sparks = sparksObject.AddComponent<DeactivateOnBossDeathVisualEffect>();
            EngineLoop.SetSerializedField(sparks, "animator", AddSpriteAnimator(Child(sparksObject, "Graphics"), false, "Sparks"));
            EngineLoop.SetSerializedField(sparks, "clipName", "Sparks");
            EngineLoop.SetSerializedField(sparks, "playForward", true);
            return sparks;
        }

        //**************************************************
        // THE KAIZO BOSS'S ATTACKS
        //**************************************************

        /// <summary>
        /// Every attack prefab of the Tower 2 Kaizo boss, for its 384-pixel arena (side points at x 64 and 320, centre 192),
        /// each followed by a set of attacks of which at least one can always start.
        /// </summary>
        public static KaizoElectricBossAttacks KaizoElectricBossAttackPrefabs()
        {
            TestKaizoElectricBossAttackEffects effect = AttackEffectsPrefab();
            var jump = new AnimationCurve(new Keyframe(0f, 0f, 4f, 4f), new Keyframe(0.5f, 1f, 0f, 0f), new Keyframe(1f, 0f, -4f, -4f));
            var attacks = new KaizoElectricBossAttacks();

            // Jump to the nearest side (over the arena facing it, or back and drifting) and strike twice.
            var attack1 = AttackPrefab<TestKaizoElectricBossAttack1>("Attack1");
            SetPoints(attack1, ("leftPoint", 64, 0), ("leftLandingPoint", 96, 0), ("rightPoint", 320, 0), ("rightLandingPoint", 288, 0));
            EngineLoop.SetSerializedField(attack1, "jumpAnimationCurve", jump);
            EngineLoop.SetSerializedField(attack1, "highJumpTime", 0.6f);
            EngineLoop.SetSerializedField(attack1, "highJumpDriftTime", 0.3f);
            EngineLoop.SetSerializedField(attack1, "highJumpHeight", 4f);
            EngineLoop.SetSerializedField(attack1, "backJumpTime", 0.5f);
            EngineLoop.SetSerializedField(attack1, "backJumpDriftTime", 0.3f);
            EngineLoop.SetSerializedField(attack1, "backJumpHeight", 2f);
            attacks.Attack1 = attack1;

            // Dash backwards out of the arena and vanish.
            var blinkOut = AttackPrefab<TestKaizoElectricBossAttackBlinkOut>("BlinkOut");
            SetPoints(blinkOut, ("leftPoint", 64, 0), ("leftBlinkOutPoint", -32, 0), ("rightPoint", 320, 0), ("rightBlinkOutPoint", 416, 0));
            EngineLoop.SetSerializedField(blinkOut, "blinkOutTime", 0.4f);
            EngineLoop.SetSerializedField(blinkOut, "attackEffectPrefab", effect);
            EngineLoop.SetSerializedField(blinkOut, "pixelBoostPosition", new Vector2Int(16, 8));
            attacks.BlinkOut = blinkOut;

            // Appear at a side, dash across the arena, jump and vanish.
            var attack2 = AttackPrefab<TestKaizoElectricBossAttack2>("Attack2");
            SetPoints(attack2, ("leftPoint", 32, 0), ("leftSlowDownPoint", 96, 0), ("leftJumpPoint", 64, 0), ("leftBlinkPoint", 16, 48), ("centerPoint", 192, 0),
                ("rightPoint", 352, 0), ("rightSlowDownPoint", 288, 0), ("rightJumpPoint", 320, 0), ("rightBlinkPoint", 368, 48));
            EngineLoop.SetSerializedField(attack2, "driftTime", 0.8f);
            EngineLoop.SetSerializedField(attack2, "slowDownTime", 0.2f);
            EngineLoop.SetSerializedField(attack2, "jumpTime", 0.3f);
            attacks.Attack2 = attack2;

            // Appear behind the player, dash a little, and leave four lightning rays running on.
            var attack2Short = AttackPrefab<TestKaizoElectricBossAttack2Short>("Attack2Short");
            SetPoints(attack2Short, ("centerPoint", 192, 0));
            EngineLoop.SetSerializedField(attack2Short, "pixelDistanceToPlayer", 48);
            EngineLoop.SetSerializedField(attack2Short, "pixelDashDistance", 64);
            EngineLoop.SetSerializedField(attack2Short, "pixelStopDistance", 16);
            EngineLoop.SetSerializedField(attack2Short, "pixelRayAttackPosition", new Vector2Int(8, 0));
            EngineLoop.SetSerializedField(attack2Short, "pixelRayDistance", 16);
            EngineLoop.SetSerializedField(attack2Short, "numberOfRays", 4);
            EngineLoop.SetSerializedField(attack2Short, "rayMovementSpeed", 3f);
            EngineLoop.SetSerializedField(attack2Short, "attackTime", 0.3f);
            EngineLoop.SetSerializedField(attack2Short, "stopTime", 0.2f);
            EngineLoop.SetSerializedField(attack2Short, "timeBetweenRays", 0.1f);
            EngineLoop.SetSerializedField(attack2Short, "attackEffectPrefab", effect);
            attacks.Attack2Short = attack2Short;

            // Mark ground and air points, drift in from a side and strike each twice, then strike where the player stands.
            var attack3 = AttackPrefab<TestKaizoElectricBossAttack3>("Attack3");
            SetPoints(attack3, ("leftPoint", 64, 0), ("leftSpawnPoint", -16, 0), ("leftDriftStopPoint", 96, 0), ("centerPoint", 192, 0),
                ("rightPoint", 320, 0), ("rightSpawnPoint", 400, 0), ("rightDriftStopPoint", 288, 0));
            EngineLoop.SetSerializedField(attack3, "attackLowerPoints", new[] { 48, 112, 176, 240, 304 }.Select(x => PixelPosition(x, 0)).ToList());
            EngineLoop.SetSerializedField(attack3, "attackUpperPoints", new[] { 96, 288 }.Select(x => PixelPosition(x, 64)).ToList());
            EngineLoop.SetSerializedField(attack3, "driftTime", 0.8f);
            EngineLoop.SetSerializedField(attack3, "stopDriftTime", 0.2f);
            EngineLoop.SetSerializedField(attack3, "timeBetweenAlerts", 0.15f);
            EngineLoop.SetSerializedField(attack3, "timeBetweenAttacks", 0.15f);
            EngineLoop.SetSerializedField(attack3, "timeSecondAttack", 0.1f);
            EngineLoop.SetSerializedField(attack3, "attackEffectPrefab", effect);
            attacks.Attack3 = attack3;

            // Facing the player across the centre: back jump up, fall across and drift to the far side sending rays back.
            var attack4 = AttackPrefab<TestKaizoElectricBossAttack4>("Attack4");
            SetPoints(attack4, ("leftPoint", 64, 0), ("leftAttackLandingPoint", 160, 0), ("centerPoint", 192, 0), ("rightPoint", 320, 0),
                ("rightAttackLandingPoint", 224, 0));
            EngineLoop.SetSerializedField(attack4, "jumpHeight", 3f);
            EngineLoop.SetSerializedField(attack4, "horizontalDistance", 1f);
            EngineLoop.SetSerializedField(attack4, "jumpUpTime", 0.3f);
            EngineLoop.SetSerializedField(attack4, "fallDownTime", 0.3f);
            EngineLoop.SetSerializedField(attack4, "driftTime", 0.6f);
            EngineLoop.SetSerializedField(attack4, "attackEffectPrefab", effect);
            EngineLoop.SetSerializedField(attack4, "rayAttackTime", 0.15f);
            EngineLoop.SetSerializedField(attack4, "pixelRayAttackPosition", new Vector2Int(8, 0));
            EngineLoop.SetSerializedField(attack4, "rayMovementSpeed", 3f);
            attacks.Attack4 = attack4;

            // Three blink-drift passes across the arena, then a slow drift to a stop at a side.
            var drift = AttackPrefab<TestKaizoElectricBossAttackDrift>("Drift");
            SetPoints(drift, ("leftPoint", 64, 0), ("leftSpawnPoint", -16, 0), ("leftBlinkOutPoint", -16, 0), ("leftLandingPoint", 32, 0), ("centerPoint", 192, 0),
                ("rightPoint", 320, 0), ("rightSpawnPoint", 400, 0), ("rightLandingPoint", 352, 0), ("rightBlinkOutPoint", 400, 0));
            EngineLoop.SetSerializedField(drift, "firstDriftTime", 0.6f);
            EngineLoop.SetSerializedField(drift, "secondDriftTime", 0.5f);
            EngineLoop.SetSerializedField(drift, "thirdDriftTime", 0.4f);
            EngineLoop.SetSerializedField(drift, "lastDriftTime", 0.8f);
            EngineLoop.SetSerializedField(drift, "stopTime", 0.2f);
            attacks.Drift = drift;

            attacks.AttackCinematic = CinematicAttackPrefab();
            attacks.FinalAttack = FinalAttackPrefab(effect, jump);

            FollowedBy(attacks.Attack1, attacks.Attack1, attacks.BlinkOut, attacks.Attack4);
            FollowedBy(attacks.BlinkOut, attacks.Attack2, attacks.Attack2Short, attacks.Attack3, attacks.Drift);
            FollowedBy(attacks.Attack2, attacks.Attack2Short, attacks.Attack3, attacks.Drift);
            FollowedBy(attacks.Attack2Short, attacks.Attack1, attacks.BlinkOut, attacks.Attack4);
            FollowedBy(attacks.Attack3, attacks.Attack1, attacks.BlinkOut, attacks.Attack4);
            FollowedBy(attacks.Attack4, attacks.Attack1, attacks.BlinkOut);
            FollowedBy(attacks.Drift, attacks.Attack1, attacks.BlinkOut, attacks.Attack4);
            FollowedBy(attacks.AttackCinematic, attacks.Attack1, attacks.BlinkOut);
            FollowedBy(attacks.FinalAttack, attacks.Attack1, attacks.BlinkOut);
            return attacks;
        }

        // Charge (invulnerable) at the right side point and throw a bolt along the floor: hitting the player knocks its mask
        // off, throws a player dummy to the middle and plays the full-screen cinematic until the player's silent death.
        private static TestKaizoElectricBossAttackCinematic CinematicAttackPrefab()
        {
            var attack = AttackPrefab<TestKaizoElectricBossAttackCinematic>("AttackCinematic");
            PixelPerfectBoxCollider2D bolt = PixelBox(attack.gameObject, "Bolt", TriggerLayer, new Rect(0, 0, 304, 16), true);
            bolt.UnityBoxCollider2D.enabled = false;

            GameObject dummy = EngineLoop.CreatePrefab("PlayerDummy");
            AddSpriteAnimator(dummy, false, "Hit");
            GameObject mask = EngineLoop.CreatePrefab("MaskFall");
            mask.AddComponent<Rigidbody2D>();
            AddSpriteAnimator(mask, false, "Idle");

            SetPoints(attack, ("cameraPosition", 192, 68), ("rightPoint", 320, 0), ("playerCinematicPosition", 96, 32), ("cinematicPrefabPosition", 192, 68),
                ("spawnPoint", -16, 0), ("stopPoint", 352, 0));
            EngineLoop.SetSerializedField(attack, "cameraMovementSpeed", 8f);
            EngineLoop.SetSerializedField(attack, "attackCollider", bolt.UnityBoxCollider2D);
            EngineLoop.SetSerializedField(attack, "attackTrigger", PlayerTrigger(bolt));
            EngineLoop.SetSerializedField(attack, "playerDummy", dummy.AddComponent<PixelPerfectTransform>());
            EngineLoop.SetSerializedField(attack, "backgroundSlowdownScale", 0.25f);
            EngineLoop.SetSerializedField(attack, "backgroundSpeedUpScale", 2f);
            EngineLoop.SetSerializedField(attack, "cinematicAttackPrefab", SpriteAnimatorPrefab("CinematicAttack", "Cinematic", "Loop", "Attack", "FullSpeed", "End"));
            EngineLoop.SetSerializedField(attack, "joJoCameraEffectAnimator", AddSpriteAnimator(Child(attack.gameObject, "JoJoCameraEffect"), false, "FullSpeed"));
            EngineLoop.SetSerializedField(attack, "chargingTime", 1f);
            EngineLoop.SetSerializedField(attack, "movePlayerTime", 0.3f);
            EngineLoop.SetSerializedField(attack, "failTime", 0.5f);
            EngineLoop.SetSerializedField(attack, "slowDownTime", 0.5f);
            EngineLoop.SetSerializedField(attack, "normalAttackTime", 0.5f);
            EngineLoop.SetSerializedField(attack, "fullSpeedAttackTime", 0.5f);
            EngineLoop.SetSerializedField(attack, "backJumpPixelDistance", new Vector2Int(16, 48));
            EngineLoop.SetSerializedField(attack, "backJumpTime", 0.3f);
            EngineLoop.SetSerializedField(attack, "driftTime", 0.8f);
            EngineLoop.SetSerializedField(attack, "stopTime", 0.2f);
            EngineLoop.SetSerializedField(attack, "maskFallPropPrefab", mask.AddComponent<TestPropDebris>());
            EngineLoop.SetSerializedField(attack, "maskFallForce", 300f);
            EngineLoop.SetSerializedField(attack, "maskForceDirection", new Vector2(-1f, 2f));
            return attack;
        }

        // At low health: blink through the arena's corners leaving dummies, drift in sending rays, float up charging an orb
        // that follows the player, darken the arena with thunder, then the attack list's volleys and a final ray on the player.
        private static TestKaizoElectricBossFinalAttack FinalAttackPrefab(TestKaizoElectricBossAttackEffects effect, AnimationCurve jump)
        {
            var attack = AttackPrefab<TestKaizoElectricBossFinalAttack>("FinalAttack");
            GameObject dummy = EngineLoop.CreatePrefab("BossDummy");
            TestKaizoElectricBossAnimator dummyAnimator = KaizoBossAnimator(dummy, dummy.transform);

            SetPoints(attack, ("leftPoint", 64, 0), ("leftLandingPoint", 32, 0), ("centerPoint", 192, 0), ("rightPoint", 320, 0), ("rightLandingPoint", 352, 0),
                ("topPoint", 192, 96), ("topFinalAttackEffectPoint", 192, 128), ("slowDownPoint", 240, 0), ("leftSpawnPointTop", 32, 96),
                ("leftSpawnPointBottom", 32, 0), ("rightSpawnPointTop", 352, 96), ("rightSpawnPointBottom", 352, 0));
            EngineLoop.SetSerializedField(attack, "bossDummyPrefab", dummyAnimator);
            EngineLoop.SetSerializedField(attack, "jumpAnimationCurve", jump);
            EngineLoop.SetSerializedField(attack, "attackEffectPrefab", effect);
            EngineLoop.SetSerializedField(attack, "rayAttack", FinalAttackRayPrefab());
            EngineLoop.SetSerializedField(attack, "rayheight", 0f);
            EngineLoop.SetSerializedField(attack, "blinksAnimationScale", 1f);
            EngineLoop.SetSerializedField(attack, "backJumpPixelDistance", new Vector2Int(16, 48));
            EngineLoop.SetSerializedField(attack, "backJumpTime", 0.3f);
            EngineLoop.SetSerializedField(attack, "spawnDelay", 0.5f);
            EngineLoop.SetSerializedField(attack, "blinkInDriftTime", 0.6f);
            EngineLoop.SetSerializedField(attack, "blinkInSlowDownTime", 0.3f);
            EngineLoop.SetSerializedField(attack, "floatUpTime", 0.5f);
            EngineLoop.SetSerializedField(attack, "floatIdleTime", 0.5f);
            EngineLoop.SetSerializedField(attack, "maxTimeBetweenThunders", 1f);
            EngineLoop.SetSerializedField(attack, "beforeChargeTime", 0.3f);
            EngineLoop.SetSerializedField(attack, "chargeTime", 0.5f);
            EngineLoop.SetSerializedField(attack, "chargedAttackFollowDelay", 0.5f);
            foreach (string attackTime in new[] { "attack1Time", "attack2Time", "attack3Time", "attack4Time", "attack5Time", "attack6Time" })
            {
                EngineLoop.SetSerializedField(attack, attackTime, 0.8f);
            }
            EngineLoop.SetSerializedField(attack, "pixelRayAttackPosition", new Vector2Int(8, 0));
            EngineLoop.SetSerializedField(attack, "pixelRayDistance", 16);
            EngineLoop.SetSerializedField(attack, "rayMovementSpeed", 3f);
            EngineLoop.SetSerializedField(attack, "timeBetweenRays", 0.1f);
            EngineLoop.SetSerializedField(attack, "rayDrifTime", 0.15f);
            EngineLoop.SetSerializedField(attack, "finalBackJumpTime", 0.5f);
            EngineLoop.SetSerializedField(attack, "finalBackJumpheight", 2f);
            EngineLoop.SetSerializedField(attack, "finalSlowDownTime", 0.3f);
            EngineLoop.SetSerializedField(attack, "attackList", new[]
            {
                "BotLeftToBotRight", "TopLeftToBotRight", "BotLeftToTopRight", "TopLeftToBlinkCenter", "TopLeftToCenterToTopRight", "Final"
            });
            return attack;
        }

        // The final ray, a column of lightning over the whole height: it forms, hurts the player touching it for half a second, then fades.
        private static TestKaizoBossFinalAttackRay FinalAttackRayPrefab()
        {
            string[] clips = { "Creating", "Idle", "End" };
            GameObject prefab = EngineLoop.CreatePrefab("FinalAttackRay");
            prefab.layer = TriggerLayer;
            SpriteAnimator animator = AddSpriteAnimator(prefab, false);
            EngineLoop.SetSerializedField(animator, "spriteAnimationCollection", NumberedClips(clips));
            PixelPerfectBoxCollider2D box = HitboxCollider(prefab);
            var ray = prefab.AddComponent<TestKaizoBossFinalAttackRay>();
            EngineLoop.SetSerializedField(ray, "animator", animator);
            EngineLoop.SetSerializedField(ray, "effectData", FrameHitboxes(clips, (clip, frame) => clip == "Idle" ? new Rect(-8, 0, 16, 216) : (Rect?)null));
            EngineLoop.SetSerializedField(ray, "boxCollider", box);
            EngineLoop.SetSerializedField(ray, "attackTime", 0.5f);
            EngineLoop.SetSerializedField(ray, "attackTrigger", PlayerTrigger(box));
            return ray;
        }

        // The boss's attack effects (boost, target alert, strikes, rays, charged orb): the strikes, rays and orb kill the
        // player touching them, through a 16 x 32 pixel hitbox their frames draw.
        private static TestKaizoElectricBossAttackEffects AttackEffectsPrefab()
        {
            string[] clips = Enum.GetNames(typeof(TestBossAttackEffects));
            string[] killing = { "Attack2Blink", "Attack3", "Attack4Hit", "Attack6" };
            GameObject prefab = EngineLoop.CreatePrefab("KaizoElectricBossAttackEffect");
            prefab.layer = TriggerLayer;
            SpriteAnimator animator = AddSpriteAnimator(prefab, false);
            EngineLoop.SetSerializedField(animator, "spriteAnimationCollection", NumberedClips(clips));
            PixelPerfectBoxCollider2D box = HitboxCollider(prefab);
            OnTrigger2DAction trigger = PlayerTrigger(box);
            var effect = prefab.AddComponent<TestKaizoElectricBossAttackEffects>();
            EngineLoop.SetSerializedField(effect, "animator", animator);
            EngineLoop.SetSerializedField(effect, "boxCollider2D", box);
            EngineLoop.SetSerializedField(effect, "pixelTransform", prefab.GetComponent<PixelPerfectTransform>());
            EngineLoop.SetSerializedField(effect, "effectsCollection", FrameHitboxes(clips, (clip, frame) => killing.Contains(clip) ? new Rect(-8, 0, 16, 32) : (Rect?)null));
            EngineLoop.SetSerializedField(effect, "attackTrigger", trigger);
            EngineLoop.SetSerializedField(effect, "followMovementDelta", 1f / PixelsPerUnit);
            EngineLoop.SetSerializedField(effect, "audioPoint", prefab.transform);
            return effect;
        }

        private static T AttackPrefab<T>(string name) where T : TestBossAttack
        {
            return EngineLoop.CreatePrefab(name).AddComponent<T>();
        }

        // The attacks that may follow the attack, all as likely.
        private static void FollowedBy(TestBossAttack attack, params TestBossAttack[] nextAttacks)
        {
            EngineLoop.SetSerializedField(attack, "attacksSet", nextAttacks.Select(next => new WeightedBossAttack { Weight = 1f, Element = next }).ToList());
        }

        private static void SetPoints(TestBossAttack attack, params (string field, int x, int y)[] points)
        {
            foreach ((string field, int x, int y) in points)
            {
                EngineLoop.SetSerializedField(attack, field, PixelPosition(x, y));
            }
        }

        //**************************************************
        // PARTS
        //**************************************************

        // The boss's graphics on the object, playing every clip of TestKaizoBossAnimations.
        private static TestKaizoElectricBossAnimator KaizoBossAnimator(GameObject graphics, Transform audioPoint)
        {
            SpriteAnimator spriteAnimator = AddSpriteAnimator(graphics, false);
            EngineLoop.SetSerializedField(spriteAnimator, "spriteAnimationCollection", NumberedClips(KaizoBossClips));
            var animator = graphics.AddComponent<TestKaizoElectricBossAnimator>();
            EngineLoop.SetSerializedField(animator, "audioPoint", audioPoint);
            EngineLoop.SetSerializedField(animator, "animator", spriteAnimator);
            return animator;
        }

        // A trigger on the object's box reporting the player touching it.
        private static OnTrigger2DAction PlayerTrigger(PixelPerfectBoxCollider2D box)
        {
            var trigger = box.gameObject.AddComponent<OnTrigger2DAction>();
            EngineLoop.SetSerializedField(trigger, "layerMask", new OptionalLayerMask { UseValue = true, Value = 1 << PlayerLayer });
            return trigger;
        }

        // A trigger box on the object that is off until a frame draws it.
        private static PixelPerfectBoxCollider2D HitboxCollider(GameObject gameObject)
        {
            var collider = gameObject.AddComponent<BoxCollider2D>();
            collider.isTrigger = true;
            collider.enabled = false;
            gameObject.AddComponent<PixelPerfectTransform>();
            return gameObject.AddComponent<PixelPerfectBoxCollider2D>();
        }

        // Two blank frames a clip, as Placeholders.Clips makes them, numbered on from clip to clip so that a frame's hitbox can be told apart.
        private static SpriteAnimationCollectionData NumberedClips(string[] clipNames)
        {
            var collection = ScriptableObject.CreateInstance<SpriteAnimationCollectionData>();
            EngineLoop.SetSerializedField(collection, "animations", clipNames.Select((clip, index) => new SpriteAnimationData(clip, 0, 1, new List<SpriteData>
            {
                new SpriteData(2 * index, BlankSprite(clip + "_0"), FrameDuration),
                new SpriteData(2 * index + 1, BlankSprite(clip + "_1"), FrameDuration)
            })).ToList());
            return collection;
        }

        // The hitbox each frame of NumberedClips draws: a box in pixels from the feet, as seen facing left (mirrored when
        // flipped), or none where hitbox gives null.
        private static EffectsAnimationCollectionData FrameHitboxes(string[] clipNames, Func<string, int, Rect?> hitbox)
        {
            var effects = ScriptableObject.CreateInstance<EffectsAnimationCollectionData>();
            EngineLoop.SetSerializedField(effects, "effects", clipNames.SelectMany((clip, index) => Enumerable.Range(0, 2).Select(frame =>
            {
                Rect? box = hitbox(clip, frame);
                return new EffectData
                {
                    id = 2 * index + frame,
                    keyPositions = box == null
                        ? new List<Vector2>()
                        : new List<Vector2> { PixelPosition((int)box.Value.xMin, (int)box.Value.yMin), PixelPosition((int)box.Value.xMax, (int)box.Value.yMax - 1) }
                };
            })).ToList());
            return effects;
        }
    }

    /// <summary>
    /// The host's report of a boss fight (like the "== Player" lines): each attack the boss starts, with the boss's
    /// position in pixels, and each change of its health.
    /// </summary>
    public sealed class BossActivityLog : MonoBehaviour
    {
        private static readonly FieldInfo CurrentAttackField = typeof(TestBossFightController).GetField("currentAttack", BindingFlags.Instance | BindingFlags.NonPublic);

        [SerializeField] private TestKaizoBoss boss;
        [SerializeField] private TestBossFightController bossFight;

        private TestBossAttack lastAttack;
        private int lastHealth;

        private void LateUpdate()
        {
            var attack = (TestBossAttack)CurrentAttackField.GetValue(bossFight);
            if (attack != null && attack != lastAttack)
            {
                lastAttack = attack;
                Vector3 position = boss.Position * GameHost.PixelsPerUnit;
                Console.WriteLine($"== Boss {attack.name.Replace("(Clone)", string.Empty)} at ({position.x:0}, {position.y:0}) px, {Time.time:0.00}s");
            }

            if (boss.CurrentHealth != lastHealth)
            {
                lastHealth = boss.CurrentHealth;
                Console.WriteLine($"== Boss health {lastHealth}, {Time.time:0.00}s");
            }
        }
    }
}
