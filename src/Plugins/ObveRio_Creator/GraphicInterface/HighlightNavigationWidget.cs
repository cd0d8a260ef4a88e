/*
 * Shows a widget's focus by switching one image's sprite and color: Initialize applies the normal
 * look, and selecting or deselecting applies the matching look before the base class raises
 * OnSelect or OnDeselect.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObveRio.Creator.GraphicInterface
{
    public class HighlightNavigationWidget : NavigationWidget
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [Header("Highlight")]
        [SerializeField]
        private Image targetImage = null;
        [SerializeField]
        private Sprite normalSprite = null;
        [SerializeField]
        private Sprite highlightedSprite = null;
        /// <summary>
        /// Both colors default to white, so unless they are set only the sprite changes.
        /// </summary>
        [SerializeField]
        private Color normalColor = Color.white;
        [SerializeField]
        private Color highlightedColor = Color.white;

        //**************************************************
        // METHODS
        //**************************************************

        public override void Initialize()
        {
            ShowHighlight(false);
        }

        public override void SelectButton()
        {
            ShowHighlight(true);
            base.SelectButton();
        }

        public override void DeselectButton()
        {
            ShowHighlight(false);
            base.DeselectButton();
        }

        private void ShowHighlight(bool isHighlighted)
        {
            // Without a target image nothing visible changes and only the events fire.
            if (targetImage == null)
            {
                return;
            }

            Sprite sprite = isHighlighted ? highlightedSprite : normalSprite;
            // A missing sprite keeps the image's current sprite, while the color is still
            // switched.
            if (sprite != null)
            {
                targetImage.sprite = sprite;
            }

            targetImage.color = isHighlighted ? highlightedColor : normalColor;
        }
    }
}
