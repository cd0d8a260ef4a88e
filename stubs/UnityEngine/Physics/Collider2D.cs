// Stand-in for UnityEngine.Collider2D (Unity engine): a 2D shape seen by Physics2D; rotation is ignored (axis-aligned), transforms count at once (as with autoSyncTransforms).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }

        public Vector2 offset { get; set; }

        public bool usedByComposite { get; set; }

        public PhysicsMaterial2D sharedMaterial { get; set; }

        // The Rigidbody2D on this object or the nearest parent.
        public Rigidbody2D attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody2D>(); }
        }

        // The CompositeCollider2D on the attached Rigidbody2D's object, if any.
        public CompositeCollider2D composite
        {
            get
            {
                Rigidbody2D body = attachedRigidbody;
                return body == null ? null : body.GetComponent<CompositeCollider2D>();
            }
        }

        // World axis-aligned box; empty (zero centre and size) while the collider is disabled or its object inactive, as in Unity.
        public Bounds bounds
        {
            get { return isActiveAndEnabled ? WorldBounds() : new Bounds(Vector3.zero, Vector3.zero); }
        }

        // Measured between the two colliders' world boxes; negative when they overlap.
        public ColliderDistance2D Distance(Collider2D collider)
        {
            if (collider == null || !isActiveAndEnabled || !collider.isActiveAndEnabled)
            {
                return new ColliderDistance2D();
            }
            return ColliderDistance2D.Between(WorldBounds(), collider.WorldBounds());
        }

        // Centre and size of the shape before the transform's scale, around the object's position.
        internal virtual Vector2 LocalCenter
        {
            get { return offset; }
        }

        internal virtual Vector2 LocalSize
        {
            get { return Vector2.zero; }
        }

        internal virtual Bounds WorldBounds()
        {
            Vector3 position = transform.position;
            Vector3 scale = transform.lossyScale;
            Vector2 localCenter = LocalCenter;
            Vector2 localSize = LocalSize;
            return new Bounds(
                new Vector3(position.x + localCenter.x * scale.x, position.y + localCenter.y * scale.y, position.z),
                new Vector3(Mathf.Abs(localSize.x * scale.x), Mathf.Abs(localSize.y * scale.y), 0f));
        }

        internal virtual void AddShapes(List<Physics2D.Shape> shapes)
        {
            shapes.Add(Physics2D.Shape.Box(WorldBounds()));
        }

        internal List<Physics2D.Shape> Shapes()
        {
            var shapes = new List<Physics2D.Shape>();
            AddShapes(shapes);
            return shapes;
        }

        // Colliders merged into a composite are seen through it; a body with simulated off hides its colliders.
        internal bool TakesPartInPhysics
        {
            get
            {
                if (usedByComposite && !(this is CompositeCollider2D) && composite != null)
                {
                    return false;
                }
                Rigidbody2D body = attachedRigidbody;
                return body == null || body.simulated;
            }
        }
    }
}
