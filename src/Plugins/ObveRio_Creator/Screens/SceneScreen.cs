using UnityEngine;

namespace ObveRio.Creator.Screens
{
    /// <summary>
    /// The screen engine of a scene. SceneScreensService drives its lifecycle:
    /// ScreenBeforeShows, AnimateIn(0..1) over TotalTransitionInTime, ScreenAfterShows, and when leaving the scene
    /// ScreenBeforeHides, AnimateOut(0..1) over TotalTransitionOutTime, ScreenAfterHides(next scene name).
    /// </summary>
    public abstract class SceneScreen : SGMonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [Header("Transitions")]
        [SerializeField]
        private float transitionInTime;

        [SerializeField]
        private float transitionOutTime;

        //**************************************************
        // PROPERTIES
        //**************************************************

        /// <summary>
        /// Seconds (unscaled) the screen takes to show: AnimateIn runs over them.
        /// </summary>
        public float TotalTransitionInTime
        {
            get { return transitionInTime; }
        }

        /// <summary>
        /// Seconds (unscaled) the screen takes to hide: AnimateOut runs over them.
        /// </summary>
        public float TotalTransitionOutTime
        {
            get { return transitionOutTime; }
        }

        //**************************************************
        // METHODS
        //**************************************************

        public abstract void ScreenBeforeShows();

        public abstract void AnimateIn(float progress);

        public abstract void ScreenAfterShows();

        public abstract void ScreenBeforeHides();

        public abstract void AnimateOut(float progress);

        public virtual void ScreenAfterHides(string nextGameSceneScreen)
        {
        }
    }
}
