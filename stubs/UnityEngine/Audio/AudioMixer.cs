// Stand-in for UnityEngine.Audio.AudioMixer and AudioMixerGroup (Unity engine): exposed parameters kept by name; nothing is mixed.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> exposedParameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            exposedParameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return exposedParameters.TryGetValue(name, out value);
        }
    }

    public class AudioMixerGroup : Object
    {
        private readonly AudioMixer audioMixerValue;

        // Stand-in only: Unity makes groups in the mixer asset; the host and the tests make them here.
        public AudioMixerGroup(AudioMixer audioMixer)
        {
            audioMixerValue = audioMixer;
        }

        public AudioMixer audioMixer
        {
            get { return audioMixerValue; }
        }
    }
}
