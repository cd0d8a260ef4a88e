// Stand-in for UnityEngine.Shader (Unity engine): property names to stable ids; no shading.
namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private Shader()
        {
        }

        public static int PropertyToID(string name)
        {
            // Unity numbers property names per run, while this hash gives the same id in every
            // run.
            return NameHash.Crc32(name);
        }
    }
}
