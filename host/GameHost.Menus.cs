/*
 * Builds the title scene and the prefabs of the menu dialogs by creating GameObjects, adding
 * components and filling their serialized fields by name through EngineLoop.SetSerializedField, so
 * every field string must match a field of the component it is set on. RegisterMenuScenes pairs
 * the title scene with BuildTitleScene, and AddMenuDialogs fills the dialogs data with five dialog
 * prefabs and then runs OptionsDialogSettings. The title music's tracks are keyed by the event id
 * constants, and the same strings are set as the eventID or blinkEventID of the pillars, the logo
 * mask, the option labels and the logo dialog. The options dialog is assembled page by page:
 * OptionsPage makes each page root, and OptionsColumn makes its widgets and links them for
 * navigation, adding the Back / Apply / Default row on the settings pages.
 */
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
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static ObveRio.LinkedMask.Host.Placeholders;

namespace ObveRio.LinkedMask.Host
{
    /// <summary>
    /// The title screen and the menu dialogs: the logo presentation with Let's Go / Twitter / Discord, the empty dialog
    /// that locks input, the options dialog with its pages, the yes/no dialog and the text box.
    /// </summary>
    public static partial class GameHost
    {
        // Event ids of the title music.
        public const string TitleLogoMaskEventID = "TitleLogoMask";
        /// <summary>
        /// Each of these ids is used twice: once as a track name in TitleMusic and once as the
        /// eventID of a koreographer or the logo dialog, so both sides must be renamed together.
        /// </summary>
        public const string TitlePillarsEventID = "TitlePillars";
        public const string TitleOptionBlinkEventID = "TitleOptionBlink";
        public const string TitleLetsGoPressedBlinkEventID = "TitleLetsGoPressedBlink";
        /// <summary>
        /// Only the intro gets this track, and the same id is passed to Music alongside the intro.
        /// </summary>
        private const string TitleEndOfIntroEventID = "TitleEndOfIntro";

        /// <summary>
        /// Lengths in seconds of the two songs; TitleMusic places every beat inside them, e.g. the
        /// end-of-intro beat at 2 - 0.05 = 1.95 s, and the body's grids end at 7.5, 7.75 and 95 /
        /// 12 ≈ 7.92 s, all under 8.
        /// </summary>
        public const float TitleIntroSeconds = 2f;
        public const float TitleBodySeconds = 8f;


        /// <summary>
        /// Pairs the scene name TitleScene with BuildTitleScene through RegisterScene.
        /// </summary>
        static partial void RegisterMenuScenes()
        {
            RegisterScene(TitleScene, BuildTitleScene);
        }

        /// <summary>
        /// Each prefab is built afresh on every call and written into the GameDialogsData field of
        /// the same name; OptionsDialogSettings runs last, after all five prefabs are set.
        /// </summary>
        static partial void AddMenuDialogs(GameDialogsData dialogs)
        {
            EngineLoop.SetSerializedField(dialogs, "emptyDialogPrefab", EmptyDialogPrefab());
            EngineLoop.SetSerializedField(dialogs, "logoPresentationDialogPrefab", LogoPresentationDialogPrefab());
            EngineLoop.SetSerializedField(dialogs, "optionsDialogPrefab", OptionsDialogPrefab());
            EngineLoop.SetSerializedField(dialogs, "binarySelectionDialogPrefab", BinarySelectionDialogPrefab());
            EngineLoop.SetSerializedField(dialogs, "textDialogPrefab", TextBoxDialogPrefab());
            OptionsDialogSettings();
        }

        //**************************************************
        // TITLE SCENE
        //**************************************************

