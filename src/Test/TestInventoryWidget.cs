/*
 * Drives an inventory panel of weapon slots, mask slots and two sub tanks, filled from a
 * PlayerStatusData by Initialize, which has to run before any open, equip or tank call. Opening
 * plays a bar clip, then activates slots one at a time on real time, and finally hands a starting
 * navigation focus to the caller; closing hides slots in reverse before replaying the bar. Slots
 * raise equip events that reach EquipWeaponHandler and EquipMaskHandler, which update the equipped
 * icons, the mask avatar and the Final properties read afterwards. The sub tank methods animate
 * getting a tank and draining one into health with tweens that ignore timeScale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DigitalRuby.Tween;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using ObveRio.Creator.GraphicInterface;
using UnityEngine;
using UnityEngine.UI;

namespace ObveRio.LinkedMask.Test
{
	public class TestInventoryWidget : SGMonoBehaviour
	{
		[Header("Weapons Elements")]
		[SerializeField]
		private List<TestWeaponInventorySlot> weaponSlots;
		
		[SerializeField]
		private TestWeaponInventorySlot unequipWeaponSlot;

		[SerializeField]
		private SpriteAnimator weaponsBarAnimator;

		[SerializeField]
		private Image currentEquippedWeapon;
		
		[SerializeField]
		private Sprite unequipWeaponIcon;
		
		[SerializeField]
		private List<PairPlayerWeaponSprite> playerWeaponSprites;
		
		[Header("Masks Elements")]
		[SerializeField]
		private List<TestTowerMaskInventorySlot> maskSlots;
		
		[SerializeField]
		private TestTowerMaskInventorySlot unequipMaskSlot;

		[SerializeField]
		private SpriteAnimator masksBarAnimator;

		[SerializeField]
		private Image currentEquippedMask;
		
		[SerializeField]
		private Sprite unequipMaskIcon;

		[SerializeField]
		private Image maskAvatar;

		[SerializeField]
		private SpriteAnimator mugshotFlashAnimator;
		
		[SerializeField]
		private List<PairTowerMasksSprite> towerMasksSprites;
		
		[SerializeField]
		private List<PairTowerMasksSprite> towerMasksAvatarSprites;
		
		[Header("SubTanks Elements")]
		[SerializeField]
		private Image subTankA;
		
		[SerializeField]
		private GameObject subTankAEnergy;
		
		[SerializeField]
		private Image subTankAEnergyFillMask;

		[SerializeField]
		private SpriteAnimator subTankAAnimator;
		
		[SerializeField]
		private Image subTankB;
		
		[SerializeField]
		private GameObject subTankBEnergy;
		
		[SerializeField]
		private Image subTankBEnergyFillMask;

		[SerializeField]
		private SpriteAnimator subTankBAnimator;

		[SerializeField]
		private float subTankAnimationTime;

		[SerializeField]
		private int subTankMaxEnergy;

		[Header("Configuration")]
		[SerializeField]
		private float showSlotTime;
		
		[SerializeField]
		private float hideSlotTime;

		[SerializeField]
		private NavigationWidget startingWeaponNavigationFocus;

		[SerializeField]
		private NavigationWidget startingMaskNavigationFocus;

		private PlayerWeapon currentPlayerWeapon;

		private TowerMask currentTowerMask;
		
		/// <summary>
		/// Starts at the energy given to Initialize and becomes 0 when a drain tween completes.
		/// </summary>
		private int finalSubTankAEnergy;

		private int finalSubTankBEnergy;
		
		/// <summary>
		/// True when Orb is among the obtained weapons; without it, equipping Orb leaves the icon
		/// unchanged.
		/// </summary>
		private bool hasDefaultWeapon;
		
		/// <summary>
		/// Sprite shown again when the cursor leaves the unequip slot.
		/// </summary>
		private Sprite lastEquippedWeaponSprite;

		private Sprite lastEquippedMaskSprite;

		/// <summary>
		/// Refers to the status data's Weapons list itself; EquipWeaponHandler equips only weapons
		/// found in it.
		/// </summary>
		private List<PlayerWeapon> playerWeapons;

		
		/// <summary>
		/// Returns the configured maximum, not either tank's current energy.
		/// </summary>
		public int SubTankEnergy { get { return subTankMaxEnergy; } }

		public PlayerWeapon FinalEquippedWeapon { get { return currentPlayerWeapon; } }

		public TowerMask FinalEquippedMask { get { return currentTowerMask; } }

		public int FinalSubTankAEnergy { get { return finalSubTankAEnergy; } }

		public int FinalSubTankBEnergy { get { return finalSubTankBEnergy; } }

		public bool HasSubTankA { get; private set; }

		public bool HasSubTankB { get; private set; }

		/// <summary>
		/// Carries the selected slot's ItemName: an enum name, or an empty string for a slot not
		/// obtained.
		/// </summary>
		public event SlotSelectDelegate OnSlotSelect;

		/// <summary>
		/// Clears the remembered sprites before the equip calls in SetWeapons and SetMasks. Every
		/// call subscribes the slot handlers again, so a second call on the same slots makes each
		/// event fire its handler twice.
		/// </summary>
		public void Initialize(PlayerStatusData statusData)
		{
			lastEquippedWeaponSprite = null;
			lastEquippedMaskSprite = null;
			
			SetWeapons(statusData.EquippedWeapon, statusData.Weapons);
			SetMasks(statusData.EquippedMask, statusData.Masks);
			SetSubTanks(statusData.HasSubTankA, statusData.HasSubTankB, statusData.SubTankEnergyA, statusData.SubTankEnergyB);
		}

		private void SetWeapons(PlayerWeapon equippedWeapon, List<PlayerWeapon> obtainedWeapons)
		{
			playerWeapons = obtainedWeapons;
			
			unequipWeaponSlot.Initialize();
			unequipWeaponSlot.SetObtained(true, string.Empty);
			unequipWeaponSlot.OnEquipWeapon += EquipWeaponHandler;
			unequipWeaponSlot.OnSelect += () => SetCurrentEquippedWeapon(unequipWeaponIcon);
			unequipWeaponSlot.OnDeselect += () => SetCurrentEquippedWeapon(lastEquippedWeaponSprite);

			weaponsBarAnimator.VisualSpriteAnimatorImplementation.Hide();
			
			// Must come before EquipWeapon, which reads it to decide whether Orb gets an icon.
			hasDefaultWeapon = obtainedWeapons.Contains(PlayerWeapon.Orb);
			EquipWeapon(equippedWeapon);
			foreach (TestWeaponInventorySlot slot in weaponSlots) {
				// A per-iteration local gives each OnSelect lambda its own slot.
				TestWeaponInventorySlot selectedWeaponSlot = slot;
				
				// Slots start inactive; ShowWeaponSlots activates them one by one.
				selectedWeaponSlot.gameObject.SetActive(false);
				selectedWeaponSlot.Initialize();
				selectedWeaponSlot.OnEquipWeapon += EquipWeaponHandler;
				// ItemName is read when the event fires, so it reflects SetObtained calls made
				// after this subscription.
				selectedWeaponSlot.OnSelect += () => SlotSelectedHandler(selectedWeaponSlot.ItemName);
			}

			foreach (PlayerWeapon obtainedWeapon in obtainedWeapons) {
				switch (obtainedWeapon) {
					// None and Orb have no slot; Orb is tracked through hasDefaultWeapon.
					case PlayerWeapon.None:
					case PlayerWeapon.Orb:
						break;
					case PlayerWeapon.Weapon1:
						weaponSlots[0].SetObtained(true, obtainedWeapon.ToString());
						break;
					case PlayerWeapon.Weapon2:
						weaponSlots[1].SetObtained(true, obtainedWeapon.ToString());
						break;
					case PlayerWeapon.Weapon3:
						weaponSlots[2].SetObtained(true, obtainedWeapon.ToString());
						break;
					case PlayerWeapon.Weapon4:
						weaponSlots[3].SetObtained(true, obtainedWeapon.ToString());
						break;
					case PlayerWeapon.Weapon5:
						weaponSlots[4].SetObtained(true, obtainedWeapon.ToString());
						break;
					case PlayerWeapon.Weapon6:
						weaponSlots[5].SetObtained(true, obtainedWeapon.ToString());
						break;
					default:
						// A value past Weapon6 throws, so later weapons, the masks and the sub
						// tanks are left unset for this Initialize call.
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		private void SetMasks(TowerMask equippedMask, List<TowerMask> obtainedMasks)
		{
			unequipMaskSlot.Initialize();
			unequipMaskSlot.SetObtained(true, string.Empty);
			unequipMaskSlot.OnEquipTowerMask += EquipMaskHandler;
			unequipMaskSlot.OnSelect += () => SetCurrentEquippedMask(unequipMaskIcon);
			unequipMaskSlot.OnDeselect += () => SetCurrentEquippedMask(lastEquippedMaskSprite);

			masksBarAnimator.VisualSpriteAnimatorImplementation.Hide();
			// The flash stays hidden until EquipMaskHandler plays it on a mask change.
			mugshotFlashAnimator.VisualSpriteAnimatorImplementation.Hide();
			// Shows the equipped mask before the slots are reset; it goes through the same Single
			// lookups as any equip.
			EquipMask(equippedMask);
			foreach (TestTowerMaskInventorySlot slot in maskSlots) {
				TestTowerMaskInventorySlot selectedMaskSlot = slot;
				
				selectedMaskSlot.gameObject.SetActive(false);
				selectedMaskSlot.Initialize();
				selectedMaskSlot.OnEquipTowerMask += EquipMaskHandler;
				selectedMaskSlot.OnSelect += () => SlotSelectedHandler(selectedMaskSlot.ItemName);
			}
			
			foreach (TowerMask obtainedMask in obtainedMasks) {
				switch (obtainedMask) {
					case TowerMask.None:
						break;
					case TowerMask.Mask1:
						maskSlots[0].SetObtained(true, obtainedMask.ToString());
						break;
					case TowerMask.Mask2:
						maskSlots[1].SetObtained(true, obtainedMask.ToString());
						break;
					case TowerMask.Mask3:
						maskSlots[2].SetObtained(true, obtainedMask.ToString());
						break;
					case TowerMask.Mask4:
						maskSlots[3].SetObtained(true, obtainedMask.ToString());
						break;
					case TowerMask.Mask5:
						maskSlots[4].SetObtained(true, obtainedMask.ToString());
						break;
					case TowerMask.Mask6:
						maskSlots[5].SetObtained(true, obtainedMask.ToString());
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}
		
		private void SetSubTanks(bool hasSubTankA, bool hasSubTankB, int energyAmountA, int energyAmountB)
		{
			HasSubTankA = hasSubTankA; 
			subTankA.enabled = HasSubTankA;
			subTankAEnergy.SetActive(HasSubTankA);
			// Fill is energy over max, e.g. 7 of 28 gives 0.25; an absent tank still gets its fill
			// and final energy stored.
			subTankAEnergyFillMask.fillAmount = ((float)energyAmountA / subTankMaxEnergy);
			finalSubTankAEnergy = energyAmountA;
			// Acquisition animators start hidden until GetTankAnimation shows them.
			subTankAAnimator.VisualSpriteAnimatorImplementation.Hide();

			HasSubTankB = hasSubTankB;
			subTankB.enabled = HasSubTankB;
			subTankBEnergy.SetActive(HasSubTankB);
			subTankBEnergyFillMask.fillAmount = ((float)energyAmountB / subTankMaxEnergy);
			finalSubTankBEnergy = energyAmountB;
			subTankBAnimator.VisualSpriteAnimatorImplementation.Hide();
		}

		/// <summary>
		/// Bar clip first, then slots appear, and only after the last slot does the caller receive
		/// the starting focus.
		/// </summary>
		public void OpenWeaponInventory(ShowSlotDelegate onShowSlotDelegate) {
			Action onComplete = () => onShowSlotDelegate.Invoke(startingWeaponNavigationFocus);
			weaponsBarAnimator.VisualSpriteAnimatorImplementation.Show();
			weaponsBarAnimator.PlayInPause = true;
			weaponsBarAnimator.PlayOnce("MaskSwordBar", () => ShowWeaponSlots(onComplete));
		}
			
		/// <summary>
		/// Reverses opening: slots hide from last to first, then the bar clip plays with false as
		/// its third argument, the bar hides, and onComplete runs.
		/// </summary>
		public void CloseWeaponInventory(Action onComplete) {
			Action onPlayEnd = () => {
				Action onComplete2 = () => {
					weaponsBarAnimator.VisualSpriteAnimatorImplementation.Hide();
					onComplete.Invoke();
				}; 
				weaponsBarAnimator.PlayInPause = true;
				weaponsBarAnimator.PlayOnce("MaskSwordBar", onComplete2, false);
			};
			HideWeaponSlots(onPlayEnd);
		}
		
		public void OpenMasksInventory(ShowSlotDelegate onShowSlotDelegate)
		{
			Action onComplete = () => onShowSlotDelegate.Invoke(startingMaskNavigationFocus);
			masksBarAnimator.VisualSpriteAnimatorImplementation.Show();
			masksBarAnimator.PlayInPause = true;
			masksBarAnimator.PlayOnce("MaskSwordBar", () => ShowMaskSlots(onComplete));
		}
		
		public void CloseMasksInventory(Action onComplete) {
			Action onPlayEnd = () => {
				Action onComplete2 = () => {
					masksBarAnimator.VisualSpriteAnimatorImplementation.Hide();
					onComplete.Invoke();
				}; 
				masksBarAnimator.PlayInPause = true;
				masksBarAnimator.PlayOnce("MaskSwordBar", onComplete2, false);
			};
			HideMaskSlots(onPlayEnd);
		}

		private void ShowWeaponSlots(Action onComplete) {
			StartCoroutine(SetActiveSlotsInTime(weaponSlots.Select(slot => slot.gameObject), true, showSlotTime, onComplete));
		}
		
		private void HideWeaponSlots(Action onComplete) {
			// Reverses a copy so weaponSlots keeps its order for the next open.
			List<TestWeaponInventorySlot> invertedSlots = new List<TestWeaponInventorySlot>(weaponSlots);
			invertedSlots.Reverse();
			StartCoroutine(SetActiveSlotsInTime(invertedSlots.Select(slot => slot.gameObject), false, hideSlotTime, onComplete));
		}
		
		private void ShowMaskSlots(Action onComplete) {
			StartCoroutine(SetActiveSlotsInTime(maskSlots.Select(slot => slot.gameObject), true, showSlotTime, onComplete));
		}
		
		private void HideMaskSlots(Action onComplete) {
			List<TestTowerMaskInventorySlot> invertedSlots = new List<TestTowerMaskInventorySlot>(maskSlots);
			invertedSlots.Reverse();
			StartCoroutine(SetActiveSlotsInTime(invertedSlots.Select(slot => slot.gameObject), false, hideSlotTime, onComplete));
		}

		/// <summary>
		/// Waits after every slot, the last included, so 6 slots at 0.05 s take 0.3 s before
		/// onComplete. With no slots, onComplete runs as soon as the coroutine starts.
		/// </summary>
		private IEnumerator SetActiveSlotsInTime(IEnumerable<GameObject> slots, bool state, float waitTimePerSlot, Action onComplete) {
			foreach (GameObject slot in slots) {
				slot.SetActive(state);
				yield return new WaitForSecondsRealtime(waitTimePerSlot);
			}
			
			onComplete.Invoke();
		}

		/// <summary>
		/// Hides the tank ShowObtainedSubTank will reveal: with B owned, A stays visible and B
		/// hides; otherwise both hide.
		/// </summary>
		public void InitializeObtainSubTank() {
			if (HasSubTankB) {
				subTankA.enabled = true;
				subTankAEnergy.SetActive(true);
				subTankB.enabled = false;
				subTankBEnergy.SetActive(false);
			}
			else {
				subTankA.enabled = false;
				subTankAEnergy.SetActive(false);
				subTankB.enabled = false;
				subTankBEnergy.SetActive(false);
			}
		}
		
		/// <summary>
		/// Chooses B when HasSubTankB is set, else A; the chosen tank's icon and energy reappear
		/// between the get-in and get-out clips.
		/// </summary>
		public void ShowObtainedSubTank(Action onComplete) {
			Action onShowSubTankComplete = null;
			SpriteAnimator selectedSubTankAnimator;
			if (HasSubTankB) {
				onShowSubTankComplete += () =>
				{
					subTankB.enabled = true;
					subTankBEnergy.SetActive(true);
				};
				selectedSubTankAnimator = subTankBAnimator; 
				
			}
			else {
				onShowSubTankComplete += () =>
				{
					subTankA.enabled = true;
					subTankAEnergy.SetActive(true);
				};
				selectedSubTankAnimator = subTankAAnimator; 
			}
			
			GetTankAnimation(selectedSubTankAnimator, onShowSubTankComplete, onComplete);
		}

		/// <summary>
		/// The get-out step is appended to the passed delegate, so it runs after the reveal when
		/// get-in ends; the animator then hides and onComplete runs.
		/// </summary>
		private void GetTankAnimation(SpriteAnimator subTankAnimator, Action onShoWSubTankComplete, Action onComplete) {
			subTankAnimator.VisualSpriteAnimatorImplementation.Show();
			onShoWSubTankComplete += () => {
				subTankAnimator.PlayInPause = true;
				subTankAnimator.PlayOnce("ETankGetOut", () => {
					subTankAnimator.VisualSpriteAnimatorImplementation.Hide();
					onComplete.Invoke();
				});
			}; 
			subTankAnimator.PlayInPause = true;
			subTankAnimator.PlayOnce("ETankGetIn", onShoWSubTankComplete);
		}

		/// <summary>
		/// Starts two independent tweens: the fill drains over subTankAnimationTime and its
		/// completion zeroes the stored energy and calls onAnimatinEnd, while health rises on its
		/// own timing.
		/// </summary>
		public void UseTankAnimation(bool isSubtankA, Action onAnimatinEnd, Action<int, int> HealthUpdate, int initialHealth, int maxHealth, int tankEnergy)
		{
			// && binds tighter than ||, so this returns when the chosen tank is not owned.
			if (isSubtankA && !HasSubTankA || !isSubtankA && !HasSubTankB) {
				return;
			}
			
			// The drain starts from the displayed fill, so a partly used tank still takes the full
			// subTankAnimationTime to reach zero.
			float initialFillAmount = isSubtankA ? subTankAEnergyFillMask.fillAmount : subTankBEnergyFillMask.fillAmount;
			// Animation Progress
			FloatTween floatTween = TweenFactory.Tween(null, initialFillAmount, 0f, subTankAnimationTime, TweenScaleFunctions.Linear, progress => {
				if (isSubtankA) {
					subTankAEnergyFillMask.fillAmount = progress.CurrentValue;
				}
				else {
					subTankBEnergyFillMask.fillAmount = progress.CurrentValue;
				}
			}, completion => {
				if (isSubtankA) {
					subTankAEnergyFillMask.fillAmount = 0;
					finalSubTankAEnergy = 0;
				}
				else {
					subTankBEnergyFillMask.fillAmount = 0;
					finalSubTankBEnergy = 0;
				}
				
				onAnimatinEnd.Invoke();
			});
			floatTween.TimeScaledUpdate = false; // don't want this tween to respect timeScale

			
			// Health progress
			int finalHealth = Mathf.Min(maxHealth, initialHealth + tankEnergy);
			// Length follows missing health, not tankEnergy: max 28, health 21, max energy 28,
			// time 2 s gives 7/28 * 2 = 0.5 s.
			float animationTime = ((float)(maxHealth - initialHealth) / subTankMaxEnergy) * subTankAnimationTime;
			FloatTween floatHealthTween = TweenFactory.Tween(null, (float)initialHealth, (float)finalHealth, animationTime, TweenScaleFunctions.Linear, progress => {
				// The cast truncates midway values; completion then sends finalHealth exactly.
				HealthUpdate((int)progress.CurrentValue, maxHealth);
			}, completion => {
				HealthUpdate(finalHealth, maxHealth);
			});
			floatHealthTween.TimeScaledUpdate = false; // don't want this tween to respect timeScale
		}

		/// <summary>
		/// Ignores the weapon already equipped and any weapon not in the obtained list.
		/// </summary>
		public void EquipWeaponHandler(PlayerWeapon playerWeapon)
		{
			if (currentPlayerWeapon == playerWeapon) {
				return;
			}

			if (playerWeapons.Contains(playerWeapon)) {
				EquipWeapon(playerWeapon);
			}
		}

		private void EquipWeapon(PlayerWeapon playerWeapon) {
			Sprite playerWeaponSprite = null;
			// Orb without the default weapon keeps the current icon and records a null last
			// sprite.
			if (playerWeapon == PlayerWeapon.Orb && !hasDefaultWeapon) {
				;
			}
			else {
				// Single throws when the weapon has no entry or more than one.
				playerWeaponSprite = playerWeaponSprites.Single(pair => pair.Element1 == playerWeapon).Element2;
				SetCurrentEquippedWeapon(playerWeaponSprite);
			}
				
			currentPlayerWeapon = playerWeapon;
			// Replaces the outgoing sprite that SetCurrentEquippedWeapon stored, so leaving the
			// unequip slot restores this weapon's icon.
			lastEquippedWeaponSprite = playerWeaponSprite;
		}

		public void EquipMaskHandler(TowerMask towerMask)
		{
			if (currentTowerMask == towerMask) {
				return;
			}
			
			// The flash plays only on an actual change and hides itself when its clip ends.
			mugshotFlashAnimator.VisualSpriteAnimatorImplementation.Show();
			mugshotFlashAnimator.PlayInPause = true;
			mugshotFlashAnimator.PlayOnce("MugshotFlash", mugshotFlashAnimator.VisualSpriteAnimatorImplementation.Hide);
			
			EquipMask(towerMask);
		}
		
		private void EquipMask(TowerMask towerMask) {
			Sprite towerMaskSprite = towerMasksSprites.Single(pair => pair.Element1 == towerMask).Element2;
			Sprite towerMaskAvatarSprite = towerMasksAvatarSprites.Single(pair => pair.Element1 == towerMask).Element2;
			SetCurrentEquippedMask(towerMaskSprite);
			maskAvatar.sprite = towerMaskAvatarSprite;
			currentTowerMask = towerMask;
			// As with weapons, this replaces the outgoing sprite stored by SetCurrentEquippedMask.
			lastEquippedMaskSprite = towerMaskSprite;
		}
		
		private void SetCurrentEquippedWeapon(Sprite sprite)
		{
			// Stores the outgoing sprite so the unequip slot's deselect can put it back; a null
			// sprite is hidden with alpha 0 while the Image stays enabled.
			lastEquippedWeaponSprite = currentEquippedWeapon.sprite;
			currentEquippedWeapon.sprite = sprite;
			currentEquippedWeapon.SetAlpha(sprite == null ? 0 : 1);
		}

		private void SetCurrentEquippedMask(Sprite sprite)
		{
			lastEquippedMaskSprite = currentEquippedMask.sprite;
			currentEquippedMask.sprite = sprite;
			currentEquippedMask.SetAlpha(sprite == null ? 0 : 1);
		}
		
		private void SlotSelectedHandler(string slotName)
		{
			// Skips raising the event when nothing is subscribed.
			if (OnSlotSelect != null) {
				OnSlotSelect(slotName);
			}
		}
		
		/// <summary>
		/// Serializable so the inspector lists can hold these pairs; Element1 is the key the Single
		/// lookups match.
		/// </summary>
		[Serializable]
		private class PairPlayerWeaponSprite : Pair<PlayerWeapon, Sprite>
		{
			public PairPlayerWeaponSprite(PlayerWeapon playerWeapon, Sprite sprite) : base(playerWeapon, sprite)
			{
			}
		}
		
		[Serializable]
		private class PairTowerMasksSprite : Pair<TowerMask, Sprite>
		{
			public PairTowerMasksSprite(TowerMask towerMask, Sprite sprite) : base(towerMask, sprite)
			{
			}
		}

		/// <summary>
		/// Receives the widget that takes navigation focus once every slot is shown.
		/// </summary>
		public delegate void ShowSlotDelegate(NavigationWidget startingNavigationWidget);

		public delegate void SlotSelectDelegate(string name);
	}
}
