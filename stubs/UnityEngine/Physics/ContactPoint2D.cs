// Stand-in for UnityEngine.ContactPoint2D (Unity engine): one point where two colliders touch.
namespace UnityEngine
{
    public struct ContactPoint2D
    {
        private Vector2 pointValue;

        internal ContactPoint2D(Vector2 point)
        {
            pointValue = point;
        }

        public Vector2 point
        {
            get { return pointValue; }
        }
    }
}
