// Stand-in for UnityEngine.Collision2D (Unity engine): what OnCollisionEnter2D/Stay2D/Exit2D receive.
namespace UnityEngine
{
    public class Collision2D
    {
        private readonly ContactPoint2D[] contactPoints;

        // collider: the other object's collider; otherCollider: the receiver's own.
        internal Collision2D(Collider2D collider, Collider2D otherCollider, ContactPoint2D[] contactPoints)
        {
            this.collider = collider;
            this.otherCollider = otherCollider;
            this.contactPoints = contactPoints;
        }

        public Collider2D collider { get; }

        public Collider2D otherCollider { get; }

        // Copies as many contacts as fit and returns how many were copied.
        public int GetContacts(ContactPoint2D[] contacts)
        {
            int count = System.Math.Min(contacts.Length, contactPoints.Length);
            System.Array.Copy(contactPoints, contacts, count);
            return count;
        }
    }
}