        private static void BuildTitleScene()
        {
            // The engine sits at the scene root, with the GUI manager, its two pillars and its
            // default audio point built as children below it.
            var engine = new GameObject("TitleScreenEngine").AddComponent<TitleScreenEngine>();
            var guiManager = Child<TitleScreenGUIManager>(engine.gameObject, "GUI");
            EngineLoop.SetSerializedField(guiManager, "leftPillarImage", TitlePillar(guiManager.gameObject, "LeftPillar"));
            EngineLoop.SetSerializedField(guiManager, "rightPillarImage", TitlePillar(guiManager.gameObject, "RightPillar"));
            EngineLoop.SetSerializedField(guiManager, "defaultAudioPoint", Child<RectTransform>(guiManager.gameObject, "DefaultAudioPoint"));

            // Both transition times are one second.
            EngineLoop.SetSerializedField(engine, "transitionInTime", 1f);
            EngineLoop.SetSerializedField(engine, "transitionOutTime", 1f);
            EngineLoop.SetSerializedField(engine, "guiManager", guiManager);
            // TitleMusic builds the intro and body koreographies whose tracks drive the pillars,
            // the logo mask and the option blinks built here and in the logo dialog.
            EngineLoop.SetSerializedField(engine, "gameMusicData", TitleMusic());
            AddTitleMusicDecorations();
            // The debug reload: R loads the title scene again.
            Child<TestKoreographyTitleScreenManager>(engine.gameObject, "TitleScreenManager");
        }

        /// <summary>
        /// A child whose sprite animator plays "Pillar" on each TitlePillarsEventID beat; the clip
        /// name set on the koreographer must be the one given to AddSpriteAnimator, or the
        /// koreographer names a clip the animator lacks.
        /// </summary>
        private static PlayAnimationToMusicKoreographer TitlePillar(GameObject parent, string name)
        {
            GameObject pillar = Child(parent, name);
            SpriteAnimator animator = AddSpriteAnimator(pillar, true, "Pillar");
            var koreographer = pillar.AddComponent<PlayAnimationToMusicKoreographer>();
            EngineLoop.SetSerializedField(koreographer, "eventID", TitlePillarsEventID);
            EngineLoop.SetSerializedField(koreographer, "spriteAnimator", animator);
            EngineLoop.SetSerializedField(koreographer, "animationClipName", "Pillar");
            return koreographer;
        }

        /// <summary>
        /// The title song: an intro (the logo's mask shines, the pillars step in) ending in the end-of-intro event, then a
        /// looping body whose beats move the pillars; both blink the selected option, the body also (faster) the pressed Let's Go.
        /// </summary>
        private static GameMusicData TitleMusic()
        {
            // Intro beats: the logo mask once at 0.5 s, the pillars at 0.5, 1 and 1.5 s, and the
            // option blink every 0.25 s from 0 to 1.75 s (8 beats).
            Koreography intro = Song("TitleScreen-Intro", TitleIntroSeconds);
            AddBeats(intro.AddTrack(TitleLogoMaskEventID), 0.5f);
            AddBeats(intro.AddTrack(TitlePillarsEventID), 0.5f, 1f, 1.5f);
            AddBeats(intro.AddTrack(TitleOptionBlinkEventID), Enumerable.Range(0, 8).Select(beat => 0.25f * beat).ToArray());
            // Placed 0.05 s before the intro's 2-second end, so the beat lies inside the song
            // rather than on its very end.
            AddBeats(intro.AddTrack(TitleEndOfIntroEventID), TitleIntroSeconds - 0.05f);

            Koreography body = Song("TitleScreen-Body", TitleBodySeconds);
            // Body beats: the pillars every 0.5 s (16 beats, 0 to 7.5 s) and the option blink
            // every 0.25 s (32 beats, 0 to 7.75 s).
            AddBeats(body.AddTrack(TitlePillarsEventID), Enumerable.Range(0, 16).Select(beat => 0.5f * beat).ToArray());
            AddBeats(body.AddTrack(TitleOptionBlinkEventID), Enumerable.Range(0, 32).Select(beat => 0.25f * beat).ToArray());
            // The pressed blink comes every 1/12 s, three times as often as the option blink: beat
            // 12 falls at 1 s, beat 95 at about 7.92 s.
            AddBeats(body.AddTrack(TitleLetsGoPressedBlinkEventID), Enumerable.Range(0, 96).Select(beat => beat / 12f).ToArray());

            return Music("TitleScreen", body, true, intro, TitleEndOfIntroEventID);
        }

        //**************************************************
        // TITLE DIALOGS
        //**************************************************

