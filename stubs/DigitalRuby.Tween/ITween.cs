// Stand-in for DigitalRuby.Tween.ITween and ITween<T> (DigitalRuby Tween asset): what tween callbacks read.
namespace DigitalRuby.Tween
{
    /// <summary>
    /// This stub is empty; the library's ITween also declares Key, State and Stop.
    /// </summary>
    public interface ITween
    {
    }

    public interface ITween<T> : ITween
    {
        T CurrentValue { get; }

        float CurrentProgress { get; }
    }
}
