/*
 * A one-shot sprite effect. On Start it plays its clip once, and when the clip ends it destroys
 * its own game object and raises OnDestroy. Subclasses hook in through InitializeInternalData,
 * which runs right after the clip has been started. Flip and UnFlip pass straight through to the
 * animator.
 */
using System;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    public class VisualEffect : SGMonoBehaviour
    {
        #region Elements

        [Header("Elements")]
        [SerializeField]
        protected SpriteAnimator animator;
        [SerializeField]
        private string clipName;

        #endregion
        
        #region Public Properties

        public SpriteAnimator Animator => animator;

        #endregion

        #region Public Events

        /// <summary>
        /// A plain C# event rather than the Unity message; it is raised right after Destroy is
        /// requested.
        /// </summary>
        public event Action OnDestroy;

        #endregion

        #region MonoBehaviour Methods

        private void Start()
        {
            animator.PlayOnce(clipName, DestroyEffect, true);
            InitializeInternalData();
        }

        #endregion
        
        #region Private Methods

        private void DestroyEffect()
        {
            // Unity carries out Destroy at the end of the current frame, so OnDestroy listeners
            // still see a live object.
            Destroy(gameObject);
            OnDestroy?.Invoke();
        }
        
        #endregion

        #region Protected Methods

        /// <summary>
        /// Empty by default; override it to set up extra state once the clip is playing.
        /// </summary>
        protected virtual void InitializeInternalData()
        {
            
        }

        #endregion

        #region Public Methods

        public void Flip()
        {
            animator.Flip();
        }
        
        public void UnFlip()
        {
            animator.UnFlip();
        }
        
        #endregion
    }
}
