/*
 * Drives an attack effect's sprite animation from a Koreographer curve event, stepping through the
 * clip names in order each time the event's span completes. Initialize clears the effect's own
 * event listeners, shows it, wires its trigger to damage and registers with Koreographer; after
 * the last clip it unregisters, raises OnAllClipsComplete and either destroys or hides the object.
 * While isMoving is set, FixedUpdate moves it by movementSpeed.
 */
using Gamelogic.Extensions;
using SonicBloom.Koreo;
using ObveRio.Creator;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    public class MusicalElectricBossAttackEffects : SGMonoBehaviour
    {
        /// <summary>
        /// Holds the PixelPerfectTransform found in Initialize; FixedUpdate moves it and
        /// DamagePlayer reports its position.
        /// </summary>
        [HideInInspector]
        public PixelPerfectTransform transform;
        [Header("Elements")]
        [SerializeField]
        private SpriteAnimator animator;
        [SerializeField]
        private PixelPerfectBoxCollider2D boxCollider2D;
        [SerializeField]
        private EffectsAnimationCollectionData effectsCollection;
        [SerializeField]
        private OnTrigger2DAction attackTrigger;
        [Header("Configuration")]
        [SerializeField]
        private int damage;
        [SerializeField]
        private bool isMoving;
        [SerializeField]
        private Vector2 movementSpeed;
        [SerializeField]
        private List<string> clipNames;
        [SerializeField]
        private bool destroyOnEnd;
        [Header("Audio")]
        [SerializeField]
        private Transform audioPoint;
        private string eventID;
        private string currentClipName;
        private int currentClipNameIndex;

        public event Action OnClipChange;
        public event Action OnAllClipsComplete;

        public void Initialize(string eventID)
        {
            transform = GetComponent<PixelPerfectTransform>();

            // Listeners from an earlier use are dropped here, so callers must subscribe after
            // calling Initialize.
            OnAllClipsComplete = null;
            OnClipChange = null;
            animator.SetEffectsData(effectsCollection, boxCollider2D.SetSizeAndOffset);

            Show();
            isMoving = false;
            // Removing before adding keeps a single subscription when Initialize runs again on the
            // same object.
            attackTrigger.OnTriggerEnter -= DamagePlayer;
            attackTrigger.OnTriggerEnter += DamagePlayer;

            this.eventID = eventID;
            currentClipNameIndex = 0;
            // clipNames needs at least one entry for this index to exist.
            currentClipName = clipNames[currentClipNameIndex];

            Koreographer.Instance.RegisterForEventsWithTime(eventID, AnimateHandler);
        }

        private void AnimateHandler(KoreographyEvent koreographyEvent, int sampleTime, int sampleDelta, DeltaSlice deltaSlice)
        {
            if (!koreographyEvent.HasCurvePayload())
                return;

            // The curve value at the current sample is used as the animation progress, so playback
            // follows the music timing.
            float progressInCurve = koreographyEvent.GetValueOfCurveAtTime(sampleTime);
            animator.ManualPlay(currentClipName, progressInCurve);

            // A delta of 1 or more ends the current clip. With three clips, indices 0, 1 and 2
            // play, and the third completion raises the index to 3, equal to Count, which finishes
            // the sequence.
            if (koreographyEvent.GetEventDeltaAtSampleTime(sampleTime) >= 1f)
            {
                currentClipNameIndex++;
                if (currentClipNameIndex == clipNames.Count)
                {
                    Koreographer.Instance.UnregisterForEvents(eventID, AnimateHandler);

                    OnAllClipsComplete?.Invoke();

                    if (destroyOnEnd) DestroyObject(gameObject);
                    else Hide();
                }
                else
                {
                    currentClipName = clipNames[currentClipNameIndex];
                    OnClipChange?.Invoke();
                }
            }
        }

        private void FixedUpdate()
        {
            if (!isMoving) return;

            transform.Position += (movementSpeed * Time.fixedDeltaTime).To3DXY();
        }

        private void DamagePlayer()
        {
            // The damage source passed along is this effect's pixel-perfect position.
            attackTrigger.ObjectCollider.GetComponentInParent<IHittable>().TakeDamage(damage, transform.Position);
        }

        public void Flip()
        {
            animator.Flip();
        }

        public void UnFlip()
        {
            animator.UnFlip();
        }

        public void Hide()
        {
            animator.VisualSpriteAnimatorImplementation.Hide();
            boxCollider2D.Disable();
        }

        private void Show()
        {
            animator.VisualSpriteAnimatorImplementation.Show();
            boxCollider2D.Enable();
        }
    }
}
