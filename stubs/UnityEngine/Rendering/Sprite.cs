// Stand-in for UnityEngine.Sprite (Unity engine): a region of a texture with its pivot and scale; bounds in world units.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        private Texture2D textureValue;
        private Rect rectValue;
        private Vector2 normalizedPivot;
        private float pixelsPerUnitValue;

        private Sprite()
        {
        }

        public Texture2D texture
        {
            get { return textureValue; }
        }

        public Rect rect
        {
            get { return rectValue; }
        }

        public float pixelsPerUnit
        {
            get { return pixelsPerUnitValue; }
        }

        // Centre relative to the pivot; Unity gives sprites a depth of 0.2.
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rectValue.width / pixelsPerUnitValue, rectValue.height / pixelsPerUnitValue, 0.2f);
                var center = new Vector3((0.5f - normalizedPivot.x) * size.x, (0.5f - normalizedPivot.y) * size.y, 0f);
                return new Bounds(center, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite
            {
                textureValue = texture,
                rectValue = rect,
                normalizedPivot = pivot,
                pixelsPerUnitValue = pixelsPerUnit
            };
        }
    }
}
