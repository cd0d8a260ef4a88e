/*
 * Plays through the Tower 2 musical boss fight and the end of the intro level with the stepped
 * engine loop. Progress through the fight is read from the test log, where each song event writes
 * a line that starts with its phase marker. Positions are compared in pixels by scaling world
 * positions by PixelsPerUnit, so the expected vectors are scene pixel coordinates. The tests check
 * which rooms and HUD are shown, where the boss and player stand, health after strikes, the reset
 * of room and song after a death, and the intro's stored completion flag.
 */
using System.Linq;
using ObveRio.Creator;
using ObveRio.LinkedMask.Host;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace ObveRio.LinkedMask.Tests
{
    public class MusicalBossTests : TestGame
    {
        private static Boss2Controller Boss
        {
            // The boss is looked up again on every read, so each use sees the current object; when
            // there is none this is null and BossPixels throws.
            get { return Object.FindObjectOfType<Boss2Controller>(); }
        }

        private static Vector2 BossPixels
        {
            // The Vector3 result is converted to Vector2, dropping z, and compared with == against
            // pixel vectors such as (320, 64).
            get { return Boss.transform.position * GameHost.PixelsPerUnit; }
        }

        private static bool IsShown(string name)
        {
            // A missing object and one that is not active in the hierarchy both read as hidden.
            GameObject gameObject = GameObject.Find(name);
            return gameObject != null && gameObject.activeInHierarchy;
        }

        private int PhaseReports(int phase)
        {
            // The comma after the phase number keeps Phase1 from also matching lines of Phase10.
            // After a death, a count of 2 for phase 1 means the song's first event was logged a
            // second time.
            return Log.ToString().Split('\n').Count(line => line.StartsWith("== Song event Phase" + phase + ","));
        }

        private void RunUntilPhase(int phase, int maxFrames = 420)
        {
            // The default 420-frame limit bounds the wait for the first report of the phase.
            Assert.True(EngineLoop.RunUntil(() => PhaseReports(phase) > 0, maxFrames), "phase " + phase + " starts");
        }

        /// <summary>Enters the musical boss's section from the Hand room, as the game's flow does.</summary>
        private void EnterMusicalBoss()
        {
            ShowTitle();
            // Hand is given as the section being left and BossMusical as the one entered, which
            // puts the player at the musical boss scene's entry from the Hand room.
            EnterSection(Stage.Tower2, StageSection.Hand, StageSection.BossMusical, GameHost.Tower2BossMusicalScene);
        }

        //**************************************************
        // TOWER 2 MUSICAL BOSS
        //**************************************************

        [Fact]
        public void TheSongsEventsLeadTheFightThroughItsPhasesAndBattleEndsShowsTheKaizoBoss()
        {
            ShowTitle();
            // The player starts in the Hand room, entered from Kaizo, and walks right for up to
            // 900 frames, so the boss scene is reached by walking and not by loading it directly.
            EnterSection(Stage.Tower2, StageSection.Kaizo, StageSection.Hand, GameHost.Tower2HandScene);
            Hold(MoveHorizontal);
            RunUntilScene(GameHost.Tower2BossMusicalScene, 900);
            Release(MoveHorizontal);

            RunUntilPhase(1);
            Assert.Equal(PlayerState.Grounded, Player.CurrentState);
            Assert.Null(GameObject.Find("HUD"));
            Assert.True(IsShown("ThroneRoot"));
            Assert.False(IsShown("ElevatorRoot"));
            // During phase 1 the player rises with the throne room from the floor to (64, 64)
            // pixels, level with the boss at (320, 64).
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels == new Vector2(64, 64), 240), "the player rises with the throne room");
            Assert.Equal(new Vector2(320, 64), BossPixels);

            RunUntilPhase(2);
            Assert.False(IsShown("ThroneRoot"));
            Assert.True(IsShown("ElevatorRoot"));
            // Phase 2 swaps the throne room for the elevator; the player drops to (96, 0), and the
            // background dancers start scrolling.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels == new Vector2(96, 0), 120), "the player drops on to the stage");
            Assert.True(GameObject.Find("smallViewerDancersBackground").GetComponent<BackgroundParallax>().ScrollingSpeed > 0f);

            RunUntilPhase(3);
            Assert.NotNull(GameObject.Find("HUD"));
            Hold(MoveHorizontal, -1f);
            // Phase 3 shows the HUD. Walking left to x 48 or less leaves the point (96, 0) where
            // the player landed, and the log must show Attack7A aimed at that point.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x <= 48, 60), "the player walks away from the strikes");
            Release(MoveHorizontal);
            Assert.Contains("== Boss Attack7A at (96, 0) px", Log.ToString());

            RunUntilPhase(4);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("Sphere3").GetComponent<SpriteAnimator>().VisualSpriteAnimatorImplementation.IsShowingSprite, 120), "the spheres spawn");
            RunUntilPhase(5);
            // In phase 5 the boss teleports to (352, 0). The fight must then move on to the Kaizo
            // boss scene with health still 3, since the strikes were avoided.
            Assert.True(EngineLoop.RunUntil(() => BossPixels == new Vector2(352, 0), 60), "the boss teleports to the run's start");
            RunUntilScene(GameHost.Tower2BossKaizoScene, 420);
            Assert.Equal(3, Data.ReadOnlyPlayerStatusData.CurrentHealth);
        }

        [Fact]
        public void APhase3StrikeHurtsThePlayerInItsReach()
        {
            EnterMusicalBoss();
            // The player is given no input, so at phase 3 they still stand at (96, 0), the point
            // Attack7A strikes, and health must fall below 3 within 60 frames.
            RunUntilPhase(3, 900);
            Assert.Equal(3, Player.PlayerStatus.CurrentHealth);
            Assert.Equal(new Vector2(96, 0), PlayerPixels);
            Assert.True(EngineLoop.RunUntil(() => Player.PlayerStatus.CurrentHealth < 3, 60), "the strike at the player's point hurts");
            // Single requires exactly one Attack7A clone, and it must be in its Shot animation
            // when the hit lands.
            Assert.Equal("Shot", Object.FindObjectsOfType<MusicalElectricBossAttackEffects>().Single(attack => attack.name == "Attack7A(Clone)")
                .GetComponent<SpriteAnimator>().CurrentAnimationName);
        }

        [Fact]
        public void APlayerDeathPutsTheFightBackAndRestartsTheSongFromItsStart()
        {
            EnterMusicalBoss();
            RunUntilPhase(3, 900);
            // Standing still through the strikes must kill the player within 600 frames.
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Dead, 600), "the strikes kill the player");
            // On respawn the player is at (64, 0) and the boss at (320, 0), the throne room's
            // start before it rises, and the music has stopped.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels == new Vector2(64, 0), 180), "the player respawns at the throne room's start");
            Assert.Equal(new Vector2(320, 0), BossPixels);
            Assert.True(IsShown("ThroneRoot"));
            Assert.False(GameMaster.Instance.AudioManager.IsMusicPlaying());

            // The song restarts from the beginning, so phase 1 is reported a second time and the
            // room rises to (64, 64) again.
            Assert.True(EngineLoop.RunUntil(() => PhaseReports(1) == 2, 180), "the song starts again");
            Assert.True(GameMaster.Instance.AudioManager.IsMusicPlaying());
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels == new Vector2(64, 64), 240), "the player rises again");
        }
        //**************************************************
        // INTRO LEVEL END
        //**************************************************

        [Fact]
        public void WalkingIntoTheIntroLevelsEndWalksThePlayerOutSavesTheLevelFinishedAndShowsTheStageSelect()
        {
            OpenScene(GameHost.IntroStartScene);
            // A slot is created before the level runs, and the completion flag must read false
            // before the level's end is reached.
            Data.CreateSlot(1);
            Assert.False(Data.CheckIfIntroLevelCompleted());
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("HUD") != null, 300), "the intro's pose ends");

            Hold(MoveHorizontal);
            // Right is held until reaching the level's end puts the player in the Cinematic state;
            // once input is released, the player must keep walking on its own to x 432 or more.
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Cinematic, 600), "the player reaches the level's end");
            Release(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= 432, 120), "the player walks out by itself");
            RunUntilScene(GameHost.StageSelectScene, 300);
            // The flag is read only after IsSaving clears, once the stage select has loaded, so
            // the stored value is checked after its write has finished.
            Assert.True(EngineLoop.RunUntil(() => !Data.IsSaving, 60), "the save ends");
            Assert.True(Data.CheckIfIntroLevelCompleted());
        }
    }
}
