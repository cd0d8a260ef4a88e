// Stand-in for UnityEngine.Sprite (Unity engine): a region of a texture with its pivot and scale; bounds in world units.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        private Rect rectValue;
        private Vector2 normalizedPivot;
        private float pixelsPerUnitValue;

        private Sprite()
        {
        }

        public Rect rect
        {
            get { return rectValue; }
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
                rectValue = rect,
                normalizedPivot = pivot,
                pixelsPerUnitValue = pixelsPerUnit
            };
        }
    }
}
