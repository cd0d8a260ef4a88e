namespace ObveRio.Creator.Extensions
{
    // Named by PixelPerfectPhysics2D's `using CE = ColliderExtensions;`; no member of it is called.
    public static class ColliderExtensions
    {
    }
}
