// Stand-in for UnityEngine.CompositeCollider2D (Unity engine): the union of the colliders under its Rigidbody2D that have usedByComposite set.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class CompositeCollider2D : Collider2D
    {
        internal override Bounds WorldBounds()
        {
            List<Collider2D> parts = Parts();
            if (parts.Count == 0)
            {
                Vector3 position = transform.position;
                return new Bounds(new Vector3(position.x, position.y, position.z), Vector3.zero);
            }
            Bounds union = parts[0].WorldBounds();
            foreach (Collider2D part in parts.Skip(1))
            {
                union.Encapsulate(part.WorldBounds());
            }
            return union;
        }

        internal override void AddShapes(List<Physics2D.Shape> shapes)
        {
            foreach (Collider2D part in Parts())
            {
                part.AddShapes(shapes);
            }
        }

        // Enabled colliders on active objects at or below this one that are merged into this composite.
        private List<Collider2D> Parts()
        {
            return GetComponentsInChildren<Collider2D>()
                .Where(c => c != this && !(c is CompositeCollider2D) && c.enabled && c.usedByComposite && c.composite == this)
                .ToList();
        }
    }
}
