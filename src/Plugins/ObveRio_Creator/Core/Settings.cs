namespace ObveRio.Creator
{
    /// <summary>
    /// A settings asset reachable from anywhere: Instance is the asset of that type enabled last.
    /// </summary>
    public abstract class Settings<T> : SGScriptableObject where T : Settings<T>
    {
        //**************************************************
        // PROPERTIES
        //**************************************************

        public static T Instance { get; private set; }

        //**************************************************
        // METHODS
        //**************************************************

        private void OnEnable()
        {
            Instance = (T)this;
        }
    }
}
