/*
 * Boss attack effects start with None at zero, and name digits differ from values: Attack3 is two.
 */
namespace ObveRio.LinkedMask.Test
{
    public enum TestBossAttackEffects
    {
        None,
        Attack2Blink,
        Attack3,
        Attack4,
        Attack4Hit,
        PreAttack6,
        Attack6,
        BoostEffect,
        BoostEffectHorizontal
    }
}
