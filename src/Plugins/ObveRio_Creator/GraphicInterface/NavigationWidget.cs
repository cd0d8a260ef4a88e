/*
 * A focusable element of a dialog: it links to up to four neighbour widgets, raises OnSelect and
 * OnDeselect as its focus changes, and on Press runs PressButton then the inspector's onPressed
 * listeners. Subclasses override SelectButton and DeselectButton for visuals, calling the base so
 * the events still fire, and the left and right actions for sideways input.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace ObveRio.Creator.GraphicInterface
{
    public class NavigationWidget : SGMonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [Header("Navigation")]
        [SerializeField]
        private NavigationWidget upNavigationWidget = null;
        /// <summary>
        /// Each link may be null: the dialog then keeps focus here, and for left or right calls the
        /// matching button action instead.
        /// </summary>
        [SerializeField]
        private NavigationWidget downNavigationWidget = null;
        [SerializeField]
        private NavigationWidget leftNavigationWidget = null;
        [SerializeField]
        private NavigationWidget rightNavigationWidget = null;

        [Header("Audio")]
        [SerializeField]
        private Transform audioPoint = null;

        [Header("Events")]
        [SerializeField]
        private UnityEvent onPressed = new UnityEvent();

        //**************************************************
        // EVENTS
        //**************************************************

        public event Action OnSelect;
        public event Action OnDeselect;

        //**************************************************
        // PROPERTIES
        //**************************************************

        public NavigationWidget UpNavigationWidget
        {
            get { return upNavigationWidget; }
            set { upNavigationWidget = value; }
        }

        public NavigationWidget DownNavigationWidget
        {
            get { return downNavigationWidget; }
            set { downNavigationWidget = value; }
        }

        public NavigationWidget LeftNavigationWidget
        {
            get { return leftNavigationWidget; }
            set { leftNavigationWidget = value; }
        }

        public NavigationWidget RightNavigationWidget
        {
            get { return rightNavigationWidget; }
            set { rightNavigationWidget = value; }
        }

        public Transform AudioPoint
        {
            // Falls back to the widget's own transform, so callers get a transform even when no
            // audio point is assigned.
            get { return audioPoint != null ? audioPoint : transform; }
        }

        public UnityEvent OnPressed
        {
            get { return onPressed; }
            // Assigning a new UnityEvent replaces the old one with all its listeners, including
            // those set in the inspector.
            set { onPressed = value; }
        }

        //**************************************************
        // METHODS
        //**************************************************

        public virtual void Initialize()
        {
        }

        public virtual void SelectButton()
        {
            // The highlight and simple widgets call this after updating their visuals, so
            // listeners run with the new look in place.
            if (OnSelect != null)
            {
                OnSelect();
            }
        }

        public virtual void DeselectButton()
        {
            if (OnDeselect != null)
            {
                OnDeselect();
            }
        }

        /// <summary>
        /// Called by the dialog for left input when no left neighbour is linked; the default
        /// ignores it.
        /// </summary>
        public virtual void LeftButtonAction()
        {
        }

        public virtual void RightButtonAction()
        {
        }

        // The dialog presses its selected widget through here: the widget's own feedback first, then the listeners.
        internal void Press()
        {
            PressButton();

            // Guards against a null event, which the OnPressed setter can assign.
            if (onPressed != null)
            {
                onPressed.Invoke();
            }
        }

        /// <summary>
        /// Empty by default; subclasses override it for their own reaction.
        /// </summary>
        protected virtual void PressButton()
        {
        }
    }
}
