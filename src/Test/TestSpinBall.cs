/*
 * Ball that reacts to the player landing on it. Start connects handlers to the trigger's top and
 * side jump events. Each handler returns true only when it accepts the hit, and then Spin plays
 * the Hitted animation once, plays a sound at the audio point and bounces the character.
 */
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using ObveRio.LinkedMask;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestSpinBall : SGMonoBehaviour
    {
        #region Inspector Configuration
        
        [Header("Elements")]
        [SerializeField] private SpriteAnimator animator;
        [SerializeField] private InteractiveJumpableTrigger interactiveJumpableTrigger;
        
        [Header("AudioPoints")]
        [SerializeField] private Transform spinBallAudioPoint;
        
        #endregion

        #region Unity methods

        private void Start()
        {
            interactiveJumpableTrigger.OnJumpFromTop += SpinnedFromTop;
            interactiveJumpableTrigger.OnJumpFromSides += SpinnedFromSide;
        }
        
        #endregion
        
        #region Private methods

        /// <summary>
        /// A hit from the top counts only while the character is spinning, and isHittingOthers is
        /// not read.
        /// </summary>
        private bool SpinnedFromTop(IHittable character, bool isHittingOthers, bool isSpinning)
        {
            if (!isSpinning)
                return false;
            
            Spin(character);
            return true;
        }

        /// <summary>
        /// A side hit needs both spinning and falling, so a spinning character moving upward
        /// returns false and does not bounce.
        /// </summary>
        private bool SpinnedFromSide(IHittable character, bool isHittingOthers, bool isSpinning, bool isJumping, bool isFalling)
        {
            if (!isSpinning)
                return false;
            if (!isFalling)
                return false;
            
            Spin(character);
            return true;
        }

        private void Spin(IHittable character)
        {
            animator.PlayOnce("Hitted");
            
            GameMaster.Instance.AudioManager.PlaySpinBallHitSound(spinBallAudioPoint);
            
            character.Bounce();
        }

        #endregion
    }
}
