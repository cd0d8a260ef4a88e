/*
 * Navigation widget that, on selection, shows its sprite animator and plays "Cursor1", and on
 * deselection hides and stops it; in both cases the base behaviour runs afterwards. Initialize
 * copies the playInPause setting to the animator and starts it hidden.
 */
using ObveRio.Creator;
using ObveRio.Creator.GraphicInterface;
using ObveRio.LinkedMask.GraphicInterface;
using UnityEngine;
using UnityEngine.UI;

namespace ObveRio.LinkedMask.Test
{
    public class TestShowImageNavigationWidget : SimpleNavigationWidget
    {
        [SerializeField]
        private bool playInPause;
        [SerializeField]
        private SpriteAnimator spriteAnimator;
        
        public void Initialize()
        {
            spriteAnimator.PlayInPause = playInPause;
            spriteAnimator.VisualSpriteAnimatorImplementation.Hide();
        }
        
        public override void SelectButton()
        {
            spriteAnimator.VisualSpriteAnimatorImplementation.Show();
            spriteAnimator.Play("Cursor1");
            
            base.SelectButton();
        }

        public override void DeselectButton()
        {
            spriteAnimator.VisualSpriteAnimatorImplementation.Hide();
            spriteAnimator.Stop();
            
            base.DeselectButton();
        }
    }
}
