/*
 * Lists three checkpoint animation states, numbered implicitly from zero: Idle, IdleToSave, Save.
 */
namespace ObveRio.LinkedMask.Test
{
    public enum CheckPointAnimation
    {
        Idle,
        IdleToSave,
        Save
    }
}
