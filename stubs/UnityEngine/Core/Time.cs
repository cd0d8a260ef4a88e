// Stand-in for UnityEngine.Time (Unity engine): fixed 1/60 s frames, no wall clock.
namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameSeconds = 1f / 60f;

        internal static double timeValue;
        internal static double unscaledTimeValue;
        internal static double fixedTimeValue;
        internal static float deltaValue;
        internal static bool inFixedStep;

        public static float timeScale { get; set; } = 1f;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float deltaTime
        {
            get { return inFixedStep ? fixedDeltaTime : deltaValue; }
        }

        /// <summary>
        /// Always one sixtieth of a second in this stub, unlike Unity, which gives the real time
        /// measured between frames.
        /// </summary>
        public static float unscaledDeltaTime
        {
            get { return FrameSeconds; }
        }

        public static float time
        {
            get { return (float)(inFixedStep ? fixedTimeValue : timeValue); }
        }

        public static float fixedTime
        {
            get { return (float)fixedTimeValue; }
        }

        public static float unscaledTime
        {
            get { return (float)unscaledTimeValue; }
        }

        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            timeValue = unscaledTimeValue = fixedTimeValue = 0;
            deltaValue = 0f;
            inFixedStep = false;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
