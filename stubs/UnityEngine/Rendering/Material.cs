// Stand-in for UnityEngine.Material (Unity engine): keeps the textures and texture offsets set on it; draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Textures and offsets are held in two dictionaries keyed by property id; name overloads
    /// convert through Shader.PropertyToID, and the copy constructor copies both.
    /// </summary>
    public class Material : Object
    {
        // Properties of the default sprite/UI shader, present on every material.
        private static readonly int[] ShaderPropertyIds = { Shader.PropertyToID("_MainTex"), Shader.PropertyToID("_Color") };

        private readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        private readonly Dictionary<int, Vector2> textureOffsets = new Dictionary<int, Vector2>();

        internal Material()
        {
            name = "Default-Material";
        }

        public Material(Material source)
        {
            name = source.name + " (Instance)";
            textures = new Dictionary<int, Texture>(source.textures);
            textureOffsets = new Dictionary<int, Vector2>(source.textureOffsets);
        }

        /// <summary>
        /// Here any id set on this material also counts, while Unity answers from the material's
        /// shader alone.
        /// </summary>
        public bool HasProperty(int nameID)
        {
            return System.Array.IndexOf(ShaderPropertyIds, nameID) >= 0
                || textures.ContainsKey(nameID) || textureOffsets.ContainsKey(nameID);
        }

        public void SetTexture(int nameID, Texture value)
        {
            textures[nameID] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            SetTexture(Shader.PropertyToID(name), value);
        }

        public Vector2 GetTextureOffset(int nameID)
        {
            return textureOffsets.TryGetValue(nameID, out Vector2 offset) ? offset : Vector2.zero;
        }

        public void SetTextureOffset(int nameID, Vector2 value)
        {
            textureOffsets[nameID] = value;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            SetTextureOffset(Shader.PropertyToID(name), value);
        }
    }
}
