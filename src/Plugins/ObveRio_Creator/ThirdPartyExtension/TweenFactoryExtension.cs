using System;
using DigitalRuby.Tween;

namespace ObveRio.Creator.ThirdPartyExtension
{
    public static class TweenFactoryExtension
    {
        //**************************************************
        // METHODS
        //**************************************************

        public static DelayTween Delay(float seconds, Action<ITween<bool>> onComplete)
        {
            return Delay(null, seconds, onComplete);
        }

        // A running delay (or other tween) with an equal non-null key is stopped first.
        public static DelayTween Delay(object key, float seconds, Action<ITween<bool>> onComplete)
        {
            var delayTween = new DelayTween();
            delayTween.Start(key, false, true, seconds, TweenScaleFunctions.Linear, null, onComplete);
            return delayTween;
        }

        public static DelayTween Delay(this float seconds, Action<ITween<bool>> onComplete, object key = null)
        {
            return Delay(key, seconds, onComplete);
        }

        // Runs the action the given number of times, evenly spread over the duration (the last time at its end).
        public static void RepeatActionTween(float duration, int times, Action action, Action<ITween<float>> onComplete)
        {
            int actionsDone = 0;
            TweenFactory.Tween(null, 0.0f, times, duration, TweenScaleFunctions.Linear,
                progress =>
                {
                    while (actionsDone < (int)progress.CurrentValue)
                    {
                        actionsDone++;
                        action();
                    }
                },
                onComplete);
        }
    }
}
