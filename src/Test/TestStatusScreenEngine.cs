/*
 * Sets up a test scene for the player status widgets once the screen finishes showing. The player
 * is initialized and activated, and the health, stamina and coin widgets are filled from its
 * read-only status data. Status events are then wired to widget handlers, so a widget redraws
 * whenever health, stamina, coins or mask change. When all coins are collected, the coin widget
 * counts them down and then asks the status to create a key. Finally every pickup and dummy enemy
 * is initialized and its event is routed to the matching status method.
 */
using ObveRio.Creator.Screens;
using ObveRio.Creator;
using System.Collections.Generic;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestStatusScreenEngine : SceneScreen
    {
        [SerializeField] private Player player;
        [SerializeField] private TestHealthAvatarWidget testHealthAvatarWidget;
        [SerializeField] private TestStaminaWidget testStaminaWidget;
        [SerializeField] private TestCoinsWidget testCoinsWidget;
        [SerializeField] private List<TestHealthRecoveryItem> healthRecoveryItems;
        [SerializeField] private List<TestCoinItem> coins;
        [SerializeField] private List<TestDummyEnemy> dummyEnemies;

        public override void AnimateIn(float progress) {}

        public override void AnimateOut(float progress) {}

        public override void ScreenAfterShows()
        {
            Initialize();
        }

        public override void ScreenBeforeHides() {}

        public override void ScreenBeforeShows() {}

        private void Initialize()
        {
            // initialize player
            player.Initialize();
            // Activation follows Initialize, and the status data read below comes from the
            // initialized player.
            player.ActivateState();

            // get readonly player data
            var playerStatus = player.PlayerStatus.ReadOnlyPlayerStatusData;

            // // initialize widgets
            testHealthAvatarWidget.Initialize(playerStatus);
            testStaminaWidget.Initialize(playerStatus);
            testCoinsWidget.Initialize(playerStatus);

            // // subscribe to player events

            // health
            player.PlayerStatus.OnGainHealth += testHealthAvatarWidget.SetHealthHandler;
            player.PlayerStatus.OnLoseHealth += testHealthAvatarWidget.SetHealthHandler;

            // stamina
            player.PlayerStatus.OnGainStamina += testStaminaWidget.SetStaminaHandler;
            player.PlayerStatus.OnLoseStamina += testStaminaWidget.SetStaminaHandler;

            // coins
            player.PlayerStatus.OnGetCoin += testCoinsWidget.ActivateCoinHandler;
            player.PlayerStatus.OnAllCoinCollected += testCoinsWidget.DeactivateCoinsOverTimeHandler;
            // Closes the coin loop: collection triggers the widget's countdown, and the
            // countdown's end creates the key.
            testCoinsWidget.OnAllCoinsCounted += () => { player.PlayerStatus.InstantiateKey(true); };
            
            // mask
            player.PlayerStatus.OnEquipMask += testHealthAvatarWidget.SetMaskHandler;

            // health recovery items
            foreach (var item in healthRecoveryItems)
            {
                item.Initialize();
                // The pickup event's (int, bool) arguments match GainHealth.
                item.OnHealthPickup += player.PlayerStatus.GainHealth;
            }

            // coins
            foreach (var item in coins)
            {
                item.Initialize();
                // Each coin raises its event on every pickup, so it is subscribed here before play
                // can reach it.
                item.OnCoinPickup += player.PlayerStatus.GetCoin;
            }

            // dummy enemies
            foreach (var enemy in dummyEnemies)
            {
                enemy.Initialize();
                // Every trigger enter on a dummy costs the player that enemy's configured damage.
                enemy.OnEnemyHit += player.PlayerStatus.LoseHealth;
            }
        }
    }
}
