/*
 * Drives an enemy's sprite by turning EnemyAnimations values into clip names with ToString and
 * handing them to a SpriteAnimator. Every request goes through Play for looping clips or PlayOnce
 * for clips with an end callback, and both record the requested value in currentEnemyAnimation. A
 * request for the value already recorded is dropped, so callers can ask for the same clip every
 * frame without restarting it. PlayOnce still replays when a callback is given, so the callback is
 * not lost.
 */
namespace ObveRio.LinkedMask.Test
{
    using System;
    using ObveRio.Creator;
    using UnityEngine;

    public class TestEnemyAnimator : MonoBehaviour
    {
        [SerializeField]
        private SpriteAnimator animator;

        /// <summary>
        /// Last accepted request. It starts at the enum's zero value, so a first request for that
        /// value counts as already playing.
        /// </summary>
        private EnemyAnimations currentEnemyAnimation;

	    public bool IsFlipped
	    {
	    	get
	    	{
	    		 // Read straight from the visual implementation, because no flip state is stored
	    		 // in this class.
	    		 return animator.VisualSpriteAnimatorImplementation.IsXFlipped;
            }
        }

        public void PlayIdle()
        {
            Play(EnemyAnimations.Idle);
        }

        public void PlayWalk()
        {
            Play(EnemyAnimations.Walk);
        }

        public void PlayPrejump()
        {
            Play(EnemyAnimations.PreJump);
        }

        /// <summary>
        /// PlayFullJumpAnimation
        /// </summary>
        public void PlayFullJumpAnimation(Action onPreJumpEnd = null)
        {
            // The lambda is always non-null, so PreJump restarts even when it is current. When
            // PreJump ends, the caller is notified first and then the looping Jump starts.
            PlayOnce(EnemyAnimations.PreJump, () =>
            {
                if (onPreJumpEnd != null)
                {
                    onPreJumpEnd();
                }

                Play(EnemyAnimations.Jump);
            });
        }

        public void PlayJump()
        {
            Play(EnemyAnimations.Jump);
        }

        public void PlayFall()
        {
            Play(EnemyAnimations.Falling);
        }

        public void PlayRun()
        {
            Play(EnemyAnimations.Running);
        }

        /// <summary>
        /// PlayHitted
        /// </summary>
        public void PlayHitted(Action onHittedEnd = null)
        {
            PlayOnce(EnemyAnimations.Hitted, onHittedEnd);
        }

        public void PlayHittedInAir(Action onHittedEnd = null)
        {
            PlayOnce(EnemyAnimations.HittedInAir, onHittedEnd);
        }

        public void PlayWakeUp(float durationScale)
        {
            // No callback is passed, so this call does nothing when WakeUp is already current,
            // whatever the scale.
            PlayOnce(EnemyAnimations.WakeUp, durationScale: durationScale);
        }

        public void PlayWakeUp(bool playForward = true, Action onAnimationEnd = null)
        {
            // With a callback, WakeUp replays even when it is current, and playForward is passed
            // through unchanged.
            PlayOnce(EnemyAnimations.WakeUp, onAnimationEnd, playForward);
        }

        public void PlayFly()
        {
            Play(EnemyAnimations.Fly);
        }

        public void PlayDeactivated()
        {
            Play(EnemyAnimations.Deactivated);
        }

        public void PlayAttack(Action onAnimationEnd = null)
        {
            // Attack goes through Play, so when Attack is current both the request and its
            // callback are dropped.
            Play(EnemyAnimations.Attack, onAnimationEnd);
        }

        public void Flip()
        {
            animator.Flip();
        }

        public void UnFlip()
        {
            animator.UnFlip();
        }

        /// <summary>
        /// Play
        /// </summary>
        /// <param name="enemyAnimation">Enemy animation</param>
        /// <param name="onAnimationComplete">Action on animation complete</param>
        private void Play(EnemyAnimations enemyAnimation, Action onAnimationComplete = null)
        {
            if (!CanPlayAnimation(enemyAnimation))
            {
                return;
            }

            currentEnemyAnimation = enemyAnimation;
            animator.Play(currentEnemyAnimation.ToString(), onAnimationComplete);
        }

        /// <summary>
        /// PlayOnce
        /// </summary>
        /// <param name="playerAnimation">Enemy animation</param>
        /// <param name="onAnimationComplete">On animation end</param>
        /// <param name="playForward">Play Forward</param>
        private void PlayOnce(EnemyAnimations playerAnimation, Action onAnimationComplete = null, bool playForward = true, float durationScale = 1)
        {
            // Returns early only when the clip is current and there is no callback.
            if (!CanPlayAnimation(playerAnimation) && onAnimationComplete == null)
            {
                return;
            }

            currentEnemyAnimation = playerAnimation;
            animator.PlayOnce(currentEnemyAnimation.ToString(), onAnimationComplete, playForward, durationScale);
        }

        private bool CanPlayAnimation(EnemyAnimations enemyAnimation)
        {
            // Compares only with the last request accepted here, not with what the animator is
            // showing.
            return currentEnemyAnimation != enemyAnimation;
        }

        public void HideSprite()
        {
            animator.VisualSpriteAnimatorImplementation.Hide();
        }

        public void ShowSprite()
        {
            animator.VisualSpriteAnimatorImplementation.Show();
        }

        public float GetAnimationTimeLength(EnemyAnimations enemyAnimation)
        {
            // Looks up the duration by enum name and leaves currentEnemyAnimation unchanged.
            return animator.GetAnimationDuration(enemyAnimation.ToString());
        }
    }
}
