/*
 * Runs a test screen that initializes and activates the player once the screen has shown; the
 * other lifecycle and animation overrides are empty.
 */
using UnityEngine;
using ObveRio.Creator;
using ObveRio.Creator.Screens;

namespace ObveRio.LinkedMask.Test
{
    public class TrampolineTestScreenEngine : SceneScreen
    {
        [SerializeField] private Player player;
        [SerializeField] private Transform mainCameraTransform;
        
        public override void ScreenBeforeShows()
        {
        }
        
        public override void AnimateIn(float progress)
        {
        }
        
        public override void ScreenAfterShows()
        {
            this.Initialize();
        }

        public override void ScreenBeforeHides()
        {
        }
        
        public override void AnimateOut(float progress)
        {
        }
        
        private void Initialize()
        {
            // Initialize precedes ActivateState, the same order used by the upgrades test screen.
            this.player.Initialize();
            this.player.ActivateState();
        }
    }
}
