/*
 * Instantiates transition prefabs under one UI root and keeps a list of the live instances, so
 * they can be removed one at a time or all at once. Initialize must run first, because
 * CreateTransition, RemoveTransition and CloseAllTransitions all use the list it creates. On later
 * calls it also destroys any instances still listed.
 */
using System;
using System.Collections.Generic;
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.GraphicInterface
{
	public class TransitionsService : SGMonoBehaviour
	{
		[Header("Configuration")] 
	
		[SerializeField] private RectTransform root;

		[SerializeField, ReadOnly] private int totalTransitions;

		private List<Transition> transitions;


		public void Initialize()
		{
			if (transitions == null)
			{
				transitions = new List<Transition>();
			}
			
			CloseAllTransitions();
		}


		protected TTransitionType CreateTransition<TTransitionType>(TTransitionType transition) where TTransitionType : Transition
		{
			var transform1 = transition.transform;
			var dialogInstance =
				Instantiate(transition, transform1.position, transform1.rotation);
			var instanceTransform = dialogInstance.transform;
			// Reparenting with worldPositionStays false, then resetting scale and local position,
			// puts every instance at the root's origin whatever the prefab's own pose.
			instanceTransform.SetParent(root, false);
			instanceTransform.localScale = Vector3.one;
			instanceTransform.localPosition = Vector3.zero;
			
			dialogInstance.gameObject.SetActive(true);
			dialogInstance.Initialize(this);
			
			transitions.Add(dialogInstance);
			totalTransitions = transitions.Count;
			return dialogInstance;
		}

		public void RemoveTransition<TTransitionType>(TTransitionType dialog) where TTransitionType : Transition
		{
			if (!transitions.Contains(dialog))
			{
				throw new InvalidOperationException("The Transform doesn't belong");
			}
			
			Destroy(dialog.gameObject);
			
			transitions.Remove(dialog);
			totalTransitions = transitions.Count;
		}

		public void CloseAllTransitions()
		{
			transitions.ForEach(dialog => Destroy(dialog.gameObject));
			transitions.Clear();
			totalTransitions = 0;
		}
	}
}
