// Stand-in for UnityEngine.Renderer, SpriteRenderer and SkinnedMeshRenderer (Unity engine): visibility, material and sprite state; draws nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material materialValue;
        private bool materialIsOwnInstance;

        public bool enabled { get; set; } = true;

        // As in Unity, reading material gives this renderer its own copy of the assigned material.
        public Material material
        {
            get
            {
                if (!materialIsOwnInstance)
                {
                    materialValue = materialValue != null ? new Material(materialValue) : new Material();
                    materialIsOwnInstance = true;
                }
                return materialValue;
            }
            set
            {
                materialValue = value;
                materialIsOwnInstance = false;
            }
        }

        internal override void OnCloned(Component source)
        {
            materialIsOwnInstance = false;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public bool flipX { get; set; }
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }
}
