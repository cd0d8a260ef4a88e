// Stand-in for DigitalRuby.Tween.TweenScaleFunctions (DigitalRuby Tween asset): easing curves from progress 0..1.
using System;

namespace DigitalRuby.Tween
{
    public static class TweenScaleFunctions
    {
        public static readonly Func<float, float> Linear = progress => progress;

        public static readonly Func<float, float> QuadraticEaseIn = progress => progress * progress;
    }
}
