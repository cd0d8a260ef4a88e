/*
 * Recreates in code what the game's scenes and data assets would hold in the Unity editor, then
 * starts the game on a chosen scene. Start fills a name-to-builder table and registers each
 * builder with EngineLoop, then checks the requested scene name and loads it through SceneManager.
 * BuildApp assembles the App object with its GameMaster managers, dialogs, transitions, audio,
 * input and player save data, and the start-up builder calls it. Any other first scene gets a
 * wrapper that runs BuildApp before its own content. Groups of scenes and dialogs come from
 * partial methods, so each group can be filled in elsewhere without changing Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObveRio.Creator;
using ObveRio.Creator.InputConfiguration;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.Engine;
using ObveRio.LinkedMask.GraphicInterface;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Screens;
using ObveRio.LinkedMask.Test;
using SonicBloom.Koreo;
using SonicBloom.Koreo.Players;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static ObveRio.LinkedMask.Host.Placeholders;

namespace ObveRio.LinkedMask.Host
{
    /// <summary>
    /// Plays Unity's part: holds what the game's scenes and data assets hold in the editor, registers the
    /// content of each scene the game's flow reaches, and loads the first scene.
    /// </summary>
    public static partial class GameHost
    {
        /// <summary>
        /// Used both as table keys and as the names passed to SceneManager.LoadScene. A scene
        /// opened by name must use the same string its builder was registered under.
        /// </summary>
        public const string StartUpScene = "StartUpScreen";
        public const string SplashScene = "SplashScreen";
        public const string AutoSaveWarningScene = "AutoSaveWarningScreen";
        public const string TitleScene = "TitleScreen";

        private static readonly GameSceneScreen[] menuScreens =
        {
            GameSceneScreen.StartUpScreen, GameSceneScreen.SplashScreen, GameSceneScreen.AutoSaveWarningScreen,
            GameSceneScreen.TitleScreen, GameSceneScreen.StageSelectScreen, GameSceneScreen.CreditsScreen,
            GameSceneScreen.ThanksForPlayingScreen
        };

        // The content of each scene, by name.
        private static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();

        /// <summary>
        /// Registers every scene and loads the first one: the start-up scene, as the player does, or the scene named,
        /// as playing the open scene in the editor does. A scene opened by name also holds the App (its singletons
        /// keep one copy), so it boots the game as the start-up scene does.
        /// </summary>
        public static void Start(string firstScene = StartUpScene)
        {
            // Clearing first lets Start run more than once. Otherwise builders from an earlier
            // call would stay in the table beside the new ones.
            sceneBuilders.Clear();
            RegisterScene(StartUpScene, BuildStartUpScene);
            RegisterScene(SplashScene, BuildSplashScene);
            RegisterScene(AutoSaveWarningScene, BuildAutoSaveWarningScene);
            // If no part of the class implements one of these partial methods, the call does
            // nothing, and that group adds no scenes. Because RegisterScene writes through the
            // dictionary indexer, a later registration under a name already used replaces the
            // earlier builder.
            RegisterMenuScenes();
            RegisterStageSelectScenes();
            RegisterStageScenes();
            RegisterSectionScenes();
            RegisterTraversalScenes();
            RegisterPlatformScenes();
            RegisterTransitScenes();
            RegisterHazardScenes();
            RegisterBlockScenes();
            RegisterEventScenes();
            RegisterEnemyScenes();
            RegisterHudScenes();
            RegisterBossScenes();
            RegisterMaskedBossScenes();
            RegisterMusicalBossScenes();
            RegisterSandboxScenes();
            // An unknown name stops the game here, before any scene loads. The message lists every
            // registered key, so a mistyped scene name in the editor can be corrected.
            if (!sceneBuilders.TryGetValue(firstScene, out Action buildFirstScene))
            {
                throw new ArgumentException("No scene '" + firstScene + "'; the scenes are: " + string.Join(", ", sceneBuilders.Keys));
            }
            // Only the start-up builder calls BuildApp itself. Example: Start("TitleScreen")
            // registers "TitleScreen" again with a wrapper that runs BuildApp and then the title
            // builder. sceneBuilders keeps the plain title builder.
            if (firstScene != StartUpScene)
            {
                EngineLoop.RegisterScene(firstScene, () =>
                {
                    BuildApp();
                    buildFirstScene();
                });
            }
            SceneManager.LoadScene(firstScene);
        }

        private static void RegisterScene(string name, Action build)
        {
            // The local table is only for the lookup and the error message in Start. EngineLoop
            // gets its own copy of the same builder.
            sceneBuilders[name] = build;
            EngineLoop.RegisterScene(name, build);
        }

        // Each group of scenes is built in its own file (GameHost.*.cs).
        static partial void RegisterMenuScenes();

        static partial void RegisterStageSelectScenes();

        static partial void RegisterStageScenes();

        static partial void RegisterSectionScenes();

        static partial void RegisterTraversalScenes();

        static partial void RegisterPlatformScenes();

        static partial void RegisterTransitScenes();

        static partial void RegisterHazardScenes();

        static partial void RegisterBlockScenes();

        static partial void RegisterEventScenes();

        static partial void RegisterEnemyScenes();

        static partial void RegisterHudScenes();

        static partial void RegisterBossScenes();

        static partial void RegisterMaskedBossScenes();

        static partial void RegisterMusicalBossScenes();

        static partial void RegisterSandboxScenes();

        static partial void AddMenuDialogs(GameDialogsData dialogs);

        static partial void AddStageSelectDialogs(GameDialogsData dialogs);

        static partial void AddStageDialogs(GameDialogsData dialogs);

        static partial void AddPauseDialogs(GameDialogsData dialogs);

        static partial void AddStageVisualEffects(TestVisualEffectsController visualEffectsController);

        //**************************************************
        // SCENES
        //**************************************************

        private static void BuildStartUpScene()
        {
            BuildApp();
            // The engine's serialized fields are set by string name. Renaming a field on the
            // component without updating the string is not caught at compile time, and the same
            // holds for every SetSerializedField call below.
            var engine = new GameObject("StartUpEngine").AddComponent<StartUpEngine>();
            EngineLoop.SetSerializedField(engine, "waitTimeToChangeScene", 1f);
        }

        private static void BuildSplashScene()
        {
            // This builder does not call BuildApp, so it relies on the App made by the start-up
            // scene, or by the wrapper in Start.
            var engine = new GameObject("SplashScreenEngine").AddComponent<SplashScreenScreenEngine>();
            var background = Child<Image>(engine.gameObject, "Background");
            // The background image starts hidden. The two logos are animated in the order listed.
            background.gameObject.SetActive(false);
            var logos = new List<SpriteAnimator>
            {
                AddSpriteAnimator(Child(engine.gameObject, "StudioLogo"), true, "Idle"),
                AddSpriteAnimator(Child(engine.gameObject, "PublisherLogo"), true, "Idle")
            };
            EngineLoop.SetSerializedField(engine, "fadeTime", 0.5f);
            EngineLoop.SetSerializedField(engine, "displayTime", 1f);
            EngineLoop.SetSerializedField(engine, "background", background);
            EngineLoop.SetSerializedField(engine, "logos", logos);
        }

        private static void BuildAutoSaveWarningScene()
        {
            var engine = new GameObject("AutoSaveWarningEngine").AddComponent<AutoSaveWarningEngine>();
            EngineLoop.SetSerializedField(engine, "transitionInTime", 0.5f);
            EngineLoop.SetSerializedField(engine, "transitionOutTime", 0.5f);
            EngineLoop.SetSerializedField(engine, "waitTimeToChangeScene", 2f);
            // The warning screen's save icon is a child of its engine and has a shorter minimum
            // show time (0.5) than the App's canvas icon (1).
            EngineLoop.SetSerializedField(engine, "saveDataIconWidget", SaveDataIcon(engine.gameObject, "WarningSaveDataIcon", 0.5f));
        }

        //**************************************************
        // THE APP OBJECT (kept across scenes)
        //**************************************************

        private static void BuildApp()
        {
            // Each manager component is wired into App and GameMaster as a serialized field. No
            // scene lookup is needed to find them.
            var appObject = new GameObject("App");
            var app = appObject.AddComponent<App>();
            var gameMaster = Child<GameMaster>(appObject, "GameMaster");
            var playerDataManager = Child<PlayerDataManager>(appObject, "PlayerDataManager");
            var nintendoSDK = Child<SGNintendoSDK>(appObject, "NintendoSDK");
            EngineLoop.SetSerializedField(app, "gameMaster", gameMaster);
            EngineLoop.SetSerializedField(app, "playerDataManager", playerDataManager);
            EngineLoop.SetSerializedField(app, "nintendoSDK", nintendoSDK);

            GameObject canvas = Child(appObject, "Canvas");
            // Adding a RectTransform makes the canvas a UI transform. The Dialogs and Transitions
            // roots below do the same, and the cast to RectTransform in BuildTransitionsManager
            // depends on it.
            canvas.AddComponent<RectTransform>();
            GameObject managers = Child(gameMaster.gameObject, "Managers");
            EngineLoop.SetSerializedField(gameMaster, "dialogsManager", BuildDialogsManager(managers, canvas));
            EngineLoop.SetSerializedField(gameMaster, "transitionsManager", BuildTransitionsManager(managers, canvas));
            EngineLoop.SetSerializedField(gameMaster, "sceneScreensManager", BuildSceneScreensManager(managers));
            EngineLoop.SetSerializedField(gameMaster, "audioManager", BuildAudioManager(managers));
            EngineLoop.SetSerializedField(gameMaster, "inputController", Child<RewiredInputController>(managers, "InputController"));
            var visualEffectsController = Child<TestVisualEffectsController>(managers, "VisualEffectsController");
            // The optional stage effects are added before the controller is stored on GameMaster,
            // so GameMaster receives it already filled.
            AddStageVisualEffects(visualEffectsController);
            EngineLoop.SetSerializedField(gameMaster, "visualEffectController", visualEffectsController);
            EngineLoop.SetSerializedField(gameMaster, "gameModeInputConfigurationData", InputConfiguration());

            // Player data comes last. Its save icon is placed under the same canvas that the
            // dialogs and transitions roots use.
            BuildPlayerData(playerDataManager, canvas);
        }

        private static DialogsManager BuildDialogsManager(GameObject managers, GameObject canvas)
        {
            var dialogsManager = Child<DialogsManager>(managers, "DialogsManager");
            GameObject root = Child(canvas, "Dialogs");
            root.AddComponent<RectTransform>();
            EngineLoop.SetSerializedField(dialogsManager, "dialogsRoot", root.transform);
            // One dialogs data object is shared by all four partial adders, which add to it in
            // order: menu, stage select, stage, pause.
            var dialogs = ScriptableObject.CreateInstance<GameDialogsData>();
            AddMenuDialogs(dialogs);
            AddStageSelectDialogs(dialogs);
            AddStageDialogs(dialogs);
            AddPauseDialogs(dialogs);
            EngineLoop.SetSerializedField(dialogsManager, "gameDialogsData", dialogs);
            return dialogsManager;
        }

        private static TransitionsManager BuildTransitionsManager(GameObject managers, GameObject canvas)
        {
            var transitionsManager = Child<TransitionsManager>(managers, "TransitionsManager");
            GameObject root = Child(canvas, "Transitions");
            root.AddComponent<RectTransform>();
            var data = ScriptableObject.CreateInstance<GameTransitionsData>();
            string[] transitions =
            {
                "blackScreen", "fadeFromBlack", "fadeToBlack", "fadeFromWhite", "fadeToWhite", "topBottomClose",
                "topBottomOpen", "bossPresentation", "deathCircleOpen", "deathCircleClose", "fromStageSelectToBlack",
                "fromBlackToStageSelect"
            };
            // Each name becomes a field name on the data object. For example, "fadeToBlack" sets
            // "fadeToBlackTransitionPrefab" to a prefab named "fadeToBlackTransition". Adding a
            // transition means adding its name here with that spelling.
            foreach (string transition in transitions)
            {
                EngineLoop.SetSerializedField(data, transition + "TransitionPrefab", TransitionPrefab(transition));
            }
            EngineLoop.SetSerializedField(transitionsManager, "root", (RectTransform)root.transform);
            EngineLoop.SetSerializedField(transitionsManager, "gameTransitionsData", data);
            return transitionsManager;
        }

        private static Transition TransitionPrefab(string name)
        {
            // Every transition is the same shape: a prefab with a sprite animator playing
            // "Transition", plus a Transition component that points at that animator.
            GameObject prefab = EngineLoop.CreatePrefab(name + "Transition");
            SpriteAnimator animator = AddSpriteAnimator(prefab, true, "Transition");
            var transition = prefab.AddComponent<Transition>();
            EngineLoop.SetSerializedField(transition, "spriteAnimator", animator);
            // Opening transitions reuse their closing animation played in reverse. Of the twelve
            // names, five match: fadeFromBlack, fadeFromWhite, topBottomOpen, deathCircleOpen and
            // fromBlackToStageSelect. fadeToBlack, deathCircleClose, blackScreen and
            // bossPresentation play forward.
            EngineLoop.SetSerializedField(transition, "playBackwards", name.StartsWith("fadeFrom") || name.EndsWith("Open") || name.StartsWith("fromBlack"));
            return transition;
        }

        private static SceneScreensManager BuildSceneScreensManager(GameObject managers)
        {
            var sceneScreensManager = Child<SceneScreensManager>(managers, "SceneScreensManager");
            var data = ScriptableObject.CreateInstance<SceneScreenData>();
            // Each GameSceneScreen value is paired with its own enum name as the scene name. For
            // example, GameSceneScreen.TitleScreen maps to "TitleScreen", which matches
            // TitleScene. A scene registered under any other name cannot be reached through this
            // table.
            List<PairGameSceneScreenSceneName> scenes = Enum.GetValues(typeof(GameSceneScreen)).Cast<GameSceneScreen>()
                .Select(screen => new PairGameSceneScreenSceneName(screen, screen.ToString())).ToList();
            EngineLoop.SetSerializedField(data, "sceneGameSceneScreens", scenes);
            EngineLoop.SetSerializedField(sceneScreensManager, "screenData", data);
            return sceneScreensManager;
        }

        private static AudioManager BuildAudioManager(GameObject managers)
        {
            var audioManager = Child<AudioManager>(managers, "AudioManager");
            // All three mixer groups are made on a single mixer instance.
            var mixer = new AudioMixer();
            EngineLoop.SetSerializedField(audioManager, "masterMixerGroup", new AudioMixerGroup(mixer));
            EngineLoop.SetSerializedField(audioManager, "musicMixerGroup", new AudioMixerGroup(mixer));
            EngineLoop.SetSerializedField(audioManager, "soundMixerGroup", new AudioMixerGroup(mixer));
            EngineLoop.SetSerializedField(audioManager, "koreographer", Child<Koreographer>(audioManager.gameObject, "Koreographer"));
            // The loop runs for channels 1 and 2. Channel 1 creates "Music1" and sets the fields
            // "musicChannel1" and "musicPlayer1", with the audio source and music player on the
            // same object.
            for (int channel = 1; channel <= 2; channel++)
            {
                GameObject music = Child(audioManager.gameObject, "Music" + channel);
                EngineLoop.SetSerializedField(audioManager, "musicChannel" + channel, music.AddComponent<AudioSource>());
                EngineLoop.SetSerializedField(audioManager, "musicPlayer" + channel, music.AddComponent<SimpleMusicPlayer>());
            }
            EngineLoop.SetSerializedField(audioManager, "backgroundSoundChannel1", Child<AudioSource>(audioManager.gameObject, "BackgroundSound"));
            // Enumerable.Range(1, 4) yields 1 to 4, giving the four sound sources "Sound1" to
            // "Sound4" in that order.
            EngineLoop.SetSerializedField(audioManager, "soundChannels", Enumerable.Range(1, 4)
                .Select(channel => Child<AudioSource>(audioManager.gameObject, "Sound" + channel)).ToList());
            var sounds = ScriptableObject.CreateInstance<GameSoundData>();
            // Every Sound and BackgroundSound value gets a clip named after the value. Adding an
            // enum member therefore adds a clip without any other change here.
            EngineLoop.SetSerializedField(sounds, "soundAudioPairs", Enum.GetValues(typeof(Sound)).Cast<Sound>()
                .Select(sound => new PairSoundAudioClip(sound, Clip(sound.ToString(), 0.5f))).ToList());
            EngineLoop.SetSerializedField(sounds, "backgroundSoundAudioPairs", Enum.GetValues(typeof(BackgroundSound)).Cast<BackgroundSound>()
                .Select(sound => new PairBackgroundSoundAudioClip(sound, Clip(sound.ToString(), 4f))).ToList());
            EngineLoop.SetSerializedField(audioManager, "gameSoundData", sounds);
            return audioManager;
        }

        private static GameModeInputConfigurationData InputConfiguration()
        {
            var data = ScriptableObject.CreateInstance<GameModeInputConfigurationData>();
            // The nested entry type is non-public, so it is found by reflection. If the name no
            // longer matches, GetNestedType returns null and Activator.CreateInstance throws.
            // Entries are kept as object for the same reason.
            Type entryType = typeof(GameModeInputConfigurationData).GetNestedType("MapCategoryConfigurationData", BindingFlags.NonPublic);
            var entries = new List<object>();
            foreach (InputGameMode mode in Enum.GetValues(typeof(InputGameMode)))
            {
                // Every mode gets Shared plus one more category. GamePlay gets [Shared, GamePlay],
                // and every other mode, Shared included, gets [Shared, SharedGUI].
                var categories = new List<InputGameMode> { InputGameMode.Shared };
                categories.Add(mode == InputGameMode.GamePlay ? InputGameMode.GamePlay : InputGameMode.SharedGUI);
                // Passing true allows the entry type's non-public parameterless constructor to be
                // used.
                object entry = Activator.CreateInstance(entryType, true);
                EngineLoop.SetSerializedField(entry, "inputGameMode", mode);
                EngineLoop.SetSerializedField(entry, "categories", categories);
                entries.Add(entry);
            }
            EngineLoop.SetSerializedField(data, "categoryConfigurations", entries);
            return data;
        }

        private static void BuildPlayerData(PlayerDataManager playerDataManager, GameObject canvas)
        {
            // Stages are read from the Stage enum once. The managers and the default save then
            // cover the same stages in the same order.
            var stages = Enum.GetValues(typeof(Stage)).Cast<Stage>().ToList();
            var stageDataManagers = stages.Select(stage =>
            {
                // Each stage gets its own manager object named after it plus "Data", for example a
                // stage value Foo gives "FooData", along with a status object tagged with that
                // stage.
                var manager = Child<StageDataManager>(playerDataManager.gameObject, stage + "Data");
                EngineLoop.SetSerializedField(manager, "stageStatusData", new StageStatusData { Stage = stage });
                return manager;
            }).ToList();
            EngineLoop.SetSerializedField(playerDataManager, "stageDataManagers", stageDataManagers);

            var defaultSave = ScriptableObject.CreateInstance<PlayerSaveData>();
            // The default save gets new StageStatusData instances, separate from the ones held by
            // the stage managers.
            EngineLoop.SetSerializedField(defaultSave, "stageStatusData", stages.Select(stage => new StageStatusData { Stage = stage }).ToList());

            // The save data manager is a plain object, not a component. It is built here and
            // handed to the player data manager as a field.
            var saveDataManager = new MultiPlatformSaveDataManager();
            EngineLoop.SetSerializedField(saveDataManager, "threadMillisecondsCheck", 10);
            EngineLoop.SetSerializedField(saveDataManager, "saveDataIconWidget", SaveDataIcon(canvas, "SaveDataIcon", 1f));
            EngineLoop.SetSerializedField(saveDataManager, "defaultPlayerSaveData", defaultSave);
            EngineLoop.SetSerializedField(playerDataManager, "saveDataManager", saveDataManager);
        }

        private static SaveDataIconWidget SaveDataIcon(GameObject parent, string name, float minimumShowTime)
        {
            GameObject icon = Child(parent, name);
            // The icon's animator is given the "Show", "Idle" and "Hide" animations. The widget is
            // added to the same object.
            AddSpriteAnimator(icon, true, "Show", "Idle", "Hide");
            var widget = icon.AddComponent<SaveDataIconWidget>();
            EngineLoop.SetSerializedField(widget, "minimumShowTimeInSeconds", minimumShowTime);
            return widget;
        }
    }
}
