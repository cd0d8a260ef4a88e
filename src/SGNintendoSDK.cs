/*
 * A scene component whose Initialize method has an empty body.
 */
using ObveRio.Creator;

namespace ObveRio.LinkedMask
{
    public class SGNintendoSDK : SGMonoBehaviour
    {
        public void Initialize()
        {
        }
    }
}
