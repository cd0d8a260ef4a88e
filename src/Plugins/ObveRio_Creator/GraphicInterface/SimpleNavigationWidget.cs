/*
 * Shows a widget's focus by activating an indicator object: Initialize hides it, and selecting or
 * deselecting shows or hides it before the base class raises OnSelect or OnDeselect.
 */
using UnityEngine;

namespace ObveRio.Creator.GraphicInterface
{
    public class SimpleNavigationWidget : NavigationWidget
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [Header("Selection")]
        [SerializeField]
        private GameObject selectionIndicator = null;

        //**************************************************
        // METHODS
        //**************************************************

        public override void Initialize()
        {
            ShowSelectionIndicator(false);
        }

        public override void SelectButton()
        {
            ShowSelectionIndicator(true);
            base.SelectButton();
        }

        public override void DeselectButton()
        {
            ShowSelectionIndicator(false);
            base.DeselectButton();
        }

        private void ShowSelectionIndicator(bool isShowing)
        {
            // The indicator is optional; without one, selection only raises the events.
            if (selectionIndicator != null)
            {
                selectionIndicator.SetActive(isShowing);
            }
        }
    }
}
