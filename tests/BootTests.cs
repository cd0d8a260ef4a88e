/*
 * These tests drive the game through the inherited TestGame helpers from start-up to the splash
 * screen. They check the log, where the singletons sit, how long start-up waits, how the two logos
 * fade in turn, and that reloading a scene keeps a single App.
 */
using System.Text.RegularExpressions;
using ObveRio.LinkedMask.Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace ObveRio.LinkedMask.Tests
{
    public class BootTests : TestGame
    {
        [Fact]
        public void StartUpInitializesTheGameThenAsksForTheSplashScreen()
        {
            StartGameUntil(GameHost.SplashScene);

            string log = Log.ToString();
            Assert.Contains("Finish Initializing App", log);
            Assert.Contains("Finish Initializing Game", log);
            Assert.NotNull(App.Instance);
            // GameMaster must sit under the kept App, so the root of its transform has to be App's
            // own transform.
            Assert.Same(GameMaster.Instance.gameObject.transform.root, App.Instance.transform);
            // Time.time of at least one second shows that start-up waited before it asked for the
            // splash scene.
            Assert.True(Time.time >= 1f, "the start-up screen waits before the splash screen");
        }

        [Fact]
        public void SplashFadesEachLogoInAndOutThenAsksForTheAutoSaveWarning()
        {
            StartGameUntil(GameHost.SplashScene);
            Image[] logos = { GameObject.Find("StudioLogo").GetComponent<Image>(), GameObject.Find("PublisherLogo").GetComponent<Image>() };

            // Each RunUntil takes a frame cap. The first logo must be enabled while the second is
            // still off, and its alpha starts at zero.
            EngineLoop.RunUntil(() => logos[0].enabled && !logos[1].enabled, 300);
            Assert.Equal(0f, logos[0].color.a);
            EngineLoop.RunUntil(() => logos[0].color.a >= 1f, 300);
            Assert.True(logos[0].enabled, "first logo shown");
            Assert.False(logos[1].enabled, "second logo still hidden");

            // The wait is longer here because the first logo has to fade out and be disabled
            // before the second one is enabled.
            EngineLoop.RunUntil(() => logos[1].enabled, 600);
            Assert.False(logos[0].enabled, "first logo hidden before the second one shows");

            RunUntilScene(GameHost.AutoSaveWarningScene);
        }

        [Fact]
        public void ASecondSingletonDestroysItselfAndTheFirstIsKeptAndReinitializedOnEachScene()
        {
            StartGameUntil(GameHost.SplashScene);
            App keptApp = App.Instance;

            // Reloading the start-up scene makes a second App, which has to remove itself while
            // the first one is kept.
            SceneManager.LoadScene(GameHost.StartUpScene);
            EngineLoop.Run(5);

            Assert.Same(keptApp, App.Instance);
            Assert.True(keptApp != null, "the kept App survives the scene load");
            Assert.Single(Object.FindObjectsOfType<App>());
            // Three scene initializations are expected: the start-up scene, the splash scene, and
            // the reloaded start-up scene.
            Assert.Equal(3, Regex.Matches(Log.ToString(), "Start Initializing Scene").Count);
        }
    }
}
