/*
 * Shows boss health as a row of point images. Initialize plays the tail animation named after the
 * chosen mask and the heart's Idle, then sets the count, and LooseHealth subtracts damage. Each
 * change hides every point and then enables the first currentHealth of them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ObveRio.Creator;

namespace ObveRio.LinkedMask.Test
{
    public class TestBossHealthWidget : SGMonoBehaviour
    {
        #region Inspector Variables
        [SerializeField] private SpriteAnimator avatarTailAnimator;
        [SerializeField] private SpriteAnimator heartAnimator;
        [SerializeField] private List<Image> healthPoints;
        [SerializeField] private Masks currentBossMask;
        #endregion

        #region Variables
        private int currentHealth;
        #endregion

        #region Functions
        public void Initialize(int maxHealth)
        {
            avatarTailAnimator.Play(currentBossMask.ToString());
            heartAnimator.Play("Idle");
            currentHealth = maxHealth;
            UpdateHealth();
        }

        public void LooseHealth(int healthLost)
        {
            currentHealth -= healthLost;
            UpdateHealth();
        }
        #endregion

        #region Private Functions
        private void UpdateHealth()
        {
            healthPoints.ForEach((Image point) => { point.enabled = false; });

            // currentHealth must not exceed the number of images, or the indexer throws; zero or
            // negative health leaves every point hidden.
            for (int i = 0; i < currentHealth; i++)
                healthPoints[i].enabled = true;
        }
        #endregion

        #region Auxiliars
        /// <summary>
        /// Only the names matter: ToString on the selected value gives the animation played on the
        /// tail animator.
        /// </summary>
        private enum Masks : int
        {
            Mask1 = 0,
            Mask2 = 1,
            Mask3 = 2,
            Mask4 = 3,
            Mask5 = 4,
            Mask6 = 5
        }
        #endregion
    }
}
