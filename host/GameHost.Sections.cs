using System.Collections.Generic;
using CustomBezierCurve;
using ObveRio.Creator;
using ObveRio.LinkedMask.Engine;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using static ObveRio.LinkedMask.Host.Placeholders;
using Vector2Directions = ObveRio.Creator.Extensions.VectorExtensions.Vector2Directions;

namespace ObveRio.LinkedMask.Host
{
    /// <summary>
    /// The Tower 1 sections after the start, in the order the game chains them: Entrance, Puzzle, Isolated, Kaizo (its
    /// coins give the key that opens the door into the Sword room) and Sword (its door leads back into the Kaizo
    /// section). Each is one room entered by its zone intro and left through a ScreenChange in its right wall, with a
    /// plain stretch of floor where the section's pieces go. Positions and sizes are in pixels.
    /// </summary>
    public static partial class GameHost
    {
        public const string Tower1EntranceScene = "Tower1EntranceScreen";
        public const string Tower1PuzzleScene = "Tower1PuzzleScreen";
        public const string Tower1IsolatedScene = "Tower1IsolatedScreen";
        public const string Tower1KaizoScene = "Tower1KaizoScreen";
        public const string Tower1SwordScene = "Tower1SwordScreen";
        public const string Tower1HandScene = "Tower1HandScreen";

        static partial void RegisterSectionScenes()
        {
            RegisterScene(Tower1EntranceScene, BuildTower1EntranceScene);
            RegisterScene(Tower1PuzzleScene, BuildTower1PuzzleScene);
            RegisterScene(Tower1IsolatedScene, BuildTower1IsolatedScene);
            RegisterScene(Tower1KaizoScene, BuildTower1KaizoScene);
            RegisterScene(Tower1SwordScene, BuildTower1SwordScene);
            RegisterScene(Tower1HandScene, BuildTower1HandScene);
        }

        //**************************************************
        // TOWER 1: THE SECTIONS AFTER THE START
        //**************************************************

        // The Puzzle checkpoint's section (a hard checkpoint: started from the checkpoint select, the player sits up at the shrine spot).
        // A ladder up to a block a crusher guards, a checkpoint, a spike pit crossed by spin-jumping off the spin ball in it,
        // then a spin block before a block too high to jump onto: landing on it breaks it and bounces the player up there,
        // and the floor past that block leads to the way out.
        private static void BuildTower1EntranceScene()
        {
            StageSectionScene scene = BuildTower1Section<GameStageSectionScreenEngine>(StageSection.Entrance, 800, out PixelPerfectBoxCollider2D rightWall);
            AddToEngineList(scene.Engine, "ladders", AddLadder(scene.GameArea, new Rect(112, 0, 32, 96)));
            AddTerrain(scene.GameArea, "Block1", new Rect(144, 0, 256, 64));
            AddToEngineList(scene.Engine, "crushers", AddCrusher(scene.GameArea, new Rect(208, 144, 32, 32), 80));
            AddCheckpoint(scene, "Checkpoint2", new Rect(304, 64, 64, 64), new Vector2Int(336, 64), 1, scene.StartingCameraBoundaries);
            AddSpikes(scene.GameArea, new Rect(400, 0, 80, 16));
            AddSpinBall(scene.GameArea, new Rect(424, 48, 32, 16));
            AddTerrain(scene.GameArea, "Block2", new Rect(480, 0, 96, 64));
            AddSpinBlock(scene.GameArea, new Rect(576, 64, 32, 16));
            AddTerrain(scene.GameArea, "Block3", new Rect(608, 0, 96, 112));
            AddScreenChange(scene.GameArea, new Rect(784, 0, 16, 64), rightWall, new Vector2Int(832, 0), StageSection.Puzzle);
        }

