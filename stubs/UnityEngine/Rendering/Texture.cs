// Stand-in for UnityEngine.Texture and Texture2D (Unity engine): a texture handle; it holds no pixels.
namespace UnityEngine
{
    public class Texture : Object
    {
        protected Texture()
        {
        }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
        }
    }
}
