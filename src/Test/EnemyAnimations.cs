/*
 * Enemy animation states start with None at zero; the blank line adds no gap, so PreJump is five.
 */
namespace ObveRio.LinkedMask.Test
{
    public enum EnemyAnimations
    {
        None,
        Idle,
        Walk,
        Hitted,
        HittedInAir,

        PreJump,
        Jump,
        Falling,
        Running,
        WakeUp,
        Deactivated,
        Attack,
        Fly
    }
}
