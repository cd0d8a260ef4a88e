using System;
using System.IO;
using ObveRio.LinkedMask.Host;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ObveRio.LinkedMask.Tests
{
    /// <summary>
    /// Each test starts a fresh engine with its own save folder, and stops the game's save thread at the end.
    /// </summary>
    public abstract class TestGame : IDisposable
    {
        protected readonly string DataFolder;
        protected readonly StringWriter Log = new StringWriter();
        private readonly TextWriter console = Console.Out;

        protected TestGame()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "linkedmask-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("LINKEDMASK_DATA", DataFolder);
            EngineLoop.Reset();
            Console.SetOut(Log);
        }

        protected static string ActiveScene
        {
            get { return SceneManager.GetActiveScene().name; }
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
                throw new TimeoutException("Scene '" + scene + "' not reached; at '" + ActiveScene + "'");
            }
        }

        public void Dispose()
        {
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
