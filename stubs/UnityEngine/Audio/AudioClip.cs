// Stand-in for UnityEngine.AudioClip (Unity engine): a clip's name and sample layout; it holds no sound data.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private int samplesValue;
        private int frequencyValue;

        private AudioClip()
        {
        }

        public float length
        {
            get { return frequencyValue > 0 ? samplesValue / (float)frequencyValue : 0f; }
        }

        public int samples
        {
            get { return samplesValue; }
        }

        public int frequency
        {
            get { return frequencyValue; }
        }

        /// <summary>
        /// This stub ignores channels and stream; Unity keeps the channel count.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samplesValue = lengthSamples,
                frequencyValue = frequency
            };
        }
    }
}