        // High ledges over death pits: the elevator lifts the player onto the first; the platform a stomped button starts, the
        // floating platform and the platforms the gun shoots carry it across the next gaps, and it hangs from the sticky roof
        // over the last one, then drops to the floor and the way out.
        private static void BuildTower1PuzzleScene()
        {
            StageSectionScene scene = BuildTower1Section<GameStageSectionScreenEngine>(StageSection.Puzzle, 1568, out PixelPerfectBoxCollider2D rightWall);
            AddToEngineList(scene.Engine, "elevators", AddElevator(scene.GameArea, "Elevator", new Rect(112, -8, 48, 8), 96, 200));
            AddTerrain(scene.GameArea, "Ledge1", new Rect(160, 0, 240, 96));
            AddCheckpoint(scene, "Checkpoint2", new Rect(176, 96, 48, 64), new Vector2Int(200, 96), 1, scene.StartingCameraBoundaries);

            TestMovingPlatformSetup platform = AddMovingPlatform(scene.GameArea, "Platform", new Vector2Int(48, 8), PlatformTypes.Once, 2f,
                new Vector2Int(424, 96), new Vector2Int(568, 96));
            AddToEngineList(scene.Engine, "movingPlatforms", platform);
            AddMovingPlatformButton(scene.GameArea, new Vector2Int(352, 96), platform);
            AddDeathPit(scene.GameArea, new Rect(400, 0, 192, 16));

            PixelPerfectBoxCollider2D ledge2 = AddTerrain(scene.GameArea, "Ledge2", new Rect(592, 0, 96, 96));
            PixelPerfectBoxCollider2D ledge3 = AddTerrain(scene.GameArea, "Ledge3", new Rect(848, 0, 160, 96));
            AddToEngineList(scene.Engine, "floatingPlatforms", AddFloatingPlatform(scene.GameArea, "FloatingPlatform", new Rect(760, 88, 32, 8),
                ledge2, new Rect(624, 96, 64, 32), ledge3, new Rect(848, 96, 32, 32)));
            AddDeathPit(scene.GameArea, new Rect(688, 0, 160, 16));
            AddCheckpoint(scene, "Checkpoint3", new Rect(880, 96, 48, 64), new Vector2Int(904, 96), 2, scene.StartingCameraBoundaries);

            AddTerrain(scene.GameArea, "GunBase", new Rect(1008, 0, 16, 80));
            AddToEngineList(scene.Engine, "platformShootingGuns", AddPlatformShootingGun(scene.GameArea, "Gun", new Rect(1008, 80, 16, 16), Vector2Directions.Right,
                new Rect(960, 96, 64, 32)));
            AddDeathPit(scene.GameArea, new Rect(1024, 0, 128, 16));
            AddTerrain(scene.GameArea, "Ledge4", new Rect(1152, 0, 64, 96));
            AddCheckpoint(scene, "Checkpoint4", new Rect(1160, 96, 24, 64), new Vector2Int(1168, 96), 3, scene.StartingCameraBoundaries);

            AddTerrain(scene.GameArea, "Roof", new Rect(1184, 144, 256, 16));
            AddToEngineList(scene.Engine, "stickyRoofs", AddStickyRoof(scene.GameArea, "StickyRoof", new Rect(1184, 136, 256, 8),
                new Vector2Int(1184, 120), new Vector2Int(1440, 120)));
            AddDeathPit(scene.GameArea, new Rect(1216, 0, 208, 16));
            AddScreenChange(scene.GameArea, new Rect(1552, 0, 16, 64), rightWall, new Vector2Int(1600, 0), StageSection.Isolated);
        }

