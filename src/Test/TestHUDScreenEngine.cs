namespace ObveRio.LinkedMask.Test
{
    using ObveRio.Creator.Screens;
    using UnityEngine;
    using System.Collections.Generic;

    /// <summary>
    /// Test screen that feeds the player's status into the HUD widgets and sets up recovery items.
    /// </summary>
    public class TestHUDScreenEngine : SceneScreen
    {
        // <summary>
        // The player.
        // </summary>
        [SerializeField]
        private Player player;

        // <summary>
        // The test health avatar widget.
        // </summary>
        [SerializeField]
        private TestHealthAvatarWidget testHealthAvatarWidget;

        // <summary>
        // The test stamina widget.
        // </summary>
        [SerializeField]
        private TestStaminaWidget testStaminaWidget;

        // <summary>
        // The test coins widget.
        // </summary>
        [SerializeField]
        private TestCoinsWidget testCoinsWidget;

        // <summary>
        // The recovery items.
        // </summary>
        [SerializeField]
        private List<TestHealthRecoveryItem> recoveryItems; 

        // <summary>
        // Animates the in.
        // </summary>
        // <param name="progress">Progress.</param>
        public override void AnimateIn(float progress)
        {
        }

        // <summary>
        // Animates the out.
        // </summary>
        // <param name="progress">Progress.</param>
        public override void AnimateOut(float progress)
        {
        }

        // <summary>
        // Screens the after shows.
        // </summary>
        public override void ScreenAfterShows()
        {
            // Runs every time the screen finishes showing.
            Initialize();
        }

        // <summary>
        // Screens the before hides.
        // </summary>
        public override void ScreenBeforeHides()
        {
        }

        // <summary>
        // Screens the before shows.
        // </summary>
        public override void ScreenBeforeShows()
        {
        }

        // <summary>
        // Initialize this instance.
        // </summary>
        private void Initialize()
        {
            // Initialize the player.
            player.Initialize();
            // The player is initialized first, and its status data is read only after that.
            player.ActivateState();

            // Grab player status.
            PlayerStatusData playerStatusData = player.PlayerStatus.ReadOnlyPlayerStatusData;

            // Initialize all widgets.
            testHealthAvatarWidget.Initialize(playerStatusData);
            // All three widgets share the same read-only status instance.
            testStaminaWidget.Initialize(playerStatusData);
            testCoinsWidget.Initialize(playerStatusData);

            // Initialize items.
            foreach (var item in recoveryItems)
            {
                // Each item starts its own rise, particle and despawn timers here.
                item.Initialize();
            }
        }
    }
}