        private static EmptyDialog EmptyDialogPrefab()
        {
            // RectTransform is added before the dialog component, as on every dialog prefab here;
            // this dialog has no widgets, only its input mode.
            GameObject prefab = EngineLoop.CreatePrefab("EmptyDialog");
            prefab.AddComponent<RectTransform>();
            var dialog = prefab.AddComponent<EmptyDialog>();
            EngineLoop.SetSerializedField(dialog, "inputGameMode", InputGameMode.Default);
            return dialog;
        }

        /// <summary>
        /// The logo with Let's Go on top and Twitter / Discord side by side below it.
        /// </summary>
        private static LogoPresentationDialog LogoPresentationDialogPrefab()
        {
            GameObject prefab = EngineLoop.CreatePrefab("LogoPresentationDialog");
            prefab.AddComponent<RectTransform>();
            var dialog = prefab.AddComponent<LogoPresentationDialog>();

            // The mask's Shine clip is played once by PlayAnimationOnceKoreographer on the
            // logo-mask event, whose only beat is in the intro at 0.5 s.
            GameObject logoMask = Child(prefab, "LogoMask");
            SpriteAnimator logoMaskAnimator = AddSpriteAnimator(logoMask, true, "Shine");
            logoMask.GetComponent<Image>().sprite = BlankSprite("LogoMask");
            var logoMaskKoreographer = logoMask.AddComponent<PlayAnimationOnceKoreographer>();
            EngineLoop.SetSerializedField(logoMaskKoreographer, "eventID", TitleLogoMaskEventID);
            EngineLoop.SetSerializedField(logoMaskKoreographer, "spriteAnimator", logoMaskAnimator);
            EngineLoop.SetSerializedField(logoMaskKoreographer, "animationClipName", "Shine");

            // Let's Go sits at (0, -40), with the other two options at (-60, -80) and (60, -80),
            // side by side below it.
            HighlightNavigationWidget letsGo = TitleOption(prefab, "LetsGo", new Vector3(0f, -40f, 0f), out BlinkImageKoreographer letsGoKoreographer);
            HighlightNavigationWidget twitter = TitleOption(prefab, "Twitter", new Vector3(-60f, -80f, 0f), out BlinkImageKoreographer twitterKoreographer);
            HighlightNavigationWidget discord = TitleOption(prefab, "Discord", new Vector3(60f, -80f, 0f), out BlinkImageKoreographer discordKoreographer);
            // Down from Let's Go leads to the left option; the lower two link left and right to
            // each other, and up from either returns to Let's Go. Let's Go has no left or right
            // neighbour, and the lower options have no down neighbour.
            letsGo.DownNavigationWidget = twitter;
            twitter.UpNavigationWidget = letsGo;
            twitter.RightNavigationWidget = discord;
            discord.UpNavigationWidget = letsGo;
            discord.LeftNavigationWidget = twitter;

            // Let's Go is the widget selected when the dialog opens.
            EngineLoop.SetSerializedField(dialog, "inputGameMode", InputGameMode.TitleScreenDialog);
            EngineLoop.SetSerializedField(dialog, "startingWidget", letsGo);
            EngineLoop.SetSerializedField(dialog, "logoMaskKoreographer", logoMaskKoreographer);
            EngineLoop.SetSerializedField(dialog, "letsGoKoreographer", letsGoKoreographer);
            EngineLoop.SetSerializedField(dialog, "twitterKoreographer", twitterKoreographer);
            EngineLoop.SetSerializedField(dialog, "discordKoreographer", discordKoreographer);
            EngineLoop.SetSerializedField(dialog, "letsGoWidget", letsGo);
            EngineLoop.SetSerializedField(dialog, "twitterWidget", twitter);
            EngineLoop.SetSerializedField(dialog, "discordWidget", discord);
            // The pressed blink id names a track only the body song has, so its beats come only
            // while the body plays.
            EngineLoop.SetSerializedField(dialog, "blinkEventID", TitleLetsGoPressedBlinkEventID);
            EngineLoop.SetSerializedField(dialog, "duration", 1f);
            EngineLoop.SetSerializedField(dialog, "versionText", Child<Text>(prefab, "Version"));
            return dialog;
        }

