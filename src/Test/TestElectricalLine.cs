/*
 * Runs an electrified line whose collider gives full damage to anything on the configured layers
 * while it is enabled. ToggleUnits flips the collider and plays the matching clip. Activate calls
 * it from outside, Update calls it on a repeating timer when intermittentTime is nonzero, and
 * ResetState calls it once. Only Activate raises OnActivate, so listeners hear external
 * activations but not timed ones.
 */
using System;
using System.Collections.Generic;
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    [RequireComponent(typeof(PixelPerfectBoxCollider2D))]
    public class TestElectricalLine : SGMonoBehaviour, IResettable
    {
        [Header("Line Configuration")]
        [SerializeField]
        private LayerMask detectForAttackLayerMask;

        [SerializeField]
        [NonNegative]
        private float intermittentTime;

        [SerializeField]
        private bool lineStartsDisabled;

        [SerializeField]
        private bool lineHideEnds;

        [SerializeField]
        [ReadOnly]
        private List<SpriteAnimator> line;

        [SerializeField]
        [ReadOnly]
        private SpriteRenderer startingEnd;

        [SerializeField]
        [ReadOnly]
        private SpriteRenderer finishingEnd;

        [Header("AudioPoint")]
        [SerializeField]
        private Transform audioPoint;

        private PixelPerfectBoxCollider2D boxCollider2D;

        private float intermittentTimeCounter;

        /// <summary>
        /// Holds lineStartsDisabled. ResetState sets the collider to this value and then toggles
        /// once, so the result is its inverse: true leaves the line off, and false leaves it on.
        /// </summary>
        private bool savedIsLineActive;

        public SpriteRenderer StartingEnd
        {
            get
            {
                return startingEnd;
            }
        }

        public SpriteRenderer FinishingEnd
        {
            get
            {
                return finishingEnd;
            }
        }

        public event Action OnActivate;

        public void Initialize()
        {
            boxCollider2D = GetComponent<PixelPerfectBoxCollider2D>();

            savedIsLineActive = lineStartsDisabled;

            ResetState();
        }

        public void Activate()
        {
            ToggleUnits();

            OnActivate?.Invoke();
        }

        private void ToggleUnits()
        {
            // The new state is the opposite of the collider's current one.
            bool toggleState = !boxCollider2D.IsEnable;

            if (toggleState)
            {
                boxCollider2D.Enable();
            }
            else
            {
                boxCollider2D.Disable();
            }

            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayElectricalLineIdleSound(audioPoint);

            string clipName = toggleState ? "On" : "Off";

            // Each segment continues its On or Off clip from the frame after its current one.
            line.ForEach(line => { line.PlayFromIndex(clipName, line.SpriteIndex + 1); });
        }

        private void OnTriggerEnter2D(Collider2D collider)
        {
            // Layer bit test: a collider on layer 8 checks the bit worth 256 in the mask, and
            // colliders on other layers are ignored.
            if ((detectForAttackLayerMask & (1 << collider.gameObject.layer)) == 0)
            {
                return;
            }

            IHittable attackable = collider.GetComponentInParent<IHittable>();
            attackable.FullDamage();
        }

        private void Update()
        {
            // Zero means no timed cycling; ResetState sets it that way when intermittentTime is 0.
            if (intermittentTimeCounter == 0)
            {
                return;
            }

            if (Time.time < intermittentTimeCounter)
            {
                return;
            }

            ToggleUnits();

            // Schedules the next flip intermittentTime seconds from now, for example every 2
            // seconds for a value of 2.
            intermittentTimeCounter = Time.time + intermittentTime;
        }

        public void SaveState()
        {
            return;
        }

        public void ResetState()
        {
            // Restarts the timer from now, or leaves it at 0 to disable cycling.
            intermittentTimeCounter = intermittentTime == 0 ? intermittentTime : Time.time + intermittentTime;

            if (savedIsLineActive)
            {
                boxCollider2D.Enable();
            }
            else
            {
                boxCollider2D.Disable();
            }

            ToggleUnits();
        }

        public void ActivateState()
        {
            return;
        }
    }
}
