// Stand-in for UnityEngine.Application, Debug, Screen and QualitySettings (Unity engine): console output and kept settings.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                // Here the path comes from an environment variable or the user profile; Unity
                // picks a per-platform path.
                string path = Environment.GetEnvironmentVariable("LINKEDMASK_DATA");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".linkedmask");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string version
        {
            // The version is fixed here, whereas Unity reports the version set in the player
            // settings.
            get { return "1.0.0"; }
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL " + url);
            EngineLoop.OpenedUrls.Add(url);
        }

        public static void Quit()
        {
            Console.WriteLine("Application.Quit");
            EngineLoop.QuitRequested = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }

        /// <summary>
        /// This stub draws nothing, unlike Unity, which draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static bool fullScreen { get; set; } = true;

        public static void SetResolution(int newWidth, int newHeight, bool newFullScreen)
        {
            width = newWidth;
            height = newHeight;
            fullScreen = newFullScreen;
        }

        internal static void Reset()
        {
            SetResolution(1920, 1080, true);
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public enum KeyCode
    {
        None = 0,
        R = 114
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return EngineLoop.KeyHeld(key, false) && !EngineLoop.KeyHeld(key, true);
        }

    }
}
