/*
 * A test scene screen that starts two Unity Animators on their state named New State once the
 * screen is shown. Every other lifecycle and animate hook has an empty body, so showing and hiding
 * have no transition.
 */
using Rewired;
using ObveRio.Creator;
using ObveRio.Creator.Screens;
using ObveRio.LinkedMask.InputConfiguration;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class Test3DScreenEngine : SceneScreen
    {
        [SerializeField]
        private Animator gearAnimator;
        [SerializeField]
        private Animator trianglesAnimator;
        
        public override void AnimateIn(float progress)
        {
            
        }
        
        public override void AnimateOut(float progress)
        {
            
        }

        /// <summary>
        /// The animators start only after the screen has finished showing.
        /// </summary>
        public override void ScreenAfterShows()
        {
            Initialize();
        }
        
        public override void ScreenBeforeHides()
        {
            
        }

        public override void ScreenBeforeShows()
        {
            
        }
        
        private void Initialize()
        {
            gearAnimator.Play("New State");
            trianglesAnimator.Play("New State");
        }
    }
}
