using System;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// An icon shown over an enemy by a weapon: either it loops until it is destroyed (a mark), or it plays
    /// once, then runs its action and destroys itself.
    /// </summary>
    public class TestStatusIcon : SGMonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        private const string ClipName = "Idle";

        [Header("Elements")]
        [SerializeField]
        private SpriteAnimator animator;

        //**************************************************
        // METHODS
        //**************************************************

        public void Initialize(bool destroyOnAnimationEnd, Action onAnimationEnd)
        {
            // A mark loops the clip and never removes itself. DestroyOnTime or the owner has to
            // destroy it.
            if (!destroyOnAnimationEnd)
            {
                animator.Play(ClipName);
                return;
            }

            // The action runs before the icon is destroyed. A null action is skipped, and the icon
            // is destroyed anyway.
            animator.PlayOnce(ClipName, () =>
            {
                onAnimationEnd?.Invoke();
                Destroy(gameObject);
            });
        }

        public void DestroyOnTime(float time)
        {
            // Unity destroys the icon after time seconds. Until then it keeps playing whatever was
            // started in Initialize.
            Destroy(gameObject, time);
        }
    }
}
