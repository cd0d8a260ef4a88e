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
        public const string IntroStartScene = "IntroStartScreen";

        static partial void RegisterMusicalBossScenes()
        {
            RegisterScene(IntroStartScene, BuildIntroStartScene);
        }

        //**************************************************
        // INTRO: THE LEVEL'S END
        //**************************************************

        // The intro level: the player jumps in and poses, and walking right reaches the level's end, which walks the
        // player out, saves the level finished and shows the stage select.
        private static void BuildIntroStartScene()
        {
            StageSectionScene scene = BuildStageSection(Stage.Intro, StageSection.Start, new Vector2Int(-48, 0), new Rect(-16, -64, 480, 280));
            AddTerrain(scene.GameArea, "Floor", new Rect(-128, -64, 736, 64));
            AddTerrain(scene.GameArea, "LeftWall", new Rect(-160, -64, 32, 344));
            AddCheckpoint(scene, "Checkpoint", new Rect(-16, 0, 112, 64), new Vector2Int(48, 0), 0, scene.StartingCameraBoundaries);
            AddIntroLevelEnd(scene.GameArea, new Rect(320, 0, 16, 64), new Vector2Int(432, 0));
        }

        /// <summary>The level's end: the player entering the area walks on by itself to the end point's x.</summary>
        public static TestIntroLevelEnd AddIntroLevelEnd(GameObject parent, Rect area, Vector2Int endPosition)
        {
            OnTrigger2DAction trigger = TriggerZone(parent, "IntroLevelEnd", area, 1 << PlayerLayer);
            var levelEnd = trigger.gameObject.AddComponent<TestIntroLevelEnd>();
            EngineLoop.SetSerializedField(levelEnd, "trigger", trigger);
            EngineLoop.SetSerializedField(levelEnd, "endPosition", Point(parent, "IntroEndPosition", endPosition));
            return levelEnd;
        }
    }
}
