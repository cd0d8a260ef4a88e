/*
 * Drives a boss sprite by turning each member of TestKaizoBossAnimations into a call on a
 * SpriteAnimator, and for some members also starts a sound at audioPoint through
 * GameMaster.Instance.AudioManager. Each public Play method picks a member and hands it to a
 * private helper. The helper records the member in currentBossAnimation and passes its name, taken
 * from ToString, to the animator, so the animator's clip names must match the member names. Play
 * and PlayOnceFromIndex ignore a request for the member already recorded, while PlayOnce and
 * PlayOnceWithScale always restart the clip. The other methods expose sprite size, clip duration,
 * flipping, visibility and the animator's PlayInPause flag.
 */
using System;

using UnityEngine;

using ObveRio.Creator;

namespace ObveRio.LinkedMask.Test
{
    public class TestKaizoElectricBossAnimator : SGMonoBehaviour
    {
        /// <summary>
        /// Every AudioManager call in this class receives this transform. Nothing here assigns it,
        /// so it must be set in the Inspector.
        /// </summary>
        [SerializeField] private Transform audioPoint;
        /// <summary>
        /// Every method reads this without a null check, so it must be assigned in the Inspector
        /// before any call.
        /// </summary>
        [SerializeField] private SpriteAnimator animator;

        /// <summary>
        /// Holds the last member passed to any play helper, PlayOnce included. It starts at the
        /// enum's default value (the member numbered zero), so a first guarded Play of that member
        /// is skipped. Because PlayOnce also writes it, calling PlayOnceAttack2 and then
        /// PlayAttack2 leaves Attack2 recorded, and PlayAttack2 returns without playing until a
        /// different member has been recorded.
        /// </summary>
        private TestKaizoBossAnimations currentBossAnimation;

        /// <summary>
        /// Calls made directly on the exposed animator bypass currentBossAnimation, so the guard in
        /// Play cannot see them.
        /// </summary>
        public SpriteAnimator Animator => animator;

        public Vector2 GetSpriteSize()
        {
            // CurrentSprite.bounds.size is a Vector3, and the implicit conversion to Vector2 drops
            // z. The result is the width and height of the sprite's local bounds, which do not
            // include any transform scale.
            return animator.CurrentSprite.bounds.size;
        }

        /// <summary>
        /// This goes through the guarded Play, so calling it every frame does not restart the clip
        /// once Idle is current.
        /// </summary>
        public void PlayIdle()
        {
            Play(TestKaizoBossAnimations.Idle);
        }

        public void PlayBreak(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.Break, onAnimationComplete);
        }

