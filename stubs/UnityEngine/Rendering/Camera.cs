// Stand-in for UnityEngine.Camera (Unity engine): the main camera lookup and projection settings; renders nothing.
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public static Camera main
        {
            get { return EngineLoop.LiveComponents<Camera>().FirstOrDefault(camera => camera.CompareTag("MainCamera")); }
        }

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
    }
}
