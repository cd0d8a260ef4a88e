// Stand-in for UnityEngine.PolygonCollider2D (Unity engine): its points are kept; rays see its edges, box casts and contacts its bounding box.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class PolygonCollider2D : Collider2D
    {
        // Default: a unit square (Unity starts from the sprite outline or a default pentagon).
        private Vector2[] pointsValue =
        {
            new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f)
        };

        // A copy of the local points; setting replaces them.
        public Vector2[] points
        {
            get { return (Vector2[])pointsValue.Clone(); }
            set { pointsValue = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        internal override Vector2 LocalCenter
        {
            get
            {
                GetPointRange(out Vector2 min, out Vector2 max);
                return offset + (min + max) / 2f;
            }
        }

        internal override Vector2 LocalSize
        {
            get
            {
                GetPointRange(out Vector2 min, out Vector2 max);
                return max - min;
            }
        }

        internal override void AddShapes(List<Physics2D.Shape> shapes)
        {
            if (pointsValue.Length < 3)
            {
                base.AddShapes(shapes);
                return;
            }
            Vector3 position = transform.position;
            Vector3 scale = transform.lossyScale;
            shapes.Add(Physics2D.Shape.Polygon(pointsValue
                .Select(point => new Vector2(position.x + (offset.x + point.x) * scale.x, position.y + (offset.y + point.y) * scale.y))
                .ToArray()));
        }

        private void GetPointRange(out Vector2 min, out Vector2 max)
        {
            if (pointsValue.Length == 0)
            {
                min = max = Vector2.zero;
                return;
            }
            min = max = pointsValue[0];
            foreach (Vector2 point in pointsValue)
            {
                min = new Vector2(Mathf.Min(min.x, point.x), Mathf.Min(min.y, point.y));
                max = new Vector2(Mathf.Max(max.x, point.x), Mathf.Max(max.y, point.y));
            }
        }
    }
}
