/*
 * Builds the menus that follow the title entirely in code: three scenes (stage select, credits and
 * thanks for playing) and three dialog prefabs, each created as GameObjects whose components are
 * wired by writing serialized fields by name. RegisterStageSelectScenes pairs each scene name with
 * its builder, and AddStageSelectDialogs stores the three prefabs into a GameDialogsData. The boss
 * presentation dialog's animation is driven by a Koreography that MaskedSelectedSong builds. Each
 * of its tracks is named by one of the Masked event ids, and the same ids are handed to the
 * koreographers and to the dialog that listen for them. StageSelectLog, attached to the stage
 * select engine, works out each frame which of these menus is showing and prints a line whenever
 * that description changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using ObveRio.Creator.GraphicInterface;
using ObveRio.Creator.ThirdPartyExtension;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.Engine;
using ObveRio.LinkedMask.GraphicInterface;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Test;
using SonicBloom.Koreo;
using UnityEngine;
using UnityEngine.UI;
using static ObveRio.LinkedMask.Host.Placeholders;

namespace ObveRio.LinkedMask.Host
{
    /// <summary>
    /// The menus after the title: the stage (tower) select with its checkpoint select and boss presentation dialogs,
    /// and the credits and "thanks for playing" screens that lead back to the title.
    /// </summary>
    public static partial class GameHost
    {
        /// <summary>
        /// The three scene names are the keys RegisterScene receives, each paired with the builder
        /// that creates that scene's objects.
        /// </summary>
        public const string StageSelectScene = "StageSelectScreen";
        public const string CreditsScene = "CreditsScreen";
        public const string ThanksForPlayingScene = "ThanksForPlayingScreen";

        /// <summary>Towers the stage select offers: only Towers 1 to 3 have their scenes built.</summary>
        private static readonly bool[] TowerAvailables = { true, true, true, false, false, false };

        // Event ids of the boss presentation's music ("MASKED 0 2").
        private const string MaskedFinalBeatsEventID = "MaskedFinalBeats";
        private const string MaskedEndDJDiscEventID = "MaskedEndDJDisc";
        private const string MaskedBackgroundEventID = "MaskedBackground";
        private const string MaskedBackgroundAfterDJDiscEventID = "MaskedBackgroundAfterDJDisc";
        private const string MaskedRectangleEventID = "MaskedRectangle";
        private const string MaskedRectangleAfterDJDiscEventID = "MaskedRectangleAfterDJDisc";
        /// <summary>
        /// MaskedGodMovement and MaskedGodSwap both act on the one God image: one moves it and the
        /// other switches its sprite.
        /// </summary>
        private const string MaskedGodMovementEventID = "MaskedGodMovement";
        private const string MaskedGodSwapEventID = "MaskedGodSwap";
        private const string MaskedBackgroundLinesEventID = "MaskedBackgroundLines";

        /// <summary>Seconds of the boss presentation's music at which its five final beats fall.</summary>
        private static readonly float[] MaskedFinalBeatTimes = { 2.0f, 2.4f, 2.8f, 3.2f, 3.6f };


        /// <summary>
        /// Each call links a scene name to the method that builds it; the builder itself only runs
        /// when the scene is built, not here.
        /// </summary>
        static partial void RegisterStageSelectScenes()
        {
            RegisterScene(StageSelectScene, BuildStageSelectScene);
            RegisterScene(CreditsScene, BuildCreditsScene);
            RegisterScene(ThanksForPlayingScene, BuildThanksForPlayingScene);
        }

        /// <summary>
        /// The strings name private fields of GameDialogsData, so renaming one of those fields
        /// needs the same change in the string here.
        /// </summary>
        static partial void AddStageSelectDialogs(GameDialogsData dialogs)
        {
            EngineLoop.SetSerializedField(dialogs, "stageSelectDialogPrefab", StageSelectDialogPrefab());
            EngineLoop.SetSerializedField(dialogs, "checkpointSelectDialogPrefab", CheckpointSelectDialogPrefab());
            EngineLoop.SetSerializedField(dialogs, "maskedSelectedDialogPrefab", MaskedSelectedDialogPrefab());
        }

        //**************************************************
        // SCENES
        //**************************************************

        private static void BuildStageSelectScene()
        {
            // Everything in the scene hangs under this engine object; Child creates the named GUI
            // and MainCamera objects beneath it.
            var engine = new GameObject("StageSelectScreenEngine").AddComponent<StageSelectScreenEngine>();
            var guiManager = Child<StageSelectScreenGUIManager>(engine.gameObject, "GUI");
            EngineLoop.SetSerializedField(guiManager, "defaultAudioPoint", Child<RectTransform>(guiManager.gameObject, "DefaultAudioPoint"));
            var cameraRippleEffect = Child<CameraRippleEffect>(engine.gameObject, "MainCamera");

            // Tower numbers 1 to 6. The three lists built from them each get six entries, with
            // index 0 meaning Tower 1, which lines up with the six entries of TowerAvailables.
            IEnumerable<int> towers = Enumerable.Range(1, 6);
            EngineLoop.SetSerializedField(engine, "transitionInTime", 0.5f);
            EngineLoop.SetSerializedField(engine, "guiManager", guiManager);
            EngineLoop.SetSerializedField(engine, "cameraRippleEffect", cameraRippleEffect);
            EngineLoop.SetSerializedField(engine, "towerNames", towers.Select(tower => "Tower " + tower).ToList());
            // Each tower gets its own named sprite, for example "Tower3AliveMask" for tower 3 and
            // "Tower3DefeatedMask" in the next list.
            EngineLoop.SetSerializedField(engine, "aliveTowerMaskAvatar", towers.Select(tower => BlankSprite("Tower" + tower + "AliveMask")).ToList());
            EngineLoop.SetSerializedField(engine, "defeatedTowerMaskAvatar", towers.Select(tower => BlankSprite("Tower" + tower + "DefeatedMask")).ToList());
            EngineLoop.SetSerializedField(engine, "towerAvailables", TowerAvailables.ToList());
            EngineLoop.SetSerializedField(engine, "startingBlinkTransitionDelay", 0.5f);
            EngineLoop.SetSerializedField(engine, "stageSelectTransitionOut", 0.5f);
            EngineLoop.SetSerializedField(engine, "bossPresentationTransitionInDelay", 0.25f);
            EngineLoop.SetSerializedField(engine, "bossPresentationTransitionIn", 0.5f);
            EngineLoop.SetSerializedField(engine, "blinkTimes", 8);
            EngineLoop.SetSerializedField(engine, "waveBlinkRate", 4);
            EngineLoop.SetSerializedField(engine, "transitionToCheckpointTime", 0.5f);
            // The stage select passes true as Music's third argument, while the credits and the
            // boss presentation pass false.
            EngineLoop.SetSerializedField(engine, "gameMusicData", Music("StageSelect", Song("StageSelect", 8f), true));
            // The logger sits on the engine object, so it exists for as long as this scene's
            // engine does.
            engine.gameObject.AddComponent<StageSelectLog>();
        }

        private static void BuildCreditsScene()
        {
            var engine = new GameObject("CreditsScreenEngine").AddComponent<CreditsScreenEngine>();
            var creditsController = Child<CreditsController>(engine.gameObject, "CreditsController");
            GameObject contents = Child(creditsController.gameObject, "Contents");
            // Contents starts at y -240 and EndPosition sits at y 480, both in the controller's
            // local space, so they are 720 units apart vertically.
            contents.transform.localPosition = new Vector3(0f, -240f, 0f);
            foreach (string line in new[] { "Linked Mask", "Thanks to everyone who made it" })
            {
                // Each credit line becomes a Text child named after its own text, so the lines
                // must differ from one another to be told apart by name.
                Child<Text>(contents, line).text = line;
            }
            GameObject endPosition = Child(creditsController.gameObject, "EndPosition");
            endPosition.transform.localPosition = new Vector3(0f, 480f, 0f);

            EngineLoop.SetSerializedField(engine, "transitionInTime", 0.5f);
            EngineLoop.SetSerializedField(engine, "transitionOutTime", 0.5f);
            EngineLoop.SetSerializedField(engine, "creditsController", creditsController);
            EngineLoop.SetSerializedField(engine, "audioPoint", Child(engine.gameObject, "AudioPoint").transform);
            EngineLoop.SetSerializedField(engine, "gameMusicData", Music("Credits", Song("Credits", 10f), false));
            EngineLoop.SetSerializedField(creditsController, "contents", contents.transform);
            EngineLoop.SetSerializedField(creditsController, "endPosition", endPosition.transform);
            EngineLoop.SetSerializedField(creditsController, "rollDuration", 6f);
            EngineLoop.SetSerializedField(creditsController, "dalmevelTime", 1.5f);
        }

        private static void BuildThanksForPlayingScene()
        {
            var engine = new GameObject("ThanksForPlayingScreenEngine").AddComponent<ThanksForPlayingScreenEngine>();
            // The only visible content is this one Text; displayTime, set below, is 3 seconds.
            Child<Text>(engine.gameObject, "ThanksForPlaying").text = "Thanks for playing!";
            EngineLoop.SetSerializedField(engine, "transitionInTime", 0.5f);
            EngineLoop.SetSerializedField(engine, "transitionOutTime", 0.5f);
            EngineLoop.SetSerializedField(engine, "displayTime", 3f);
        }

        /// <summary>
        /// The title's scene decorations that keep time with its music (GameHost.Menus.cs builds the title and its song):
        /// the "Let's Go" sign blinking on the option-blink beats, the logo mask's shine and the pillars' glow.
        /// </summary>
        private static void AddTitleMusicDecorations()
        {
            // The root is created without a parent, so it lands in whichever scene is active when
            // this method runs.
            var decorations = new GameObject("TitleMusicDecorations");

            var letsGoSign = Child<SpriteRenderer>(decorations, "LetsGoSign");
            letsGoSign.sprite = BlankSprite("LetsGoSign");
            // The sound effect component is given the renderer on its own object, the one holding
            // the LetsGoSign sprite.
            var letsGo = letsGoSign.gameObject.AddComponent<TestLetsGoSoundEffect>();
            EngineLoop.SetSerializedField(letsGo, "eventID", TitleOptionBlinkEventID);
            EngineLoop.SetSerializedField(letsGo, "spriteRenderer", letsGoSign);

            GameObject logoMaskShine = Child(decorations, "LogoMaskShine");
            var logoMask = logoMaskShine.AddComponent<TestLogoMaskSoundEffect>();
            EngineLoop.SetSerializedField(logoMask, "eventID", TitleLogoMaskEventID);
            // The clip named in AddSpriteAnimator and the animationClipName must be the same
            // string, here "Shine", for the component to name an existing clip.
            EngineLoop.SetSerializedField(logoMask, "spriteAnimator", AddSpriteAnimator(logoMaskShine, false, "Shine"));
            EngineLoop.SetSerializedField(logoMask, "animationClipName", "Shine");

            // Both pillars listen to the same event id, so they react on the same beats; each has
            // its own animator with a "Glow" clip and a fallbackSpeed of 2.
            foreach (string side in new[] { "Left", "Right" })
            {
                GameObject pillarGlow = Child(decorations, side + "PillarGlow");
                var pillar = pillarGlow.AddComponent<TestPillarSoundEffect>();
                EngineLoop.SetSerializedField(pillar, "eventID", TitlePillarsEventID);
                EngineLoop.SetSerializedField(pillar, "spriteAnimator", AddSpriteAnimator(pillarGlow, false, "Glow"));
                EngineLoop.SetSerializedField(pillar, "animationClipName", "Glow");
                EngineLoop.SetSerializedField(pillar, "fallbackSpeed", 2f);
            }
        }

        //**************************************************
        // DIALOGS
        //**************************************************

        private static StageSelectDialog StageSelectDialogPrefab()
        {
            // The RectTransform is added before the dialog component, so the root is a UI object
            // from the start.
            GameObject prefab = EngineLoop.CreatePrefab("StageSelectDialog");
            prefab.AddComponent<RectTransform>();
            var dialog = prefab.AddComponent<StageSelectDialog>();

            // These two are separate prefabs rather than children of the dialog; the dialog only
            // keeps references to them.
            GameObject leftBehindFaceSelector = EngineLoop.CreatePrefab("LeftBehindFaceSelector");
            GameObject faceBlinkImage = EngineLoop.CreatePrefab("FaceBlinkImage");
            faceBlinkImage.AddComponent<RectTransform>();

            var faceWidgets = new List<SimpleNavigationWidget>();
            var towerCursorPositions = new List<Transform>();
            // Six faces are placed left to right at x = -200 + 80 * (tower - 1): -200, -120, -40,
            // 40, 120 and 200. Each tower's cursor position shares its face's x, at y -60 instead
            // of 40.
            for (int tower = 1; tower <= 6; tower++)
            {
                Image face = UiChild<Image>(prefab, "Tower" + tower + "Face");
                face.transform.localPosition = new Vector3(-200f + 80f * (tower - 1), 40f, 0f);
                var widget = face.gameObject.AddComponent<SimpleNavigationWidget>();
                // The first face has nothing before it, so only later faces are linked. The links
                // do not wrap: Tower 1 gets no left neighbour and Tower 6 no right one.
                if (faceWidgets.Count > 0)
                {
                    widget.LeftNavigationWidget = faceWidgets[faceWidgets.Count - 1];
                    faceWidgets[faceWidgets.Count - 1].RightNavigationWidget = widget;
                }
                faceWidgets.Add(widget);

                GameObject cursorPosition = Child(prefab, "Tower" + tower + "CursorPosition");
                cursorPosition.AddComponent<RectTransform>();
                cursorPosition.transform.localPosition = new Vector3(-200f + 80f * (tower - 1), -60f, 0f);
                towerCursorPositions.Add(cursorPosition.transform);
            }

            EngineLoop.SetSerializedField(dialog, "inputGameMode", InputGameMode.StageSelectDialog);
            // Navigation starts on Tower 1's face.
            EngineLoop.SetSerializedField(dialog, "startingWidget", faceWidgets[0]);
            EngineLoop.SetSerializedField(dialog, "leftBehindFaceSelectorPrefab", AddSpriteAnimator(leftBehindFaceSelector, true, "LeftBehind"));
            EngineLoop.SetSerializedField(dialog, "faceBlinkImagePrefab", faceBlinkImage.AddComponent<Image>());
            EngineLoop.SetSerializedField(dialog, "towerName", Child<Text>(prefab, "TowerName"));
            EngineLoop.SetSerializedField(dialog, "faceCursor", AddSpriteAnimator(Child(prefab, "FaceCursor"), true, "Idle"));
            EngineLoop.SetSerializedField(dialog, "faceWidgets", faceWidgets);
            EngineLoop.SetSerializedField(dialog, "towerCursor", AddSpriteAnimator(Child(prefab, "TowerCursor"), true, "Idle"));
            // The cursor positions are in the same tower order as faceWidgets, so one index picks
            // both a face and its cursor position.
            EngineLoop.SetSerializedField(dialog, "towerCursorPositions", towerCursorPositions);
            return dialog;
        }

        private static TestCheckpointSelectDialog CheckpointSelectDialogPrefab()
        {
            GameObject prefab = EngineLoop.CreatePrefab("CheckpointSelectDialog");
            prefab.AddComponent<RectTransform>();
            var dialog = prefab.AddComponent<TestCheckpointSelectDialog>();

            // From the bottom up: each checkpoint's up is the next one, and Back's up wraps to the entrance.
            HardCheckpoints[] checkpoints =
            {
                HardCheckpoints.Entrance, HardCheckpoints.Puzzle, HardCheckpoints.Kaizo, HardCheckpoints.HandRoom,
                HardCheckpoints.LastCorridor, HardCheckpoints.Back
            };
            // Each checkpoint's image is stacked by index at y = -100 + 40 * index: Entrance at
            // -100, Puzzle -60, Kaizo -20, HandRoom 20, LastCorridor 60 and Back 100. Object and
            // sprite names come from the enum's text, as in "KaizoCheckpointOn".
            List<TestCheckpointNavigationWidget> widgets = checkpoints.Select((checkpoint, index) =>
            {
                Image image = UiChild<Image>(prefab, checkpoint + "Checkpoint");
                image.transform.localPosition = new Vector3(0f, -100f + 40f * index, 0f);
                var widget = image.gameObject.AddComponent<TestCheckpointNavigationWidget>();
                EngineLoop.SetSerializedField(widget, "checkpoint", checkpoint);
                EngineLoop.SetSerializedField(widget, "targetImage", image);
                EngineLoop.SetSerializedField(widget, "offSprite", BlankSprite(checkpoint + "CheckpointOff"));
                EngineLoop.SetSerializedField(widget, "onSprite", BlankSprite(checkpoint + "CheckpointOn"));
                EngineLoop.SetSerializedField(widget, "lockedSprite", BlankSprite(checkpoint + "CheckpointLocked"));
                return widget;
            }).ToList();
            for (int index = 0; index < widgets.Count; index++)
            {
                // The modulo makes the last widget, Back at index 5, point up to widgets[0], the
                // Entrance. Only up links are set here.
                EngineLoop.SetSerializedField(widgets[index], "upCheckpointWidget", widgets[(index + 1) % widgets.Count]);
            }

            EngineLoop.SetSerializedField(dialog, "inputGameMode", InputGameMode.StageSelectDialog);
            // Selection starts on the Entrance, the bottom widget.
            EngineLoop.SetSerializedField(dialog, "startingWidget", widgets[0]);
            EngineLoop.SetSerializedField(dialog, "checkpointWidgets", widgets);
            return dialog;
        }

        private static MaskedSelectedDialog MaskedSelectedDialogPrefab()
        {
            GameObject prefab = EngineLoop.CreatePrefab("MaskedSelectedDialog");
            prefab.AddComponent<RectTransform>();
            var dialog = prefab.AddComponent<MaskedSelectedDialog>();

            // Each steps value equals the number of events its track gets in MaskedSelectedSong: 3
            // beats for Background and Rectangle, 1 span for God, 4 beats for BackgroundLines.
            // Keep them together when changing either side.
            MoveToPositionKoreographer background = MovingImage(prefab, "Background", MaskedBackgroundEventID, new Vector3(0f, 20f, 0f), 3);
            MoveToPositionKoreographer rectangle = MovingImage(prefab, "Rectangle", MaskedRectangleEventID, new Vector3(0f, -20f, 0f), 3);
            MoveToPositionKoreographer godMovement = MovingImage(prefab, "God", MaskedGodMovementEventID, new Vector3(-60f, 0f, 0f), 1);
            MoveToPositionKoreographer backgroundLines = MovingImage(prefab, "BackgroundLines", MaskedBackgroundLinesEventID, new Vector3(40f, 0f, 0f), 4);
            // The swap is added to the God object that MovingImage created, so moving and sprite
            // swapping act on the same Image.
            var godSwap = godMovement.gameObject.AddComponent<SwapTwoImageKoreographer>();
            EngineLoop.SetSerializedField(godSwap, "eventID", MaskedGodSwapEventID);
            EngineLoop.SetSerializedField(godSwap, "image", godMovement.GetComponent<Image>());
            EngineLoop.SetSerializedField(godSwap, "firstSprite", BlankSprite("GodA"));
            EngineLoop.SetSerializedField(godSwap, "secondSprite", BlankSprite("GodB"));
            EngineLoop.SetSerializedField(godSwap, "differentSprite", BlankSprite("GodRevealed"));

            foreach (string backLine in new[] { "upBackLine", "downBackLine" })
            {
                // The up line sits at y 60 and the down line at y -60. Each starts at x -320 and
                // has its target at x 0, and the field names are built by joining text, as in
                // "upBackLineStartingPosition".
                float height = backLine == "upBackLine" ? 60f : -60f;
                GameObject start = Child(prefab, backLine + "StartingPosition");
                start.transform.localPosition = new Vector3(-320f, height, 0f);
                GameObject target = Child(prefab, backLine + "TargetPosition");
                target.transform.localPosition = new Vector3(0f, height, 0f);
                EngineLoop.SetSerializedField(dialog, backLine, UiChild<Image>(prefab, backLine));
                EngineLoop.SetSerializedField(dialog, backLine + "StartingPosition", start.transform);
                EngineLoop.SetSerializedField(dialog, backLine + "TargetPosition", target.transform);
            }

            EngineLoop.SetSerializedField(dialog, "inputGameMode", InputGameMode.MaskedSelected);
            EngineLoop.SetSerializedField(dialog, "gameMusicData", Music("MaskedSelected", MaskedSelectedSong(), false));
            EngineLoop.SetSerializedField(dialog, "audioPoint", Child(prefab, "AudioPoint").transform);
            EngineLoop.SetSerializedField(dialog, "tower", UiChild<Image>(prefab, "Tower"));
            EngineLoop.SetSerializedField(dialog, "arrow", AddSpriteAnimator(Child(prefab, "Arrow"), true, "Idle"));
            EngineLoop.SetSerializedField(dialog, "maskedText", UiChild<Image>(prefab, "MaskedText"));
            EngineLoop.SetSerializedField(dialog, "zeroText", UiChild<Image>(prefab, "ZeroText"));
            EngineLoop.SetSerializedField(dialog, "twoText", UiChild<Image>(prefab, "TwoText"));
            // Each transition gets its own child object, holding a sprite animator with a
            // "Transition" clip and the Transition component that drives it.
            EngineLoop.SetSerializedField(dialog, "firstTransition", DialogTransition(prefab, "FirstTransition"));
            EngineLoop.SetSerializedField(dialog, "secondTransition", DialogTransition(prefab, "SecondTransition"));
            EngineLoop.SetSerializedField(dialog, "backgroundKoreographer", background);
            EngineLoop.SetSerializedField(dialog, "rectangleKoreographer", rectangle);
            EngineLoop.SetSerializedField(dialog, "godMovementKoreographer", godMovement);
            EngineLoop.SetSerializedField(dialog, "godSwapKoreographer", godSwap);
            EngineLoop.SetSerializedField(dialog, "backgroundLinesKoreographer", backgroundLines);
            EngineLoop.SetSerializedField(dialog, "backLineInPositionTime", 0.5f);
            // These event ids go to the dialog itself rather than to a koreographer, so the dialog
            // must listen to them on its own.
            EngineLoop.SetSerializedField(dialog, "eventIDEndDJDisc", MaskedEndDJDiscEventID);
            EngineLoop.SetSerializedField(dialog, "eventIDBackgroundAfterDJDisc", MaskedBackgroundAfterDJDiscEventID);
            EngineLoop.SetSerializedField(dialog, "eventIDRectangleAfterDJDisc", MaskedRectangleAfterDJDiscEventID);
            EngineLoop.SetSerializedField(dialog, "eventIDFinalBeats", MaskedFinalBeatsEventID);
            EngineLoop.SetSerializedField(dialog, "whiteTransitionTime", 0.25f);
            EngineLoop.SetSerializedField(dialog, "firstTransitionTime", 0.5f);
            EngineLoop.SetSerializedField(dialog, "delayToSecondTransitionTime", 0.25f);
            EngineLoop.SetSerializedField(dialog, "secondTransitionTime", 0.5f);
            return dialog;
        }

        /// <summary>
        /// The presentation's song: the background and rectangle step in on the first beats, slide back once the DJ
        /// disc ends, the god slides in while swapping sprites, and five final beats reveal "MASKED 0 2".
        /// </summary>
        private static Koreography MaskedSelectedSong()
        {
            // The song lasts 4.5 seconds, and every event below falls within it: the last one, the
            // final beat at 3.6 seconds, is the latest.
            Koreography song = Song("MaskedSelected", 4.5f);
            foreach (string eventID in new[] { MaskedBackgroundEventID, MaskedRectangleEventID })
            {
                // Background and Rectangle get identical beats at 0.25, 0.5 and 0.75 seconds, so
                // the two step together.
                AddBeats(song.AddTrack(eventID), 0.25f, 0.5f, 0.75f);
            }
            // The DJ disc ends at 1.0 seconds, the same moment the two AfterDJDisc spans start.
            AddBeats(song.AddTrack(MaskedEndDJDiscEventID), 1.0f);
            foreach (string eventID in new[] { MaskedBackgroundAfterDJDiscEventID, MaskedRectangleAfterDJDiscEventID })
            {
                // Both spans run from 1.0 to 2.0 seconds, with a curve that falls linearly from 1
                // to 0 across the span.
                AddSpan(song.AddTrack(eventID), 1.0f, 2.0f, AnimationCurve.Linear(0f, 1f, 1f, 0f));
            }
            // The god's single span covers the first second, with a curve that rises from 0 to 1.
            AddSpan(song.AddTrack(MaskedGodMovementEventID), 0f, 1.0f, AnimationCurve.Linear(0f, 0f, 1f, 1f));
            // Eight beats a quarter second apart, offset by an eighth: 0.125, 0.375, and so on up
            // to 1.875 seconds.
            AddBeats(song.AddTrack(MaskedGodSwapEventID), Enumerable.Range(0, 8).Select(beat => 0.125f + 0.25f * beat).ToArray());
            AddBeats(song.AddTrack(MaskedBackgroundLinesEventID), 0.5f, 1.0f, 1.5f, 2.0f);
            // The dialog learns this id through eventIDFinalBeats; the MASKED, 0 and 2 images that
            // StageSelectLog reads are the ones these beats reveal.
            AddBeats(song.AddTrack(MaskedFinalBeatsEventID), MaskedFinalBeatTimes);
            return song;
        }

        //**************************************************
        // PARTS
        //**************************************************

        private static MoveToPositionKoreographer MovingImage(GameObject parent, string name, string eventID, Vector3 targetOffset, int steps)
        {
            // The target is created under the same parent as the image, not under the image, so
            // targetOffset is measured in the parent's space.
            Image image = UiChild<Image>(parent, name);
            GameObject target = Child(parent, name + "Target");
            target.transform.localPosition = targetOffset;
            var koreographer = image.gameObject.AddComponent<MoveToPositionKoreographer>();
            EngineLoop.SetSerializedField(koreographer, "eventID", eventID);
            EngineLoop.SetSerializedField(koreographer, "targetPosition", target.transform);
            EngineLoop.SetSerializedField(koreographer, "steps", steps);
            return koreographer;
        }

        private static Transition DialogTransition(GameObject parent, string name)
        {
            GameObject child = Child(parent, name);
            // The animator and the Transition that uses it sit on the same child object.
            SpriteAnimator animator = AddSpriteAnimator(child, true, "Transition");
            var transition = child.AddComponent<Transition>();
            EngineLoop.SetSerializedField(transition, "spriteAnimator", animator);
            return transition;
        }

        private static void AddSpan(KoreographyTrack track, float startSecond, float endSecond, AnimationCurve curve)
        {
            // Seconds become sample positions by multiplying by MusicFrequency and truncating with
            // the int cast. Spans set EndSample as well, so they carry the curve over a range
            // instead of hitting at a single point.
            track.AddEvent(new KoreographyEvent
            {
                StartSample = (int)(startSecond * MusicFrequency), EndSample = (int)(endSecond * MusicFrequency), CurvePayload = curve
            });
        }

    }

    /// <summary>
    /// The host's report of the stage select (like the "== Scene" lines): the tower under the cursor, the checkpoint
    /// select opening, and the boss presentation with the words its final beats reveal.
    /// </summary>
    public sealed class StageSelectLog : MonoBehaviour
    {
        /// <summary>
        /// These arrays run in parallel: the object at each index of PresentationWords is reported
        /// with the label at the same index.
        /// </summary>
        private static readonly string[] PresentationWords = { "MaskedText", "ZeroText", "TwoText" };
        private static readonly string[] PresentationLabels = { "MASKED", "0", "2" };

        /// <summary>
        /// The last line that was printed. It starts null, and it stops a line from being printed
        /// again every frame while nothing changes.
        /// </summary>
        private string lastLine;

        /// <summary>
        /// LateUpdate runs after the frame's Update calls, so the state it reads is the one the
        /// menus set in this frame.
        /// </summary>
        private void LateUpdate()
        {
            string line = CurrentLine();
            if (line == null || line == lastLine)
            {
                return;
            }

            lastLine = line;
            // The time is printed with two decimals, for example "== Checkpoint select at 12.35s".
            Console.WriteLine($"== {line} at {Time.time:0.00}s");
        }

        private static string CurrentLine()
        {
            // The checks go from the topmost menu down: the boss presentation first, then the
            // checkpoint select, then the stage select, whose TowerName may still exist while a
            // dialog is open.
            if (FindObjectOfType<MaskedSelectedDialog>() != null)
            {
                // Only words whose Image is enabled give a label, kept in order; with MASKED and 0
                // shown, the result reads "Boss presentation: MASKED 0". The query is lazy, so it
                // runs once for Any and again for Join.
                IEnumerable<string> revealed = PresentationWords
                    .Select((word, index) => GameObject.Find(word).GetComponent<Image>().enabled ? PresentationLabels[index] : null)
                    .Where(label => label != null);
                return revealed.Any() ? "Boss presentation: " + string.Join(" ", revealed) : "Boss presentation";
            }

            if (FindObjectOfType<TestCheckpointSelectDialog>() != null)
            {
                return "Checkpoint select";
            }

            // With no TowerName object, or with its text empty, the method returns null and
            // LateUpdate prints nothing.
            GameObject towerName = GameObject.Find("TowerName");
            string tower = towerName != null ? towerName.GetComponent<Text>().text : string.Empty;
            return tower.Length > 0 ? "Stage select: " + tower : null;
        }
    }
}