        // The Kaizo checkpoint's section (a hard checkpoint, as the Entrance). The trampoline throws the player onto the first
        // block, a conveyor belt carries it over a death pit to the second, whose raid ring launches it along a rail over the
        // next pit, stepping up at the core ring over a wall to the end ring above the third block; a pipe goes down through
        // that block and under the wall closing it to the floor before the way out.
        private static void BuildTower1IsolatedScene()
        {
            StageSectionScene scene = BuildTower1Section<GameStageSectionScreenEngine>(StageSection.Isolated, 1088, out PixelPerfectBoxCollider2D rightWall);
            AddTrampoline(scene.GameArea, "Trampoline", new Rect(192, 0, 32, 8), 1100f);
            AddTerrain(scene.GameArea, "Block1", new Rect(224, 0, 160, 64));
            AddCheckpoint(scene, "Checkpoint2", new Rect(240, 64, 48, 64), new Vector2Int(264, 64), 1, scene.StartingCameraBoundaries);
            AddConveyorBelt(scene.GameArea, "Belt", new Rect(384, 56, 160, 8), Vector2Directions.Right, 4f);
            AddDeathPit(scene.GameArea, new Rect(384, 0, 160, 16));

            AddTerrain(scene.GameArea, "Block2", new Rect(544, 0, 96, 64));
            AddCheckpoint(scene, "Checkpoint3", new Rect(560, 64, 32, 48), new Vector2Int(576, 64), 2, scene.StartingCameraBoundaries);
            AddToEngineList(scene.Engine, "raidStartingPoints", AddRaidStartingPoint(scene.GameArea, "RaidStart", new Vector2Int(624, 112), Vector2Directions.Right));
            AddToEngineList(scene.Engine, "raidCores", AddRaidCore(scene.GameArea, "RaidCore", new Vector2Int(720, 112), Vector2Directions.Right));
            AddToEngineList(scene.Engine, "raidEndPoints", AddRaidEndPoint(scene.GameArea, "RaidEnd", new Vector2Int(848, 144)));
            AddDeathPit(scene.GameArea, new Rect(640, 0, 128, 16));
            AddTerrain(scene.GameArea, "RailWall", new Rect(768, 0, 32, 128));

            AddTerrain(scene.GameArea, "Block3", new Rect(800, 0, 128, 64));
            AddTerrain(scene.GameArea, "PipeDown", new Rect(928, 32, 32, 32));
            Collider2D pipe = AddTerrain(scene.GameArea, "Pipe", new Rect(928, 0, 48, 32)).UnityBoxCollider2D;
            AddTerrain(scene.GameArea, "PipeWall", new Rect(960, 32, 16, 184));
            AddToEngineList(scene.Engine, "pipeEntryPoint", AddPipeEntryPoint(scene.GameArea, "TopMouth", new Vector2Int(944, 64), Vector2Directions.Down, pipe,
                new Vector2Int(944, 64), false));
            AddToEngineList(scene.Engine, "pipeEntryPoint", AddPipeEntryPoint(scene.GameArea, "FloorMouth", new Vector2Int(984, 0), Vector2Directions.Left, pipe,
                new Vector2Int(992, 0), false));
            AddToEngineList(scene.Engine, "pipeCorners", AddPipeCorner(scene.GameArea, "Corner", new Vector2Int(944, 0), Vector2Directions.Up, Vector2Directions.Right));
            AddScreenChange(scene.GameArea, new Rect(1072, 0, 16, 64), rightWall, new Vector2Int(1120, 0), StageSection.Kaizo);
        }

        // Five coins along the floor after the checkpoint; a hidden block to head-butt; the on/off walls, the first switch opening
        // the "on" wall and raising the "off" one, the second (between them) switching back; a checkpoint; an electrical line
        // its button turns off; a blinking wall; a checkpoint; a sub tank; then the key door in the right wall into the Sword
        // room, and over it a ledge out through the wall into the Hand section, which the propeller's stream lifts the player
        // standing in it up to. Coming back from the Sword room the player stands at the door with the camera on it.
        private static void BuildTower1KaizoScene()
        {
            const int width = 1088;
            StageSectionScene scene = BuildTower1Section<GameKaizoScreenEngine>(StageSection.Kaizo, width, out PixelPerfectBoxCollider2D rightWall);
            for (int index = 0; index < 5; index++)
            {
                AddToEngineList(scene.Engine, "coins", AddCoin(scene.GameArea, (Coin)index, new Vector2Int(96 + index * 24, 4)));
            }
            AddToEngineList(scene.Engine, "kaizoBlocks", AddKaizoBlock(scene.GameArea, "KaizoBlock", new Rect(240, 40, 16, 16)));
            EngineLoop.SetSerializedField(scene.Engine, "onOffBlockController", AddOnOffBlocks(scene.GameArea,
                new[] { new Rect(320, 40, 16, 16), new Rect(416, 40, 16, 16) }, new[] { new Rect(368, 0, 16, 64) }, new[] { new Rect(464, 0, 16, 64) }));
            AddCheckpoint(scene, "Checkpoint2", new Rect(496, 0, 48, 64), new Vector2Int(520, 0), 1, scene.StartingCameraBoundaries);
            TestElectricalLine line = AddElectricalLine(scene.GameArea, "ElectricalLine", new Rect(640, 0, 16, 64), 0f);
            AddToEngineList(scene.Engine, "electricalLines", line);
            AddElectricalLineButton(scene.GameArea, new Vector2Int(576, 0), line);
            AddBlinkingBlock(scene.GameArea, "BlinkingWall", new Rect(720, 0, 16, 64), true, 1f, 2f);
            AddCheckpoint(scene, "Checkpoint3", new Rect(784, 0, 48, 64), new Vector2Int(808, 0), 2, scene.StartingCameraBoundaries);
            AddToEngineList(scene.Engine, "subTanks", AddTouchPiece<TestSubTank>(scene.GameArea, "SubTank", new Vector2Int(896, 0)));
            AddToEngineList(scene.Engine, "propellers", AddPropeller(scene.GameArea, "Propeller", new Rect(960, 0, 32, 128)));
            AddTerrain(scene.GameArea, "Ledge", new Rect(992, 80, 192, 16));
            AddScreenChange(scene.GameArea, new Rect(width - 32, 96, 16, 64), rightWall, new Vector2Int(width + 32, 96), StageSection.Hand);
            EngineLoop.SetSerializedField(scene.Engine, "keyDoor", AddKeyDoor(scene.GameArea, width - 16, rightWall, StageSection.Sword));
            EngineLoop.SetSerializedField(scene.Engine, "swordRoomCamera2DNumericBoundaries", scene.StartingCameraBoundaries);
            // The scene holds its HUD shown (the intro hides it), so the coins widget has started when the engine resets it,
            // which it does in this section only.
            scene.Engine.transform.Find("StageCanvas").Find("HUD").gameObject.SetActive(true);
        }

