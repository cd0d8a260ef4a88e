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
            get { return "1.0.0"; }
        }

        public static bool isPlaying
        {
            get { return true; }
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

        public static void LogFormat(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }

        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 direction)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 direction, Color color)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 direction, Color color, float duration)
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
        Backspace = 8,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key)
        {
            return EngineLoop.KeyHeld(key, false);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return EngineLoop.KeyHeld(key, false) && !EngineLoop.KeyHeld(key, true);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return !EngineLoop.KeyHeld(key, false) && EngineLoop.KeyHeld(key, true);
        }
    }
}
