/*
 * Sets up a test screen once it has shown. It initializes and activates the player, gives the
 * health, stamina and coin widgets the player's read-only status data, and hooks status events to
 * widget handlers so the widgets follow each change. It then initializes every health recovery and
 * health upgrade item and routes their pickup events into the player's status. The animation and
 * other lifecycle overrides do nothing.
 */
using System.Collections.Generic;
using ObveRio.Creator.Screens;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestUpgradesScreenEngine : SceneScreen
    {
        [SerializeField] private Player player;
        [SerializeField] private TestHealthAvatarWidget testHealthAvatarWidget;
        [SerializeField] private TestStaminaWidget testStaminaWidget;
        [SerializeField] private TestCoinsWidget testCoinsWidget; 
        [SerializeField] private List<TestHealthRecoveryItem> healthRecoveryItems;
        [SerializeField] private List<HealthUpgradeItem> healthUpgradeItems;
        
        public override void AnimateIn(float progress)
        {
            
        }

        public override void AnimateOut(float progress)
        {
            
        }

        public override void ScreenAfterShows()
        {
            // All setup happens only after showing. Nothing unsubscribes, so showing the screen
            // again would subscribe every handler a second time.
            this.Initialize();
        }

        public override void ScreenBeforeHides()
        {
            
        }

        public override void ScreenBeforeShows()
        {
            
        }
        
        private void Initialize()
        {
            this.player.Initialize();
            this.player.ActivateState();
            // The widgets take their starting values from this data before any change events are
            // hooked.
            PlayerStatusData playerStatus = this.player.PlayerStatus.ReadOnlyPlayerStatusData;
            this.testHealthAvatarWidget.Initialize(playerStatus);
            this.testStaminaWidget.Initialize(playerStatus);
            this.testCoinsWidget.Initialize(playerStatus);
            
            this.player.PlayerStatus.OnGainHealth += this.testHealthAvatarWidget.SetHealthHandler;
            this.player.PlayerStatus.OnLoseHealth += this.testHealthAvatarWidget.SetHealthHandler;
            this.player.PlayerStatus.OnGainStamina += this.testStaminaWidget.SetStaminaHandler;
            this.player.PlayerStatus.OnLoseStamina += this.testStaminaWidget.SetStaminaHandler;

            this.player.PlayerStatus.OnEquipMask += this.testHealthAvatarWidget.SetMaskHandler;
            // Mask equips and health upgrades both go to the avatar widget alongside the health
            // changes.
            this.player.PlayerStatus.OnUpgradeHealth += this.testHealthAvatarWidget.UpgradeHealthHandler;

            foreach (TestHealthRecoveryItem healthRecoveryItem in this.healthRecoveryItems)
            {
                healthRecoveryItem.Initialize();
                healthRecoveryItem.OnHealthPickup += this.player.PlayerStatus.GainHealth;
            }
            
            foreach (HealthUpgradeItem healthUpgradeItem in this.healthUpgradeItems)
            {
                // Initialize runs before subscribing; an upgrade already collected destroys itself
                // there and never fires, so its subscription goes unused.
                healthUpgradeItem.Initialize();
                healthUpgradeItem.OnUpgradeHealthItemPickup += this.player.PlayerStatus.UpgradeHealth;
            }
        }
    }
}
