/*
 * Shows a row of shine sprite animators while a player is inside a trigger and keeps them lined up
 * toward the player on every physics step. Initialize must run first: it subscribes to the
 * trigger's enter and exit events and resets to the hidden state. On enter, the particles are
 * shown, their animations start and the entering collider's transform becomes the tracked player.
 * FixedUpdate centres the shine on the camera, picks the first or last particle as the main one,
 * places it on a circle at a clamped height, then aligns every particle along the line through it.
 * shineParticles and particlesRadius are read with the same index, so their lengths must match.
 */
using System.Collections.Generic;
using UnityEngine;
using Gamelogic.Extensions;
using ObveRio.Creator;

#pragma warning disable RCS1036 // Remove unnecessary blank line

namespace ObveRio.LinkedMask.Test
{
    public class TestMagmaShine : SGMonoBehaviour, IResettable
    {
        /// <summary>
        /// Each member's name, converted with ToString, is the animation name passed to a
        /// particle's Play.
        /// </summary>
        private enum ShineAnimations
        {
            Shine1,
            Shine2,
            Shine3,
            Shine4
        }

        #region Fields

        #region SerializedFields

        [SerializeField] private OnTrigger2DAction triggerField;
        [SerializeField] private PixelPerfectTransform shineTransform;
        [SerializeField] private Transform cameraTransform;

        /// <summary>
        /// maxHeight and minHeight clamp the main particle's vertical offset from the shine centre.
        /// </summary>
        [Header("Particles")]
        [SerializeField] private float maxHeight;
        [SerializeField] private float minHeight;
        [SerializeField] private List<SpriteAnimator> shineParticles;
        /// <summary>
        /// The distance of each particle from the shine centre; the sign of an entry chooses which
        /// side of the centre the main particle's X lands on.
        /// </summary>
        [SerializeField] private List<float> particlesRadius;

        #endregion SerializedFields

        private Transform playerTransform;

        private bool isActive;
        private float gradient;

        #endregion Fields

        #region Methods

        public void Initialize()
        {
            triggerField.OnTriggerEnter += ActivateShine;
            triggerField.OnTriggerExit += DeactivateShine;

            ResetState();
        }

        private void FixedUpdate()
        {
            if (!isActive) return;

            // The tracked transform can become null while active, for example when its object is
            // destroyed; the shine then hides itself instead of reading a missing position.
            if (playerTransform == null)
            {
                DeactivateShine();
                return;
            }

            shineTransform.Position = cameraTransform.position.WithZ(0);

            // A player left of the centre makes the last particle the main one; otherwise the
            // first one is used.
            if (playerTransform.position.x < shineTransform.Position.x)
            {
                shineParticles[shineParticles.Count - 1].transform.localPosition = SetMainParticlePosition(particlesRadius[shineParticles.Count - 1]);
                SetParticlesPosition(shineParticles[shineParticles.Count - 1].transform.position);
                L.Method("Right " + shineParticles[shineParticles.Count - 1].gameObject.name);
            }
            else
            {
                shineParticles[0].transform.localPosition = SetMainParticlePosition(particlesRadius[0]);
                SetParticlesPosition(shineParticles[0].transform.position);
                L.Method("Left " + shineParticles[0].gameObject.name);
            }
        }

        /// <summary>
        /// The vertical offset is the shine's Y minus the player's Y. It is negative when the
        /// player is above, and then it is limited from below by minHeight; otherwise it is limited
        /// from above by maxHeight. X then keeps the point on the circle of the given radius, with
        /// the radius's sign. Example: radius -5 and offset 3 give x = -1 * sqrt(25 - 9) = -4, so
        /// the result is (-4, 3).
        /// </summary>
        private Vector2 SetMainParticlePosition(float radius)
        {
            if (playerTransform.position.y > shineTransform.Position.y)
            {
                var mainParticleY = Mathf.Max(minHeight, shineTransform.Position.y - playerTransform.position.y);
                var mainParticleX = Mathf.Sign(radius) * Mathf.Sqrt(radius * radius - mainParticleY * mainParticleY);
                return new Vector2(mainParticleX, mainParticleY);
            }
            else
            {
                var mainParticleY = Mathf.Min(maxHeight, shineTransform.Position.y - playerTransform.position.y);
                var mainParticleX = Mathf.Sign(radius) * Mathf.Sqrt(radius * radius - mainParticleY * mainParticleY);
                return new Vector2(mainParticleX, mainParticleY);
            }
        }

        /// <summary>
        /// Every particle, the main one included, is rewritten to lie on one line. The unit
        /// direction from the main particle's world position to the shine centre is scaled by each
        /// particle's own radius, so entries with opposite signs end up on opposite sides.
        /// </summary>
        private void SetParticlesPosition(Vector3 mainParticle)
        {
            var normalized = (shineTransform.Position - mainParticle).normalized;

            for (int i = 0; i < shineParticles.Count; i++)
            {
                shineParticles[i].transform.localPosition = normalized * particlesRadius[i];
            }
        }

        /// <summary>
        /// The particles are shown and animated before isActive is set, and the player is taken
        /// from whichever collider the trigger last reported.
        /// </summary>
        private void ActivateShine()
        {
            ShowAllParticles();
            PlayAnimations();
            isActive = true;

            playerTransform = triggerField.ObjectCollider.transform;
        }

        private void DeactivateShine()
        {
            HideAllParticles();
            isActive = false;

            playerTransform = null;
        }

        /// <summary>
        /// Pairs are filled from both ends inward: first and last get Shine1, the next pair Shine2,
        /// and so on. This needs at least four particles. With fewer than eight, the indices
        /// overlap and the later call wins: with six particles, indices 2 and 3 both end on Shine4.
        /// </summary>
        private void PlayAnimations()
        {
            shineParticles[0].Play(ShineAnimations.Shine1.ToString());
            shineParticles[shineParticles.Count - 1].Play(ShineAnimations.Shine1.ToString());
            shineParticles[1].Play(ShineAnimations.Shine2.ToString());
            shineParticles[shineParticles.Count - 2].Play(ShineAnimations.Shine2.ToString());
            shineParticles[2].Play(ShineAnimations.Shine3.ToString());
            shineParticles[shineParticles.Count - 3].Play(ShineAnimations.Shine3.ToString());
            shineParticles[3].Play(ShineAnimations.Shine4.ToString());
            shineParticles[shineParticles.Count - 4].Play(ShineAnimations.Shine4.ToString());
        }

        private void HideAllParticles()
        {
            shineParticles.ForEach(particle => particle.VisualSpriteAnimatorImplementation.Hide());
        }

        private void ShowAllParticles()
        {
            shineParticles.ForEach(particle => particle.VisualSpriteAnimatorImplementation.Show());
        }

        #region IResettable implementation

        public void SaveState()
        {
        }

        /// <summary>
        /// Initialize calls this too, so the shine starts hidden with no tracked player.
        /// </summary>
        public void ResetState()
        {
            isActive = false;
            HideAllParticles();
            playerTransform = null;
        }

        public void ActivateState()
        {
        }

        #endregion IResettable implementation

        #endregion Methods
    }
}
