/*
 * A Serializable subclass with no members that binds Weighted to TestBossAttack.
 */
using ObveRio.Creator;

namespace ObveRio.LinkedMask.Test
{
    [System.Serializable]
    public class WeightedBossAttack : Weighted<TestBossAttack>
    {
    }
}
