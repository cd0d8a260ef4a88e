/*
 * Exposes an object's current and previous 2D velocity, its collider and its position.
 */
using UnityEngine;

namespace ObveRio.Creator {
    public interface IMovableCollider {
        Vector2 GetObjectVelocity();
        Vector2 GetObjectPreviousVelocity();
        Collider2D GetObjectCollider();
        Vector3 GetPosition();
    }
}
