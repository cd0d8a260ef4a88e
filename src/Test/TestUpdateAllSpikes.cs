/*
 * Empty component deriving from SGMonoBehaviour with no behaviour of its own.
 */
using ObveRio.Creator;

namespace ObveRio.LinkedMask.Test
{
    public class TestUpdateAllSpikes : SGMonoBehaviour
    {
        
    }
}
