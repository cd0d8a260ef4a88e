/*
 * Classifies characters with one bit per kind: Player is 1, NorrisChuck 2, then 1 << 2 (4) up to
 * IceBlock at 1 << 11 (2048), so kinds combine into one mask tested with bitwise AND.
 */
using System;

namespace ObveRio.LinkedMask {
    [Flags]
    public enum CharacterTypes {
        Player = 1,
        NorrisChuck = 2,
        GirlSlime = (1 << 2),
        Prop = (1 << 3),
        ElectricBossKaizo = (1 << 4),
        WakaMole = (1 << 5),
        ElementalistEye = (1 << 6),
        ElementalistGuardian = (1 << 7),
        Jujujump = (1 << 8),
        FlyFlyDude = (1 << 9),
        Crusher = (1 << 10),
        IceBlock = (1 << 11)
    }
}
