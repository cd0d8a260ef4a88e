/*
 * Three texture states, Idle, Fade and Dark, are implicitly numbered zero to two.
 */
namespace ObveRio.LinkedMask.Test
{
    public enum TestElectricGearTextures
    {
        Idle,
        Fade,
        Dark
    }
}