        public void PlayPreJump(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.PreJump, onAnimationComplete);
        }

        /// <summary>
        /// Plays the same PreJump clip as PlayPreJump, but with playForward set to false. The
        /// callback is passed on the same way as in the forward case.
        /// </summary>
        public void PlayPreJumpReversed(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.PreJump, onAnimationComplete, false);
        }

        /// <summary>
        /// Looks up the duration by the member's name and takes no durationScale. A caller that
        /// passes a scale to PlayOnceAttack2, PlayAttack2Pullback or PlayAttack6Loop has to adjust
        /// this value itself.
        /// </summary>
        public float GetAnimationTotalTime(TestKaizoBossAnimations animation)
        {
            return animator.GetAnimationDuration(animation.ToString());
        }

        public void PlayJump()
        {
            Play(TestKaizoBossAnimations.Jump);
        }

        /// <summary>
        /// The sound call runs after Play whether or not Play returned early. A repeat call while
        /// BackJump is current therefore plays the sound again without restarting the clip.
        /// </summary>
        public void PlayBackJump()
        {
            Play(TestKaizoBossAnimations.BackJump);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossBackJump(audioPoint);
        }

        /// <summary>
        /// The blink sound starts together with the clip, not when onAnimationComplete runs.
        /// </summary>
        public void PlayBlinkBackJump(Action onAnimationComplete)
        {
            PlayOnce(TestKaizoBossAnimations.BlinkBackJump, onAnimationComplete);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(audioPoint);
        }

        /// <summary>
        /// The reversed blink methods play the same blink sound as the forward ones.
        /// </summary>
        public void PlayBlinkBackJumpReversed(Action onAnimationComplete)
        {
            PlayOnce(TestKaizoBossAnimations.BlinkBackJump, onAnimationComplete, false);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(audioPoint);
        }

        public void PlayFall()
        {
            Play(TestKaizoBossAnimations.Fall);
        }

        public void PlayDrift()
        {
            // As in PlayBackJump, the drifting sound plays even when Drift is already current and
            // Play skips the clip.
            Play(TestKaizoBossAnimations.Drift);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossStartDrifting(audioPoint);
        }

        public void PlayBackDrift()
        {
            Play(TestKaizoBossAnimations.BackDrift);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossStartDrifting(audioPoint);
        }

        public void PlayAttack1(Action onAnimationComplete)
        {
            PlayOnce(TestKaizoBossAnimations.Attack1, onAnimationComplete);
        }

        public void PlayDeath(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.Death, onAnimationComplete);
        }

        public void PlayFinalHit(Action onAnimationCompelte = null)
        {
            PlayOnce(TestKaizoBossAnimations.FinalHit, onAnimationCompelte);
        }

        public void PlayPreBlinkOut(Action onAnimationComplete = null)
        {
            // In this method the jump sound waits for the clip to finish. The wrapper lambda plays
            // the sound first and then invokes the caller's callback, which may be null. The
            // lambda is passed even when onAnimationComplete is null, so the sound still plays at
            // the end.
            PlayOnce(TestKaizoBossAnimations.PreBlinkOut, () =>
            {
                GameMaster.Instance.AudioManager.PlayElectricKaizoBossJump(audioPoint);

                onAnimationComplete?.Invoke();
            });
        }

        public void PlayPreBlinkOutReversed(Action onAnimationComplete = null)
        {
            // The reversed version passes the caller's callback straight through, so no jump sound
            // plays.
            PlayOnce(TestKaizoBossAnimations.PreBlinkOut, onAnimationComplete, false);
        }

        public void PlayBlinkOutMovement(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.BlinkOutMovement, onAnimationComplete);
        }

        public void PlayBlinkOut(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.BlinkOut, onAnimationComplete);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(audioPoint);
        }

        public void PlayBlinkOutReversed(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.BlinkOut, onAnimationComplete, false);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(audioPoint);
        }

        public void PlayBlinkAttack2(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.BlinkAttack2, onAnimationComplete);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(audioPoint);
        }

        public void PlayBlinkAttack2Reversed(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.BlinkAttack2, onAnimationComplete, false);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(audioPoint);
        }

        public void PlayAttack2()
        {
            Play(TestKaizoBossAnimations.Attack2);
        }

        public void PlayOnceAttack2(Action onAnimationComplete = null, float durationScale = 1)
        {
            // Uses the same Attack2 member as PlayAttack2, but through the unguarded PlayOnce, and
            // forwards durationScale to the animator. The default of 1 keeps the clip's own
            // timing.
            PlayOnce(TestKaizoBossAnimations.Attack2, onAnimationComplete, true, durationScale);
        }

        public void PlayAttack2Pullback(Action onAnimationComplete = null, float durationScale = 1)
        {
            PlayOnce(TestKaizoBossAnimations.Attack2Pullback, onAnimationComplete, true, durationScale);
        }

        public void PlayAttack3()
        {
            Play(TestKaizoBossAnimations.Attack3);
        }

        public void PlayAttack3Hold(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.Attack3Hold, onAnimationComplete);
        }

        public void PlayAttack3End(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.Attack3End, onAnimationComplete);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossAttack1Single(audioPoint);
        }

        public void PlayBlinkJump(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.BlinkJump, onAnimationComplete);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(audioPoint);
        }

        public void PlayBlinkJumpReversed(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.BlinkJump, onAnimationComplete, false);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(audioPoint);
        }

        public void PlayBlinkedOut()
        {
            // Records BlinkedOut through the unguarded PlayOnce with no callback.
            PlayOnce(TestKaizoBossAnimations.BlinkedOut);
        }

        public void PlayBlinkBackDrift(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.BlinkBackDrift, onAnimationComplete);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(audioPoint);
        }

        public void PlayBlinkBackDriftReversed(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.BlinkBackDrift, onAnimationComplete, false);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(audioPoint);
        }

        public void PlayBlinkDrift(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.BlinkDrift, onAnimationComplete);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(audioPoint);
        }

        public void PlayBlinkDriftReversed(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.BlinkDrift, onAnimationComplete, false);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(audioPoint);
        }

        public void PlayAttack5(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.Attack5, onAnimationComplete);
        }

        public void PlayAttack5ChargingLoop()
        {
            Play(TestKaizoBossAnimations.Attack5ChargingLoop);
        }

        public void PlayAttack5Throw(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.Attack5Throw, onAnimationComplete);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossAttack1Single(audioPoint);
        }

        public void PlayAttack5ThrowPullback(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.Attack5ThrowPullback, onAnimationComplete);
        }

        public void PlayAttack5Fail(Action onAnimationComplete = null)
        {
            // This uses the guarded Play with a callback. If Attack5Fail is already current, the
            // call returns before reaching the animator, so the callback from this call is never
            // registered.
            Play(TestKaizoBossAnimations.Attack5Fail, onAnimationComplete);
        }

        public void PlayAttack5Pullback(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.Attack5Pullback, onAnimationComplete);
        }

        public void PlayAttack5ChargingPullback(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.Attack5ChargingPullback, onAnimationComplete);
        }

        public void PlayBlinkFall(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.BlinkFall, onAnimationComplete);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(audioPoint);
        }

        public void PlayBlinkFallReversed(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.BlinkFall, onAnimationComplete, false);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(audioPoint);
        }

        public void PlayPreFinalAttack(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.PreparingFinalAttack, onAnimationComplete);
        }

        public void PlayFinalAttackFloating(Action onAnimationComplete = null)
        {
            // Combines the guarded Play with an unconditional charging sound. A repeat call while
            // FinalAttackFloating is current replays the sound and drops the new callback.
            Play(TestKaizoBossAnimations.FinalAttackFloating, onAnimationComplete);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossChargingFinalAttack(audioPoint);
        }

        public void PlayFinalAttackTransition(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.FinalAttackTransition, onAnimationComplete);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossFinalAttackReleased(audioPoint);
        }

        public void PlayFinalAttackIdle(Action onAnimationComplete = null)
        {
            // The guarded Play drops this callback when FinalAttackIdle is already current.
            Play(TestKaizoBossAnimations.FinalAttackIdle, onAnimationComplete);
        }

        public void PlayBlinkFinalAttack(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.BlinkFinalAttack, onAnimationComplete);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(audioPoint);
        }

        public void PlayBlinkFinalAttackReversed(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.BlinkFinalAttack, onAnimationComplete, false);

            GameMaster.Instance.AudioManager.PlayElectricKaizoBossBlink(audioPoint);
        }

        public void PlayRun()
        {
            Play(TestKaizoBossAnimations.Run);
        }

        public void PlayPreAttack6(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.PreAttack6, onAnimationComplete);
        }

        /// <summary>
        /// The parameter order differs from the other methods: durationScale comes first and is
        /// required. It is passed to PlayOnceWithScale, which acts like PlayOnce.
        /// </summary>
        public void PlayAttack6Loop(float durationScale, Action onAnimationComplete = null)
        {
            PlayOnceWithScale(TestKaizoBossAnimations.Attack6Loop, true, durationScale, onAnimationComplete);
        }

        public void PlayAttack6Pullback(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.Attack6Pullback, onAnimationComplete);
        }

        public void PlayPreAttack7(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.PreAttack7, onAnimationComplete);
        }

        public void PlayLoopAttack7()
        {
            Play(TestKaizoBossAnimations.LoopAttack7);
        }

        public void PlayAttack7Pullback(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.Attack7Pullback, onAnimationComplete);
        }

        public void PlaySpin()
        {
            Play(TestKaizoBossAnimations.Spin);
        }

        public void PlayPreAttack3(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.PreAttack3, onAnimationComplete);
        }

        public void PlayPreAttack3Turn(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.PreAttack3Turn, onAnimationComplete);
        }

        public void PlayAttack3Loop()
        {
            Play(TestKaizoBossAnimations.Attack3Loop);
        }

        public void PlayAttack3Pullback(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.Attack3Pullback, onAnimationComplete);
        }

        public void PlayPreAttack4(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.PreAttack4, onAnimationComplete);
        }

        public void PlayAttack4Loop()
        {
            Play(TestKaizoBossAnimations.Attack4Loop);
        }

        public void PlayAttack4Pullback(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.Attack4Pullback, onAnimationComplete);
        }

        public void PlayAttack5PreCharging(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.Attack5PreCharging, onAnimationComplete);
        }

        public void PlayFinalAttackCharging()
        {
            Play(TestKaizoBossAnimations.FinalAttackCharging);
        }

        public void PlayFinalAttackReleased(Action onAnimationComplete = null)
        {
            PlayOnce(TestKaizoBossAnimations.FinalAttackReleased, onAnimationComplete);
        }

        public void Flip()
        {
            animator.Flip();
        }

        public void UnFlip()
        {
            animator.UnFlip();
        }

        public void ShowSprite()
        {
            animator.VisualSpriteAnimatorImplementation.Show();
        }

        public void HideSprite()
        {
            // After hiding, this records BlinkedOut as current, so a following guarded Play of any
            // other member goes ahead. ShowSprite does not change the recorded animation.
            animator.VisualSpriteAnimatorImplementation.Hide();

            PlayBlinkedOut();
        }

        private void Play(TestKaizoBossAnimations bossAnimation, Action onAnimationComplete = null)
        {
            // If bossAnimation equals currentBossAnimation, the request and its callback are
            // dropped. Otherwise the member is recorded before the animator starts it.
            if (!CanPlayAnimation(bossAnimation)) return;

            currentBossAnimation = bossAnimation;

            animator.Play(currentBossAnimation.ToString(), onAnimationComplete);
        }

        private void PlayOnceFromIndex(TestKaizoBossAnimations bossAnimation, Action onAnimationComplete = null)
        {
            if (!CanPlayAnimation(bossAnimation)) return;

            currentBossAnimation = bossAnimation;

            // Passes the animator's current SpriteIndex as the start index, so the new clip begins
            // at that index rather than at its start. The same guard as in Play applies.
            animator.PlayOnceFromIndex(currentBossAnimation.ToString(), animator.SpriteIndex, onAnimationComplete);
        }

        private void PlayOnce(TestKaizoBossAnimations bossAnimation, Action onAnimationComplete = null,
            bool playForward = true, float durationScale = 1f)
        {
            // There is no guard, so repeating the current member restarts it. playForward and
            // durationScale go to the animator unchanged, with defaults of true and 1.
            currentBossAnimation = bossAnimation;

            animator.PlayOnce(currentBossAnimation.ToString(), onAnimationComplete, playForward, durationScale);
        }

        /// <summary>
        /// A public twin of PlayOnce in which every argument is required and the callback comes
        /// last. It records the member and calls the animator the same way.
        /// </summary>
        public void PlayOnceWithScale(TestKaizoBossAnimations bossAnimation, bool playForward, float durationScale,
            Action onAnimationComplete)
        {
            currentBossAnimation = bossAnimation;

            animator.PlayOnce(currentBossAnimation.ToString(), onAnimationComplete, playForward, durationScale);
        }

        private bool CanPlayAnimation(TestKaizoBossAnimations bossAnimation)
        {
            // Returns true only when the requested member differs from the recorded one. For
            // example, with Jump current a request for Fall gives true and a request for Jump
            // gives false.
            return !(currentBossAnimation == bossAnimation);
        }

        public void PlayWithRealTime()
        {
            // Sets the animator's PlayInPause flag, and StopPlayWithRealTime clears it. Calls are
            // not counted, so a single stop undoes any number of earlier starts.
            animator.PlayInPause = true;
        }

        public void StopPlayWithRealTime()
        {
            animator.PlayInPause = false;
        }
    }
}
