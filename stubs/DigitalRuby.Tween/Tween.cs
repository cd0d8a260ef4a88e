// Stand-in for DigitalRuby.Tween.Tween<T>, FloatTween and Vector3Tween (DigitalRuby Tween asset): values interpolated frame by frame.
using System;
using UnityEngine;

namespace DigitalRuby.Tween
{
    // How TweenFactory advances every tween, whatever its value type.
    internal interface ITweenUpdate
    {
        object Key { get; }

        TweenState State { get; }

        int StartFrame { get; }

        void Advance();

        void Stop(TweenStopBehavior stopBehavior);
    }

    // Subclasses give the interpolation (Lerp) and are started with Start(...), which hands them to TweenFactory.
    public abstract class Tween<T> : ITween<T>, ITweenUpdate
    {
        // Frame times summed in floating point can land a hair short of the duration.
        private const double EndTolerance = 1e-5;

        private T start;
        private T end;
        private float duration;
        private double elapsed;
        private Func<float, float> scaleFunc;
        private Action<ITween<T>> progress;
        private Action<ITween<T>> completion;
        private int startFrame;

        protected Tween()
        {
            State = TweenState.Stopped;
            TimeScaledUpdate = true;
        }

        public object Key { get; private set; }

        public T CurrentValue { get; private set; }

        public float CurrentProgress { get; private set; }

        public TweenState State { get; private set; }

        // True: advances by Time.deltaTime; false: by Time.unscaledDeltaTime.
        public bool TimeScaledUpdate { get; set; }

        int ITweenUpdate.StartFrame
        {
            get { return startFrame; }
        }

        // Sets the tween up and runs it from the next frame on; a running tween with an equal non-null key is stopped.
        public void Start(object key, T start, T end, float duration, Func<float, float> scaleFunc,
            Action<ITween<T>> progress, Action<ITween<T>> completion = null)
        {
            Key = key;
            this.start = start;
            this.end = end;
            this.duration = duration;
            this.scaleFunc = scaleFunc ?? TweenScaleFunctions.Linear;
            this.progress = progress;
            this.completion = completion;
            elapsed = 0f;
            CurrentProgress = 0f;
            CurrentValue = start;
            State = TweenState.Running;
            startFrame = Time.frameCount;
            TweenFactory.AddTween(this);
        }

        public void Pause()
        {
            if (State == TweenState.Running)
            {
                State = TweenState.Paused;
            }
        }

        public void Resume()
        {
            if (State == TweenState.Paused)
            {
                State = TweenState.Running;
            }
        }

        public void Stop(TweenStopBehavior stopBehavior)
        {
            if (State == TweenState.Stopped)
            {
                return;
            }

            State = TweenState.Stopped;
            if (stopBehavior == TweenStopBehavior.Complete)
            {
                elapsed = duration;
                UpdateValue(1f);
                progress?.Invoke(this);
                completion?.Invoke(this);
            }
        }

        protected abstract T Lerp(T start, T end, float progress);

        void ITweenUpdate.Advance()
        {
            elapsed += TimeScaledUpdate ? Time.deltaTime : Time.unscaledDeltaTime;
            UpdateValue(elapsed + EndTolerance >= duration ? 1f : Mathf.Clamp01((float)(elapsed / duration)));
            progress?.Invoke(this);

            // The progress callback may have stopped or paused it.
            if (CurrentProgress >= 1f && State == TweenState.Running)
            {
                State = TweenState.Stopped;
                completion?.Invoke(this);
            }
        }

        private void UpdateValue(float newProgress)
        {
            CurrentProgress = newProgress;
            CurrentValue = Lerp(start, end, scaleFunc(newProgress));
        }
    }

    public class FloatTween : Tween<float>
    {
        protected override float Lerp(float start, float end, float progress)
        {
            return start + (end - start) * progress;
        }
    }

    public class Vector3Tween : Tween<Vector3>
    {
        protected override Vector3 Lerp(Vector3 start, Vector3 end, float progress)
        {
            return start + (end - start) * progress;
        }
    }
}
