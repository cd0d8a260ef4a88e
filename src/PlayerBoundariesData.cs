namespace ObveRio.LinkedMask {
    /// <summary>
    /// There is no constructor, so new NumericBoundariesData() sets every float to 0 and
    /// useCameraBorders to false. The documented 0.05 s transition defaults must be assigned by
    /// hand. Being a struct, each assignment or argument passes a separate copy.
    /// </summary>
    public struct NumericBoundariesData {
        /// <summary>
        /// Normal Top Boundary. Transition Time is 0. Example: -1
        /// </summary>
        public float topBoundary;
        /// <summary>
        /// Normal Bottom Boundary. Transition Time is 0. Example: -1
        /// </summary>
        public float bottomBoundary;
        /// <summary>
        /// Normal Left Boundary. Transition Time is 0. Example: -1
        /// </summary>
        public float leftBoundary;
        /// <summary>
        /// Normal Right Boundary. Transition Time is 0. Example: -1
        /// </summary>
        public float rightBoundary;

        /// <summary>
        /// if useCameraBorders is True, the the Numeric Boundaries from CameraBorders will be used instead. Else, leave as is.
        /// </summary>
        public bool useCameraBorders;

        /// <summary>
        /// Transition time from bottomBoundary to topBoundary, from normal numbers to Camera Levels or from CameraLevel01 to CameraLevel02. Default value 0.05f seconds
        /// </summary>
        public float topTransitionTime;
        /// <summary>
        /// Transition time from topBoundary to bottomBoundary, from Camera Levels or from CameraLevel02 to CameraLevel01 to normal numbers. Default value 0.05f seconds
        /// </summary>
        public float bottomTransitionTime;
        /// <summary>
        /// Transition time from leftBoundary to rightBoundary, from any Level, to any level. Default value 0.05f seconds
        /// </summary>
        public float leftTransitionTime;
        /// <summary>
        /// Transition time from rightBoundary to leftBoundary, from any Level, to any Level. Default value  0.05f seconds
        /// </summary>
        public float rightTransitionTime;
    }
}
