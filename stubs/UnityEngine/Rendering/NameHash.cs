// Stand-in support for Animator.StringToHash and Shader.PropertyToID (Unity engine): a stable CRC-32 of a name.
namespace UnityEngine
{
    internal static class NameHash
    {
        internal static int Crc32(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (char character in name)
            {
                crc ^= character;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return unchecked((int)~crc);
        }
    }
}
