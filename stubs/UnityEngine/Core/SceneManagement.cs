// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes are names whose content the host registers.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene : IEquatable<Scene>
    {
        internal const int DontDestroyOnLoadHandle = -1;

        internal readonly int handle;
        private readonly string sceneName;

        internal Scene(int handle, string sceneName)
        {
            this.handle = handle;
            this.sceneName = sceneName;
        }

        public string name
        {
            get { return sceneName; }
        }

        public bool IsValid()
        {
            return handle != 0;
        }

        public bool Equals(Scene other)
        {
            return handle == other.handle;
        }

        public override bool Equals(object obj)
        {
            return obj is Scene other && Equals(other);
        }

        public override int GetHashCode()
        {
            return handle;
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.handle == b.handle;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.handle != b.handle;
        }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(string sceneName)
        {
            EngineLoop.RequestSceneLoad(sceneName);
        }

        public static Scene GetActiveScene()
        {
            return EngineLoop.SceneOf(EngineLoop.CurrentSceneHandle);
        }

        internal static void RaiseLoaded(Scene scene)
        {
            // The mode handed to listeners is always Single in this stub, whereas Unity passes the
            // mode the load actually used.
            sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        }

        internal static void ClearListeners()
        {
            sceneLoaded = null;
        }
    }
}
