// Stand-in for UnityEngine.CircleCollider2D (Unity engine): a circle for raycasts, point and contact tests; box casts and Distance use its bounding box.
using System.Collections.Generic;

namespace UnityEngine
{
    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        // Unity scales the radius by the larger of the x and y scales.
        internal float WorldRadius
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
            }
        }

        internal override Bounds WorldBounds()
        {
            Vector3 position = transform.position;
            Vector3 scale = transform.lossyScale;
            float diameter = WorldRadius * 2f;
            // The offset is scaled but not rotated here; Unity also rotates it with the transform.
            return new Bounds(
                new Vector3(position.x + offset.x * scale.x, position.y + offset.y * scale.y, position.z),
                new Vector3(diameter, diameter, 0f));
        }

        internal override void AddShapes(List<Physics2D.Shape> shapes)
        {
            Bounds worldBounds = WorldBounds();
            shapes.Add(Physics2D.Shape.Circle(worldBounds.center, WorldRadius));
        }
    }
}
