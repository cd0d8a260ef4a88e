/*
 * Holds the references a save-data slot display works with, all set in the inspector: single
 * images for its parts, lists of images for swords, masks, sub-tanks and hearts, and a sprite data
 * asset. It takes part in navigation as a NavigationWidget by overriding the select and deselect
 * methods.
 */
using ObveRio.Creator.GraphicInterface;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ObveRio.LinkedMask.GraphicInterface
{
    public class DataSlotWidget : NavigationWidget
    {
        [Header("Images")]
        [SerializeField]
        private Image dataImage;
        [SerializeField]
        private Image dataNumberImage;
        [SerializeField]
        private Image backgroundImage;
        [SerializeField]
        private Image backgroundMoonShineImage;
        [SerializeField]
        private Image rightColumnImage;
        [SerializeField]
        private Image asteriskImage;
        [SerializeField]
        private Image castleImage;
        [SerializeField]
        private List<Image> swordsImages;
        [SerializeField]
        private List<Image> masksImages;
        [SerializeField]
        private List<Image> subTanksImages;
        [SerializeField]
        private List<Image> hearthImages;
        [Header("Sprites")]
        [SerializeField]
        private DataSlotWidgetSpriteData spriteData;

        // Methods:
        public void Initialize()
        {
            
        }

        public override void SelectButton()
        {
            
        }

        public override void DeselectButton()
        {
            
        }
    }
}
