// Stand-in for UnityEngine.BoxCollider2D (Unity engine): an axis-aligned box.
namespace UnityEngine
{
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Vector2 LocalSize
        {
            get { return size; }
        }
    }
}
