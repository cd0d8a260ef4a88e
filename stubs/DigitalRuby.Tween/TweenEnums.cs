// Stand-in for DigitalRuby.Tween.TweenState and TweenStopBehavior (DigitalRuby Tween asset).
namespace DigitalRuby.Tween
{
    public enum TweenState
    {
        Running,
        Paused,
        Stopped
    }

    public enum TweenStopBehavior
    {
        // Stop where it is, without callbacks.
        DoNotModify,
        // Jump to the end value and run the completion callback.
        Complete
    }
}
