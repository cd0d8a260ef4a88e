/*
 * Starts one serialized clip on the required SpriteAnimator at Start and loops it in the chosen
 * direction.
 */
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.Creator
{
	[RequireComponent(typeof(SpriteAnimator))]
	public sealed class AutoPlaySpriteAnimator : SGMonoBehaviour 
	{
		[SerializeField]
		private string clipName = null;
		[SerializeField]
		private bool playForward = false;
		[SerializeField]
		private bool playInPause = false;

		private SpriteAnimator spriteAnimator = null;

		private void Awake()
		{
			spriteAnimator = GetComponent<SpriteAnimator>();
		}

		private void Start()
		{
			// Set before Play, because Play reads the clock to time the first frame.
			spriteAnimator.PlayInPause = playInPause;
			spriteAnimator.Play(clipName, durationScale: 1.0f, playForward: playForward);
		}
	}
}
