namespace Rewired.Integration.UnityUI {
    /// <summary>
    /// Pointer event types
    /// </summary>
    public enum PointerEventType {
        /// <summary>
        /// Mouse event
        /// </summary>
        Mouse = 0,
        /// <summary>
        /// Touch event
        /// </summary>
        Touch = 1
    }
}
