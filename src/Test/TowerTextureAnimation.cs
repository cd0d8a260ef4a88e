/*
 * Scrolls the main texture sideways at each animDelay interval, one eleventh of its width per
 * step, cycling through eleven positions.
 */
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TowerTextureAnimation : MonoBehaviour
    {
        public float animDelay;

        private float offsetPixels;
        private float animStep;
        private float offsetPosition;
        private Renderer rend;

        private float one = 1.0f;
        private float eleven = 11.0f;

        // Use this for initialization
        void Start()
        {
            rend = GetComponent<Renderer>();
            // The repeat starts with no delay; the offsets below are set within this same Start.
            InvokeRepeating("AnimationStep", 0, animDelay);
            offsetPixels = one / eleven;
            animStep = one;
            offsetPosition = offsetPixels;
        }

        // Update is called once per frame
        void Update()
        {

        }

        void AnimationStep()
        {
            // Step 1 gives 1/11 (about 0.09), and step 11 gives 11/11 = 1.0.
            offsetPosition = offsetPixels * animStep;

            rend.material.SetTextureOffset("_MainTex", new Vector2(offsetPosition, 0));

            animStep = animStep + 1.0f;
            // Exact equality holds because the step only grows by whole 1.0 increments.
            if (animStep == 12)
            {
                animStep = 1;
            }
        }
    }
}