        /// <summary>An option: a frame that lights up when selected and a label that blinks to the music.</summary>
        private static HighlightNavigationWidget TitleOption(GameObject parent, string name, Vector3 position, out BlinkImageKoreographer koreographer)
        {
            // The frame holds the normal and highlighted sprites that the widget swaps between on
            // selection; the blinking is done on the label, a separate child Image, and the
            // koreographer is handed out so the dialog can hold one per option.
            Image frame = UiChild<Image>(parent, name);
            frame.transform.localPosition = position;
            frame.sprite = BlankSprite(name + "Normal");
            Image label = UiChild<Image>(frame.gameObject, name + "Label");
            var widget = frame.gameObject.AddComponent<HighlightNavigationWidget>();
            EngineLoop.SetSerializedField(widget, "targetImage", frame);
            EngineLoop.SetSerializedField(widget, "normalSprite", frame.sprite);
            EngineLoop.SetSerializedField(widget, "highlightedSprite", BlankSprite(name + "Highlighted"));

            koreographer = frame.gameObject.AddComponent<BlinkImageKoreographer>();
            EngineLoop.SetSerializedField(koreographer, "eventID", TitleOptionBlinkEventID);
            EngineLoop.SetSerializedField(koreographer, "image", label);
            return widget;
        }

        //**************************************************
        // YES/NO AND TEXT BOX DIALOGS
        //**************************************************

        /// <summary>The question, with option A (left) and option B (right, selected first).</summary>
        private static TestBinarySelectionDialog BinarySelectionDialogPrefab()
        {
            // Each option's field names are built from its key, e.g. "optionAWidget",
            // "optionAHighlight" and "optionATextWidget", so the keys must stay in step with the
            // dialog's fields.
            GameObject prefab = EngineLoop.CreatePrefab("BinarySelectionDialog");
            prefab.AddComponent<RectTransform>();
            var dialog = prefab.AddComponent<TestBinarySelectionDialog>();
            SpriteAnimator background = AddSpriteAnimator(Child(prefab, "Background"), true, "OpenClose");

            var widgets = new Dictionary<string, SimpleNavigationWidget>();
            foreach (string option in new[] { "optionA", "optionB" })
            {
                GameObject widgetObject = Child(prefab, option);
                widgetObject.AddComponent<RectTransform>();
                // Option A goes to x -40 and option B to x 40, both at y -20.
                widgetObject.transform.localPosition = new Vector3(option == "optionA" ? -40f : 40f, -20f, 0f);
                widgets[option] = widgetObject.AddComponent<SimpleNavigationWidget>();
                EngineLoop.SetSerializedField(dialog, option + "Widget", widgets[option]);
                EngineLoop.SetSerializedField(dialog, option + "Highlight", UiChild<Image>(widgetObject, "Highlight"));
                EngineLoop.SetSerializedField(dialog, option + "TextWidget", UiChild<TextMeshProUGUI>(widgetObject, "Text"));
            }
            // The two options link only to each other, left and right; neither has an up or down
            // neighbour.
            widgets["optionA"].RightNavigationWidget = widgets["optionB"];
            widgets["optionB"].LeftNavigationWidget = widgets["optionA"];

            EngineLoop.SetSerializedField(dialog, "inputGameMode", InputGameMode.BinarySelectionDialog);
            // Option B, the right one, is selected when the dialog opens.
            EngineLoop.SetSerializedField(dialog, "startingWidget", widgets["optionB"]);
            EngineLoop.SetSerializedField(dialog, "backgroundAnimator", background);
            EngineLoop.SetSerializedField(dialog, "bodyTextWidget", UiChild<TextMeshProUGUI>(prefab, "Body"));
            EngineLoop.SetSerializedField(dialog, "selectionTime", 0.5f);
            EngineLoop.SetSerializedField(dialog, "frequencyTime", 0.1f);
            return dialog;
        }

