// Stand-in for UnityEngine.AnimationCurve (Unity engine): keys evaluated by cubic Hermite interpolation of their tangents.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// This stub has no preWrapMode, postWrapMode, AddKey, MoveKey or length, unlike Unity's
    /// AnimationCurve, so a curve here cannot loop or ping-pong past its ends.
    /// </summary>
    public class AnimationCurve
    {
        private Keyframe[] sortedKeys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        // A copy of the keys, sorted by time; setting replaces them all.
        public Keyframe[] keys
        {
            get { return (Keyframe[])sortedKeys.Clone(); }
            set { sortedKeys = (value ?? new Keyframe[0]).OrderBy(key => key.time).ToArray(); }
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        // Before the first key and after the last one the curve holds the end values (Unity's default clamp wrap mode).
        public float Evaluate(float time)
        {
            if (sortedKeys.Length == 0)
            {
                return 0f;
            }
            Keyframe first = sortedKeys[0];
            Keyframe last = sortedKeys[sortedKeys.Length - 1];
            if (time <= first.time)
            {
                return first.value;
            }
            if (time >= last.time)
            {
                return last.value;
            }

            int next = 1;
            while (sortedKeys[next].time < time)
            {
                next++;
            }
            Keyframe from = sortedKeys[next - 1];
            Keyframe to = sortedKeys[next];

            float span = to.time - from.time;
            if (span <= 0f)
            {
                return to.value;
            }
            if (float.IsInfinity(from.outTangent) || float.IsInfinity(to.inTangent))
            {
                return from.value;
            }

            float t = (time - from.time) / span;
            float t2 = t * t;
            float t3 = t2 * t;
            float startTangent = from.outTangent * span;
            float endTangent = to.inTangent * span;

            return (2f * t3 - 3f * t2 + 1f) * from.value
                + (t3 - 2f * t2 + t) * startTangent
                + (-2f * t3 + 3f * t2) * to.value
                + (t3 - t2) * endTangent;
        }
    }
}
