// Stand-in for UnityEngine.Material (Unity engine): keeps the textures, texture offsets and floats set on it; draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        // Properties of the default sprite/UI shader, present on every material.
        private static readonly int[] ShaderPropertyIds = { Shader.PropertyToID("_MainTex"), Shader.PropertyToID("_Color") };

        private readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        private readonly Dictionary<int, Vector2> textureOffsets = new Dictionary<int, Vector2>();
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        internal Material()
        {
            name = "Default-Material";
        }

        public Material(Material source)
        {
            name = source.name + " (Instance)";
            textures = new Dictionary<int, Texture>(source.textures);
            textureOffsets = new Dictionary<int, Vector2>(source.textureOffsets);
            floats = new Dictionary<int, float>(source.floats);
        }

        public bool HasProperty(int nameID)
        {
            return System.Array.IndexOf(ShaderPropertyIds, nameID) >= 0
                || textures.ContainsKey(nameID) || textureOffsets.ContainsKey(nameID) || floats.ContainsKey(nameID);
        }

        public bool HasProperty(string name)
        {
            return HasProperty(Shader.PropertyToID(name));
        }

        public void SetTexture(int nameID, Texture value)
        {
            textures[nameID] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            SetTexture(Shader.PropertyToID(name), value);
        }

        public Texture GetTexture(int nameID)
        {
            return textures.TryGetValue(nameID, out Texture value) ? value : null;
        }

        public Texture GetTexture(string name)
        {
            return GetTexture(Shader.PropertyToID(name));
        }

        public void SetTextureOffset(int nameID, Vector2 value)
        {
            textureOffsets[nameID] = value;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            SetTextureOffset(Shader.PropertyToID(name), value);
        }

        public Vector2 GetTextureOffset(int nameID)
        {
            return textureOffsets.TryGetValue(nameID, out Vector2 value) ? value : Vector2.zero;
        }

        public Vector2 GetTextureOffset(string name)
        {
            return GetTextureOffset(Shader.PropertyToID(name));
        }

        public void SetFloat(int nameID, float value)
        {
            floats[nameID] = value;
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(Shader.PropertyToID(name), value);
        }

        public float GetFloat(int nameID)
        {
            return floats.TryGetValue(nameID, out float value) ? value : 0f;
        }

        public float GetFloat(string name)
        {
            return GetFloat(Shader.PropertyToID(name));
        }
    }
}
