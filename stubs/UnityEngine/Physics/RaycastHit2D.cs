// Stand-in for UnityEngine.RaycastHit2D (Unity engine): what a 2D ray or box cast hit.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        private Collider2D colliderValue;

        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance, float fraction, Vector2 centroid)
        {
            colliderValue = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
            this.fraction = fraction;
            this.centroid = centroid;
        }

        public Collider2D collider
        {
            get { return colliderValue; }
        }

        public Vector2 point { get; set; }

        public Vector2 normal { get; set; }

        public float distance { get; set; }

        public float fraction { get; set; }

        // Where the cast shape's centre was at the hit (the hit point for a ray).
        public Vector2 centroid { get; set; }

        public Transform transform
        {
            get { return colliderValue != null ? colliderValue.transform : null; }
        }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.colliderValue != null;
        }
    }
}