        private static TestTextBoxDialog TextBoxDialogPrefab()
        {
            // The body text is a child of TextBox, so it moves together with that transform; the
            // two reference points sit 80 above and 80 below the dialog's centre.
            GameObject prefab = EngineLoop.CreatePrefab("TextBoxDialog");
            prefab.AddComponent<RectTransform>();
            var dialog = prefab.AddComponent<TestTextBoxDialog>();
            GameObject textBox = Child(prefab, "TextBox");
            textBox.AddComponent<RectTransform>();
            GameObject topPosition = Child(prefab, "TopPosition");
            topPosition.transform.localPosition = new Vector3(0f, 80f, 0f);
            GameObject bottomPosition = Child(prefab, "BottomPosition");
            bottomPosition.transform.localPosition = new Vector3(0f, -80f, 0f);

            EngineLoop.SetSerializedField(dialog, "inputGameMode", InputGameMode.TextBoxDialog);
            EngineLoop.SetSerializedField(dialog, "textBox", textBox.transform);
            EngineLoop.SetSerializedField(dialog, "bodyTextWidget", UiChild<TextMeshProUGUI>(textBox, "Body"));
            EngineLoop.SetSerializedField(dialog, "topPosition", topPosition.transform);
            EngineLoop.SetSerializedField(dialog, "bottomPosition", bottomPosition.transform);
            return dialog;
        }

        //**************************************************
        // OPTIONS DIALOG
        //**************************************************

        /// <summary>
        /// The options dialog: the main page and one page for each of gameplay, controls (with the input modes viewer),
        /// audio, video and credits. Values cycle with left/right; Back / Apply / Default sit in a row under each page.
        /// </summary>
        private static TestOptionsDialog OptionsDialogPrefab()
        {
            // Each page is made by OptionsPage and filled by OptionsColumn; the page name passed
            // to OptionsColumn must match the field prefix used by the dialog, e.g.
            // "gameplayBackWidget".
            GameObject prefab = EngineLoop.CreatePrefab("OptionsDialog");
            prefab.AddComponent<RectTransform>();
            var dialog = prefab.AddComponent<TestOptionsDialog>();

            EngineLoop.SetSerializedField(dialog, "inputGameMode", InputGameMode.OptionsDialog);
            EngineLoop.SetSerializedField(dialog, "initialWaitTimeForMovingButton", 0.4f);
            EngineLoop.SetSerializedField(dialog, "fasterInputFactor", 2f);
            EngineLoop.SetSerializedField(dialog, "waitingTimeForFasterInput", 1f);
            EngineLoop.SetSerializedField(dialog, "maxWaitTimeForMovingButton", 0.05f);
            EngineLoop.SetSerializedField(dialog, "creditsRollSecondsDuration", 10f);
            EngineLoop.SetSerializedField(dialog, "informationText", UiChild<TextMeshProUGUI>(prefab, "Information"));
            EngineLoop.SetSerializedField(dialog, "headerText", UiChild<TextMeshProUGUI>(prefab, "Header"));

            // With no page name, all seven entries are buttons, placed at heights 60, 40, …, -60
            // (index 6 gives 60 - 20 × 6 = -60), and there is no Back / Apply / Default row.
            GameObject main = OptionsPage(dialog, prefab, "main");
            OptionsColumn(dialog, main, new[] { "gameplayWidget", "controlsWidget", "audioWidget", "videoWidget", "creditsWidget", "closeGameWidget", "exitWidget" });

            GameObject gameplay = OptionsPage(dialog, prefab, "gameplay");
            OptionsColumn(dialog, gameplay, new[] { "showDeathCounterWidget", "languageWidget", "screenShakeWidget", "showAchievementsWidget", "fontWidget" }, "gameplay");

            // Given a page name, inputModeWidget is still built as a button, while
            // swapAcceptWidget and rumbleWidget become value indicators.
            GameObject controls = OptionsPage(dialog, prefab, "controls");
            OptionsColumn(dialog, controls, new[] { "inputModeWidget", "swapAcceptWidget", "rumbleWidget" }, "controls");

            // With no page name, inputModesWidget is the only indicator and inputModesBackWidget a
            // button; this page gets no Apply / Default row.
            GameObject inputModes = OptionsPage(dialog, prefab, "inputModes");
            OptionsColumn(dialog, inputModes, new[] { "inputModesWidget", "inputModesBackWidget" });
            EngineLoop.SetSerializedField(dialog, "keyboardKeyInputs", Child(inputModes, "KeyboardKeyInputs"));
            EngineLoop.SetSerializedField(dialog, "controllerInputs", Child(inputModes, "ControllerInputs"));

            GameObject audio = OptionsPage(dialog, prefab, "audio");
            OptionsColumn(dialog, audio, new[] { "muteWidget", "masterVolumeWidget", "musicVolumeWidget", "soundVolumeWidget" }, "audio");

            GameObject video = OptionsPage(dialog, prefab, "video");
            OptionsColumn(dialog, video, new[] { "fullScreenToggleWidget", "windowScaleWidget", "vSyncWidget" }, "video");

            GameObject credits = OptionsPage(dialog, prefab, "credits");
            // The credits text sits under Content, with two reference points at y -200 and y 400;
            // the dialog gets all three rect transforms and a single back button.
            GameObject content = Child(credits, "Content");
            content.AddComponent<RectTransform>();
            UiChild<TextMeshProUGUI>(content, "Names").text = "Linked Mask\nA game by the studio";
            GameObject start = Child(credits, "ContentStart");
            start.AddComponent<RectTransform>();
            start.transform.localPosition = new Vector3(0f, -200f, 0f);
            GameObject end = Child(credits, "ContentEnd");
            end.AddComponent<RectTransform>();
            end.transform.localPosition = new Vector3(0f, 400f, 0f);
            EngineLoop.SetSerializedField(dialog, "contentRectTransform", (RectTransform)content.transform);
            EngineLoop.SetSerializedField(dialog, "startingContentRectTransform", (RectTransform)start.transform);
            EngineLoop.SetSerializedField(dialog, "endContentRectTransform", (RectTransform)end.transform);
            OptionsColumn(dialog, credits, new[] { "creditsBackWidget" });
            return dialog;
        }

