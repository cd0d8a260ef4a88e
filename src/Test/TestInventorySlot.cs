/*
 * Inventory slot that picks one of four sprites from two flags, whether its item is obtained and
 * whether the cursor is on it, and plays a pressed or cannot-be-pressed sound. SetObtained stores
 * the flag and name that later selection and press calls read.
 */
using ObveRio.Creator;
using ObveRio.Creator.GraphicInterface;
using UnityEngine;
using UnityEngine.UI;

namespace ObveRio.LinkedMask.Test
{
	public class TestInventorySlot : SimpleNavigationWidget
	{
		[Header("Elements")]
		[SerializeField]
		private Image image;

		[SerializeField]
		private Sprite missingItem;
		
		[SerializeField]
		private Sprite obtainedItem;
		
		[SerializeField]
		private Sprite missingItemCursor;
		
		[SerializeField]
		private Sprite obtainedItemCursor;
		
		protected bool isObtained;

		public string ItemName {
			get;
			private set;
		}
		
		public void Initialize()
		{
			// Resets to missing with an empty name, so a reused slot loses its earlier item.
			SetObtained(false, string.Empty);
		}
		
		public void SetObtained(bool obtainedState, string enumName)
		{
			image.sprite = obtainedState ? obtainedItem : missingItem;
			isObtained = obtainedState;
			ItemName = enumName;
		}

		public override void SelectButton()
		{
			// The cursor sprite stays until DeselectButton swaps back using the same flag.
			image.sprite = isObtained ? obtainedItemCursor : missingItemCursor;
			GameMaster.Instance.AudioManager.PlayOptionSelectedSound(AudioPoint);
			base.SelectButton();
		}

		public override void DeselectButton()
		{
			image.sprite = isObtained ? obtainedItem : missingItem;
			base.DeselectButton();
		}

		/// <summary>
		/// Only plays a sound; the base PressButton is not invoked here.
		/// </summary>
		protected override void PressButton()
		{
			if (isObtained) {
				GameMaster.Instance.AudioManager.PlayOptionPressedSound(AudioPoint);
			}
			else {
				GameMaster.Instance.AudioManager.PlayOptionCannotBePressedSound(AudioPoint);
			}
		}
	}
}
