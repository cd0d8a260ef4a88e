/*
 * Numbers player weapons: None is 0, then Orb and Weapon1 to Weapon6 take 1 to 7.
 */
namespace ObveRio.LinkedMask {
    public enum PlayerWeapon {
        None = 0,
        Orb,
        Weapon1,
        Weapon2,
        Weapon3,
        Weapon4,
        Weapon5,
        Weapon6
    }
}
