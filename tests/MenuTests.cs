/*
 * Drives the game's menus through a stepped engine loop and checks what they show and play: the
 * title's option grid and music, the options and yes/no dialogs, text boxes, input modes and every
 * transition the transitions manager can request. Each test starts the game up to a scene, sends
 * input through Press and Down, and advances frames with EngineLoop.Step, Run or RunUntil. It then
 * checks objects found by name, sprite names, audio sources, the mixer and the stored
 * configuration. The helpers look objects up by name when called, so they expect that object to be
 * active at that frame.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObveRio.Creator;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.GraphicInterface;
using ObveRio.LinkedMask.Host;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Screens;
using ObveRio.LinkedMask.Test;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ObveRio.LinkedMask.Tests
{
    public class MenuTests : TestGame
    {
        /// <summary>
        /// nameof ties the scene name to the GameSceneScreen member, so renaming the member also
        /// changes the name passed to RunUntilScene.
        /// </summary>
        private const string StageSelectScene = nameof(GameSceneScreen.StageSelectScreen);
        /// <summary>
        /// TwitterOpensItsAddressAndTheTitleStays compares EngineLoop.OpenedUrls to a one-element
        /// array of this value, so opening a second address also fails that check.
        /// </summary>
        private const string TwitterAddress = "https://twitter.com/example_studio";

        //**************************************************
        // HELPERS
        //**************************************************

        private static void Down(int times = 1)
        {
            // Each step is one Press of MoveVertical with -1, which moves down; with times zero or
            // negative nothing is pressed.
            for (int time = 0; time < times; time++)
            {
                Press(MoveVertical, -1f);
            }
        }

        /// <summary>Starts the game and runs until the title shows its options.</summary>
        private static void StartAtTitleOptions()
        {
            // Reaching the title scene is not enough, because TheTitleIgnoresInputWhileItFadesIn
            // shows that a press sent straight after StartGameUntil is dropped; waiting up to 300
            // frames for the LetsGo object makes later presses count.
            StartGameUntil(GameHost.TitleScene);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("LetsGo") != null, 300), "the title shows its options");
        }

        /// <summary>
        /// The Down counts the tests use after this are offsets from the dialog's first entry: 2 is
        /// Audio, 4 is the credits, 5 is close game and 6 is Exit, which the information text
        /// "Leave the options." confirms.
        /// </summary>
        private static TestOptionsDialog OpenOptionsAtTitle()
        {
            StartAtTitleOptions();
            TestOptionsDialog options = GameMaster.Instance.DialogsManager.RequestOptionsDialog(InputGameMode.TitleScreenDialog);
            options.Initialize();
            return options;
        }

        /// <summary>
        /// Highlighted and normal states are told apart by the sprite name's suffix, e.g.
        /// LetsGoHighlighted against LetsGoNormal.
        /// </summary>
        private static string OptionSprite(string option)
        {
            return GameObject.Find(option).GetComponent<Image>().sprite.name;
        }

        /// <summary>Runs the frames and counts how often the option's label turned on or off.</summary>
        private static int LabelBlinks(string label, int frames)
        {
            // Counts changes of Image.enabled between frames, not on-phases: a label that goes off
            // and back on counts 2, and one that never changes counts 0.
            Image image = GameObject.Find(label).GetComponent<Image>();
            int blinks = 0;
            for (int frame = 0; frame < frames; frame++)
            {
                // The state is read before each Step, so only a change made during that frame is
                // counted.
                bool wasShown = image.enabled;
                EngineLoop.Step();
                blinks += image.enabled != wasShown ? 1 : 0;
            }
            return blinks;
        }

        private static string Text(string objectName, string child)
        {
            // Transform.Find with a plain name searches only the object's direct children, so
            // child must sit right under the named object.
            return GameObject.Find(objectName).transform.Find(child).GetComponent<TextMeshProUGUI>().text;
        }

        private static bool SoundPlaying(string clipName)
        {
            // Only AudioSources on active objects under the audio manager are checked, and they
            // are matched by clip name; the null check skips sources with no clip. The result
            // describes this frame only, so a short sound that has already ended reads false.
            return GameMaster.Instance.AudioManager.GetComponentsInChildren<AudioSource>()
                .Any(source => source.isPlaying && source.clip != null && source.clip.name == clipName);
        }

        private static AudioSource MusicChannel(int channel)
        {
            // The title music test treats channel 1 as the intro and channel 2 as the body that
            // follows it.
            return GameObject.Find("Music" + channel).GetComponent<AudioSource>();
        }

        private static int SavedConfigurationValue(string key)
        {
            // A new save object is loaded and read, so the value comes from what the save holds
            // and not from PlayerDataManager's in-memory configuration.
            var save = new SteamPersistentSave("GameConfigurationSaveData", 1);
            save.Load(() => { });
            return save.GetAsInt(key);
        }

        private static TextBoxData Lines(params string[] lines)
        {
            var textBoxData = new TextBoxData();
            // The lines are set through the serialized field named lines by name, so renaming that
            // field fails every text-box test at run time rather than at compile time.
            EngineLoop.SetSerializedField(textBoxData, "lines", lines.ToList());
            return textBoxData;
        }

        //**************************************************
        // TITLE SCREEN
        //**************************************************

        [Fact]
        public void TitleOptionsAreNavigatedWithASoundAndLetsGoLoadsSlotOneThenAsksForTheStageSelectScreen()
        {
            StartAtTitleOptions();
            Assert.Equal("LetsGoHighlighted", OptionSprite("LetsGo"));

            Down();
            Assert.Equal("TwitterHighlighted", OptionSprite("Twitter"));
            Assert.Equal("LetsGoNormal", OptionSprite("LetsGo"));
            Assert.True(SoundPlaying(nameof(Sound.TitleScreenOptionSelected)));
            // Only the selected option's label blinks: within 30 frames the new selection must
            // change at least once, and LetsGo, now normal, must not change at all.
            Assert.True(LabelBlinks("TwitterLabel", 30) > 0, "the selected option blinks to the music");
            Assert.Equal(0, LabelBlinks("LetsGoLabel", 30));
            // Press with no value and Press with -1 move in opposite directions. Here no value
            // moves right, from the option below LetsGo to the one beside it, and then up, back to
            // LetsGo.
            Press(MoveHorizontal);
            Assert.Equal("DiscordHighlighted", OptionSprite("Discord"));
            Press(MoveVertical);
            Assert.Equal("LetsGoHighlighted", OptionSprite("LetsGo"));

            Press(Select);
            Assert.True(SoundPlaying(nameof(Sound.PressLetsGo)));
            // LoadedSlot is already 1 right after the press returns, while the change to the stage
            // select may take up to 300 frames.
            Assert.Equal(1, PlayerDataManager.Instance.LoadedSlot);
            RunUntilScene(StageSelectScene, 300);
        }

        [Fact]
        public void TwitterOpensItsAddressAndTheTitleStays()
        {
            StartAtTitleOptions();

            Down();
            Press(Select);
            // 120 frames are run so that a delayed scene change, or a second opened address, would
            // show before the checks.
            EngineLoop.Run(120);

            Assert.Equal(new[] { TwitterAddress }, EngineLoop.OpenedUrls);
            Assert.Equal(GameHost.TitleScene, ActiveScene);
        }

        //**************************************************
        // MUSIC
        //**************************************************

        [Fact]
        public void TitleMusicFadesInPlaysItsIntroThenItsKoreographedBodyAndFadesOutOnLetsGo()
        {
            // The start is not delayed until the options show, so the fade-in is measured from the
            // scene's start: after 30 frames channel 1 must be between 0.3 and 0.7, and after 90
            // frames in all it must be at full volume.
            StartGameUntil(GameHost.TitleScene);
            EngineLoop.Run(30);
            Assert.InRange(MusicChannel(1).volume, 0.3f, 0.7f);
            EngineLoop.Run(60);
            Assert.Equal(1f, MusicChannel(1).volume);

            // When the intro on channel 1 stops, within 120 frames, channel 2 must already be
            // playing, so the body starts no later than the intro ends.
            Assert.True(EngineLoop.RunUntil(() => !MusicChannel(1).isPlaying, 120), "the intro ends");
            Assert.True(MusicChannel(2).isPlaying, "the body follows the intro");
            var pillarFrames = new HashSet<string>();
            Image pillar = GameObject.Find("LeftPillar").GetComponent<Image>();
            // The pillar's sprite is sampled for 60 frames, and exactly two distinct names are
            // expected. A pillar that never changes fails, and so does one that shows a third
            // frame.
            for (int frame = 0; frame < 60; frame++)
            {
                EngineLoop.Step();
                pillarFrames.Add(pillar.sprite.name);
            }
            Assert.Equal(2, pillarFrames.Count);

            Press(Select);
            // Select on LetsGo first blinks and only then fades the music. Channel 2 must drop
            // below 1 within 120 frames and sit between 0.3 and 0.7 30 frames later, a fade and
            // not a cut, while the wind sound plays.
            Assert.True(EngineLoop.RunUntil(() => MusicChannel(2).volume < 1f, 120), "the music fades out after the blink");
            EngineLoop.Run(30);
            Assert.InRange(MusicChannel(2).volume, 0.3f, 0.7f);
            Assert.True(SoundPlaying(nameof(BackgroundSound.TitleScreenWind)));
        }

        //**************************************************
        // OPTIONS DIALOG AND YES/NO DIALOG
        //**************************************************

        [Fact]
        public void OptionsApplyAChangedVolumeAndSaveIt()
        {
            OpenOptionsAtTitle();

            Down(2);
            Press(Select);
            Assert.Equal("Audio", GameObject.Find("Header").GetComponent<TextMeshProUGUI>().text);
            // One Down reaches master volume, and one left press lowers it from 100 to 99.
            Down();
            Press(MoveHorizontal, -1f);
            Assert.Equal("99", Text("masterVolumeWidget", "ValueIndicator"));
            // From master volume, three Downs reach the same bottom row that the Default test
            // reaches with four Downs from the top. One step right on that row selects the entry
            // that applies the change; two steps select Default.
            Down(3);
            Press(MoveHorizontal);
            Press(Select);

            // The 0 to 100 volume is mapped to 0.0001 to 1 and turned into decibels: 99 gives a
            // Lerp of 0.990001, log10 of about -0.00436, and times 20 about -0.0873 dB, compared
            // to 3 decimals.
            Assert.Equal(Mathf.Log10(Mathf.Lerp(0.0001f, 1f, 0.99f)) * 20f, MixerVolume("MasterVolume"), 3);
            // The stored value stays in 0 to 100 units, not in decibels.
            Assert.Equal(99, SavedConfigurationValue("MasterVolume"));
        }

        [Fact]
        public void OptionsDefaultRestoresAndSavesTheDefaultVolumes()
        {
            StartAtTitleOptions();
            GameConfigurationData configuration = PlayerDataManager.Instance.ReadOnlyGameConfigurationData;
            // The music volume is set to 20 through the player data manager before the dialog is
            // built, so the Audio page opens showing 20 with no slider input.
            configuration.MusicVolume = 20;
            PlayerDataManager.Instance.UpdateGameConfiguration(configuration);
            GameMaster.Instance.DialogsManager.RequestOptionsDialog(InputGameMode.TitleScreenDialog).Initialize();

            Down(2);
            Press(Select);
            Assert.Equal("20", Text("musicVolumeWidget", "ValueIndicator"));
            Down(4);
            Press(MoveHorizontal);
            Press(MoveHorizontal);
            Press(Select);

            // Default resets music to 100, which maps to 1 and so to 0 dB in the mixer, and it is
            // stored as 100.
            Assert.Equal("100", Text("musicVolumeWidget", "ValueIndicator"));
            Assert.Equal(0f, MixerVolume("MusicVolume"), 3);
            Assert.Equal(100, SavedConfigurationValue("MusicVolume"));
        }

        [Fact]
        public void CreditsRollUpUntilBackStopsThem()
        {
            OpenOptionsAtTitle();

            Down(4);
            Press(Select);
            Transform content = GameObject.Find("Content").transform;
            float start = content.position.y;
            // After 300 frames Content must be higher than at the start; once Select stops it, 60
            // more frames must leave its y equal to the stopped value when rounded to whole units,
            // and the header must go back to Options.
            EngineLoop.Run(300);
            float rolled = content.position.y;
            Assert.True(rolled > start, "the credits roll up");
            Press(Select);
            EngineLoop.Run(60);

            Assert.Equal(rolled, content.position.y, 0);
            Assert.Equal("Options", GameObject.Find("Header").GetComponent<TextMeshProUGUI>().text);
        }

        [Fact]
        public void CloseGameAsksYesOrNoAndYesQuitsTheGame()
        {
            OpenOptionsAtTitle();

            Down(5);
            Press(Select);
            // The question's answers appear as optionA and optionB only after it opens, so input
            // waits for them.
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("optionA") != null, 60), "the question shows its options");
            Assert.Equal("Are you sure you want to close the game?", GameObject.Find("Body").GetComponent<TextMeshProUGUI>().text);
            // The question opens with optionB, the No answer, selected, as the next test's
            // immediate Select shows; one press with -1 moves to optionA, which answers yes.
            Press(MoveHorizontal, -1f);
            Press(Select);

            Assert.True(EngineLoop.RunUntil(() => EngineLoop.QuitRequested, 300), "the game quits");
        }

        [Fact]
        public void AnsweringNoClosesTheQuestionAndGivesTheInputBackToTheOptions()
        {
            OpenOptionsAtTitle();
            Down(5);
            Press(Select);
            // Waiting for optionB keeps the Select from arriving before the question shows its
            // answers.
            EngineLoop.RunUntil(() => GameObject.Find("optionB") != null, 60);

            Press(Select);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("BinarySelectionDialog(Clone)") == null, 120), "the question closes");
            // After the question's clone is gone, this Down must move the options' own cursor from
            // close game to Exit. The "Leave the options." text proves that input went back to the
            // options dialog.
            Down();

            Assert.False(EngineLoop.QuitRequested);
            Assert.Equal("Leave the options.", GameObject.Find("Information").GetComponent<TextMeshProUGUI>().text);
        }

        [Fact]
        public void ExitClosesTheOptionsBehindATransitionAndTheTitleTakesTheInputAgain()
        {
            OpenOptionsAtTitle();

            Down(6);
            Press(Select);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("OptionsDialog(Clone)") == null, 120), "the options close");
            // The 90 frames let the closing transition end; the title's cursor then answers a
            // Down, and the Transitions object must be left with no child transforms.
            EngineLoop.Run(90);
            Down();

            Assert.Equal("TwitterHighlighted", OptionSprite("Twitter"));
            Assert.Empty(GameObject.Find("Transitions").transform.Cast<Transform>());
        }

        //**************************************************
        // TEXT BOX AND DIALOG INPUT
        //**************************************************

        [Fact]
        public void ATextBoxShowsItsLinesOneByOneAndClosesAfterTheLast()
        {
            // The box opens on the splash scene, with gameplay as the input mode it was requested
            // for; SetTopPosition puts the box exactly at the TopPosition marker.
            StartGameUntil(GameHost.SplashScene);
            TestTextBoxDialog textBox = GameMaster.Instance.DialogsManager.RequestTextDialog(InputGameMode.GamePlay);
            textBox.SetTopPosition();
            textBox.Initialize(Lines("The shrine is silent.", "A mask lies on the altar."), null);
            bool closed = false;
            // The handler is attached before any input, so the close caused by the second Select
            // is seen.
            textBox.OnClose += () => closed = true;

            Assert.Equal("The shrine is silent.", Text("TextBox", "Body"));
            Assert.Equal(GameObject.Find("TopPosition").transform.position, GameObject.Find("TextBox").transform.position);
            Assert.True(SoundPlaying(nameof(Sound.TextDialogOpen)));
            Press(Select);
            Assert.Equal("A mask lies on the altar.", Text("TextBox", "Body"));
            // Select on the last line closes the box, destroys the TextBox object and plays the
            // close sound, instead of showing another line.
            Press(Select);

            Assert.True(closed);
            Assert.Null(GameObject.Find("TextBox"));
            Assert.True(SoundPlaying(nameof(Sound.TextDialogClose)));
        }

        [Fact]
        public void GameplayInputIsNotReadWhileATextBoxIsOpenAndItsModeComesBackWhenTheBoxCloses()
        {
            StartGameUntil(GameHost.SplashScene);
            var gameplayActions = new List<int>();
            // The callback section records every action id the gameplay mode receives, so both
            // dropped presses and the Select that closes the box can be checked.
            GameMaster.Instance.InputController.CreateCallbackSection(InputGameMode.GamePlay.ToString(), data => gameplayActions.Add(data.ActionNameId));
            GameMaster.Instance.DialogsManager.RequestTextDialog(InputGameMode.GamePlay).Initialize(Lines("Hello."), null);

            // While the box is open, neither this Jump nor the Select that closes the one-line box
            // may reach the gameplay mode; the Jump after closing must.
            Press(Jump);
            Assert.Empty(gameplayActions);
            Press(Select);
            Press(Jump);

            // Distinct checks which actions arrived, not how many callbacks each press produced.
            Assert.Equal(new[] { Jump }, gameplayActions.Distinct());
        }

        [Fact]
        public void TheTitleIgnoresInputWhileItFadesIn()
        {
            StartGameUntil(GameHost.TitleScene);

            // Select is pressed during the fade-in. After 240 frames the scene is still the title
            // and no slot is loaded, so the press was dropped and not queued.
            Press(Select);
            EngineLoop.Run(240);

            Assert.Equal(GameHost.TitleScene, ActiveScene);
            Assert.Equal(0, PlayerDataManager.Instance.LoadedSlot);
        }

        [Fact]
        public void NavigationStopsAtAWidgetWithNoNeighbourInThatDirection()
        {
            StartAtTitleOptions();

            // From LetsGo, up and left have no neighbour: the highlight stays put and no selection
            // sound plays, so a blocked move is silent.
            Press(MoveVertical);
            Press(MoveHorizontal, -1f);
            Assert.Equal("LetsGoHighlighted", OptionSprite("LetsGo"));
            Assert.False(SoundPlaying(nameof(Sound.TitleScreenOptionSelected)));
            Down();
            // Left also has no neighbour from the option below LetsGo, so that option stays
            // highlighted and the option to its right stays normal.
            Press(MoveHorizontal, -1f);

            Assert.Equal("TwitterHighlighted", OptionSprite("Twitter"));
            Assert.Equal("DiscordNormal", OptionSprite("Discord"));
        }

        //**************************************************
        // TRANSITIONS
        //**************************************************

        [Fact]
        public void EachTransitionPlaysToTheEndItsScrubbedEndShowsAndClosingRemovesIt()
        {
            StartGameUntil(GameHost.TitleScene);
            TransitionsManager transitionsManager = GameMaster.Instance.TransitionsManager;
            // All public TransitionsManager methods named Request...Transition are found by
            // reflection, and there must be exactly 12; adding or removing one changes the count.
            List<MethodInfo> requests = typeof(TransitionsManager).GetMethods()
                .Where(method => method.Name.StartsWith("Request") && method.Name.EndsWith("Transition")).ToList();
            Assert.Equal(12, requests.Count);

            foreach (MethodInfo request in requests)
            {
                // Each one is called with no arguments and cast to Transition, so each must take
                // no parameters and return a Transition.
                var transition = (Transition)request.Invoke(transitionsManager, null);
                Image image = transition.GetComponent<Image>();
                bool completed = false;
                // AutoPlay at 0.5 must finish within 60 frames; the sprite shown then is taken as
                // the end frame.
                transition.AutoPlay(0.5f, () => completed = true);
                Assert.True(EngineLoop.RunUntil(() => completed, 60), request.Name + " plays to its end");
                string endFrame = image.sprite.name;
                // Play scrubs to a position from 0 to 1: Play(0) must show a sprite other than the
                // end frame, and Play(1) must show the end frame again.
                transition.Play(0f);
                Assert.NotEqual(endFrame, image.sprite.name);
                transition.Play(1f);
                Assert.Equal(endFrame, image.sprite.name);

                bool closed = false;
                transition.OnClose += () => closed = true;
                transition.Close();
                EngineLoop.Step();
                // Close plus one Step must raise OnClose and destroy the object; Unity's
                // overloaded equality makes a destroyed object compare equal to null even though
                // the reference is still held.
                Assert.True(closed && transition == null, request.Name + " closes");
            }
        }
    }
}