        // The room behind the key door: a shrine; two rocks, the first keeping a heart; a wall whose button wick burns it away;
        // a wall the zone before it opens after a while, closing again behind the player; a checkpoint; the health upgrade;
        // and the room's own door, open, back into the Kaizo section.
        private static void BuildTower1SwordScene()
        {
            const int width = 736;
            StageSectionScene scene = BuildTower1Section<GameStageSectionScreenEngine>(StageSection.Sword, width, out PixelPerfectBoxCollider2D rightWall);
            EngineLoop.SetSerializedField(scene.Engine, "shrine", AddShrine(scene.GameArea, new Rect(112, 0, 32, 32),
                "Past the key door the tower keeps its gifts.", "Above the door, the wind carries the way on to the Hand."));
            AddPropRock(scene.GameArea, "PropRock1", new Rect(192, 0, 16, 16), 1f);
            AddPropRock(scene.GameArea, "PropRock2", new Rect(224, 0, 16, 16), 0f);
            TestBlinkingBlocks wickWall = AddBlinkingBlock(scene.GameArea, "WickWall", new Rect(384, 0, 16, 64), true, 0f, 0f);
            AddToEngineList(scene.Engine, "buttonWick", AddButtonWick(scene.GameArea, new Vector2Int(320, 0), wickWall.TurnOff));
            TestBlinkingBlocks timedWall = AddBlinkingBlock(scene.GameArea, "TimedWall", new Rect(512, 0, 16, 64), true, 0f, 0f);
            TestEventTimer timer = AddEventTimer(scene.GameArea, "TimedWallTimer", 1.5f, false, false, null, timedWall.TurnOff);
            AddToEngineList(scene.Engine, "eventTimers", timer);
            AddToEngineList(scene.Engine, "eventTriggers",
                AddEventTrigger(scene.GameArea, "TimedWallZone", new Rect(448, 0, 16, 32), null, true, timer.StartTimer, null));
            AddTriggerAction(scene.GameArea, "TimedWallCloser", new Rect(560, 0, 16, 32), timedWall.TurnOn);
            AddCheckpoint(scene, "Checkpoint2", new Rect(592, 0, 32, 64), new Vector2Int(608, 0), 1, scene.StartingCameraBoundaries);
            AddToEngineList(scene.Engine, "healthUpgradeItems", AddHealthUpgradeItem(scene.GameArea, new Vector2Int(656, 0)));
            EngineLoop.SetSerializedField(scene.Engine, "keyDoor", AddKeyDoor(scene.GameArea, width - 16, rightWall, StageSection.Kaizo));
        }

