/*
 * Wraps a sprite animator clip named Transition that can be moved to a given progress by hand or
 * played through once, and hands itself back to the TransitionsService that created it when
 * closed. The service calls Initialize right after instantiating it, and Close depends on that.
 */
using System;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.GraphicInterface
{
	public class Transition : SGMonoBehaviour
	{
		[SerializeField] private SpriteAnimator spriteAnimator;

		[SerializeField] private bool playBackwards;
		
		private TransitionsService ownerService;

		public event Action OnClose;

		public void Initialize(TransitionsService ownerService)
		{
			this.ownerService = ownerService;
		}

		public void Play(float progress)
		{
			if (playBackwards)
			{
				progress = 1f - progress;
			}
			spriteAnimator.ManualPlay("Transition", progress);
		}

		public void AutoPlayInRealTime(float duration, Action onComplete = null)
		{
			spriteAnimator.PlayInPause = true;
			
			PlayOnce(duration, onComplete);
		}

		public void AutoPlay(float duration, Action onComplete = null)
		{
			spriteAnimator.PlayInPause = false;
			
			PlayOnce(duration, onComplete);
		}

		private void PlayOnce(float duration, Action onComplete = null)
		{
			// Example: a 2 second request on a 1 second clip gives a factor of 2.
			var speedFactor = duration / spriteAnimator.GetAnimationDuration("Transition");
			spriteAnimator.PlayOnce("Transition", onComplete, !playBackwards, speedFactor);
		}

		public void Close()
		{
			OnClose?.Invoke();
			ownerService.RemoveTransition(this);
		}
	}
}
