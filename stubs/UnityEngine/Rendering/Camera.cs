// Stand-in for UnityEngine.Camera (Unity engine): the main camera lookup; renders nothing.
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public static Camera main
        {
            get { return EngineLoop.LiveComponents<Camera>().FirstOrDefault(camera => camera.CompareTag("MainCamera")); }
        }
    }
}
