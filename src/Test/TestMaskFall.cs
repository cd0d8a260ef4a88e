/*
 * Runs a scripted mask drop in stages. Entering the first trigger loosens the mask and arms the
 * second trigger. Entering the second plays the drop, enables the mask's physics and trail, and
 * starts a timer. When the timer ends, birds with random clips appear, and Update moves the flock
 * along a curve toward a target. Once the flock is close enough, the birds play an end clip one
 * after another and are hidden after a delay. Initialize must run first, because it subscribes the
 * first handler and records the starting distance.
 */
namespace ObveRio.LinkedMask.Test
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using ObveRio.Creator;
    using UnityEngine;

    public class TestMaskFall : SGMonoBehaviour
    {
        [Header("Elements")]

        [SerializeField]
        private OnTrigger2DAction looseMaskTrigger;

        [SerializeField]
        private OnTrigger2DAction dropMaskTrigger;

        [SerializeField]
        private SpriteAnimator maskAnimator;

        [SerializeField]
        private SpriteAnimator maskTrailAnimator;

        [SerializeField]
        private Transform birds;

        [SerializeField]
        private List<SpriteAnimator> birdsSpritesCollection;

        [SerializeField]
        private PixelPerfectRigidbody2D maskRigidbody;

        [SerializeField]
        private Transform birdsMovementTarget;

        [SerializeField]
        private Transform audioPoint;

        [Header("Configuration")]

        [SerializeField]
        private float maskFallTimerTime;

        [SerializeField]
        private float birdsSpeed;

        [SerializeField]
        private float birdsEndIntervalSpeed;

        [SerializeField]
        private float birdsHideTime;

        /// <summary>
        /// Divisor for initialDistance: the end sequence starts once the flock is closer than
        /// initialDistance / farPoint.
        /// </summary>
        [SerializeField, Range(1, 10)]
        private int farPoint;

        [SerializeField]
        private AnimationCurve birdsCurvedPath;

        [SerializeField]
        private float birdsCurveSpeed;

        /// <summary>
        /// step is the distance moved this frame; curveTime is the input to birdsCurvedPath and
        /// grows by birdsCurveSpeed per second.
        /// </summary>
        private float step;
        private float curveTime;

        private float initialDistance;
        private bool birdsLive;

        private bool farPointReached;

        public void Initialize()
        {
            looseMaskTrigger.OnTriggerEnter += LoosenMaskHandler;
            maskTrailAnimator.VisualSpriteAnimatorImplementation.Hide();
            maskAnimator.ShowFrameFromStart("First");
            // Measured from the flock's start position; EvaluateDistance compares against it.
            initialDistance = Vector3.Distance(birds.position, birdsMovementTarget.position);
            farPointReached = false;
            curveTime = 0;
            // The flock stays hidden until AnimateBirdsRandom, and MoveBirds also waits for
            // birdsLive.
            birds.gameObject.SetActive(false);
        }

        private void Update()
        {
            MoveBirds();
        }

        private void LoosenMaskHandler()
        {
            GameMaster.Instance.AudioManager.PlayLoosenMaskEventSound(audioPoint);
            maskAnimator.PlayOnce("First");
            // Each handler unsubscribes itself so its stage runs once. The drop trigger is armed
            // only here, so the drop cannot come before the loosening.
            looseMaskTrigger.OnTriggerEnter -= LoosenMaskHandler;
            dropMaskTrigger.OnTriggerEnter += DropMask;
            looseMaskTrigger.enabled = false;
        }

        private void DropMask()
        {
            GameMaster.Instance.AudioManager.PlayDropMaskEventSound(audioPoint);
            maskAnimator.PlayOnce("AfterJump",
                () =>
                {
                    // Simulation is switched on only after AfterJump ends, so physics does not
                    // move the mask during the clip.
                    maskRigidbody.UnityRigidbody2D.simulated = true;
                    maskTrailAnimator.VisualSpriteAnimatorImplementation.Show();
                    maskTrailAnimator.Play("Particle");
                });

            dropMaskTrigger.OnTriggerEnter -= DropMask;
            StartCoroutine(MaskFallTimer());
        }

        private IEnumerator MaskFallTimer()
        {
            yield return new WaitForSeconds(maskFallTimerTime);
            GameMaster.Instance.AudioManager.PlayGroundHitEventSound(audioPoint);
            // Random.Range with ints excludes the max, so each bird gets one of Bird1 to Bird4.
            AnimateBirdsRandom(1, 5);
        }

        /// <summary>
        /// AnimateBirdsRandom
        /// </summary>
        private void AnimateBirdsRandom(int minRange, int maxRange)
        {
            GameMaster.Instance.AudioManager.PlayBirdsEventSound(audioPoint);
            foreach (SpriteAnimator bird in birdsSpritesCollection)
            {
                int randomAnimation = UnityEngine.Random.Range(minRange, maxRange);
                bird.Play("Bird" + randomAnimation);
                bird.VisualSpriteAnimatorImplementation.Show();
            }

            birdsLive = true;
            birds.gameObject.SetActive(true);
        }

        /// <summary>
        /// MoveBirds
        /// </summary>
        private void MoveBirds()
        {
            if (!birdsLive)
            {
                return;
            }

            curveTime += Time.deltaTime * birdsCurveSpeed;
            // The curve value is added to the current y each frame, not to a fixed base height, so
            // the offsets accumulate.
            float y = birds.position.y + birdsCurvedPath.Evaluate(curveTime);
            birds.position = new Vector2(birds.position.x, y);
            step = Time.deltaTime * birdsSpeed;
            // MoveTowards moves at most birdsSpeed * deltaTime per frame and stops on the target
            // without overshooting.
            birds.position = Vector2.MoveTowards(birds.position, birdsMovementTarget.position, step);
            EvaluateDistance();
        }

        /// <summary>
        /// EvaluateDistance
        /// </summary>
        private void EvaluateDistance()
        {
            float currentDistance = Vector3.Distance(birds.position, birdsMovementTarget.position);
            // Example: initialDistance 10 with farPoint 4 starts the end sequence below 2.5 units.
            // farPointReached keeps it from starting twice.
            if (currentDistance < initialDistance / farPoint)
            {
                if (farPointReached)
                {
                    return;
                }

                farPointReached = true;
                // Reverses the list in place so the birds end last-to-first; WaitAndHideBirds then
                // walks the reversed list.
                birdsSpritesCollection.Reverse();
                StartCoroutine(EndBirdsGradually());
            }
        }

        private IEnumerator EndBirdsGradually()
        {
            for (int i = 0; i < birdsSpritesCollection.Count; i++)
            {
                SpriteAnimator bird = birdsSpritesCollection[i];
                bird.PlayOnce("BirdEnd");
                // Example: five birds with a 0.2 s interval spread the end clips over 1 s before
                // the hide delay begins.
                yield return new WaitForSeconds(birdsEndIntervalSpeed);
            }

            StartCoroutine(WaitAndHideBirds());
        }

        private IEnumerator WaitAndHideBirds()
        {
            yield return new WaitForSeconds(birdsHideTime);
            foreach (SpriteAnimator bird in birdsSpritesCollection)
            {
                bird.VisualSpriteAnimatorImplementation.Hide();
            }
        }
    }
}
