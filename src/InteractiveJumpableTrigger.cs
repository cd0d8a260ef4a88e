/*
 * Lets other components decide what happens when a character jumps onto, into or against this
 * trigger, by subscribing to one event per direction. Each IJumpable call is passed straight to
 * its event and returns false when nobody has subscribed.
 */
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask
{
	public class InteractiveJumpableTrigger : SGMonoBehaviour, IJumpable
	{
		public delegate bool JumpableTriggerDelegate(IHittable character, bool isHittingOthers, bool isSpinning);
		public delegate bool JumpableTopBottomTriggerDelegate(IHittable character, bool isHittingOthers, bool isSpinning, bool isJumping, bool isFalling);

		public event JumpableTriggerDelegate OnJumpFromTop;
		public event JumpableTriggerDelegate OnJumpFromBelow;

		public event JumpableTopBottomTriggerDelegate OnJumpFromSides;

		public bool JumpedFromTop(IHittable character, bool isHittingOthers, bool isSpinning)
		{
			return CheckEvent(OnJumpFromTop, character, isHittingOthers, isSpinning);
		}

		public bool JumpedFromBelow(IHittable character, bool isHittingOthers, bool isSpinning)
		{
			return CheckEvent(OnJumpFromBelow, character, isHittingOthers, isSpinning);
		}

		private bool CheckEvent(JumpableTriggerDelegate triggerEvent, IHittable character, bool isHittingOthers, bool isSpinning)
		{
			// With several handlers, a multicast delegate returns only the last handler's result.
			// With no subscribers the null-conditional yields null, which == true maps to false.
			return triggerEvent?.Invoke(character, isHittingOthers, isSpinning) == true;
		}

		public bool JumpedFromSides(IHittable character, bool isHittingOthers, bool isSpinning, bool isJumping, bool isFalling)
		{
			if (OnJumpFromSides != null)
			{
				return OnJumpFromSides.Invoke(character, isHittingOthers, isSpinning, isJumping, isFalling);
			}

			return false;
		}
	}
}