        // The section the ledge over the Kaizo key door leads to, its room A over pits: a pond under dripping water; an ice-block
        // spawner whose blocks slide over a pit to its far side, carrying the player; a pipe whose magma mouth throws the
        // player out as the magma ball over magma (shining on the camera), with a magma pipe on the far side back to the
        // floor; loose bridge rocks over a pit where lava rises; a spin button raising a door; and the ancient door, whose
        // event walks the player into room B, where the tower's mask falls. Checkpoints between the pieces.
        private static void BuildTower1HandScene()
        {
            var walkingIn = new Vector2Int(-24, 0);
            var walkingFinal = new Vector2Int(48, 0);
            StageSectionScene scene = BuildStageSection(Stage.Tower1, StageSection.Hand, walkingIn, new Rect(0, -64, 1600, 280));
            AddZoneIntro(scene, walkingIn, walkingFinal);
            GameObject roomA = Child(scene.GameArea, "RoomA");
            AddTerrain(roomA, "LeftWall", new Rect(-112, 0, 16, 216));
            AddCheckpoint(scene, "Checkpoint", new Rect(32, 0, 48, 64), walkingFinal, 0, scene.StartingCameraBoundaries);

            AddTerrain(roomA, "Floor1", new Rect(-96, -64, 560, 64));
            AddWaterPond(roomA, new Rect(160, 0, 96, 16));
            AddWaterDrops(roomA, new Vector2Int(176, 160), new Vector2Int(240, 160));
            scene.Engine.gameObject.AddComponent<WaterActivityLog>();
            scene.Engine.gameObject.AddComponent<HazardActivityLog>();
            AddCheckpoint(scene, "Checkpoint2", new Rect(304, 0, 32, 64), new Vector2Int(320, 0), 1, scene.StartingCameraBoundaries);

            AddToEngineList(scene.Engine, "iceBlockSpawner",
                AddIceBlockSpawner(roomA, "IceBlockSpawner", new Rect(432, 0, 32, 32), new Vector2Int(492, -8), Vector2.right, new Vector2Int(3, 1)));
            AddDeathPit(roomA, new Rect(464, -128, 116, 32));
            AddTerrain(roomA, "Floor2", new Rect(580, -64, 172, 64));
            AddCheckpoint(scene, "Checkpoint3", new Rect(592, 0, 32, 64), new Vector2Int(608, 0), 2, scene.StartingCameraBoundaries);

            Collider2D pipe = AddTerrain(roomA, "Pipe", new Rect(704, 0, 48, 32)).UnityBoxCollider2D;
            AddToEngineList(scene.Engine, "pipeEntryPoint",
                AddPipeEntryPoint(roomA, "PipeMouth", new Vector2Int(696, 0), Vector2Directions.Right, pipe, new Vector2Int(688, 0), false));
            AddToEngineList(scene.Engine, "magmaSpringPipes",
                AddMagmaSpringPipe(roomA, "MagmaMouth", pipe, new Rect(744, 0, 8, 32), new Vector2Int(768, 48)));
            AddToEngineList(scene.Engine, "magmaTiles", AddMagma(roomA, new Rect(752, -32, 64, 32)));
            AddDeathPit(roomA, new Rect(752, -96, 64, 32));
            AddToEngineList(scene.Engine, "magmaShines", AddMagmaShine(roomA, new Rect(752, 0, 128, 128), scene.Camera.transform));
            Collider2D magmaPipe = AddTerrain(roomA, "MagmaPipe", new Rect(816, -32, 64, 96)).UnityBoxCollider2D;
            AddToEngineList(scene.Engine, "magmaSpringPipes", AddMagmaSpringPipeEntrance(roomA, "MagmaPipeMouth", magmaPipe,
                new Rect(800, 0, 16, 64), Vector2Directions.Right, new Vector2Int(800, 16), new Vector2Int(832, 16)));
            AddToEngineList(scene.Engine, "pipeEntryPoint",
                AddPipeEntryPoint(roomA, "FarMouth", new Vector2Int(880, 16), Vector2Directions.Left, magmaPipe, new Vector2Int(896, 16), true));
            AddTerrain(roomA, "Floor3", new Rect(880, -64, 128, 64));
            AddCheckpoint(scene, "Checkpoint4", new Rect(912, 0, 32, 64), new Vector2Int(928, 0), 3, scene.StartingCameraBoundaries);

            AddBridgeRockDrop(roomA, scene.Player, new Rect(1008, -16, 64, 16), true);
            AddToEngineList(scene.Engine, "risingLavas", AddRisingLava(roomA, "RisingLava", new Rect(1008, -112, 64, 48), new Rect(960, 0, 16, 32),
                new Rect(1104, 0, 16, 32), 8));
            AddTerrain(roomA, "Floor4", new Rect(1072, -64, 528, 64));
            AddCheckpoint(scene, "Checkpoint5", new Rect(1120, 0, 32, 64), new Vector2Int(1136, 0), 4, scene.StartingCameraBoundaries);

            AddSpinButtonDoor(roomA, scene.Player, new Vector2Int(1200, 0), new Rect(1248, 0, 16, 48));

            GameObject roomB = Child(scene.GameArea, "RoomB");
            AddTerrain(roomB, "Floor", new Rect(1696, -64, 576, 64));
            AddTerrain(roomB, "LeftWall", new Rect(1776, 0, 16, 216));
            AddTerrain(roomB, "RightWall", new Rect(2176, 0, 16, 216));
            AddCameraZone(roomB, scene.Camera, "CameraZone", new Rect(1792, -64, 384, 280));
            EngineLoop.SetSerializedField(scene.Engine, "maskFall", AddMaskFall(roomB, new Vector2Int(2048, 64), new Rect(1920, 0, 16, 32),
                new Rect(2000, 0, 16, 32)));
            roomB.SetActive(false);
            AddAncientDoorEvent(scene.GameArea, scene.Player, scene.Camera, new Vector2Int(1344, 0), roomA, roomB, new Vector2Int(1808, 0),
                new Vector2Int(1856, 0));
        }