        /// <summary>
        /// The page name is capitalised for the object name and kept as is for the field:
        /// "gameplay" gives the object "GameplaySubDialog" and the field "gameplaySubDialogRoot".
        /// An empty name would throw at page[0].
        /// </summary>
        private static GameObject OptionsPage(TestOptionsDialog dialog, GameObject prefab, string page)
        {
            GameObject root = Child(prefab, char.ToUpperInvariant(page[0]) + page.Substring(1) + "SubDialog");
            root.AddComponent<RectTransform>();
            EngineLoop.SetSerializedField(dialog, page + "SubDialogRoot", root);
            return root;
        }

        /// <summary>
        /// A column of widgets linked up and down. On a settings page (pageName given) they are value indicators (but the
        /// controls page's input-mode button) with the Back / Apply / Default row under them, each linked up to the last
        /// value; elsewhere they are buttons (but the input-modes viewer). Value indicators have no left/right neighbour:
        /// left/right change their value.
        /// </summary>
        private static void OptionsColumn(TestOptionsDialog dialog, GameObject page, string[] fields, string pageName = null)
        {
            var column = new List<OptionsWidget>();
            for (int index = 0; index < fields.Length; index++)
            {
                // On a settings page every field is an indicator except "inputModeWidget"; on
                // other pages only "inputModesWidget" is an indicator.
                bool isIndicator = pageName != null ? fields[index] != "inputModeWidget" : fields[index] == "inputModesWidget";
                // Widgets step down 20 pixels from y 60, e.g. the five gameplay widgets sit at 60,
                // 40, 20, 0 and -20, above the row at -60.
                OptionsWidget widget = isIndicator
                    ? OptionsValueWidget(page, fields[index], 60f - 20f * index)
                    : OptionsButtonWidget<OptionsWidget>(page, fields[index], 60f - 20f * index);
                // Each widget is linked both ways to the one above it; the first widget has no up
                // neighbour, and nothing wraps round.
                if (column.Count > 0)
                {
                    column[column.Count - 1].DownNavigationWidget = widget;
                    widget.UpNavigationWidget = column[column.Count - 1];
                }
                column.Add(widget);
                // The GameObject and the dialog field share the same name, so the field list
                // doubles as the object names.
                EngineLoop.SetSerializedField(dialog, fields[index], widget);
            }
            // Pages without a name end here, leaving the last widget with no down neighbour.
            if (pageName == null)
            {
                return;
            }

            // Row buttons are named from the page, e.g. "audioBackWidget", "audioApplyWidget" and
            // "audioDefaultWidget", and placed at x -60, 0 and 60 on y -60.
            var row = new List<OptionsWidget>();
            foreach (string button in new[] { "Back", "Apply", "Default" })
            {
                // OptionsButtonWidget first places the button at (0, -60); the next line replaces
                // that with the row position worked out from row.Count.
                var widget = OptionsButtonWidget<OptionsWidget>(page, pageName + button + "Widget", -60f);
                widget.transform.localPosition = new Vector3(-60f + 60f * row.Count, -60f, 0f);
                // Every row button leads up to the last column widget, but going down from that
                // widget reaches only the first button, Back.
                widget.UpNavigationWidget = column[column.Count - 1];
                if (row.Count > 0)
                {
                    row[row.Count - 1].RightNavigationWidget = widget;
                    widget.LeftNavigationWidget = row[row.Count - 1];
                }
                row.Add(widget);
                EngineLoop.SetSerializedField(dialog, pageName + button + "Widget", widget);
            }
            // Back is the first button in the row, so it is reached when moving down from the
            // column.
            column[column.Count - 1].DownNavigationWidget = row[0];
        }

