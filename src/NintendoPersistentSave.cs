/*
 * Declares an empty class with no members, state or behaviour.
 */
namespace ObveRio.LinkedMask
{
    public class NintendoPersistentSave
    {
    }
}