        /// <summary>
        /// A Tower 1 section (or one of the given stage) of one room, width pixels wide with its floor's top at y 0: the
        /// player walks in from the left (zone intro) to a checkpoint; the room's right wall is returned for the way out.
        /// </summary>
        private static StageSectionScene BuildTower1Section<TEngine>(StageSection section, int width, out PixelPerfectBoxCollider2D rightWall,
            Stage stage = Stage.Tower1)
            where TEngine : GameStageSectionScreenEngine
        {
            var walkingIn = new Vector2Int(-24, 0);
            var walkingFinal = new Vector2Int(48, 0);
            StageSectionScene scene = BuildStageSection<TEngine>(stage, section, walkingIn, new Rect(0, -64, width, 280));
            AddZoneIntro(scene, walkingIn, walkingFinal);
            AddTerrain(scene.GameArea, "Floor", new Rect(-96, -64, width + 192, 64));
            AddTerrain(scene.GameArea, "LeftWall", new Rect(-112, 0, 16, 216));
            rightWall = AddTerrain(scene.GameArea, "RightWall", new Rect(width, 0, 16, 216));
            AddCheckpoint(scene, "Checkpoint", new Rect(32, 0, 48, 64), walkingFinal, 0, scene.StartingCameraBoundaries);
            return scene;
        }

        //**************************************************
        // SECTION ENTRY AND EXIT
        //**************************************************

        /// <summary>
        /// Starts the section with its zone intro in place of the stage intro: the player walks in from walkingIn, through
        /// the section's left limit (off meanwhile), to walkingFinal. On a hard-checkpoint start the player sits up at
        /// walkingFinal instead.
        /// </summary>
        public static ZoneIntroCinematicController AddZoneIntro(StageSectionScene scene, Vector2Int walkingIn, Vector2Int walkingFinal)
        {
            return AddZoneIntro<ZoneIntroCinematicController>(scene, walkingIn, walkingFinal);
        }