        /// <summary>
        /// Generic so OptionsValueWidget can reuse the whole setup with OptionsIndicatorWidget. The
        /// label is the name with every "Widget" removed, e.g. "gameplayBackWidget" shows as
        /// "gameplayBack". The selected colour (1, 0.92, 0.016) is the same value as Unity's
        /// Color.yellow.
        /// </summary>
        private static T OptionsButtonWidget<T>(GameObject page, string name, float height) where T : OptionsWidget
        {
            GameObject widgetObject = Child(page, name);
            widgetObject.AddComponent<RectTransform>();
            widgetObject.transform.localPosition = new Vector3(0f, height, 0f);
            var widget = widgetObject.AddComponent<T>();
            TextMeshProUGUI optionName = UiChild<TextMeshProUGUI>(widgetObject, "Name");
            optionName.text = name.Replace("Widget", string.Empty);
            EngineLoop.SetSerializedField(widget, "optionName", optionName);
            EngineLoop.SetSerializedField(widget, "underline", UiChild<Image>(widgetObject, "Underline"));
            EngineLoop.SetSerializedField(widget, "dot", UiChild<Image>(widgetObject, "Dot"));
            EngineLoop.SetSerializedField(widget, "deselectedDotSprite", BlankSprite("DotDeselected"));
            EngineLoop.SetSerializedField(widget, "selectedDotSprite", BlankSprite("DotSelected"));
            EngineLoop.SetSerializedField(widget, "disabledTextColor", new Color(0.5f, 0.5f, 0.5f, 1f));
            EngineLoop.SetSerializedField(widget, "enabledTextColor", Color.white);
            EngineLoop.SetSerializedField(widget, "selectedTextColor", new Color(1f, 0.92f, 0.016f, 1f));
            return widget;
        }

        /// <summary>
        /// Adds "&lt;" and "&gt;" children around a value text left empty here; the label,
        /// underline and dot come from OptionsButtonWidget.
        /// </summary>
        private static OptionsIndicatorWidget OptionsValueWidget(GameObject page, string name, float height)
        {
            var widget = OptionsButtonWidget<OptionsIndicatorWidget>(page, name, height);
            TextMeshProUGUI left = UiChild<TextMeshProUGUI>(widget.gameObject, "LeftIndicator");
            left.text = "<";
            TextMeshProUGUI right = UiChild<TextMeshProUGUI>(widget.gameObject, "RightIndicator");
            right.text = ">";
            EngineLoop.SetSerializedField(widget, "leftIndicator", left);
            EngineLoop.SetSerializedField(widget, "valueIndicator", UiChild<TextMeshProUGUI>(widget.gameObject, "ValueIndicator"));
            EngineLoop.SetSerializedField(widget, "rightIndicator", right);
            return widget;
        }

