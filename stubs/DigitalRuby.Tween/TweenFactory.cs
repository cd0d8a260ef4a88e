// Stand-in for DigitalRuby.Tween.TweenFactory (DigitalRuby Tween asset): starts tweens and advances them once per frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRuby.Tween
{
    public static class TweenFactory
    {
        private static readonly List<ITweenUpdate> tweens = new List<ITweenUpdate>();

        static TweenFactory()
        {
            EngineLoop.Updating += AdvanceTweens;
            EngineLoop.Resetting += tweens.Clear;
        }

        public static FloatTween Tween(object key, float start, float end, float duration, Func<float, float> scaleFunc,
            Action<ITween<float>> progress, Action<ITween<float>> completion = null)
        {
            var tween = new FloatTween();
            tween.Start(key, start, end, duration, scaleFunc, progress, completion);
            return tween;
        }

        public static Vector3Tween Tween(object key, Vector3 start, Vector3 end, float duration, Func<float, float> scaleFunc,
            Action<ITween<Vector3>> progress, Action<ITween<Vector3>> completion = null)
        {
            var tween = new Vector3Tween();
            tween.Start(key, start, end, duration, scaleFunc, progress, completion);
            return tween;
        }

        internal static void AddTween(ITweenUpdate tween)
        {
            if (tween.Key != null)
            {
                foreach (ITweenUpdate other in tweens.ToArray())
                {
                    if (other != tween && Equals(other.Key, tween.Key))
                    {
                        // This stub always uses DoNotModify; the asset reads this from its
                        // AddKeyStopBehavior setting, which defaults to DoNotModify.
                        other.Stop(TweenStopBehavior.DoNotModify);
                        tweens.Remove(other);
                    }
                }
            }

            if (!tweens.Contains(tween))
            {
                tweens.Add(tween);
            }
        }

        // A tween started during this frame first advances next frame.
        private static void AdvanceTweens()
        {
            int frame = Time.frameCount;
            foreach (ITweenUpdate tween in tweens.ToArray())
            {
                if (tween.State == TweenState.Running && tween.StartFrame != frame)
                {
                    tween.Advance();
                }
            }

            tweens.RemoveAll(tween => tween.State == TweenState.Stopped);
        }
    }
}
