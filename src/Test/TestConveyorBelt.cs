/*
 * Simulates a conveyor belt platform. Objects attach by subscribing a move callback, and every
 * physics step the belt invokes all callbacks with its current velocity, itself and true. The
 * velocity comes from the current direction and speed, which Start and ResetState restore from the
 * inspector values, and each change also restarts the tile animations.
 */
using System;
using System.Collections.Generic;
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
public class TestConveyorBelt : SGMonoBehaviour, IPlatformable, IResettable
{
    [HeaderAttribute("Components")]
    [SerializeField]
    [ReadOnly]
    private List<SpriteAnimator> beltTiles;
    [SerializeField] private PixelPerfectBoxCollider2D beltCollider;
    [SerializeField] [NonNegative] private float movementSpeed;
    [SerializeField] private BeltDirections initialDirection;

    private Action<Vector2, IPlatformable, bool> onMoveAttachedObjects;
    private Vector2 currentVelocity;
    private BeltDirections currentDirection;
    private float currentMovementSpeed;

    private void Start()
    {
        ResetState();
    }

    private void UpdateVelocity()
    {
        // A speed of 2 with Left gives (-2, 0); a negative speed from ChangeBeltSpeed reverses
        // this, so -2 with Left gives (2, 0).
        currentVelocity = currentDirection == BeltDirections.Left
            ? Vector2.left * currentMovementSpeed
            : Vector2.right * currentMovementSpeed;

        foreach (SpriteAnimator tile in beltTiles)
        {
            // The animation name is the enum name, so each tile needs clips called Left and Right.
            tile.Play(currentDirection.ToString(), null, true, 1f);
        }
    }

    private void FixedUpdate()
    {
        MoveAttachedObjects();
    }

    private void MoveAttachedObjects()
    {
        if (onMoveAttachedObjects == null)
        {
            return;
        }

        onMoveAttachedObjects.Invoke(currentVelocity, this, true);
    }

    public void Attach(Action<Vector2, IPlatformable, bool> onMove, GameObject gameObject)
    {
        onMoveAttachedObjects += onMove;
        // Pushes the current velocity right away, to every subscriber and not only the new one.
        MoveAttachedObjects();
    }

    public void Detach(Action<Vector2, IPlatformable, bool> onMove, GameObject gameObject)
    {
        onMoveAttachedObjects -= onMove;
    }

    public void DetachAll()
    {
        // Drops every subscriber at once, after which FixedUpdate does nothing until something
        // attaches again.
        onMoveAttachedObjects = null;
    }

    public GameObject GetGameObject()
    {
        return base.gameObject;
    }

    public Collider2D GetCollider2D()
    {
        return beltCollider.UnityBoxCollider2D;
    }

    public float GetDistanceToCharacter(Vector3 characterPosition, Collider2D characterCollider)
    {
        // Measures horizontal distance only.
        return Math.Abs(transform.position.x - characterPosition.x);
    }

    public bool GetPixelPerfectStatus()
    {
        return true;
    }

    [InspectorButton]
    public void ChangeDirection()
    {
        // Flips between the two directions and keeps the current speed.
        currentDirection = currentDirection == BeltDirections.Left ? BeltDirections.Right : BeltDirections.Left;
        UpdateVelocity();
    }

    public void ChangeBeltSpeed(float newSpeed)
    {
        currentMovementSpeed = newSpeed;
        UpdateVelocity();
    }

    public void SaveState()
    {
    }

    public void ResetState()
    {
        currentMovementSpeed = movementSpeed;
        currentDirection = initialDirection;
        UpdateVelocity();
    }

    public void ActivateState()
    {
    }

    private enum BeltDirections
    {
        Left,
        Right
    }
}
}
