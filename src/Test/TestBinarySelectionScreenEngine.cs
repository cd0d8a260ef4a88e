/*
 * A test scene screen that, once shown, initializes the player, switches input to the default game
 * mode and installs a callback section whose handler does nothing with the input it gets. Its
 * other lifecycle and animate hooks have empty bodies.
 */
using Rewired;
using ObveRio.Creator;
using ObveRio.Creator.InputConfiguration;
using ObveRio.Creator.Screens;
using ObveRio.LinkedMask.InputConfiguration;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestBinarySelectionScreenEngine : SceneScreen
    {
        #region Elements

        [SerializeField]
        private Player player;

        #endregion
        
        #region Screen Methods

        public override void AnimateIn(float progress)
        {
            
        }
        
        public override void AnimateOut(float progress)
        {
            
        }

        /// <summary>
        /// Setup runs only after the screen has finished showing.
        /// </summary>
        public override void ScreenAfterShows()
        {
            Initialize();
        }
        
        public override void ScreenBeforeHides()
        {
            
        }

        public override void ScreenBeforeShows()
        {
            
        }
        
        #endregion

        private void Initialize()
        {
            // The player is initialized before the input mode and callback section change.
            player.Initialize();
            
            GameMaster.Instance.InputController.ChangeInputGameMode(InputGameMode.Default.ToString());
            GameMaster.Instance.InputController.CreateCallbackSection(inputData => { });
        }
    }
}
