namespace ObveRio.Creator {
    /// <summary>
    /// ResetState restores the last SaveState, so SaveState has to run first.
    /// </summary>
    public interface IResettable {
        /// <summary>
        /// Save the gameobject state
        /// </summary>
        void SaveState();
        /// <summary>
        /// Resets the gameobject state to the previous saved state
        /// </summary>
        void ResetState();
        /// <summary>
        /// Activates the object state to the current state of the object
        /// </summary>
        void ActivateState();
    }
}
