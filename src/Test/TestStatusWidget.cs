/*
 * Draws player health as a row of pip images, stamina as an image fill, and five coins as found or
 * not-found sprites. Initialize keeps the PlayerStatusData it receives. SetHealth writes the
 * current health back into that object and into FinalCurrentHealth, which the pause dialog reads
 * when it closes.
 */
using System.Collections.Generic;
using ObveRio.Creator;
using UnityEngine;
using UnityEngine.UI;

namespace ObveRio.LinkedMask.Test
{
    public class TestStatusWidget : SGMonoBehaviour
    {
        #region Private Fields

        [Header("Health Configuration")]
        [SerializeField]
        private List<Image> healthPoints;
        [SerializeField]
        private Sprite unavailablePoint;
        [SerializeField]
        private Sprite availablePoint;

        [Header("Stamina Configuration")]
        [SerializeField]
        private Image staminaFill;

        [Header("Coins Configuration")]
        [SerializeField]
        private List<Image> coins;
        [SerializeField]
        private Sprite notFoundCoin;
        [SerializeField]
        private Sprite obtainedCoin;

        #endregion

        #region Public Properties

        public int FinalCurrentHealth { get; private set; }
        public PlayerStatusData WidgetPlayerStatusData { get; private set; }
        #endregion

        #region Public Methods

        public void Initialize(PlayerStatusData statusData)
        {
            WidgetPlayerStatusData = statusData;
            SetHealth(statusData.CurrentHealth, statusData.MaxHealth);
            SetStamina(statusData.CurrentStamina);
            SetObtainedCoins(statusData.Coins);
        }

        /// <summary>
        /// Hides every pip, shows the first maxHealth pips with the empty sprite, then fills the
        /// first currentHealth. For example, max 4 and current 2 show pips 0 to 3, with pips 0 and
        /// 1 full. maxHealth must not exceed the number of pips.
        /// </summary>
        public void SetHealth(int currentHealth, int maxHealth)
        {
            healthPoints.ForEach(healthPoint => healthPoint.enabled = false);

            for (var index = 0; index < maxHealth; index++)
            {
                healthPoints[index].enabled = true;
                healthPoints[index].sprite = unavailablePoint;
            }

            for (var index = 0; index < currentHealth; index++)
            {
                healthPoints[index].sprite = availablePoint;
            }

            WidgetPlayerStatusData.CurrentHealth = currentHealth;
            FinalCurrentHealth = currentHealth;
        }
        
        private void SetStamina(float currentStamina)
        {
            // The value is assigned straight to fillAmount, so stamina is expected in the 0 to 1
            // range.
            staminaFill.fillAmount = currentStamina;
        }

        private void SetObtainedCoins(IEnumerable<Coin> obtainedCoins)
        {
            
            // Every coin is reset first. Each obtained Coin then maps to a fixed slot, from Coin1
            // at index 0 to Coin5 at index 4. Duplicates just repeat the same assignment, and any
            // other value is ignored.
            foreach (var coin in coins)
            {
                coin.sprite = notFoundCoin;
            }
            
            foreach (var coin in obtainedCoins)
            {
                switch (coin)
                {
                    case Coin.Coin1:
                        coins[0].sprite = obtainedCoin;
                        break;
                    case Coin.Coin2:
                        coins[1].sprite = obtainedCoin;
                        break;
                    case Coin.Coin3:
                        coins[2].sprite = obtainedCoin;
                        break;
                    case Coin.Coin4:
                        coins[3].sprite = obtainedCoin;
                        break;
                    case Coin.Coin5:
                        coins[4].sprite = obtainedCoin;
                        break;
                }
            }
        }
        #endregion
    }
}
