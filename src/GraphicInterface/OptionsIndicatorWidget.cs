/*
 * A selectable option row that steps through a fixed list of strings with left and right input,
 * wrapping around at both ends. InitializeValues must run before any step, because the stepping
 * code indexes into the stored list. Stepping plays a press sound, updates the shown text and
 * raises OnValueChange. The color overrides keep the three indicator labels tinted the same way
 * the base class tints the option name.
 */
namespace ObveRio.LinkedMask.GraphicInterface
{
    using ObveRio.Creator;
    using System;
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;

    public class OptionsIndicatorWidget : OptionsWidget
    {
        [Header("Elements")]
        [SerializeField]
        private TextMeshProUGUI leftIndicator;

        [SerializeField]
        private TextMeshProUGUI valueIndicator;

        [SerializeField]
        private TextMeshProUGUI rightIndicator;

        /// <summary>
        /// The caller's list is stored by reference and is not copied, so later changes to it
        /// affect which values the widget can step through.
        /// </summary>
        private List<string> indicatorValues;

        /// <summary>
        /// Position of the shown value in indicatorValues; it stays in range [0, Count) after every
        /// update.
        /// </summary>
        private int indicatorIndex;

        public event Action<string> OnValueChange;

        /// <summary>
        /// This is read back from the label rather than the list, so it reflects whatever
        /// UpdateValue last wrote.
        /// </summary>
        public string Value => this.valueIndicator.text;

        public override void DisableWidget()
        {
            base.DisableWidget();
            this.leftIndicator.color = this.disabledTextColor;
            this.valueIndicator.color = this.disabledTextColor;
            this.rightIndicator.color = this.disabledTextColor;
        }

        public override void EnableWidget()
        {
            base.EnableWidget();
            this.leftIndicator.color = this.enabledTextColor;
            this.valueIndicator.color = this.enabledTextColor;
            this.rightIndicator.color = this.enabledTextColor;
        }

        protected override void SelectWidget()
        {
            base.SelectWidget();
            // Selection color applies only while enabled; a disabled widget stays grey even when
            // selected, matching the base class's option name.
            this.leftIndicator.color = this.IsWidgetEnabled ? this.selectedTextColor : this.disabledTextColor;
            this.valueIndicator.color = this.IsWidgetEnabled ? this.selectedTextColor : this.disabledTextColor;
            this.rightIndicator.color = this.IsWidgetEnabled ? this.selectedTextColor : this.disabledTextColor;
        }

        protected override void DeselectWidget()
        {
            base.DeselectWidget();
            this.leftIndicator.color = this.IsWidgetEnabled ? this.enabledTextColor : this.disabledTextColor;
            this.valueIndicator.color = this.IsWidgetEnabled ? this.enabledTextColor : this.disabledTextColor;
            this.rightIndicator.color = this.IsWidgetEnabled ? this.enabledTextColor : this.disabledTextColor;
        }

        /// <summary>
        /// Sets the starting entry through the public UpdateValue, which raises no OnValueChange
        /// and plays no sound.
        /// </summary>
        public void InitializeValues(List<string> indicatorValues, string startingValue)
        {
            this.indicatorValues = indicatorValues;
            this.UpdateValue(startingValue);
        }

        /// <summary>
        /// The value must be an entry of the list: IndexOf returns -1 otherwise and the indexer
        /// then rejects it. With duplicates, the first match wins.
        /// </summary>
        public void UpdateValue(string updatedValue)
        {
            this.indicatorIndex = this.indicatorValues.IndexOf(updatedValue);
            this.valueIndicator.text = this.indicatorValues[this.indicatorIndex];
        }

        public override void RightButtonAction()
        {
            // A disabled widget gives the rejection sound and leaves the index unchanged.
            if (!this.IsWidgetEnabled)
            {
                GlobalSingleton<GameMaster>.Instance.AudioManager.PlayOptionCannotBePressedSound(this.AudioPoint);
                return;
            }

            // The index may go one past the end here; the private UpdateValue wraps it back into
            // range.
            this.indicatorIndex++;
            this.UpdateValue();
        }

        public override void LeftButtonAction()
        {
            if (!this.IsWidgetEnabled)
            {
                GlobalSingleton<GameMaster>.Instance.AudioManager.PlayOptionCannotBePressedSound(this.AudioPoint);
                return;
            }

            this.indicatorIndex--;
            this.UpdateValue();
        }

        /// <summary>
        /// The sound plays before wrapping. For the list ["Low","Mid","High"], Right from index 2
        /// gives 3, which is at least Count, so it wraps to 0, "Low". Left from 0 gives -1, which
        /// wraps to 2, "High".
        /// </summary>
        private void UpdateValue()
        {
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayOptionPressedSound(this.AudioPoint);
            if (this.indicatorIndex < 0)
            {
                this.indicatorIndex = this.indicatorValues.Count - 1;
            }
            else if (this.indicatorIndex >= this.indicatorValues.Count)
            {
                this.indicatorIndex = 0;
            }

            var value = this.indicatorValues[this.indicatorIndex];
            this.valueIndicator.text = value;
            this.OnValueChange?.Invoke(value);
        }
    }
}
