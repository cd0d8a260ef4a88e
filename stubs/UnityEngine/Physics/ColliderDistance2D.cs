// Stand-in for UnityEngine.ColliderDistance2D (Unity engine): the gap between two colliders' world boxes.
namespace UnityEngine
{
    public struct ColliderDistance2D
    {
        // Negative when the colliders overlap (then it is the depth along the axis of least overlap).
        public float distance { get; set; }

        public bool isValid { get; set; }

        public Vector2 pointA { get; set; }

        public Vector2 pointB { get; set; }

        // Moving collider A by normal * distance makes the two just touch.
        public Vector2 normal { get; set; }

        internal static ColliderDistance2D Between(Bounds a, Bounds b)
        {
            Vector2 aMin = a.min;
            Vector2 aMax = a.max;
            Vector2 bMin = b.min;
            Vector2 bMax = b.max;
            float gapX = Mathf.Max(bMin.x - aMax.x, aMin.x - bMax.x);
            float gapY = Mathf.Max(bMin.y - aMax.y, aMin.y - bMax.y);
            var result = new ColliderDistance2D { isValid = true };

            if (gapX < 0f && gapY < 0f)
            {
                // Overlapping: push out along the axis of least overlap.
                Vector2 center = new Vector2(
                    (Mathf.Max(aMin.x, bMin.x) + Mathf.Min(aMax.x, bMax.x)) / 2f,
                    (Mathf.Max(aMin.y, bMin.y) + Mathf.Min(aMax.y, bMax.y)) / 2f);
                if (gapX >= gapY)
                {
                    bool bIsRight = b.center.x >= a.center.x;
                    result.normal = bIsRight ? Vector2.right : Vector2.left;
                    result.pointA = new Vector2(bIsRight ? aMax.x : aMin.x, center.y);
                    result.pointB = new Vector2(bIsRight ? bMin.x : bMax.x, center.y);
                    result.distance = gapX;
                }
                else
                {
                    bool bIsAbove = b.center.y >= a.center.y;
                    result.normal = bIsAbove ? Vector2.up : Vector2.down;
                    result.pointA = new Vector2(center.x, bIsAbove ? aMax.y : aMin.y);
                    result.pointB = new Vector2(center.x, bIsAbove ? bMin.y : bMax.y);
                    result.distance = gapY;
                }
                return result;
            }

            // Apart or touching: the nearest points of the two boxes.
            float pointAX = Mathf.Clamp((Mathf.Max(aMin.x, bMin.x) + Mathf.Min(aMax.x, bMax.x)) / 2f, aMin.x, aMax.x);
            float pointAY = Mathf.Clamp((Mathf.Max(aMin.y, bMin.y) + Mathf.Min(aMax.y, bMax.y)) / 2f, aMin.y, aMax.y);
            Vector2 onA = new Vector2(pointAX, pointAY);
            Vector2 onB = new Vector2(Mathf.Clamp(onA.x, bMin.x, bMax.x), Mathf.Clamp(onA.y, bMin.y, bMax.y));
            onA = new Vector2(Mathf.Clamp(onB.x, aMin.x, aMax.x), Mathf.Clamp(onB.y, aMin.y, aMax.y));
            result.pointA = onA;
            result.pointB = onB;
            result.distance = Vector2.Distance(onA, onB);
            result.normal = result.distance > 0f ? (onB - onA) / result.distance : Vector2.zero;
            return result;
        }
    }
}
