// Stand-in for UnityEngine.Animator (Unity engine): the played state, kept by hash; float parameters are not kept (nothing reads them back); animates nothing.
namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private int playedStateHash;
        private int playedLayer;
        private float playedNormalizedTime;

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
            // Nothing is animated here, and no caller reads a parameter back.
        }

        // The played state is runtime state: a clone starts from the controller's defaults.
        internal override void OnCloned(Component source)
        {
            playedStateHash = 0;
            playedLayer = 0;
            playedNormalizedTime = 0f;
        }
    }
}
