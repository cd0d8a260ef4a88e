/*
 * Runs the game from its title screen and checks the stage select, checkpoint select, boss
 * presentation, credits, title music sync, data select and screen routing by what the scene shows:
 * sprite names, text, the active scene, playing sounds and save data. Tests drive input through
 * Press and wait with EngineLoop.RunUntil under a frame cap, so a screen that never appears fails
 * an assertion or throws a TimeoutException instead of hanging. ShowTitleWithSlot has to run
 * before ShowStageSelect, and ReachSections writes save data before the stage select is shown.
 */
using System;
using System.Linq;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.GraphicInterface;
using ObveRio.LinkedMask.Host;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace ObveRio.LinkedMask.Tests
{
    public class StageSelectTests : TestGame
    {
        /// <summary>
        /// A name that matches no active object makes GameObject.Find return null, so the
        /// GetComponent call throws and the test fails at the lookup itself.
        /// </summary>
        private static Image FindImage(string name)
        {
            return GameObject.Find(name).GetComponent<Image>();
        }

        /// <summary>
        /// Sprites are compared by asset name, so a face or checkpoint state is checked as a plain
        /// string such as "Tower1AliveMask".
        /// </summary>
        private static string SpriteOf(string name)
        {
            return FindImage(name).sprite.name;
        }

        /// <summary>The title shown with its options ready (its input lock closed), slot 1 created and loaded.</summary>
        private static void ShowTitleWithSlot()
        {
            StartGameUntil(GameHost.TitleScene);
            // Waits up to 120 frames for every EmptyDialog to be gone and a LogoPresentationDialog
            // to exist; if that does not happen in time, Assert.True fails the test.
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<EmptyDialog>() == null && Object.FindObjectOfType<LogoPresentationDialog>() != null, 120), "the title shows its options");
            // Slot 1 is created only once the title is ready, so the tests' stage-state writes go
            // into that slot.
            Data.CreateSlot(1);
        }

        /// <summary>Asks for the stage select as the title does and waits until its selectors show.</summary>
        private static void ShowStageSelect()
        {
            // Uses the same manager call as the title instead of loading the scene directly;
            // RunUntilScene then throws TimeoutException if the scene is not active within its
            // default 1200 frames.
            GameMaster.Instance.SceneScreensManager.ShowStageSelectScreen();
            RunUntilScene(GameHost.StageSelectScene);
            // An active scene is not enough: the FaceCursor object appearing marks the selectors
            // as built, so presses sent after this reach them.
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("FaceCursor") != null, 120), "the selectors show");
        }

        /// <summary>Runs until every transition has played and closed.</summary>
        private static void WaitForTransitions()
        {
            // Transitions are counted as children of the "Transitions" object, looked up once and
            // polled each frame until it has none, for up to 120 frames.
            Transform transitions = GameObject.Find("Transitions").transform;
            Assert.True(EngineLoop.RunUntil(() => transitions.childCount == 0, 120), "the transitions end");
        }

        /// <summary>Saves the checkpoints reached by arriving at each section, as the stage screens do.</summary>
        private static void ReachSections(Stage stage, params StageSection[] sections)
        {
            // Sets each section as the stage state and then updates the checkpoint value, in that
            // order; passing Start then Entrance saves both, as arriving at each screen would.
            foreach (StageSection section in sections)
            {
                Data.SetStageState(stage, section);
                Data.UpdateCurrentStageCheckpointValue();
            }
        }

        //**************************************************
        // STAGE SELECT
        //**************************************************

        [Fact]
        public void ADefeatedBossFaceShowsItsDefeatedMask()
        {
            ShowTitleWithSlot();
            // Making Tower1 the current stage first is what lets UpdateCurrentStageBossDefeated
            // mark that stage's boss before the stage select is shown.
            Data.SetForNewStage(Stage.Tower1, StageSection.Start);
            Data.UpdateCurrentStageBossDefeated();

            ShowStageSelect();

            Assert.Equal("Tower1DefeatedMask", SpriteOf("Tower1Face"));
        }

        [Fact]
        public void ChoosingTower1BlinksItsFacePresentsTheBossAndAsksForTheTower1StartScene()
        {
            ShowTitleWithSlot();
            ShowStageSelect();

            // The cursor starts on Tower 1, so one Select chooses it; the sound is checked right
            // after the press's two frames.
            Press(Select);
            Assert.True(IsSoundPlaying(Sound.PressStage));
            // The blink is a child added to the face, found by a name starting with
            // FaceBlinkImage.
            Assert.Contains(GameObject.Find("Tower1Face").transform.Cast<Transform>(), child => child.name.StartsWith("FaceBlinkImage"));

            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<MaskedSelectedDialog>() != null, 300), "the boss presentation opens");
            // This slot has no saved checkpoints, so the choice goes straight to the presentation
            // with no checkpoint select dialog.
            Assert.Null(Object.FindObjectOfType<TestCheckpointSelectDialog>());
            RunUntilScene("Tower1StartScreen");
            Assert.Equal((Stage.Tower1, StageSection.Start), (Data.CurrentStage, Data.CurrentStageSection));
        }

        [Fact]
        public void MovingTheCursorNamesTheTowerAndAnUnavailableTowerIsRefused()
        {
            ShowTitleWithSlot();
            ShowStageSelect();
            Text towerName = GameObject.Find("TowerName").GetComponent<Text>();
            Assert.Equal("Tower 1", towerName.text);
            Assert.Equal("Tower1AliveMask", SpriteOf("Tower1Face"));

            // Each positive horizontal press moves the cursor one tower right, and the cursor
            // object is reparented under the chosen face.
            Press(MoveHorizontal);
            Assert.Equal("Tower 2", towerName.text);
            Assert.Same(GameObject.Find("Tower2Face").transform, GameObject.Find("FaceCursor").transform.parent);
            Assert.True(IsSoundPlaying(Sound.StageSelectScreenOptionSelected));

            Press(MoveHorizontal);
            Assert.Equal("Tower 3", towerName.text);
            Press(MoveHorizontal);
            Assert.Equal("Tower 4", towerName.text);
            // Tower 4 refuses the press with its own sound; after 180 more frames no presentation
            // has opened and the stage select is still active.
            Press(Select);
            Assert.True(IsSoundPlaying(Sound.StageCannotBePressed));
            EngineLoop.Run(180);
            Assert.Null(Object.FindObjectOfType<MaskedSelectedDialog>());
            Assert.Equal(GameHost.StageSelectScene, ActiveScene);
        }

        //**************************************************
        // CHECKPOINT SELECT
        //**************************************************

        [Fact]
        public void TheCheckpointSelectOffersOnlyTheSavedCheckpointsAndBackReturnsToTheTowers()
        {
            ShowTitleWithSlot();
            // With the Entrance checkpoint saved, choosing Tower1 opens the checkpoint select
            // instead of going straight to the boss.
            ReachSections(Stage.Tower1, StageSection.Start, StageSection.Entrance);
            ShowStageSelect();

            Press(Select);
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<TestCheckpointSelectDialog>() != null, 120), "the checkpoint select opens");
            // Sprites are read only after the transitions end.
            WaitForTransitions();
            // The expected sprite names pair by position with the checkpoint objects; Kaizo,
            // HandRoom and LastCorridor show Locked.
            Assert.Equal(
                new[] { "EntranceCheckpointOn", "PuzzleCheckpointOff", "KaizoCheckpointLocked", "HandRoomCheckpointLocked", "LastCorridorCheckpointLocked", "BackCheckpointOn" },
                new[] { "Entrance", "Puzzle", "Kaizo", "HandRoom", "LastCorridor", "Back" }.Select(checkpoint => SpriteOf(checkpoint + "Checkpoint")));

            // One move down highlights Puzzle; the next one lands on Back, passing over Kaizo,
            // which keeps its Locked sprite.
            Press(MoveVertical);
            Assert.Equal("PuzzleCheckpointOn", SpriteOf("PuzzleCheckpoint"));
            Press(MoveVertical);
            Assert.Equal("BackCheckpointOn", SpriteOf("BackCheckpoint"));
            Assert.Equal("KaizoCheckpointLocked", SpriteOf("KaizoCheckpoint"));

            // Select on Back closes the dialog, and a horizontal press reaching Tower 2 shows that
            // input is back on the tower row.
            Press(Select);
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<TestCheckpointSelectDialog>() == null, 120), "the checkpoint select closes");
            Press(MoveHorizontal);
            Assert.Equal("Tower 2", GameObject.Find("TowerName").GetComponent<Text>().text);
        }

        [Fact]
        public void AChosenCheckpointStartsTheTowerAtItsSectionWithoutTheBossPresentation()
        {
            ShowTitleWithSlot();
            ReachSections(Stage.Tower1, StageSection.Start, StageSection.Entrance);
            ShowStageSelect();
            Press(Select);
            EngineLoop.RunUntil(() => Object.FindObjectOfType<TestCheckpointSelectDialog>() != null, 120);
            WaitForTransitions();

            Press(MoveVertical);
            Press(Select);

            // The wait stops on either outcome, so an opened presentation fails the next assertion
            // at once instead of running out the 600 frames.
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<MaskedSelectedDialog>() != null || ActiveScene == "Tower1EntranceScreen", 600));
            Assert.Equal("Tower1EntranceScreen", ActiveScene);
            Assert.Equal((Stage.Tower1, StageSection.Entrance), (Data.CurrentStage, Data.CurrentStageSection));
        }

        //**************************************************
        // BOSS PRESENTATION
        //**************************************************

        [Fact]
        public void TheBossPresentationRevealsMaskedZeroTwoOnItsFinalBeatsThenCompletes()
        {
            ShowTitleWithSlot();
            // The presentation is requested directly, not through the stage select, and is
            // initialized before the completion handler is attached.
            MaskedSelectedDialog dialog = GameMaster.Instance.DialogsManager.RequestMaskedSelectedDialog(InputGameMode.Default);
            dialog.Initialize();
            bool isComplete = false;
            dialog.OnPresentationComplete += () => isComplete = true;
            // The four parts are listed in the order they are expected to be revealed.
            Image[] reveals = { FindImage("Tower"), FindImage("MaskedText"), FindImage("ZeroText"), FindImage("TwoText") };
            Vector3 upBackLineTarget = GameObject.Find("upBackLineTargetPosition").transform.position;

            // For each beat, waits for that part to be enabled and checks that every later part is
            // still disabled, so an out-of-order reveal fails.
            for (int beat = 0; beat < reveals.Length; beat++)
            {
                Assert.True(EngineLoop.RunUntil(() => reveals[beat].enabled, 240), "beat " + beat + " reveals its part");
                Assert.All(reveals.Skip(beat + 1), later => Assert.False(later.enabled));
            }
            // After the last reveal, the God sprite and the line's position are already final, but
            // completion has not fired yet; it must fire within 180 more frames.
            Assert.Equal("GodRevealed", SpriteOf("God"));
            Assert.Equal(upBackLineTarget, GameObject.Find("upBackLine").transform.position);
            Assert.False(isComplete);

            Assert.True(EngineLoop.RunUntil(() => isComplete, 180), "the last beat's transitions complete the presentation");
        }

        //**************************************************
        // CREDITS, THANKS FOR PLAYING
        //**************************************************

        [Fact]
        public void TheCreditsRollToTheirEndThenThanksForPlayingThenTheTitle()
        {
            ShowTitleWithSlot();
            GameMaster.Instance.SceneScreensManager.ShowCreditsScreen();
            RunUntilScene(GameHost.CreditsScene);
            Transform contents = GameObject.Find("Contents").transform;
            Vector3 endPosition = GameObject.Find("EndPosition").transform.position;
            // The contents start away from the end position, so the roll can be observed.
            Assert.NotEqual(endPosition, contents.position);

            Assert.True(EngineLoop.RunUntil(() => contents.position == endPosition, 600), "the contents roll to their end");
            Assert.Equal(GameHost.CreditsScene, ActiveScene);
            // Once the roll ends, the credits are still active; the thanks screen and then the
            // title must each follow within 300 frames.
            RunUntilScene(GameHost.ThanksForPlayingScene, 300);
            RunUntilScene(GameHost.TitleScene, 300);
        }

        //**************************************************
        // VISUALS SYNCED TO MUSIC
        //**************************************************

        [Fact]
        public void TheTitleMusicBeatsBlinkTheLetsGoSignUntilTheTitleIsLeft()
        {
            StartGameUntil(GameHost.TitleScene);
            SpriteRenderer letsGoSign = GameObject.Find("LetsGoSign").GetComponent<SpriteRenderer>();
            AudioSource music = GameObject.Find("Music1").GetComponent<AudioSource>();

            // Records the sign's state, waits for one toggle, notes the music time, then waits for
            // the toggle back; those two beats must be 0.2 to 0.3 seconds apart in music time.
            bool wasShown = letsGoSign.enabled;
            Assert.True(EngineLoop.RunUntil(() => letsGoSign.enabled != wasShown, 60), "a beat toggles the sign");
            float beatTime = music.time;
            Assert.True(EngineLoop.RunUntil(() => letsGoSign.enabled == wasShown, 60), "the next beat toggles it back");
            Assert.InRange(music.time - beatTime, 0.2f, 0.3f);

            GameMaster.Instance.SceneScreensManager.ShowStageSelectScreen();
            RunUntilScene(GameHost.StageSelectScene);
            // Unity's overloaded == returns true for a destroyed component, so this checks that
            // the sign was destroyed with the title scene.
            Assert.True(letsGoSign == null, "the sign went with the title");
        }

        //**************************************************
        // DATA SELECT
        //**************************************************

        [Fact]
        public void TheDataSelectMovesBetweenItsSlotsAndPressesTheSelectedOne()
        {
            ShowTitleWithSlot();
            var dialogObject = new GameObject("DataSelectDialog");
            var dialog = dialogObject.AddComponent<DataSelectDialog>();
            // Builds three slot widgets named DataSlot1 to DataSlot3 by hand instead of loading a
            // dialog scene.
            DataSlotWidget[] slots = Enumerable.Range(1, 3).Select(slot => new GameObject("DataSlot" + slot).AddComponent<DataSlotWidget>()).ToArray();
            int pressedSlot = 0;
            for (int index = 0; index < slots.Length; index++)
            {
                slots[index].transform.SetParent(dialogObject.transform, false);
                // Links the slots as a vertical chain; the first slot has no up neighbour and the
                // last has no down neighbour.
                slots[index].DownNavigationWidget = index + 1 < slots.Length ? slots[index + 1] : null;
                slots[index].UpNavigationWidget = index > 0 ? slots[index - 1] : null;
                // The slot number is copied on each pass, so each listener records its own 1-based
                // number rather than the loop's final value.
                int slot = index + 1;
                slots[index].OnPressed.AddListener(() => pressedSlot = slot);
            }
            // The dialog's private serialized fields are set through EngineLoop.SetSerializedField
            // before Initialize.
            EngineLoop.SetSerializedField(dialog, "dataSlotWidgets", slots.ToList());
            EngineLoop.SetSerializedField(dialog, "startingWidget", slots[0]);
            dialog.Initialize(InputGameMode.TitleScreenDialog);

            // An axis of -1 moves down: two moves go from slot 1 to slot 3 and one up returns to
            // slot 2, so Select presses slot 2.
            Press(MoveVertical, -1f);
            Press(MoveVertical, -1f);
            Press(MoveVertical, 1f);
            Press(Select);

            Assert.Equal(2, pressedSlot);
        }

        //**************************************************
        // ROUTING
        //**************************************************

        [Fact]
        public void AStageSectionWithoutASceneIsRefusedAsGetGameSceneScreenSays()
        {
            ShowTitleWithSlot();

            // Castle1 Start has no scene, so ShowScreen throws at once, naming stageSection; 60
            // more frames later the title is still the active scene.
            var error = Assert.Throws<ArgumentOutOfRangeException>(() => GameMaster.Instance.SceneScreensManager.ShowScreen(Stage.Castle1, StageSection.Start));
            Assert.Equal("stageSection", error.ParamName);
            EngineLoop.Run(60);
            Assert.Equal(GameHost.TitleScene, ActiveScene);
        }
    }
}
