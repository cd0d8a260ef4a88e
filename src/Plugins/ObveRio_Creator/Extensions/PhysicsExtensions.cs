namespace ObveRio.Creator.Extensions
{
    // Named by PixelPerfectPhysics2D's `using static PhysicsExtensions;`; no member of it is called.
    public static class PhysicsExtensions
    {
    }
}