        /// <summary>The same, with a zone intro of the given class (TestEmptyThroneRoomIntroCinematic, ...).</summary>
        public static TIntro AddZoneIntro<TIntro>(StageSectionScene scene, Vector2Int walkingIn, Vector2Int walkingFinal)
            where TIntro : ZoneIntroCinematicController
        {
            Transform stageIntro = scene.Engine.transform.Find("StageIntro");
            EngineLoop.SetSerializedField(scene.Engine, "stageIntroCinematicController", null);
            Object.Destroy(stageIntro.gameObject);

            var intro = Child<TIntro>(scene.Engine.gameObject, "ZoneIntro");
            EngineLoop.SetSerializedField(intro, "player", scene.Player);
            EngineLoop.SetSerializedField(intro, "sceneCamera", scene.Camera);
            EngineLoop.SetSerializedField(intro, "backgrounds", new List<BackgroundParallax>());
            EngineLoop.SetSerializedField(intro, "hud", scene.Engine.transform.Find("StageCanvas").Find("HUD").gameObject);
            EngineLoop.SetSerializedField(intro, "limitCollider2D", scene.GameArea.transform.Find("LeftLimit").GetComponent<PixelPerfectBoxCollider2D>());
            EngineLoop.SetSerializedField(intro, "cameraInitialPosition", Point(intro.gameObject, "CameraInitialPosition", walkingIn));
            EngineLoop.SetSerializedField(intro, "startingCameraBoundaries", scene.StartingCameraBoundaries);
            EngineLoop.SetSerializedField(intro, "waitTimeBeforeTransitionIn", 0.3f);
            EngineLoop.SetSerializedField(intro, "walkingInPoint", Point(intro.gameObject, "WalkingInPoint", walkingIn));
            EngineLoop.SetSerializedField(intro, "walkingFinalPoint", Point(intro.gameObject, "WalkingFinalPoint", walkingFinal));
            EngineLoop.SetSerializedField(intro, "checkpointAnimationCameraInitialPosition", Point(intro.gameObject, "CheckpointCameraPosition", walkingFinal));
            EngineLoop.SetSerializedField(intro, "hardCheckpointCameraBoundaries", scene.StartingCameraBoundaries);
            EngineLoop.SetSerializedField(intro, "checkpointAnimationSpawnPosition", Point(intro.gameObject, "CheckpointSpawnPosition", walkingFinal));
            EngineLoop.SetSerializedField(intro, "sitDownAnimationTime", 0.5f);
            EngineLoop.SetSerializedField(intro, "standUpAnimationTime", 0.5f);
            EngineLoop.SetSerializedField(scene.Engine, "zoneIntroCinematicController", intro);
            return intro;
        }

        /// <summary>
        /// A way out of the section: the player entering the area walks on by itself, through the limit (turned off), and
        /// once past walkingOut the next section's scene loads with the player's status kept.
        /// </summary>
        public static ScreenChange AddScreenChange(GameObject parent, Rect area, PixelPerfectBoxCollider2D limit, Vector2Int walkingOut, StageSection nextStageSection)
        {
            var screenChange = PixelBox(parent, "ScreenChange", TriggerLayer, area, true).gameObject.AddComponent<ScreenChange>();
            EngineLoop.SetSerializedField(screenChange, "nextStageSection", nextStageSection);
            EngineLoop.SetSerializedField(screenChange, "detectForAttackLayerMask", 1 << PlayerLayer);
            EngineLoop.SetSerializedField(screenChange, "limitCollider2D", limit);
            EngineLoop.SetSerializedField(screenChange, "walkingOutPoint", Point(screenChange.gameObject, "WalkingOutPoint", walkingOut));
            return screenChange;
        }

        //**************************************************
        // COINS, KEY AND KEY DOOR
        //**************************************************

        /// <summary>A coin standing at the pixel: the player touching it picks it up.</summary>
        public static TestCoinItem AddCoin(GameObject parent, Coin coin, Vector2Int position)
        {
            PixelPerfectBoxCollider2D box = PixelBox(parent, coin + "Item", TriggerLayer, new Rect(position.x - 6, position.y, 12, 12), true);
            var trigger = box.gameObject.AddComponent<OnTrigger2DAction>();
            EngineLoop.SetSerializedField(trigger, "layerMask", new OptionalLayerMask { UseValue = true, Value = 1 << PlayerLayer });
            var item = box.gameObject.AddComponent<TestCoinItem>();
            EngineLoop.SetSerializedField(item, "onTrigger2DAction", trigger);
            EngineLoop.SetSerializedField(item, "coinAnimator", AddSpriteAnimator(Child(box.gameObject, "Graphics"), false, "Idle"));
            EngineLoop.SetSerializedField(item, "coinCollider", box);
            EngineLoop.SetSerializedField(item, "audioPoint", item.transform);
            EngineLoop.SetSerializedField(item, "coin", coin);
            return item;
        }

