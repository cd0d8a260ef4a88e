/*
 * A platform that, once MoveToPosition is called, moves each FixedUpdate toward an objective in
 * pixel-snapped steps. It carries the registered transforms by the same distance and passes its
 * velocity to subscribed callbacks. Sub-pixel leftovers build up until they add to a whole-pixel
 * move, and speed ramps from platformInitialSpeed up to the requested maximum. On reaching the
 * objective it stops and invokes the end callback. ResetState, run from Start, returns it to the
 * start position and drops every attachment and the callback.
 */
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace ObveRio.LinkedMask.Test
{
	public class TestGearPlatform : SGMonoBehaviour, IPlatformable, IMovableCollider, IResettable
	{
		[SerializeField] private PixelPerfectBoxCollider2D gearCollider = null;
		[SerializeField] private PixelPerfectTransform gearTransform = null;
		[SerializeField] private float platformInitialSpeed = 0;
		[SerializeField] private float movementSpeedDelta = 0;
		/// <summary>
		/// Set by MoveToPosition, replacing any earlier callback; cleared by ResetState.
		/// </summary>
		private event Action onMovementEnd = null;
		/// <summary>
		/// Multicast delegate built by Attach and Detach; it receives the current speed, this
		/// platform and the pixel-perfect flag.
		/// </summary>
		private Action<Vector2, IPlatformable, bool> onMoveAttachedObjects = null;

		/// <summary>
		/// Transforms shifted directly by each snapped step, apart from the velocity callbacks.
		/// </summary>
		private List<PixelPerfectTransform> attachedObjects = new List<PixelPerfectTransform>();
		
		/// <summary>
		/// Part of the movement smaller than a pixel, not yet applied and carried into the next
		/// step.
		/// </summary>
		private Vector3 pixelPerfectRemainder = Vector3.zero;
		private Vector3 defautPosition = Vector3.zero;
		private Vector3 currentObjective = Vector3.zero;
		private Vector2 currentSpeed = Vector2.zero;
		private bool isActive = false;
		private float currentPlatformSpeed = 0;
		private float currentMaxSpeed = 0;

		private void Start()
		{
			defautPosition = transform.position;
			ResetState();
		}

		private void FixedUpdate()
		{
			if (!isActive)
			{
				return;
			}
			
			MoveToObjective();
			MoveAttachedObjects(currentSpeed);
		}

		private void MoveToObjective()
		{
			// Stops only on an exact match with the objective; speed is zeroed before the
			// callback, so GetObjectVelocity reads zero inside it.
			if (gearTransform.Position == currentObjective && isActive)
			{
				isActive = false;
				currentSpeed = Vector2.zero;
				onMovementEnd?.Invoke();
				return;
			}
			
			var nextPosition = Vector3.MoveTowards(gearTransform.Position, currentObjective, currentPlatformSpeed * Time.fixedDeltaTime);
			// With a pixel size of 0.0625, a raw step of 0.1 and no remainder, 0.0375 is kept as
			// remainder and 0.0625 is applied.
			var pixelPerfectTemporary = nextPosition - gearTransform.Position + pixelPerfectRemainder;
			pixelPerfectRemainder = pixelPerfectTemporary.Module(Settings<PixelPerfect>.Instance.PixelSize);
			nextPosition = Settings<PixelPerfect>.Instance.WorldPositionToScreenPixel(gearTransform.Position + (pixelPerfectTemporary - pixelPerfectRemainder));
			var pixelPerfectDistance = nextPosition - gearTransform.Position;
			// Attached transforms get the snapped distance rather than the raw step, so they stay
			// on the same pixel grid as the platform.
			attachedObjects.ForEach(attachedObject => attachedObject.Position += pixelPerfectDistance);
			// Velocity comes from the snapped distance, so it can change between steps even when
			// the speed stays the same.
			currentSpeed = pixelPerfectDistance / Time.fixedDeltaTime;
			gearTransform.Position = nextPosition;

			// The ramp runs after the move, so the first step uses the initial speed; with initial
			// 1, delta 0.5 and max 2, the steps go 1, 1.5, 2.
			if (currentPlatformSpeed < currentMaxSpeed)
			{
				currentPlatformSpeed = Mathf.MoveTowards(currentPlatformSpeed, currentMaxSpeed, movementSpeedDelta);
			}
		}

		/// <summary>
		/// Restarts the ramp from platformInitialSpeed, and calling it again during a move
		/// retargets the platform.
		/// </summary>
		public void MoveToPosition(Vector3 objective, float movementSpeed, Action onMovementEnd)
		{
			currentObjective = objective;
			currentPlatformSpeed = platformInitialSpeed;
			currentMaxSpeed = movementSpeed;
			this.onMovementEnd = onMovementEnd;
			isActive = true;
		}

		public void Attach(Action<Vector2, IPlatformable, bool> onMove, GameObject gameObject)
		{
			onMoveAttachedObjects += onMove;
			// While moving, the whole delegate is invoked, so every subscriber, not only the new
			// one, gets the current speed at once.
			if (!isActive)
			{
				return;
			}
				
			MoveAttachedObjects(currentSpeed);
		}

		public void AttachOtherObjects(PixelPerfectTransform objectTransform)
		{
			attachedObjects.Add(objectTransform);
		}

		public void RemoveAttachedObject(PixelPerfectTransform objectTransform)
		{
			if (attachedObjects.Contains(objectTransform))
			{
				attachedObjects.Remove(objectTransform);
			}
		}

		public void Detach(Action<Vector2, IPlatformable, bool> onMove, GameObject gameObject)
		{
			onMoveAttachedObjects -= onMove;
		}

		public void DetachAll()
		{
			onMoveAttachedObjects = null;
			attachedObjects = new List<PixelPerfectTransform>();
		}

		public GameObject GetGameObject()
		{
			return gameObject;
		}

		public Collider2D GetCollider2D()
		{
			return gearCollider.UnityBoxCollider2D;
		}

		/// <summary>
		/// Measures horizontal distance only, taken from the Unity transform.
		/// </summary>
		public float GetDistanceToCharacter(Vector3 characterPosition, Collider2D characterCollider)
		{
			return Math.Abs(transform.position.x - characterPosition.x);
		}

		public bool GetPixelPerfectStatus()
		{
			return true;
		}

		private void MoveAttachedObjects(Vector2 speed, bool isUsingPixelPerfect = true)
		{
			if (onMoveAttachedObjects == null || !isActive)
			{
				return;
			}

			onMoveAttachedObjects(speed, this, isUsingPixelPerfect);
		}

		public Vector2 GetObjectVelocity()
		{
			return currentSpeed;
		}

		public Vector2 GetObjectPreviousVelocity()
		{
			// No earlier speed is stored, so this matches GetObjectVelocity.
			return currentSpeed;
		}

		public Collider2D GetObjectCollider()
		{
			return gearCollider.UnityBoxCollider2D;
		}

		public Vector3 GetPosition()
		{
			return gearTransform.Position;
		}

		public void SaveState()
		{
		}

		/// <summary>
		/// Leaves the ramp speed, remainder and objective untouched; the platform moves again only
		/// after a new MoveToPosition.
		/// </summary>
		public void ResetState()
		{
			isActive = false;
			currentSpeed = Vector2.zero;
			transform.position = defautPosition;
			onMovementEnd = null;
			DetachAll();
		}

		public void ActivateState()
		{
		}
	}
}
