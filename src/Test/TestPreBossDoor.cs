using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// The door in front of a boss room: when the player comes back to the section's hard checkpoint, the
    /// screen engine has it play its clip once.
    /// </summary>
    public class TestPreBossDoor : SGMonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [Header("Elements")]
        [SerializeField]
        private SpriteAnimator animator;

        /// <summary>
        /// Set in the inspector. It must name a clip known to animator, because PlayOnceHandler
        /// passes it to PlayOnce unchecked.
        /// </summary>
        [Header("Configuration")]
        [SerializeField]
        private string clipName;

        //**************************************************
        // METHODS
        //**************************************************

        public void PlayOnceHandler()
        {
            animator.PlayOnce(clipName);
        }
    }
}