        /// <summary>
        /// A door 32 x 48 pixels standing on the floor in front of the wall, its middle at x. Touching its key trigger (the
        /// 64 pixels before the wall) with the key flies the key into the keyhole along a curve and opens it; then Up in
        /// front of it (its last 24 pixels) walks the player out through the wall into the next section.
        /// </summary>
        public static TestKeyDoor AddKeyDoor(GameObject parent, int x, PixelPerfectBoxCollider2D wall, StageSection nextStageSection)
        {
            GameObject root = Child(parent, "KeyDoor");
            root.transform.position = PixelPosition(x, 0);
            var door = root.AddComponent<TestKeyDoor>();
            EngineLoop.SetSerializedField(door, "screenChange", AddScreenChange(root, new Rect(x - 8, 0, 24, 48), wall, new Vector2Int(x + 48, 0), nextStageSection));
            EngineLoop.SetSerializedField(door, "animator", AddSpriteAnimator(Child(root, "Graphics"), false, "Close", "Opening", "Open"));
            EngineLoop.SetSerializedField(door, "promptPrefab", SpriteAnimatorPrefab("KeyDoorPrompt", "Idle"));
            EngineLoop.SetSerializedField(door, "promptPosition", Point(root, "PromptPosition", new Vector2Int(x, 56)));
            EngineLoop.SetSerializedField(door, "promptTrigger", TriggerZone(root, "PromptTrigger", new Rect(x - 8, 0, 24, 48), 1 << PlayerLayer));
            EngineLoop.SetSerializedField(door, "keyTrigger", TriggerZone(root, "KeyTrigger", new Rect(x - 48, 0, 64, 48), 1 << PlayerLayer));
            EngineLoop.SetSerializedField(door, "playerSpawn", Point(root, "PlayerSpawn", new Vector2Int(x - 32, 0)));
            EngineLoop.SetSerializedField(door, "keyToDoorDelayTime", 0.3f);
            EngineLoop.SetSerializedField(door, "leftBezierCurve", KeyCurve(root, "LeftCurve", new Vector2Int(x, 24), -1));
            EngineLoop.SetSerializedField(door, "rightBezierCurve", KeyCurve(root, "RightCurve", new Vector2Int(x, 24), 1));
            EngineLoop.SetSerializedField(door, "keyAnimationTime", 0.5f);
            return door;
        }

        // The key's way into the keyhole: from where the key is (the door moves the first point there), up and out to the
        // side the player stands on, then down into the keyhole.
        private static PixelPerfectBezierCurve KeyCurve(GameObject door, string name, Vector2Int keyhole, int side)
        {
            var curve = Child<PixelPerfectBezierCurve>(door, name);
            var start = Child<BezierPoint>(curve.gameObject, "Start");
            EngineLoop.SetSerializedField(start, "handle2", PixelPosition(side * 16, 32));
            var end = Child<BezierPoint>(curve.gameObject, "Keyhole");
            end.transform.position = PixelPosition(keyhole.x, keyhole.y);
            EngineLoop.SetSerializedField(end, "handle1", PixelPosition(0, 32));
            EngineLoop.SetSerializedField(curve, "anchorPoints", new List<BezierPoint> { start, end });
            return curve;
        }

        // The key the coins give (PlayerStatus.keyPrefab): it follows the player, its graphics floating on a spring above
        // and behind the player's head.
        private static TestKey KeyPrefab()
        {
            GameObject prefab = EngineLoop.CreatePrefab("Key");
            prefab.AddComponent<PixelPerfectTransform>();
            var key = prefab.AddComponent<TestKey>();
            EngineLoop.SetSerializedField(key, "animatorCreation", AddSpriteAnimator(Child(prefab, "Creation"), false, "StartCreate", "EndCreate"));
            EngineLoop.SetSerializedField(key, "animatorKey", AddSpriteAnimator(Child(prefab, "Key"), false, "Idle"));
            EngineLoop.SetSerializedField(key, "distanceThreshold", 16f / PixelsPerUnit);
            EngineLoop.SetSerializedField(key, "movementSpeed", 6f);
            EngineLoop.SetSerializedField(key, "offset", PixelPosition(-8, 32));
            EngineLoop.SetSerializedField(key, "resetDistance", 2f);
            EngineLoop.SetSerializedField(key, "horizontal", new TestKey.SinSetup { speed = 2f, magnitude = 2f / PixelsPerUnit });
            EngineLoop.SetSerializedField(key, "vertical", new TestKey.SinSetup { speed = 3f, magnitude = 3f / PixelsPerUnit });
            EngineLoop.SetSerializedField(key, "forceFactor", 0.1f);
            EngineLoop.SetSerializedField(key, "dragFactor", 0.8f);
            return key;
        }
    }
}
