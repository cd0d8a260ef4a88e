/*
 * Reports the spin door to the movable-collider interface: its collider, transform position and a
 * velocity the controller sets when moving it. Previous velocity returns the same value as
 * current. Initialize must run before GetObjectCollider, which reads the stored collider.
 */
using ObveRio.Creator;
using UnityEngine;

public class TestSpinDoor : SGMonoBehaviour, IMovableCollider
{
    #region Local Declaration
    PixelPerfectBoxCollider2D doorCollider = null;
    Vector2 doorVelocity = Vector2.zero;
    #endregion

    #region Public Methods
    public void Initialize(PixelPerfectBoxCollider2D doorColliderInit)
    {
        doorCollider = doorColliderInit;
    }

    /// <summary>
    /// The controller sets only unit up or down directions here; the value stays until the next
    /// call, including after the door stops.
    /// </summary>
    public void SetDoorVelocity(Vector2 velocity)
    {
        doorVelocity = velocity;
    }
    #endregion

    #region IMovableCollider
    public Vector2 GetObjectVelocity()
    {
        return doorVelocity;
    }

    public Vector2 GetObjectPreviousVelocity()
    {
        return doorVelocity;
    }

    public Collider2D GetObjectCollider()
    {
        return doorCollider.UnityBoxCollider2D;
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }
    #endregion
}
