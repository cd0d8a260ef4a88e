// Stand-in for UnityEngine.ContactPoint2D (Unity engine): one point where two colliders touch.
namespace UnityEngine
{
    public struct ContactPoint2D
    {
        private Vector2 pointValue;
        private Vector2 normalValue;
        private Collider2D colliderValue;
        private Collider2D otherColliderValue;

        internal ContactPoint2D(Vector2 point, Vector2 normal, Collider2D collider, Collider2D otherCollider)
        {
            pointValue = point;
            normalValue = normal;
            colliderValue = collider;
            otherColliderValue = otherCollider;
        }

        public Vector2 point
        {
            get { return pointValue; }
        }

        // Points from collider towards otherCollider (out of the surface that was touched).
        public Vector2 normal
        {
            get { return normalValue; }
        }

        public Collider2D collider
        {
            get { return colliderValue; }
        }

        public Collider2D otherCollider
        {
            get { return otherColliderValue; }
        }
    }
}
