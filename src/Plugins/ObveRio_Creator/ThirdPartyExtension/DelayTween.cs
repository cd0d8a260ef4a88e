using DigitalRuby.Tween;

namespace ObveRio.Creator.ThirdPartyExtension
{
    // A tween that only waits: its value is false until the delay is over, then true.
    public class DelayTween : Tween<bool>
    {
        protected override bool Lerp(bool start, bool end, float progress)
        {
            return progress >= 1.0f ? end : start;
        }
    }
}
