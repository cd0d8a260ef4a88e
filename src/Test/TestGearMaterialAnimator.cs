/*
 * Swaps a gear's material texture in two timed steps and sets the Speed parameter of its Animator.
 * ChangeToDark steps to textures 1 then 2, and ChangeToLight to 1 then 0, each waiting
 * frameChangeTime before every swap. SetToDefault stops the last started fade, shows texture 0 and
 * restores speed 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ObveRio.Creator;

namespace ObveRio.LinkedMask.Test
{
    public class TestGearMaterialAnimator : SGMonoBehaviour
    {
        #region Inspector Variables
        [SerializeField] private SkinnedMeshRenderer gearMaterial;
        [SerializeField] private Animator gearAnimator;
        /// <summary>
        /// Needs at least three entries: 0 is the default frame, 1 the middle one, 2 the dark one.
        /// </summary>
        [SerializeField] private List<Texture> textures;
        /// <summary>
        /// Seconds before each texture step, in scaled time; a full fade takes twice this, e.g. 0.1
        /// gives 0.2 s.
        /// </summary>
        [SerializeField] private float frameChangeTime;
        #endregion

        #region Variables
        private Coroutine currentAnimation;
        #endregion
        
        #region Functions
        public void ChangeToDark()
        {
            currentAnimation = StartCoroutine(FadeToDark());
        }
        
        public void ChangeToLight()
        {
            currentAnimation = StartCoroutine(FadeToLight());
        }

        public void SetToDefault()
        {
            if (currentAnimation != null)
                StopCoroutine(currentAnimation);

            // Renderer.material gives this renderer its own material instance, so other renderers
            // sharing the material are not changed.
            gearMaterial.material.SetTexture("_MainTex", textures[0]);
            SetDefaultRotationSpeed();
        }
        #endregion

        #region Private Functions
        private IEnumerator FadeToDark()
        {
            yield return new WaitForSeconds(frameChangeTime);
            gearMaterial.material.SetTexture("_MainTex", textures[1]);
            yield return new WaitForSeconds(frameChangeTime);
            gearMaterial.material.SetTexture("_MainTex", textures[2]);
        }
        
        private IEnumerator FadeToLight()
        {
            yield return new WaitForSeconds(frameChangeTime);
            gearMaterial.material.SetTexture("_MainTex", textures[1]);
            yield return new WaitForSeconds(frameChangeTime);
            gearMaterial.material.SetTexture("_MainTex", textures[0]);
        }
        #endregion

        #region Animation Speed
        /// <summary>
        /// Sets the Animator's Speed float; 1.0 is what SetDefaultRotationSpeed treats as normal.
        /// </summary>
        public void ChangeRotationSpeed(float speed)
        {
            gearAnimator.SetFloat("Speed", speed);
        }

        public void SetDefaultRotationSpeed()
        {
            gearAnimator.SetFloat("Speed", 1.0f);
        }
        #endregion
    }
}
