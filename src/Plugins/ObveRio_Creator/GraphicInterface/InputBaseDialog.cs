/*
 * Base for an input-driven dialog: subclasses implement InputUpdateHandler for each InputData and
 * move focus between NavigationWidgets with the protected helpers. At most one widget is focused
 * at a time, following each widget's up, down, left and right links, and Close raises OnClose once
 * before destroying the dialog.
 */
using System;
using ObveRio.Creator.InputConfiguration;
using UnityEngine;

namespace ObveRio.Creator.GraphicInterface
{
    public abstract class InputBaseDialog : SGMonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [Header("Navigation")]
        [SerializeField]
        private NavigationWidget startingWidget = null;

        /// <summary>
        /// Null while no widget is focused; the press and move helpers do nothing then.
        /// </summary>
        protected NavigationWidget currentFocusWidget;

        private bool isClosed;

        //**************************************************
        // EVENTS
        //**************************************************

        public event Action OnClose;

        //**************************************************
        // METHODS
        //**************************************************

        public void Close()
        {
            // A second Close returns here, so listeners are not notified twice and Destroy is not
            // called again.
            if (isClosed)
            {
                return;
            }

            isClosed = true;

            if (OnClose != null)
            {
                OnClose();
            }

            Destroy(gameObject);
        }

        protected abstract void InputUpdateHandler(InputData data);

        /// <summary>
        /// The starting widget may be unset, which just leaves nothing focused.
        /// </summary>
        protected void SelectStartingWidget()
        {
            SelectWidget(startingWidget);
        }

        protected void SelectWidget(NavigationWidget widget)
        {
            // The old widget is deselected first, so a null argument simply clears focus.
            DeselectCurrentWidget();

            if (widget == null)
            {
                return;
            }

            currentFocusWidget = widget;
            currentFocusWidget.SelectButton();
        }

        protected void DeselectCurrentWidget()
        {
            if (currentFocusWidget == null)
            {
                return;
            }

            // The field is cleared before DeselectButton, so a deselection listener that reaches
            // back into the dialog finds no focused widget.
            NavigationWidget deselectedWidget = currentFocusWidget;
            currentFocusWidget = null;
            deselectedWidget.DeselectButton();
        }

        protected void PressSelectedWidget()
        {
            if (currentFocusWidget == null)
            {
                return;
            }

            currentFocusWidget.Press();
        }

        protected void MoveUp()
        {
            // Up and down have no fallback: without a link, focus simply stays.
            if (currentFocusWidget == null || currentFocusWidget.UpNavigationWidget == null)
            {
                return;
            }

            SelectWidget(currentFocusWidget.UpNavigationWidget);
        }

        protected void MoveDown()
        {
            if (currentFocusWidget == null || currentFocusWidget.DownNavigationWidget == null)
            {
                return;
            }

            SelectWidget(currentFocusWidget.DownNavigationWidget);
        }

        protected void MoveLeft()
        {
            if (currentFocusWidget == null)
            {
                return;
            }

            // With no left neighbour, focus stays and the widget handles the input itself through
            // LeftButtonAction; MoveRight mirrors this with RightButtonAction.
            if (currentFocusWidget.LeftNavigationWidget == null)
            {
                currentFocusWidget.LeftButtonAction();
                return;
            }

            SelectWidget(currentFocusWidget.LeftNavigationWidget);
        }

        protected void MoveRight()
        {
            if (currentFocusWidget == null)
            {
                return;
            }

            if (currentFocusWidget.RightNavigationWidget == null)
            {
                currentFocusWidget.RightButtonAction();
                return;
            }

            SelectWidget(currentFocusWidget.RightNavigationWidget);
        }
    }
}
