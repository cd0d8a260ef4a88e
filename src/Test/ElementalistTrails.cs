/*
 * Six values, Tower1 to Tower6, are implicitly numbered zero through five, not one through six.
 */
namespace ObveRio.LinkedMask.Test
{
    public enum ElementalistTrails
    {
        Tower1,
        Tower2,
        Tower3,
        Tower4,
        Tower5,
        Tower6
    }
}
