/*
 * Three hit animation values, Hit, HitBlocked and PlayerHitted, are implicitly numbered zero to
 * two.
 */
namespace ObveRio.LinkedMask.Test
{
    public enum HitAnimations
    {
        Hit,
        HitBlocked,
        PlayerHitted
    }
}
