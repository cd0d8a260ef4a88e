/*
 * Drives one throw of a boomerang sword through two phases run in FixedUpdate: InitializeAttack
 * detaches it and starts the outward flight, reaching the target switches it through MoveToPlayer
 * to the return flight, and reaching the return transform re-parents it there and raises
 * onProjectileReturned. Initialize must run first, since it wires the trigger to HitHandler and
 * stores the return transform that the return phase reads. The list of hit objects is replaced at
 * the start of each phase, so HitHandler's duplicate check only covers the current way.
 */
using System;
using System.Collections.Generic;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// The ice sword thrown as a boomerang: it flies to the target, comes back to its return position (which
    /// moves with the player) and is caught there. Every IHittable it touches takes its damage once per way.
    /// </summary>
    public class IceTowerSwordProjectile : SGMonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        private const string ClipName = "Idle";

        [Header("Elements")]
        [SerializeField]
        private SpriteAnimator animator;
        [SerializeField]
        private OnTrigger2DAction attackTrigger;

        [Header("Configuration")]
        [SerializeField]
        private float movementSpeed;
        [SerializeField]
        private int damage;
        [SerializeField]
        private int fullChargeDamage;

        private Transform returnPosition;
        private Vector3 targetPosition;
        private bool isMovingToTarget;
        private bool isFullCharge;
        /// <summary>
        /// GameObjects already damaged on the current way, checked in HitHandler before any damage
        /// is dealt.
        /// </summary>
        private List<GameObject> hittedObjects;

        //**************************************************
        // EVENTS
        //**************************************************

        public event Action onProjectileReturned;
        public event Action onReturnAnimation;

        //**************************************************
        // PROPERTIES
        //**************************************************

        public bool OnMoveBackAnimation { get; private set; }

        //**************************************************
        // METHODS
        //**************************************************

        public void Initialize(Transform returnPosition)
        {
            this.returnPosition = returnPosition;
            hittedObjects = new List<GameObject>();
            attackTrigger.OnTriggerEnter += HitHandler;
        }

        public void Activate()
        {
            gameObject.SetActive(true);
            animator.VisualSpriteAnimatorImplementation.Show();
        }

        public void Deactivate()
        {
            isMovingToTarget = false;
            OnMoveBackAnimation = false;
            gameObject.SetActive(false);
        }

        public void InitializeAttack(bool isFullCharge, Vector3 targetPosition, bool isFacingRight)
        {
            this.isFullCharge = isFullCharge;
            this.targetPosition = targetPosition;
            hittedObjects = new List<GameObject>();
            isMovingToTarget = true;
            OnMoveBackAnimation = false;

            // Detaching with worldPositionStays true keeps the sword where it is while letting it
            // fly free of the player's movement.
            transform.SetParent(null, true);

            if (isFacingRight)
            {
                UnFlip();
            }
            else
            {
                Flip();
            }

            animator.Play(ClipName);
        }

        public void MoveToPlayer()
        {
            // The guard makes the switch one-shot: once on the way back, further calls neither
            // clear the hit list again nor raise onReturnAnimation a second time.
            if (OnMoveBackAnimation)
            {
                return;
            }

            isMovingToTarget = false;
            OnMoveBackAnimation = true;
            hittedObjects = new List<GameObject>();
            onReturnAnimation?.Invoke();
        }

        public void Flip()
        {
            animator.Flip();
        }

        public void UnFlip()
        {
            animator.UnFlip();
        }

        private void FixedUpdate()
        {
            if (isMovingToTarget)
            {
                // Each physics step covers movementSpeed * fixedDeltaTime; with a speed of 10 and
                // a step of 0.02 s that is 0.2 units. MoveTowards returns the target itself once
                // it is within that distance, so the equality check below is reached.
                transform.position = Vector3.MoveTowards(transform.position, targetPosition, movementSpeed * Time.fixedDeltaTime);

                if (transform.position == targetPosition)
                {
                    MoveToPlayer();
                }

                return;
            }

            if (!OnMoveBackAnimation)
            {
                return;
            }

            // The return position is read again every step, so the sword chases it as the player
            // moves.
            transform.position = Vector3.MoveTowards(transform.position, returnPosition.position, movementSpeed * Time.fixedDeltaTime);

            if (transform.position == returnPosition.position)
            {
                OnMoveBackAnimation = false;
                // Parenting with worldPositionStays false and a zero local position snaps the
                // sword onto the return point, so from then on it moves with it.
                transform.SetParent(returnPosition, false);
                transform.localPosition = Vector3.zero;
                onProjectileReturned?.Invoke();
            }
        }

        private void HitHandler()
        {
            // GetComponentInParent lets a collider on any child of an IHittable count as a hit on
            // it.
            IHittable hittable = attackTrigger.ObjectCollider.GetComponentInParent<IHittable>();

            if (hittable == null || hittedObjects.Contains(hittable.GetGameObject()))
            {
                return;
            }

            hittedObjects.Add(hittable.GetGameObject());
            // A full charge deals fullChargeDamage, otherwise damage; the sword's current position
            // is passed along with it.
            hittable.TakeDamage(isFullCharge ? fullChargeDamage : damage, transform.position);
        }
    }
}
