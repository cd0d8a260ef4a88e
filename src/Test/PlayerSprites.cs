/*
 * In PlayerSpriteCollection, Normal is zero, Raid is one, and Mask1 through Mask6 take two to
 * seven.
 */
namespace ObveRio.LinkedMask.Test
{
    public enum PlayerSpriteCollection
    {
        Normal,
        Raid,
        Mask1,
        Mask2,
        Mask3,
        Mask4,
        Mask5,
        Mask6
    }
}
