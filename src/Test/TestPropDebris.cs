using ObveRio.Creator;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// A loose prop piece (the mask knocked off the player by a boss cinematic): the boss attacks instantiate it,
    /// push its Rigidbody2D and play its SpriteAnimator, both on the same object; the physics does the rest.
    /// </summary>
    public class TestPropDebris : SGMonoBehaviour
    {
    }
}
