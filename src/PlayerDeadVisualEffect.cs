/*
 * Extends the self-destroying visual effect with extra animations that are set off by effect data
 * on the main animator. At a keyed effect, either a grounded or an airborne burst plays, chosen by
 * the flag given to Initialize. At a particle effect, the whole set of spike particles plays
 * together. Each extra animator starts hidden, is shown only while its one-shot clip plays, and
 * hides itself again when that clip ends.
 */
using System.Linq;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    public class PlayerDeadVisualEffect : VisualEffect
    {
        [SerializeField]
        private SpriteAnimator groundedAnimator;
        [SerializeField]
        private SpriteAnimator airborneAnimator;
        [SerializeField]
        private EffectsAnimationCollectionData addedEffectsData;
        [SerializeField]
        private EffectsAnimationCollectionData particlesData;
        
        [SerializeField]
        private System.Collections.Generic.List<SpriteAnimator> spikeParticles;

        /// <summary>
        /// Defaults to false, so without a call to Initialize the airborne burst is the one that
        /// plays.
        /// </summary>
        private bool isGrounded;
        
        public void Initialize(bool isGrounded)
        {
            this.isGrounded = isGrounded;
        }
        
        /// <summary>
        /// Called from the base Start right after the main clip has started. It hides every extra
        /// animator, then routes each effect data set on the main animator to its handler.
        /// </summary>
        protected override void InitializeInternalData()
        {
            groundedAnimator.VisualSpriteAnimatorImplementation.Hide();
            airborneAnimator.VisualSpriteAnimatorImplementation.Hide();
            
            spikeParticles.ForEach(spikeParticle =>
            {
                spikeParticle.VisualSpriteAnimatorImplementation.Hide();
            });
            
            animator.SetEffectsData(addedEffectsData, AddedEffectsHandler);
            animator.SetEffectsData(particlesData, AddedParticlesHandler);
        }
        
        private void AddedEffectsHandler(EffectData effectData)
        {
            // Effect data with an empty key position list is ignored.
            if(!effectData.keyPositions.Any())
            {
                return;
            }
            
            if(isGrounded)
            {
                groundedAnimator.VisualSpriteAnimatorImplementation.Show();
                groundedAnimator.PlayOnce("GroundParticle", groundedAnimator.VisualSpriteAnimatorImplementation.Hide, true);
            }
            else
            {
                airborneAnimator.VisualSpriteAnimatorImplementation.Show();
                airborneAnimator.PlayOnce("AirParticle", airborneAnimator.VisualSpriteAnimatorImplementation.Hide, true);
            }
        }
        
        private void AddedParticlesHandler(EffectData effectData)
        {
            if(!effectData.keyPositions.Any())
            {
                return;
            }
            
            // All spike particles are shown in a first pass and started in a second, so each one
            // is visible before any begins playing.
            spikeParticles.ForEach(spikeParticle =>
            {
                spikeParticle.VisualSpriteAnimatorImplementation.Show();
            });

            spikeParticles.ForEach(spikeParticle =>
            {
                spikeParticle.PlayOnce("PlayParticle", spikeParticle.VisualSpriteAnimatorImplementation.Hide, true);
            });
        }
    }
}
