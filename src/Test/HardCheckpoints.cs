/*
 * Six checkpoints are numbered in declaration order, from Entrance at zero to Back at five.
 */
namespace ObveRio.LinkedMask.Test
{
    public enum HardCheckpoints
    {
        Entrance,
        Puzzle,
        Kaizo,
        HandRoom,
        LastCorridor,
        Back
    }
}
