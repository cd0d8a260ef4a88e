namespace ObveRio.LinkedMask.Test
{
    using ObveRio.Creator;
    using Gamelogic.Extensions;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Stamina bar that eases toward the current stamina, moving in whole-pixel steps.
    /// </summary>
    public class TestStaminaWidget : SGMonoBehaviour
    {
        [Header("Elements")]
        // <summary>
        // The stamina fill image.
        // </summary>
        [SerializeField]
        private Image staminaFillImage;

        // <summary>
        // The full stamina icon.
        // </summary>
        [SerializeField]
        private Image fullStaminaIcon;

        // <summary>
        // The stamina icon animator.
        // </summary>
        [SerializeField]
        private SpriteAnimator staminaIconAnimator;

        // <summary>
        // The audio point.
        // </summary>
        [SerializeField]
        private Transform audioPoint;

        [Header("Configuration")]
        // <summary>
        // The speed of subtraction.
        // </summary>
        [SerializeField, NonNegative]
        private float subtractionSpeed;

        // <summary>
        // The speed of addition.
        // </summary>
        [SerializeField, NonNegative]
        private float additionSpeed;

        // <summary>
        // The current stamina.
        // </summary>
        private float currentStamina;

        // <summary>
        // The current fill amount.
        // </summary>
        private float currentFillAmount;

        // <summary>
        // The stamina bar pixel size.
        // </summary>
        private float staminaBarPixelSize;

        // <summary>
        // The progress speed.
        // </summary>
        private float progressSpeed;

        // <summary>
        // Is this widget initialized?
        // </summary>
        private bool isInitialized;

        // <summary>
        // Initialize the specified playerStatusData.
        // </summary>
        // <param name="playerStatusData">Player status data.</param>
        public void Initialize(PlayerStatusData playerStatusData)
        {
            // Updated the stamina bar.
            staminaFillImage.fillAmount = playerStatusData.MaxStamina;
            currentStamina = playerStatusData.CurrentStamina;
            currentFillAmount = currentStamina;
            // Width of one pixel in fill units; a bar 50 pixels wide gives 0.02.
            staminaBarPixelSize = 1.0f / staminaFillImage.preferredWidth;
            // At zero speed Update moves nothing until SetStaminaHandler sets a rate.
            progressSpeed = 0f;

            // Update widget state.
            isInitialized = true;
        }

        // <summary>
        // Update this instance.
        // </summary>
        private void Update()
        {
            if (!isInitialized)
            {
                return;
            }

            // Check for pause and run the logics afterwards
            if (Time.timeScale <= 0f)
            {
                // The fill step is per frame, not scaled by time, so the bar is frozen explicitly
                // while paused.
                return;
            }

            // Stamina is compared directly with fillAmount, so it is read as a fraction between 0
            // and 1.
            if (currentStamina == staminaFillImage.fillAmount)
            {
                return;
            }

            // Update current progress
            currentFillAmount = Mathf.MoveTowards(
                currentFillAmount,
                currentStamina,
                progressSpeed);

            // Store stamina fill amount to compare
            float staminaFillAmount = staminaFillImage.fillAmount;

            // Update the bar size if it is within the pixel size
            staminaFillImage.fillAmount = Settings<PixelPerfect>.Instance.ValueToPixel(
                currentFillAmount,
                staminaBarPixelSize);

            // Acts only when the pixel-snapped fill has changed, so the full icon and sound
            // trigger once on reaching full, not every frame.
            if (staminaFillAmount == staminaFillImage.fillAmount)
            {
                return;
            }

            if (staminaFillImage.fillAmount < 1f)
            {
                fullStaminaIcon.enabled = false;
                return;
            }

            fullStaminaIcon.enabled = true;
            staminaIconAnimator.PlayOnce("FullStamina");
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayStaminaFullSound(audioPoint);
        }

        // <summary>
        // Sets the stamina handler.
        // </summary>
        // <param name="stamina">Stamina.</param>
        public void SetStaminaHandler(float stamina)
        {
            // Confirm it has changed
            if (currentStamina == stamina)
            {
                return;
            }

            // Get current and fill to interpolate
            float lastStamina = currentStamina;
            currentStamina = stamina;
            // The animation restarts from the fill now shown, so a change mid-animation continues
            // from where the bar is.
            currentFillAmount = staminaFillImage.fillAmount;

            // Set new values
            progressSpeed = currentStamina - lastStamina > 0 ? additionSpeed : subtractionSpeed;
            // Rising stamina uses additionSpeed and falling uses subtractionSpeed, both per frame.
            // A speed of 0 becomes 1, which reaches any target between 0 and 1 in one frame.
            progressSpeed = progressSpeed == 0 ? 1 : progressSpeed;
        }

        // <summary>
        // Resets to full stamina handler.
        // </summary>
        public void ResetToFullStaminaHandler()
        {
            // Shows the full icon and plays its animation without touching the fill or playing the
            // sound.
            fullStaminaIcon.enabled = true;
            staminaIconAnimator.PlayOnce("FullStamina");
        }
    }
}
