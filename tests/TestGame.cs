using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ObveRio.Creator;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.Host;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Test;
using Rewired;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace ObveRio.LinkedMask.Tests
{
    /// <summary>
    /// Each test starts a fresh engine with its own save folder, and stops the game's save thread at the end.
    /// </summary>
    public abstract class TestGame : IDisposable
    {
        /// <summary>
        /// Rewired action ids. InputState is driven through these, not through device input.
        /// </summary>
        protected const int MoveHorizontal = RewiredConsts.Action.Shared.MOVE_HORIZONTAL;
        protected const int MoveVertical = RewiredConsts.Action.Shared.MOVE_VERTICAL;
        protected const int Select = RewiredConsts.Action.SharedGUI.SELECT;
        protected const int Jump = RewiredConsts.Action.GamePlay.JUMP;

        private const string TestRoomScene = "TestRoom";

        /// <summary>
        /// Each test gets its own folder: a GUID in "N" form, 32 hex digits, under the temp path.
        /// </summary>
        protected readonly string DataFolder;
        protected readonly StringWriter Log = new StringWriter();
        private readonly TextWriter console = Console.Out;

        protected TestGame()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "linkedmask-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("LINKEDMASK_DATA", DataFolder);
            EngineLoop.Reset();
            // Console output is captured into Log, which ShowTitle, OpenScene and BossAttacks
            // search.
            Console.SetOut(Log);
        }

        protected static string ActiveScene
        {
            get { return SceneManager.GetActiveScene().name; }
        }

        protected static PlayerDataManager Data
        {
            get { return PlayerDataManager.Instance; }
        }

        /// <summary>
        /// Looked up again on every access, so a player replaced by a scene load is always the
        /// current one. It is null when none is active.
        /// </summary>
        protected static Player Player
        {
            get { return Object.FindObjectOfType<Player>(); }
        }

        protected static Vector2 PlayerPixels
        {
            get { return Player.transform.position * GameHost.PixelsPerUnit; }
        }

        protected static string PlayerClip
        {
            get { return Player.Animator.GetComponent<SpriteAnimator>().CurrentAnimationName; }
        }

        /// <summary>The attacks the host reported the boss starting, in order.</summary>
        protected List<string> BossAttacks
        {
            get
            {
                // From a line like "== Boss Slam at (10, 0)" the third word, "Slam", is taken.
                return Log.ToString().Split('\n').Where(line => line.StartsWith("== Boss ") && line.Contains(" at ("))
                    .Select(line => line.Split(' ')[2]).ToList();
            }
        }

        /// <summary>Starts the game as the program does and runs until the given scene is shown.</summary>
        protected static void StartGameUntil(string scene, int maxFrames = 1200)
        {
            GameHost.Start();
            RunUntilScene(scene, maxFrames);
        }

        protected static void RunUntilScene(string scene, int maxFrames = 1200)
        {
            if (!EngineLoop.RunUntil(() => ActiveScene == scene, maxFrames))
            {
                // The message names the scene actually reached, to show where the flow stopped.
                throw new TimeoutException("Scene '" + scene + "' not reached; at '" + ActiveScene + "'");
            }
        }

        /// <summary>Starts the game, runs until the title screen is initialized, and creates slot 1.</summary>
        protected void ShowTitle()
        {
            StartGameUntil(GameHost.TitleScene);
            EngineLoop.RunUntil(() => Log.ToString().Contains("Finish Initializing Scene: TitleScreen"), 60);
            Data.CreateSlot(1);
        }

        /// <summary>
        /// Enters a small stage section of the test's own: what every section holds (engine, HUD, camera, checkpoint
        /// controller, player at start) plus a checkpoint around the start and the level the test adds. It is entered
        /// as when coming back from the sword room, so play starts without the stage intro.
        /// </summary>
        protected static void EnterTestRoom(Vector2Int start, Action<GameHost.StageSectionScene> addLevel)
        {
            // The builder runs when the scene loads. The start checkpoint is 32 wide and centred
            // on start, e.g. start x 112 gives 96..128.
            EngineLoop.RegisterScene(TestRoomScene, () =>
            {
                GameHost.StageSectionScene scene = GameHost.BuildStageSection(Stage.Tower1, StageSection.Start, start, new Rect(-192, -96, 1344, 320));
                GameHost.AddCheckpoint(scene, "StartCheckpoint", new Rect(start.x - 16, start.y, 32, 32), start, 0, scene.StartingCameraBoundaries);
                addLevel(scene);
            });
            // The Sword section as the previous one is what enters the room without the stage
            // intro.
            Data.SetForNewStage(Stage.Tower1, StageSection.Sword);
            SceneManager.LoadScene(TestRoomScene);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("HUD") != null, 300), "play starts");
        }

        /// <summary>Boots the game and enters a test room (see EnterTestRoom).</summary>
        protected void EnterRoom(Vector2Int start, Action<GameHost.StageSectionScene> addLevel)
        {
            ShowTitle();
            EnterTestRoom(start, addLevel);
        }

        /// <summary>Opens the scene by name, as the program does, and runs until the game has initialized it.</summary>
        protected void OpenScene(string scene)
        {
            GameHost.Start(scene);
            Assert.True(EngineLoop.RunUntil(() => Log.ToString().Contains("Finish Initializing Scene: " + scene), 60), scene + " initialized");
            // One more frame so the scene's first update has run before the test acts.
            EngineLoop.Step();
        }

        /// <summary>Ground with its top at y 0 from fromX to toX (pixels).</summary>
        protected static void Floor(GameHost.StageSectionScene scene, int fromX, int toX)
        {
            // The rect spans y -32 to 0. For example, fromX -192 and toX 576 make it 768 wide.
            GameHost.AddTerrain(scene.GameArea, "Floor", new Rect(fromX, -32, toX - fromX, 32));
        }

        /// <summary>Enters a section of the stage from the previous one, as the game's flow does.</summary>
        protected static void EnterSection(Stage stage, StageSection previous, StageSection section, string scene)
        {
            Data.SetForNewStage(stage, previous);
            GameMaster.Instance.SceneScreensManager.ShowScreen(stage, section);
            RunUntilScene(scene);
        }

        /// <summary>The piece's position in pixels.</summary>
        protected static Vector2 Pixels(Component piece)
        {
            return piece.transform.position * GameHost.PixelsPerUnit;
        }

        protected static void TeleportPlayer(int x)
        {
            // Always at y 0, the top of the floors these tests build.
            Player.PlayerMovement.PixelPhysics2D.TeleportTo(GameHost.PixelPosition(x, 0));
        }

        /// <summary>Walks the player right (or left) until its x passes the given pixel.</summary>
        protected static void WalkTo(float x, int maxFrames = 180)
        {
            // The direction is fixed once, so the walk does not turn back on overshoot.
            bool right = x > PlayerPixels.x;
            Hold(MoveHorizontal, right ? 1f : -1f);
            Assert.True(EngineLoop.RunUntil(() => right ? PlayerPixels.x >= x : PlayerPixels.x <= x, maxFrames), "walked to " + x);
            Release(MoveHorizontal);
        }

        /// <summary>Sets the attacks that may follow the attack, each with its weight.</summary>
        protected static void FollowedBy(TestBossAttack attack, params (TestBossAttack next, float weight)[] nextAttacks)
        {
            // Replaces the attack's whole follow-up list.
            EngineLoop.SetSerializedField(attack, "attacksSet", nextAttacks.Select(next => new WeightedBossAttack { Weight = next.weight, Element = next.next }).ToList());
        }

        /// <summary>
        /// With a boss fight started on its cinematic attack: the player owning the first mask, the attack hits it (the
        /// message), its mask falls as debris beside a dummy of the player, the cinematic shows with the boss gone, and the
        /// player respawns at the arena's start without a death, the cinematic gone and the boss back.
        /// </summary>
        protected void AssertTheCinematicAttackEndsInTheSilentDeathOfThePlayer(string hit, int framesToTheCinematic)
        {
            Player player = Player;
            TestKaizoBoss boss = Object.FindObjectOfType<TestKaizoBoss>();
            // The mask must be owned before the hit for the cinematic path to be taken.
            player.UnlockMask(TowerMask.Mask1);

            Assert.True(EngineLoop.RunUntil(() => !player.gameObject.activeSelf, 180), hit);
            Assert.NotNull(Object.FindObjectOfType<TestPropDebris>());
            Assert.NotNull(GameObject.Find("PlayerDummy(Clone)"));
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("CinematicAttack(Clone)") != null, framesToTheCinematic), "the cinematic shows");
            Assert.False(boss.gameObject.activeInHierarchy);

            Assert.True(EngineLoop.RunUntil(() => player.gameObject.activeSelf, 600), "the player respawns");
            // A "Player Dead" log line would mean a normal death instead of the silent one.
            Assert.DoesNotContain("Player Dead", Log.ToString());
            Assert.Equal(new Vector2(64, 0), PlayerPixels);
            Assert.Null(GameObject.Find("CinematicAttack(Clone)"));
            Assert.True(boss.gameObject.activeInHierarchy);
        }

        /// <summary>
        /// The axis stays at this value across frames until Release.
        /// </summary>
        protected static void Hold(int action, float axis = 1f)
        {
            InputState.SetAxis(action, axis);
        }

        protected static void Release(int action)
        {
            InputState.SetAxis(action, 0f);
        }

        /// <summary>Holds the action (a button, or an axis side) for one frame, then lets it go for one frame.</summary>
        protected static void Press(int action, float axis = 1f)
        {
            // Two frames in all: one held, one released, so a later Press counts as a new press.
            Hold(action, axis);
            EngineLoop.Step();
            Release(action);
            EngineLoop.Step();
        }

        /// <summary>Runs the frames and returns the player's highest feet height in pixels.</summary>
        protected static float HighestDuring(int frames)
        {
            // MinValue lets the first frame's height win. With zero frames it is returned as is.
            float highest = float.MinValue;
            for (int frame = 0; frame < frames; frame++)
            {
                EngineLoop.Step();
                highest = Mathf.Max(highest, PlayerPixels.y);
            }
            return highest;
        }

        protected static bool IsSoundPlaying(Sound sound)
        {
            // A sound counts only while it is playing, matched by clip name against the enum name.
            return Object.FindObjectsOfType<AudioSource>().Any(source => source.isPlaying && source.clip != null && source.clip.name == sound.ToString());
        }

        protected static float MixerVolume(string parameter)
        {
            // A private field read by reflection: if it is renamed, GetField returns null and
            // GetValue throws.
            var group = (AudioMixerGroup)typeof(AudioManager)
                .GetField("masterMixerGroup", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GameMaster.Instance.AudioManager);
            group.audioMixer.GetFloat(parameter, out float volume);
            return volume;
        }

        public void Dispose()
        {
            // The engine is reset before the folder is deleted, and output goes back to the
            // console saved at construction.
            EngineLoop.Reset();
            Console.SetOut(console);
            Environment.SetEnvironmentVariable("LINKEDMASK_DATA", null);
            if (Directory.Exists(DataFolder))
            {
                Directory.Delete(DataFolder, true);
            }
        }
    }
}
