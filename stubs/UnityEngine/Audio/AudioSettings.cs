// Stand-in for UnityEngine.AudioSettings (Unity engine): the audio clock, here the unscaled game time since EngineLoop.Reset().
namespace UnityEngine
{
    public static class AudioSettings
    {
        public static double dspTime
        {
            get { return Time.unscaledTimeValue; }
        }
    }
}
