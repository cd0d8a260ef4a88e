using System.Linq;
using ObveRio.LinkedMask.Host;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace ObveRio.LinkedMask.Tests
{
    public class MusicalBossTests : TestGame
    {
        //**************************************************
        // M16 INTRO LEVEL END
        //**************************************************

        [Fact]
        public void WalkingIntoTheIntroLevelsEndWalksThePlayerOutSavesTheLevelFinishedAndShowsTheStageSelect()
        {
            OpenScene(GameHost.IntroStartScene);
            Data.CreateSlot(1);
            Assert.False(Data.CheckIfIntroLevelCompleted());
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("HUD") != null, 300), "the intro's pose ends");

            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Cinematic, 600), "the player reaches the level's end");
            Release(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= 432, 120), "the player walks out by itself");
            RunUntilScene(GameHost.StageSelectScene, 300);
            Assert.True(EngineLoop.RunUntil(() => !Data.IsSaving, 60), "the save ends");
            Assert.True(Data.CheckIfIntroLevelCompleted());
        }
    }
}
