/*
 * Wraps a SpriteAnimator for the Kaizo boss, naming clips by the enum value's string and
 * remembering the last requested clip. Play and PlayOnceFromIndex skip a request for the clip that
 * is already current. The once-only methods always restart the clip and overwrite the remembered
 * one.
 */
namespace ObveRio.LinkedMask.Test
{
	using Creator;
	using Creator.AdvancedAudio;
	using System;
	using UnityEngine;

	public class TestMasked3KaizoBossAnimator : SGMonoBehaviour
	{
		[SerializeField]
		private Transform audioPoint;
		[SerializeField]
		private SpriteAnimator animator;

		/// <summary>
		/// Starts at the enum's default value, so a first Play or PlayOnceFromIndex of the
		/// zero-valued member is ignored.
		/// </summary>
		private TestKaizoBossAnimations currentBossAnimation;

		public SpriteAnimator Animator => animator;

		public Vector2 GetSpriteSize()
		{
			return animator.CurrentSprite.bounds.size;
		}

		#region Animations

		public void PlayIdle()
		{
			Play(TestKaizoBossAnimations.Idle);
		}

		public void PlayAttack1(Action onAnimationComplete)
		{
			PlayOnce(TestKaizoBossAnimations.Attack1, onAnimationComplete);
		}

		#endregion

		#region Players
		private void Play(TestKaizoBossAnimations bossAnimation, Action onAnimationComplete = null)
		{
			// A skipped request also drops onAnimationComplete, so a callback passed for the
			// already current clip never runs.
			if (!CanPlayAnimation(bossAnimation))
			{
				return;
			}

			currentBossAnimation = bossAnimation;

			animator.Play(currentBossAnimation.ToString(), onAnimationComplete);
		}

		private void PlayOnceFromIndex(TestKaizoBossAnimations bossAnimation, Action onAnimationComplete = null)
		{
			if (!CanPlayAnimation(bossAnimation))
			{
				return;
			}

			currentBossAnimation = bossAnimation;

			// Continues the new clip from the animator's current sprite index instead of from
			// frame zero.
			animator.PlayOnceFromIndex(currentBossAnimation.ToString(), animator.SpriteIndex, onAnimationComplete);
		}

		private void PlayOnce(TestKaizoBossAnimations bossAnimation, Action onAnimationComplete = null, bool playForward = true)
		{
			currentBossAnimation = bossAnimation;

			animator.PlayOnce(currentBossAnimation.ToString(), onAnimationComplete, playForward);
		}

		public void PlayOnceWithScale(
			TestKaizoBossAnimations bossAnimation,
			bool playForward,
			float durationScale,
			Action onAnimationComplete)
		{
			currentBossAnimation = bossAnimation;

			animator.PlayOnce(currentBossAnimation.ToString(), onAnimationComplete, playForward, durationScale);

			// Also plays the blink sound at audioPoint on every call.
			GlobalSingleton<GameMaster>.Instance.AudioManager.PlayElectricKaizoBossBlink(audioPoint);
		}

		#endregion

		private bool CanPlayAnimation(TestKaizoBossAnimations bossAnimation)
		{
			if (bossAnimation == currentBossAnimation)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// These two methods only toggle the animator's PlayInPause flag.
		/// </summary>
		public void PlayWithRealTime()
		{
			animator.PlayInPause = true;
		}

		public void StopPlayWithRealTime()
		{
			animator.PlayInPause = false;
		}
	}
}
