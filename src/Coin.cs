/*
 * Names five coins, numbered 0 to 4 in declared order.
 */
namespace ObveRio.LinkedMask {
    public enum Coin {
        Coin1 = 0,
        Coin2,
        Coin3,
        Coin4,
        Coin5
    }
}
