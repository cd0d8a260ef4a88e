using UnityEngine.SceneManagement;

namespace ObveRio.Creator
{
    /// <summary>
    /// One instance kept across scenes. The first instance that calls CheckInstance is kept (its root object is not
    /// destroyed on scene loads), is initialized once and then on every scene load; any later instance destroys itself.
    /// </summary>
    public abstract class GlobalSingleton<T> : SGMonoBehaviour where T : GlobalSingleton<T>
    {
        //**************************************************
        // FIELDS
        //**************************************************

        private static T instance;

        //**************************************************
        // PROPERTIES
        //**************************************************

        public static T Instance
        {
            get { return instance; }
        }

        //**************************************************
        // METHODS
        //**************************************************

        /// <summary>
        /// Keeps this object as the instance if there is none yet, destroys it if another one is kept.
        /// Calling it again from the kept instance does nothing.
        /// </summary>
        protected void CheckInstance()
        {
            if (ReferenceEquals(instance, this))
            {
                return;
            }

            if (instance != null)
            {
                Destroy(gameObject);
                return;
            }

            instance = (T)this;
            DontDestroyOnLoad(transform.root.gameObject);
            SceneManager.sceneLoaded += SceneLoadedHandler;

            InitializeInstance();
        }

        /// <summary>
        /// Called once, when this object becomes the instance.
        /// </summary>
        protected abstract void InitializeInstance();

        /// <summary>
        /// Called on every scene load after this object became the instance.
        /// </summary>
        protected abstract void InitializeOnScene(Scene scene, LoadSceneMode loadSceneMode);

        /// <summary>
        /// Called when the kept instance is destroyed.
        /// </summary>
        protected virtual void OnDestroyInGame()
        {
        }

        private void SceneLoadedHandler(Scene scene, LoadSceneMode loadSceneMode)
        {
            if (this == null)
            {
                SceneManager.sceneLoaded -= SceneLoadedHandler;
                return;
            }

            InitializeOnScene(scene, loadSceneMode);
        }

        private void OnDestroy()
        {
            if (!ReferenceEquals(instance, this))
            {
                return;
            }

            SceneManager.sceneLoaded -= SceneLoadedHandler;

            OnDestroyInGame();

            instance = null;
        }
    }
}
