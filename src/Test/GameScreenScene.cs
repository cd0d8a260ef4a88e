/*
 * Declares an empty internal class with no members or behaviour.
 */
namespace ObveRio.LinkedMask.Test
{
    class GameScreenScene
    {
    }
}
