/*
 * Internal enum of seven backgrounds, where Electric1 through Electric4 take the values three to
 * six.
 */
namespace ObveRio.LinkedMask.Test
{
    internal enum TestKaizoBossBackgrounds
    {
        Idle,
        Fading,
        IdleElectric,
        Electric1,
        Electric2,
        Electric3,
        Electric4
    }
}
