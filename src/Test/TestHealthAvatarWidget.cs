namespace ObveRio.LinkedMask.Test
{
    using ObveRio.Creator;
    using ObveRio.Creator.Extensions;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;

    // <summary>
    // Test health avatar widget.
    // </summary>
    public class TestHealthAvatarWidget : SGMonoBehaviour
    {
        [Header("Elements")]
        // <summary>
        // The background.
        // </summary>
        [SerializeField]
        private Image background;

        // <summary>
        // The player image / avatar image.
        // </summary>
        [SerializeField]
        private Image avatarFace;

        // <summary>
        // The avatar tail animator.
        // </summary>
        [SerializeField]
        private SpriteAnimator avatarTailAnimator;

        // <summary>
        // The avatar tail explosion animator.
        // </summary>
        [SerializeField]
        private SpriteAnimator avatarTailExplosionAnimator;

        // <summary>
        // The heart animator.
        // </summary>
        [SerializeField]
        private SpriteAnimator heartAnimator;

        // <summary>
        // The lower line health.
        // </summary>
        [SerializeField]
        private Image lowerLineHealth;

        // <summary>
        // The health points.
        // </summary>
        [SerializeField]
        private List<Image> healthPoints;

        // <summary>
        // The background sprites.
        // </summary>
        [SerializeField]
        private List<Sprite> backgroundSprites;

        // <summary>
        // The face sprites.
        // </summary>
        [SerializeField]
        private List<Sprite> faceSprites;

        // <summary>
        // The audio point.
        // </summary>
        [SerializeField]
        private Transform audioPoint;

        [Header("Configuration")]
        // <summary>
        // The upgrade delay before healing.
        // </summary>
        [Title("Upgrade Health")]
        [SerializeField]
        private float upgradeDelayBeforeHealing;

        // <summary>
        // The upgrade delay after healing.
        // </summary>
        [SerializeField]
        private float upgradeDelayAfterHealing;

        // <summary>
        // The upgrade duration per point.
        // </summary>
        [SerializeField]
        private float upgradeDurationPerPoint;

        // <summary>
        // The upgrade heart flashes.
        // </summary>
        [SerializeField]
        private int upgradeHeartFlashes;

        // <summary>
        // The maximum health.
        // </summary>
        private int maxHealth;

        // <summary>
        // The current health.
        // </summary>
        private int currentHealth;

        // <summary>
        // The currently equipped mask.
        // </summary>
        private TowerMask currentlyEquippedMask;

        // <summary>
        // Initialize the specified playerStatusData.
        // </summary>
        // <param name="playerStatusData">Player status data.</param>
        public void Initialize(PlayerStatusData playerStatusData)
        {
            // Initialize the heart icon.
            heartAnimator.Play("Idle", null, true, 1f);

            // Get the data needed to update the widget.
            currentlyEquippedMask = playerStatusData.EquippedMask;
            maxHealth = playerStatusData.MaxHealth;
            currentHealth = playerStatusData.CurrentHealth;

            // Update the widget.
            UpdateBackground();
            // Initial display plays no recovery sounds and no tail open animation.
            UpdateHealth(false);
            UpdateFace(false);
        }

        // <summary>
        // Updates the background.
        // </summary>
        private void UpdateBackground()
        {
            // backgroundSprites is indexed by maxHealth - 1, so maxHealth must stay between 1 and
            // backgroundSprites.Count; a max of 3 uses the third sprite, and a max of 0 throws.
            background.sprite = backgroundSprites[maxHealth - 1];
            // The lower health line is shown only while max health is 6 or less.
            lowerLineHealth.enabled = maxHealth < 7;
        }

        // <summary>
        // Updates the health.
        // </summary>
        // <param name="playSounds">Decides if sounds should be played.</param>
        private void UpdateHealth(bool playSounds = true)
        {
            // Every point is cleared first so that a drop in health hides the extra points;
            // currentHealth must not exceed healthPoints.Count.
            healthPoints.ForEach(point => point.enabled = false);

            for (int i = 0; i < currentHealth; i++)
            {
                healthPoints[i].enabled = true;

                if (playSounds)
                {
                    // The sound plays once per lit point, not once per change, so going from 2 to
                    // 3 health plays it three times.
                    GlobalSingleton<GameMaster>.Instance.AudioManager.PlayHealthRecoverySound(audioPoint);
                }
            }
        }

        // <summary>
        // Updates the face.
        // </summary>
        // <param name="playOpenAnimation">Decides if the open tail animation should be played.</param>
        private void UpdateFace(bool playOpenAnimation = true)
        {
            // Update the face sprite.
            avatarFace.sprite = faceSprites[(int)currentlyEquippedMask];

            // Show the tail.
            avatarTailAnimator.VisualSpriteAnimatorImplementation.Show();

            // Should play the open animation?
            if (playOpenAnimation)
            {
                // Show the tail explosion.
                avatarTailExplosionAnimator.VisualSpriteAnimatorImplementation.Show();

                // Start the animation.
                avatarTailExplosionAnimator.PlayOnce("OpenStart", () =>
                {
                    // The tail starts only after OpenStart finishes, so it appears while OpenEnd
                    // plays over it.
                    AnimateTailHandler();

                    avatarTailExplosionAnimator.PlayOnce("OpenEnd", () =>
                    {
                        avatarTailExplosionAnimator.VisualSpriteAnimatorImplementation.Hide();
                    });
                });

                // Initialize the sounds.
                GlobalSingleton<GameMaster>.Instance.AudioManager.PlayMaskEquippedTailSound(audioPoint);
            }
            else
            {
                // Without the open animation the tail is set straight away.
                AnimateTailHandler();
            }
        }

        // <summary>
        // Animates the tail handler.
        // </summary>
        private void AnimateTailHandler()
        {
            // Check for state (hide tail if not has any mask)
            if (currentlyEquippedMask == TowerMask.None)
            {
                // UpdateFace has already shown the tail, so this hide is what keeps it out of view
                // when no mask is equipped.
                avatarTailAnimator.VisualSpriteAnimatorImplementation.Hide();
                return;
            }

            // The animation clip name must match the TowerMask member name exactly.
            avatarTailAnimator.Play(currentlyEquippedMask.ToString(), null, true);
        }

        // <summary>
        // Adds the health handler.
        // </summary>
        public void AddHealthHandler()
        {
            // If is at max, don't change
            if (currentHealth == maxHealth)
            {
                // Health never rises above maxHealth here, and no sound is played.
                return;
            }

            // Add health
            currentHealth++;

            // Update widget
            UpdateHealth();
        }

        // <summary>
        // Sets the health handler.
        // </summary>
        // <param name="health">Health.</param>
        public void SetHealthHandler(int health)
        {
            // If is the same value as before, don't change
            if (currentHealth == health)
            {
                // An unchanged value returns early, so recovery sounds are not replayed.
                return;
            }

            // Set health
            currentHealth = health;

            // Update widget
            UpdateHealth();
        }

        // <summary>
        // Upgrades the health handler.
        // </summary>
        public void UpgradeHealthHandler()
        {
            // Pause the game.
            Time.timeScale = 0f;

            // Disable all input.
            GlobalSingleton<GameMaster>.Instance.InputController.CreateCallbackSection(inputData => { });

            // Create the sequence for flashing
            var animationSequence = new List<string>();
            // One "HPGet" entry per flash; with zero flashes the sequence is empty.
            for (int i = 0; i < upgradeHeartFlashes; i++)
            {
                animationSequence.Add("HPGet");
            }

            // Set because timeScale was just set to 0 and the heart still has to animate during
            // the pause.
            heartAnimator.PlayInPause = true;
            // The completion callback starts HealthUpgradeRestoration, which is the only place
            // that removes the input section and sets timeScale back to 1, so the pause lasts
            // until it ends.
            heartAnimator.PlaySequenceOnce(animationSequence, null, () =>
            {
                // Return idle
                heartAnimator.Play("Idle", null, true);

                // Check for max health size
                if (maxHealth < backgroundSprites.Count)
                {
                    // Max health grows only while a background sprite exists for it, which keeps
                    // the index in UpdateBackground in range.
                    maxHealth++;
                    UpdateBackground();
                }

                // Run the healing
                StartCoroutine(HealthUpgradeRestoration());
            }, true);
        }

        // <summary>
        // Restores the health (Upgrade).
        // </summary>
        private IEnumerator HealthUpgradeRestoration()
        {
            // Wait the delay after the animation
            yield return new WaitForSecondsRealtime(upgradeDelayBeforeHealing);

            // If health is already full, this loop is skipped and only the two delays remain.
            while (currentHealth < maxHealth)
            {
                // Realtime waits are required because timeScale is 0 here; scaled waits would
                // never complete.
                yield return new WaitForSecondsRealtime(upgradeDurationPerPoint);
                currentHealth++;
                UpdateHealth();

                // Just update the fill to end it
                if (currentHealth == maxHealth)
                {
                    break;
                }
            }

            // Wait for delay after healing
            yield return new WaitForSecondsRealtime(upgradeDelayAfterHealing);

            // Reenable input.
            GlobalSingleton<GameMaster>.Instance.InputController.RemoveCallbackSection();

            // Resume the game.
            Time.timeScale = 1f;
        }

        // <summary>
        // Use this if the user got a health up
        // </summary>
        // <param name="newMaxHealth">New max health value.</param>
        // <param name="recoverHealth">If set to <c>true</c> recover health.</param>
        public void SetMaxHealthHandler(int newMaxHealth, bool recoverHealth)
        {
            // Play the animation.
            heartAnimator.PlayOnce("HPGet", () =>
            {
                // Returns to the looping idle after the single HPGet plays.
                heartAnimator.Play("Idle", null, true);
            });

            // Update values.
            maxHealth = newMaxHealth;
            // newMaxHealth must be between 1 and backgroundSprites.Count for the sprite lookup.
            UpdateBackground();
            // Without recovery, health is clamped to the new max; health 5 with a new max of 3
            // becomes 3.
            currentHealth = recoverHealth ? maxHealth : Mathf.Min(currentHealth, maxHealth);
            UpdateHealth();
        }

        // <summary>
        // Sets the mask handler.
        // </summary>
        // <param name="equippedMask">Newly equipped mask.</param>
        public void SetMaskHandler(TowerMask equippedMask)
        {
            // If is the same value as before, don't change
            if (currentlyEquippedMask == equippedMask)
            {
                // The same mask returns early, so the tail open animation and sound are not
                // replayed.
                return;
            }

            // Set the mask.
            currentlyEquippedMask = equippedMask;

            // Update widget
            UpdateFace();
        }
    }
}
