// Stand-in for UnityEngine.Keyframe (Unity engine): one key of an AnimationCurve.
namespace UnityEngine
{
    /// <summary>
    /// This stub has no inWeight, outWeight or weightedMode, unlike Unity's Keyframe, so every key
    /// is evaluated with plain unweighted tangents.
    /// </summary>
    public struct Keyframe
    {
        private float timeValue;
        private float valueValue;
        private float inTangentValue;
        private float outTangentValue;

        public Keyframe(float time, float value)
        {
            timeValue = time;
            valueValue = value;
            inTangentValue = 0f;
            outTangentValue = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            timeValue = time;
            valueValue = value;
            inTangentValue = inTangent;
            outTangentValue = outTangent;
        }

        public float time
        {
            get { return timeValue; }
            set { timeValue = value; }
        }

        public float value
        {
            get { return valueValue; }
            set { valueValue = value; }
        }

        public float inTangent
        {
            get { return inTangentValue; }
            set { inTangentValue = value; }
        }

        public float outTangent
        {
            get { return outTangentValue; }
            set { outTangentValue = value; }
        }
    }
}
