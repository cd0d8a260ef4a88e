/*
 * Lists three sprite variants, Type1 to Type3, whose implicit values are zero to two.
 */
namespace ObveRio.LinkedMask.Test
{
    public enum ChekpointSprite
    {
        Type1,
        Type2,
        Type3
    }
}
