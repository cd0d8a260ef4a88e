/*
 * Numbers tower masks: None is 0, then Mask1 to Mask6 take 1 to 6.
 */
namespace ObveRio.LinkedMask {
    public enum TowerMask {
        None = 0,
        Mask1,
        Mask2,
        Mask3,
        Mask4,
        Mask5,
        Mask6
    }
}
