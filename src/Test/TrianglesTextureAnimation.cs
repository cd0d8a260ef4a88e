/*
 * Moves the main texture sideways in quarter-width frames at each animDelay interval. It follows
 * the back-and-forth frame sequence in triangleCount.
 */
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TrianglesTextureAnimation : MonoBehaviour
    {
        public float animDelay;

        private float quarter;
        private float offsetPixels;
        private int animStep;
        private float offsetPosition;
        private Renderer rend;

        private float one = 1.0f;
        private float four = 4.0f;
        /// <summary>
        /// Frame indices that rise to 3 and fall back, giving offsets 0, 0.25, 0.5, 0.75, 0.5 and
        /// 0.25.
        /// </summary>
        private float[] triangleCount = { 0, 1, 2, 3, 2, 1 };

        // Use this for initialization
        void Start()
        {
            rend = GetComponent<Renderer>();
            InvokeRepeating("AnimationStep", 0, animDelay);
            quarter = one / four;
            offsetPixels = quarter;
            animStep = 0;
            // The first AnimationStep overwrites this value.
            offsetPosition = triangleCount[0];
        }

        // Update is called once per frame
        void Update()
        {

        }

        void AnimationStep()
        {
            // For example, animStep 3 reads frame 3, giving 0.25 × 3 = 0.75.
            offsetPosition = offsetPixels * triangleCount[animStep];

            rend.material.SetTextureOffset("_MainTex", new Vector2(offsetPosition, 0));

            animStep = animStep + 1;
            // 6 is the length of triangleCount, so changing the array means changing this bound.
            if (animStep == 6)
            {
                animStep = 0;
            }
        }
    }
}