        /// <summary>
        /// The options dialog's settings asset (Settings&lt;OptionsDialogData&gt;.Instance once created): the values each
        /// page cycles through, the page titles and each widget's description.
        /// </summary>
        private static void OptionsDialogSettings()
        {
            // Each switch field gets its own copy of the On, Off list, so the eight fields do not
            // share one list instance.
            var data = ScriptableObject.CreateInstance<OptionsDialogData>();
            var onOff = new List<OptionsDialogData.OptionsSwitch> { OptionsDialogData.OptionsSwitch.On, OptionsDialogData.OptionsSwitch.Off };
            foreach (string field in new[]
                     {
                         "showDeathCounterOptions", "screenShakeOptions", "showAchievementOptions", "swapAcceptOptions",
                         "rumbleOptions", "muteOption", "isFullScreenOptions", "isVSyncOptions"
                     })
            {
                EngineLoop.SetSerializedField(data, field, new List<OptionsDialogData.OptionsSwitch>(onOff));
            }
            // Language, font and input mode each get a fixed list of choices; the three volumes
            // range from 0 to 100, and the window scale from 1 to 4.
            EngineLoop.SetSerializedField(data, "languageOptions", new List<GameLanguage> { GameLanguage.English });
            EngineLoop.SetSerializedField(data, "fontOptions", new List<GameFont> { GameFont.Pixel });
            EngineLoop.SetSerializedField(data, "inputModeOptions",
                new List<OptionsDialogData.OptionsInputMode> { OptionsDialogData.OptionsInputMode.Keyboard, OptionsDialogData.OptionsInputMode.Controller });
            foreach (string field in new[] { "masterOptions", "musicOptions", "soundOptions" })
            {
                EngineLoop.SetSerializedField(data, field, new MinMaxInt { min = 0, max = 100 });
            }
            EngineLoop.SetSerializedField(data, "windowScaleOptions", new MinMaxInt { min = 1, max = 4 });

            // Keys are OptionsDialogData field names. The seven "…SubDialogTitle" keys use the
            // same page names given to OptionsPage (main, gameplay, controls, inputModes, audio,
            // video, credits).
            var texts = new Dictionary<string, string>
            {
                ["backDescription"] = "Back without applying the changes.",
                ["applyDescription"] = "Apply and save the changes.",
                ["defaultDescription"] = "Restore the default values.",
                ["mainSubDialogTitle"] = "Options",
                ["gameplaySubDialogTitle"] = "Gameplay",
                ["controlsSubDialogTitle"] = "Controls",
                ["inputModesSubDialogTitle"] = "Input modes",
                ["audioSubDialogTitle"] = "Audio",
                ["videoSubDialogTitle"] = "Video",
                ["creditsSubDialogTitle"] = "Credits",
                ["closeGameDescription"] = "Close the game.",
                ["gameplayDescription"] = "Death counter, language, screen shake, achievements and font.",
                ["controlsDescription"] = "Input modes, accept button and rumble.",
                ["audioDescription"] = "Mute and volumes.",
                ["videoDescription"] = "Full screen, window scale and v-sync.",
                ["creditsDescription"] = "The people who made the game.",
                ["exitDescription"] = "Leave the options.",
                ["showDeathCounterDescription"] = "Show how many times you died.",
                ["languageDescription"] = "The language of the texts.",
                ["screenShakeDescription"] = "Shake the screen on hits.",
                ["showAchievementDescription"] = "Show achievements when unlocked.",
                ["fontDescription"] = "The font of the texts.",
                ["inputModeDescription"] = "See the keys and buttons of each input mode.",
                ["swapAcceptDescription"] = "Swap the accept and cancel buttons.",
                ["rumbleDescription"] = "Controller rumble.",
                ["inputModesDescription"] = "Keyboard or controller.",
                ["muteDescription"] = "Mute every sound.",
                ["masterDescription"] = "Volume of everything.",
                ["musicDescription"] = "Volume of the music.",
                ["soundDescription"] = "Volume of the sound effects.",
                ["fullScreenDescription"] = "Play in full screen.",
                ["windowScaleDescription"] = "Size of the window.",
                ["vSyncDescription"] = "Synchronize frames with the screen.",
                ["creditsBackDescription"] = "Back to the options."
            };
            // Each text is written into the field named by its key, one at a time.
            foreach (KeyValuePair<string, string> text in texts)
            {
                EngineLoop.SetSerializedField(data, text.Key, text.Value);
            }
        }

        //**************************************************
        // PARTS
        //**************************************************

    }
}
