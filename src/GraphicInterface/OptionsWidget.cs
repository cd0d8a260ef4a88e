/*
 * The base for option rows in a menu, combining a name label, an underline and a dot sprite whose
 * looks follow two states: enabled or disabled, and selected or deselected. The public sealed
 * SelectButton and DeselectButton route into the virtual SelectWidget and DeselectWidget, so
 * subclasses change visuals there, and then raise OnSelect with the stored Description or raise
 * OnDeselect. Show resets a widget to enabled and deselected. Pressing only gives audio feedback,
 * chosen by the enabled flag.
 */
namespace ObveRio.LinkedMask.GraphicInterface
{
    using ObveRio.Creator;
    using ObveRio.Creator.GraphicInterface;
    using System;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class OptionsWidget : NavigationWidget
    {
        [Header("Elements")]
        [SerializeField]
        private TextMeshProUGUI optionName;
        [SerializeField]
        private Image underline;
        [SerializeField]
        private Image dot;
        [SerializeField]
        private Sprite deselectedDotSprite;
        [SerializeField]
        private Sprite selectedDotSprite;

        [Header("Configuration")]
        [SerializeField]
        protected Color disabledTextColor;
        [SerializeField]
        protected Color enabledTextColor;
        [SerializeField]
        protected Color selectedTextColor;

        public event Action<string> OnSelect;
        public event Action OnDeselect;

        public bool IsWidgetEnabled { get; private set; }
        public string Description { get; private set; }

        /// <summary>
        /// Stores the text that SelectButton later passes to OnSelect listeners.
        /// </summary>
        public void Initialize(string description)
        {
            this.Description = description;
        }

        /// <summary>
        /// Enabling runs before deselecting so that DeselectWidget already sees IsWidgetEnabled as
        /// true and picks the enabled color.
        /// </summary>
        public void Show()
        {
            this.EnableWidget();
            this.DeselectWidget();
        }

        public virtual void DisableWidget()
        {
            // The underline marks selection; a disabled widget never shows it, even if it is
            // currently selected.
            this.underline.enabled = false;
            this.optionName.color = this.disabledTextColor;
            this.IsWidgetEnabled = false;
        }

        public virtual void EnableWidget()
        {
            this.optionName.color = this.enabledTextColor;
            this.IsWidgetEnabled = true;
        }

        protected virtual void SelectWidget()
        {
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayOptionSelectedSound(this.AudioPoint);
            // The selection sound plays even when the widget is disabled; only the underline and
            // the text color depend on the enabled flag.
            this.underline.enabled = this.IsWidgetEnabled;
            this.dot.sprite = this.selectedDotSprite;
            this.optionName.color = this.IsWidgetEnabled ? this.selectedTextColor : this.disabledTextColor;
        }

        protected virtual void DeselectWidget()
        {
            this.underline.enabled = false;
            this.dot.sprite = this.deselectedDotSprite;
            this.optionName.color = this.IsWidgetEnabled ? this.enabledTextColor : this.disabledTextColor;
        }

        /// <summary>
        /// Sealed, so every subclass still raises OnSelect; per-type visuals belong in the
        /// SelectWidget override.
        /// </summary>
        public sealed override void SelectButton()
        {
            this.SelectWidget();
            this.OnSelect?.Invoke(this.Description);
        }

        public sealed override void DeselectButton()
        {
            this.DeselectWidget();
            this.OnDeselect?.Invoke();
        }

        protected override void PressButton()
        {
            // With no OnPressed subscribers, a press is ignored silently and no sound plays.
            if (this.OnPressed == null)
            {
                return;
            }

            if (this.IsWidgetEnabled)
            {
                GlobalSingleton<GameMaster>.Instance.AudioManager.PlayOptionPressedSound(this.AudioPoint);
            }
            else
            {
                GlobalSingleton<GameMaster>.Instance.AudioManager.PlayOptionCannotBePressedSound(this.AudioPoint);
            }
        }
    }
}
