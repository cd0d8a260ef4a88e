/*
 * Fourteen weapon animation values, numbered zero to thirteen; a suffix digit is not the value, so
 * Idle1 is one but FirstAttack1 is five.
 */
namespace ObveRio.LinkedMask.Test
{
    public enum WeaponAnimations
    {
        Idle,
        Idle1,
        Idle2,
        Idle3,
        FirstAttack,
        FirstAttack1,
        FirstAttack2,
        FirstAttack3,
        FirstAttackPullback,
        NormalAttack,
        NormalAttackPullback,
        Attack,
        Start,
        End
    }
}
