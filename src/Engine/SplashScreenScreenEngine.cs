/*
 * Plays the splash logos one after another, then hands over to the auto-save warning screen.
 * Before the screen shows, every logo is hidden at zero alpha and queued in list order. Once the
 * screen is shown, the first logo fades in, stays for displayTime, fades out, and then the next
 * logo is dequeued. When the queue runs out, the scene changes.
 */
using System.Linq;
using System.Collections.Generic;
using Gamelogic.Extensions;
using UnityEngine;
using UnityEngine.UI;
using DigitalRuby.Tween;
using ObveRio.Creator;
using ObveRio.Creator.Screens;

namespace ObveRio.LinkedMask.Engine
{
    public class SplashScreenScreenEngine : SceneScreen
    {
        [Header("Configuration")]

        [SerializeField]
        [NonNegative]
        private float fadeTime;
        [SerializeField]
        [NonNegative]
        private float displayTime;

        [Header("Elements")]

        [SerializeField]
        private Image background;
        [SerializeField]
        private List<SpriteAnimator> logos;

        /// <summary>
        /// Holds the logos still to be shown, and is drained by FadeInLogo.
        /// </summary>
        private Queue<SpriteAnimator> queueLogos = default(Queue<SpriteAnimator>);
        /// <summary>
        /// Holds the logo now on screen. Both tween callbacks read it, so only one logo animates at
        /// a time.
        /// </summary>
        private SpriteAnimator currentLogo = default(SpriteAnimator);

        //Constructors
        public SplashScreenScreenEngine() : base() {}

        //Events
        public override void ScreenBeforeShows()
        {
            this.InitializeEngine();
        }
        public override void AnimateIn(float progress) {}

        public override void ScreenAfterShows()
        {
            this.FadeInLogo();
        }
        public override void ScreenBeforeHides() {}

        public override void AnimateOut(float progress) {}

        //Private methods
        private void InitializeEngine()
        {
            this.background.gameObject.SetActive(true);

            // A new queue on each show means a second showing starts again from the first logo.
            this.queueLogos = new Queue<SpriteAnimator>();

            this.logos.ForEach(logo =>
            {
                logo.VisualSpriteAnimatorImplementation.SetAlpha(0.0f);
                logo.VisualSpriteAnimatorImplementation.Hide();
                this.queueLogos.Enqueue(logo);
            });
        }

        private void FadeInLogo()
        {
            // Queue.Dequeue throws InvalidOperationException on an empty queue, so logos needs at
            // least one entry.
            this.currentLogo = this.queueLogos.Dequeue();
            this.currentLogo.VisualSpriteAnimatorImplementation.SetAlpha(0.0f);
            this.currentLogo.VisualSpriteAnimatorImplementation.Show();
            this.currentLogo.Play("Idle");

            // Raises alpha linearly from 0 to 1 over fadeTime seconds. For example, with fadeTime
            // 0.5 the alpha is 0.5 at 0.25 seconds.
            TweenFactory.Tween
            (
                null, 
                0.0f,
                1.0f, 
                this.fadeTime,
                TweenScaleFunctions.Linear, 
                (progress) => 
                {
                    this.currentLogo.VisualSpriteAnimatorImplementation.SetAlpha(progress.CurrentValue);
                },
                (completion) =>
                {
                    // Keeps the logo fully opaque for displayTime seconds before the fade-out
                    // starts.
                    this.Invoke(this.FadeOutLogo, this.displayTime);
                }
            );
        }
        private void FadeOutLogo()
        {
            // Mirrors the fade-in, taking alpha from 1 back to 0 over the same fadeTime.
            TweenFactory.Tween
            (
                null, 
                1.0f,
                0.0f, 
                this.fadeTime,
                TweenScaleFunctions.Linear, 
                (progress) => 
                {
                    this.currentLogo.VisualSpriteAnimatorImplementation.SetAlpha(progress.CurrentValue);
                },
                (completion) =>
                {
                    // The logo is hidden and its animation stopped only after it has become fully
                    // transparent.
                    this.currentLogo.VisualSpriteAnimatorImplementation.Hide();
                    this.currentLogo.Stop();

                    // For example, with three logos the queue is empty after the third fade-out,
                    // so the scene changes. Each logo takes about 2 × fadeTime + displayTime.
                    if (this.queueLogos.Any())
                    {
                        this.FadeInLogo();
                    } 
                    else 
                    {
                        this.ChangeScene();
                    }
                }
            );
        }
        private void ChangeScene()
        {
            GameMaster.Instance.SceneScreensManager.ShowAutoSaveWarningScreen();
        }
    }
}
