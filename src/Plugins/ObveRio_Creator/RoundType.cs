/*
 * Selects a rounding mode: Floor is 0, Ceil 1 and Round 2.
 */
namespace ObveRio.Creator {
    public enum RoundType {
        Floor = 0,
        Ceil = 1,
        Round = 2
    }
}
