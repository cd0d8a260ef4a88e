/*
 * Outcomes returned by IHittable.TakeDamage, numbered upward from Hit at 0.
 */
namespace ObveRio.LinkedMask {
    public enum TestCharacterHitState {
        Hit = 0,
        Block,
        Dead,
        Immune,
        Prop, NotKilled, Killed, BlockedByAdversary, KilledAdversary
    }
}
