// Stand-in for UnityEngine.Animator (Unity engine): the played state and the float parameters, kept by hash; animates nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private Dictionary<int, float> floatParameters = new Dictionary<int, float>();
        private int playedStateHash;
        private int playedLayer;
        private float playedNormalizedTime;

        public float speed { get; set; } = 1f;

        public static int StringToHash(string name)
        {
            return NameHash.Crc32(name);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        // A normalizedTime of -infinity keeps the time of a state that is already playing, else starts it at 0.
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (!float.IsNegativeInfinity(normalizedTime))
            {
                playedNormalizedTime = normalizedTime;
            }
            else if (stateNameHash != playedStateHash)
            {
                playedNormalizedTime = 0f;
            }
            playedStateHash = stateNameHash;
            playedLayer = layer < 0 ? 0 : layer;
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(StringToHash(name), value);
        }

        public void SetFloat(int id, float value)
        {
            floatParameters[id] = value;
        }

        public float GetFloat(string name)
        {
            return GetFloat(StringToHash(name));
        }

        public float GetFloat(int id)
        {
            return floatParameters.TryGetValue(id, out float value) ? value : 0f;
        }

        // Parameter values and the played state are runtime state: a clone starts from the controller's defaults.
        internal override void OnCloned(Component source)
        {
            floatParameters = new Dictionary<int, float>();
            playedStateHash = 0;
            playedLayer = 0;
            playedNormalizedTime = 0f;
        }
    }
}
