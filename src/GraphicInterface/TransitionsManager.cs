/*
 * Gives named factory methods for the screen transitions, each taking a prefab from a
 * GameTransitionsData asset and passing it to the inherited CreateTransition. Each call makes a
 * new instance under the service's root and registers it. The caller is left to play it, and it
 * stays until Close on it or CloseAllTransitions removes it.
 */
using UnityEngine;

namespace ObveRio.LinkedMask.GraphicInterface
{
	public class TransitionsManager : TransitionsService
	{
		[Header("Dialogs")]
		[SerializeField] private GameTransitionsData gameTransitionsData;

		public Transition RequestBlackScreenTransition()
		{
			return CreateTransition(gameTransitionsData.BlackScreenTransitionPrefab);
		}

		public Transition RequestFadeFromBlackTransition()
		{
			return CreateTransition(gameTransitionsData.FadeFromBlackTransitionPrefab);
		}

		public Transition RequestFadeToBlackTransition()
		{
			return CreateTransition(gameTransitionsData.FadeToBlackTransitionPrefab);
		}

		public Transition RequestTopBottomOpenTransition()
		{
			return CreateTransition(gameTransitionsData.TopBottomOpenTransitionPrefab);
		}

		public Transition RequestTopBottomCloseTransition()
		{
			return CreateTransition(gameTransitionsData.TopBottomCloseTransitionPrefab);
		}

		public Transition RequestBossPresentationTransition()
		{
			return CreateTransition(gameTransitionsData.BossPresentationTransitionPrefab);
		}

		public Transition RequestFadeFromWhiteTransition()
		{
			return CreateTransition(gameTransitionsData.FadeFromWhiteTransitionPrefab);
		}

		public Transition RequestFadeToWhiteTransition()
		{
			return CreateTransition(gameTransitionsData.FadeToWhiteTransitionPrefab);
		}

		public Transition RequestDeathCircleOpenTransition()
		{
			return CreateTransition(gameTransitionsData.DeathCircleOpenTransitionPrefab);
		}

		public Transition RequestDeathCircleCloseTransition()
		{
			return CreateTransition(gameTransitionsData.DeathCircleCloseTransitionPrefab);
		}

		public Transition RequestFromStageSelectToBlackTransition()
		{
			return CreateTransition(gameTransitionsData.FromStageSelectToBlackTransitionPrefab);
		}

		/// <summary>
		/// Calling any of these before the base Initialize fails, because the list that
		/// CreateTransition adds to doesn't exist until then.
		/// </summary>
		public Transition RequestFromBlackToStageSelectTransition()
		{
			return CreateTransition(gameTransitionsData.FromBlackToStageSelectTransitionPrefab);
		}
	}
}
