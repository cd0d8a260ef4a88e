/*
 * Turns gameplay requests into instances created at a given position with no rotation.
 * VisualEffect prefabs are created and, in one case, given a callback on their OnDestroy event;
 * TestHitVisualEffect prefabs are started with a clip name, given a drift velocity and destroyed
 * through their OnAnimationEnd event. The prefab fields are filled in the inspector; an unassigned
 * one makes its Play call fail in Instantiate.
 */
using System;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// Plays the game's one-shot effects where gameplay asks for them: each call creates the effect at the
    /// position, plays its clip once and the effect is destroyed when the clip ends.
    /// </summary>
    public class TestVisualEffectsController : SGMonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [Header("Effects (play their own clip)")]
        [SerializeField]
        private VisualEffect blockedHitEffectPrefab = null;
        [SerializeField]
        private VisualEffect playerHitEffectPrefab = null;
        [SerializeField]
        private VisualEffect explosionEffectPrefab = null;
        [SerializeField]
        private VisualEffect smallExplosionEffectPrefab = null;
        [SerializeField]
        private VisualEffect mask4ParticleEffectPrefab = null;

        [Header("Particles (play the clip they are given)")]
        [SerializeField]
        private TestHitVisualEffect mask3ParticlePrefab = null;
        [SerializeField]
        private TestHitVisualEffect mask5ParticlePrefab = null;
        [SerializeField]
        private TestHitVisualEffect healthRecoveryParticlePrefab = null;

        //**************************************************
        // METHODS
        //**************************************************

        public void Initialize()
        {
            // Effects are created on demand and live in the scene that asked for them: nothing to prepare.
        }

        public void PlayBlockedHitAnimation(Vector3 position)
        {
            PlayEffect(blockedHitEffectPrefab, position);
        }

        public void PlayPlayerHitAnimation(Vector3 position)
        {
            PlayEffect(playerHitEffectPrefab, position);
        }

        public void PlayExplosionAnimation(Vector3 position)
        {
            PlayEffect(explosionEffectPrefab, position);
        }

        public void PlaySmallExplosionAnimation(Vector3 position)
        {
            PlayEffect(smallExplosionEffectPrefab, position);
        }

        public void PlayMask4ParticleAnimation(Vector3 position, Action onAnimationEnd)
        {
            // onAnimationEnd is attached to the new effect's OnDestroy event, so it runs when that
            // event fires, not at once.
            PlayEffect(mask4ParticleEffectPrefab, position).OnDestroy += onAnimationEnd;
        }

        public void PlayMask3ParticleAnimation(Vector3 position, string clipName)
        {
            // Zero direction and speed keep this particle where it was created.
            PlayParticle(mask3ParticlePrefab, position, clipName, Vector2.zero, 0f, 1f);
        }

        public void PlayMask5ParticleAnimation(Vector3 position, string clipName, Vector2 direction, float movementSpeed)
        {
            PlayParticle(mask5ParticlePrefab, position, clipName, direction, movementSpeed, 1f);
        }

        public void PlayHealthRecoveryParticleAnimation(Vector3 position, string clipName, Vector2 direction, float movementSpeed, float durationScale)
        {
            // durationScale is passed through to the clip; the other particles use 1.
            PlayParticle(healthRecoveryParticlePrefab, position, clipName, direction, movementSpeed, durationScale);
        }

        private static VisualEffect PlayEffect(VisualEffect effectPrefab, Vector3 position)
        {
            // Returns the instance so callers can subscribe to it; rotation is always identity.
            return Instantiate(effectPrefab, position, Quaternion.identity);
        }

        private static void PlayParticle(TestHitVisualEffect particlePrefab, Vector3 position, string clipName,
            Vector2 direction, float movementSpeed, float durationScale)
        {
            TestHitVisualEffect particle = Instantiate(particlePrefab, position, Quaternion.identity);
            // The handler destroys whatever particle raised the event, here this one; it is
            // subscribed before the clip starts so an end reported at once is still caught.
            particle.OnAnimationEnd += endedParticle => Destroy(endedParticle.gameObject);
            particle.StartAnimation(clipName, durationScale);
            // Must come after StartAnimation, which resets the velocity to zero; the other order
            // would leave every particle motionless.
            particle.MoveOnDirection(direction, movementSpeed);
        }
    }
}
