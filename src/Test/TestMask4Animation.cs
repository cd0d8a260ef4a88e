/*
 * Plays a charge effect: a charging clip runs once from frame 0, then a looping charged clip
 * shows, the charger hides after a delay, and flames appear and vanish one by one. DeCharge plays
 * the charging clip in reverse from the current frame and hides everything when it ends. Each
 * delayed hide's coroutine is kept in mask4Coroutines so HideAll can stop it. Initialize must run
 * first, because it creates that list and sets the flame timing.
 */
namespace ObveRio.LinkedMask.Test
{
    using System;
    using System.Collections.Generic;
    using ObveRio.Creator;
    using UnityEngine;

    public class TestMask4Animation : SGMonoBehaviour
    {
        [SerializeField]
        private SpriteAnimator animator;

        [SerializeField]
        private string chargingAnimationName;
        [SerializeField]
        private string chargedAnimationName;
        [SerializeField]
        private float dechargeDurationScale;

        [SerializeField]
        private float hideChargeAnimationTime;

        [Header("Flames")]
        [SerializeField]
        private List<SpriteAnimator> flames;
        [SerializeField]
        private string flameCreateAnimationName;
        [SerializeField]
        private string flameIdleAnimationName;

        private float flameDisapearTime;
        private bool isDecharging;
        private List<Coroutine> mask4Coroutines;

        public bool IsCharging { get; private set; }

        public void Initialize(float invincibilityTime)
        {
            // Example: invincibilityTime 2 gives 0.5, so flame 0 hides 0.5 s after its idle clip
            // starts, flame 1 after 1 s, and so on.
            flameDisapearTime = invincibilityTime / 4f;
            mask4Coroutines = new List<Coroutine>();
            isDecharging = false;
            IsCharging = false;
        }

        public void Show()
        {
            animator.VisualSpriteAnimatorImplementation.Show();
        }

        public void HideAll()
        {
            animator.VisualSpriteAnimatorImplementation.Hide();
            animator.Stop();
            flames.ForEach(flame => flame.VisualSpriteAnimatorImplementation.Hide());
            mask4Coroutines.ForEach(coroutine =>
            {
                // Null entries are skipped.
                if (coroutine != null)
                {
                    StopCoroutine(coroutine);
                }
            });
        }

        public void Charge(Action onAnimationEnd)
        {
            // IsCharging stays true until the charging clip ends or DeCharge clears it.
            IsCharging = true;
            Show();
            animator.PlayOnceFromIndex(chargingAnimationName, 0, onComplete: () =>
            {
                IsCharging = false;
                animator.Play(chargedAnimationName);
                mask4Coroutines.Add(Invoke(HideCharger, hideChargeAnimationTime));
                PlayFlamesAnimations();

                if (onAnimationEnd != null)
                {
                    onAnimationEnd();
                }
            });
        }

        private void HideCharger()
        {
            animator.Stop();
            animator.VisualSpriteAnimatorImplementation.Hide();
        }

        /// <summary>
        /// DeCharge
        /// </summary>
        public void DeCharge()
        {
            if (isDecharging)
            {
                return;
            }

            isDecharging = true;
            IsCharging = false;

            // Starting from animator.SpriteIndex unwinds a partial charge from where it is.
            // isDecharging blocks further calls until the reverse clip ends.
            animator.PlayFromIndex(chargingAnimationName, animator.SpriteIndex, onComplete: () =>
            {
                isDecharging = false;
                HideAll();
            }, playForward: false, durationScale: dechargeDurationScale);
        }

        private void PlayFlamesAnimations()
        {
            for (int i = 0; i < flames.Count; i++)
            {
                // C# for-loop closures share one variable, so without this copy every callback
                // would read flames.Count and index past the list.
                int flameIndex = i;
                flames[i].VisualSpriteAnimatorImplementation.Show();
                flames[i].PlayOnce(flameCreateAnimationName, onComplete: () =>
                {
                    flames[flameIndex].Play(flameIdleAnimationName);
                    mask4Coroutines.Add(Invoke(() => HideFlame(flames[flameIndex]), flameDisapearTime * (flameIndex + 1)));
                });
            }
        }

        /// <summary>
        /// HideFlame
        /// </summary>
        private void HideFlame(SpriteAnimator flame)
        {
            flame.VisualSpriteAnimatorImplementation.Hide();
        }
    }
}
