/*
 * Drives a radial menu for choosing weapons or masks. OpenMenu receives the equipped items and the
 * owned lists and places the cursor on the equipped item's slot. Only after the Open animation
 * finishes does it enable the cursor collider and open every slot. From then on, Update moves the
 * cursor using the right-stick values that other code writes into the public fields. Slots report
 * the cursor entering them through onSlotSelected, which updates the current slot and cursor
 * animation. Closing raises onCloseMenu with the mode, the slot's mask and weapon, and whether
 * that item may be equipped.
 */
using System.Collections.Generic;
using ObveRio.Creator.InputConfiguration;
using ObveRio.Creator.Extensions;
using ObveRio.Creator;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ObveRio.LinkedMask.Test
{
    public class TestRadialMenu : SGMonoBehaviour
    {
        [Header("Components")]
        [SerializeField] private SpriteAnimator menuAnimator;
        
        [SerializeField] private SpriteAnimator cursorAnimator;
        [SerializeField] private List<TestRadialMenuSlot> slots;
        [SerializeField] private PixelPerfectTransform cursor;
        [SerializeField] private PixelPerfectBoxCollider2D cursorCollider;
        /// <summary>
        /// Radius of the cursor from the menu centre; both stick input and the preset slot
        /// positions are scaled by it.
        /// </summary>
        [SerializeField] private float cursorDistance;
        /// <summary>
        /// A stick magnitude at or below this value is ignored, and the cursor stays where it was.
        /// </summary>
        [SerializeField] private float controllerDeadZone;

        private bool isOpen;
        private PlayerWeapon currentEquippedWeapon;
        private TowerMask currentEquippedMask;

        public float VerticalRightStick;
        public float HorizontalRightStick;

        /// <summary>
        /// isActive turns true only after the open animation and gates Update, whereas isOpen is
        /// true from the moment OpenMenu starts.
        /// </summary>
        private bool isActive;
        private bool isMaskMode;
        /// <summary>
        /// Slot numbers run clockwise from 1 at the top, as set in SetCursorAnimation; 0 means no
        /// slot and hides the cursor.
        /// </summary>
        private int currentSlotNumber = 0;

        private TestRadialMenuSlot currentSlot;
        
        public bool IsOpen => isOpen;

        /// <summary>
        /// Arguments: mask mode, the selected mask, the selected weapon, and whether the selection
        /// may be equipped.
        /// </summary>
        public event System.Action<bool, TowerMask, PlayerWeapon, bool> onCloseMenu;
        
        /// <summary>
        /// Initialize the core elements of the radial menu
        /// </summary>
        public void Initialize()
        {
            // The menu starts hidden, with the cursor collider off and every slot hidden.
            HideRadialMenu();
            slots.ForEach(slot => slot.Initialize());
        }

        public void OpenMenu(PlayerWeapon currentWeapon, TowerMask currentMask, List<PlayerWeapon> weapons, List<TowerMask> masks, bool openMaskMenu)
        {
            // A second call while the menu is open is ignored and keeps the first call's lists and
            // equipped items.
            if (isOpen)
            {
                return;
            }
            
            isOpen = true;
            isMaskMode = openMaskMenu;

            currentEquippedWeapon = currentWeapon;
            currentEquippedMask = currentMask;
            // The current slot is looked up again only when the open animation completes, so
            // closing before then reports no selection.
            currentSlot = null;
            isActive = false;
            
            menuAnimator.VisualSpriteAnimatorImplementation.Show();

            // Presetting the cursor also sets currentSlotNumber, which the slots receive below so
            // they can start highlighted.
            if (openMaskMenu)
            {
                SetCursorAnimation(currentMask);
            }
            else
            {
                SetCursorAnimation(currentWeapon);
            }
            
            menuAnimator.PlayOnce("Open", () =>
            {
                // If the menu was closed during the open animation, the slots and the cursor stay
                // disabled.
                if (!IsOpen)
                {
                    return;
                }
                isActive = true;
                cursorAnimator.VisualSpriteAnimatorImplementation.Show();
                menuAnimator.Play("Idle");
                cursorCollider.Enable();
                slots.ForEach(slot =>
                {
                    slot.OpenSlot(weapons, masks, currentSlotNumber, isMaskMode);
                    slot.onSlotSelected += SetCursorAnimationHandler;

                    // The slot matching the equipped item becomes current, so closing without
                    // moving the stick reports that same item.
                    if (slot.SlotNumber == currentSlotNumber)
                    {
                        currentSlot = slot;
                    }
                });
            });
        }
        
        private void Update()
        {
            if (!isActive)
            {
                return;
            }
            
            // When both axes are zero, the cursor keeps its last position.
            if (VerticalRightStick != 0 || HorizontalRightStick != 0)
            {
                SetCursorPosition();
            } 
        }
        
        /// <summary>
        /// If the selected slot is changed, it will call to this method that sets
        /// the current cursor animation
        /// </summary>
        /// <param name="number">Slot number</param>
        private void SetCursorAnimationHandler(int number, TestRadialMenuSlot slot)
        {
            // Entering the slot that is already current changes nothing.
            if (currentSlotNumber == number)
            {
                return;
            }
            
            if (currentSlot != null)
            {
                // The previous slot returns to its option animation before the new slot is stored.
                currentSlot.DeselectSlot();
            }

            currentSlot = slot;
            currentSlotNumber = number;
            PlayCursorAnimation();
        }

        /// <summary>
        /// Sets the position of the cursor
        /// </summary>
        private void SetCursorPosition()
        {
            var radialPosition = new Vector2(HorizontalRightStick, VerticalRightStick);
            // A stick at (0.6, 0.8) has magnitude 1, so with cursorDistance 20 the cursor sits at
            // (12, 16). A stick at (0.1, 0.1), with magnitude about 0.14, is ignored under a dead
            // zone of 0.2.
            if (radialPosition.magnitude > controllerDeadZone)
            {
                cursor.LocalPosition = radialPosition * cursorDistance;
            }
        }
        
        /// <summary>
        /// Sets the mask cursor position to a main one depending on the equipped mask
        /// </summary>
        private void SetCursorAnimation(TowerMask towerMask)
        {
            // Each mask maps to a fixed slot and direction; (0.7, 0.7) normalised is about (0.71,
            // 0.71), so the diagonal slots sit at the same radius as the straight ones.
            switch (towerMask)
            {
                case TowerMask.Mask1:
                    currentSlotNumber = 2;
                    cursor.LocalPosition = new Vector2(0.7f, 0.7f).Normalized() * cursorDistance;
                    break;
                case TowerMask.Mask2:
                    currentSlotNumber = 3;
                    cursor.LocalPosition = Vector2.right * cursorDistance;
                    break;
                case TowerMask.Mask3:
                    currentSlotNumber = 4;
                    cursor.LocalPosition = new Vector2(0.7f, -0.7f).Normalized() * cursorDistance;
                    break;
                case TowerMask.Mask4:
                    currentSlotNumber = 6;
                    cursor.LocalPosition = new Vector2(-0.7f, -0.7f).Normalized() * cursorDistance;
                    break;
                case TowerMask.Mask5:
                    currentSlotNumber = 7;
                    cursor.LocalPosition = Vector2.left * cursorDistance;
                    break;
                case TowerMask.Mask6:
                    currentSlotNumber = 8;
                    cursor.LocalPosition = new Vector2(-0.7f, 0.7f).Normalized() * cursorDistance;
                    break;
                case TowerMask.None:
                    currentSlotNumber = 1;
                    cursor.LocalPosition = Vector2.up * cursorDistance;
                    break;
            }
            
            PlayCursorAnimation();
        }
        
        /// <summary>
        /// Sets the weapon cursor position to a main one depending on the equipped weapon
        /// </summary>
        private void SetCursorAnimation(PlayerWeapon playerWeapon)
        {
            switch (playerWeapon)
            {
                case PlayerWeapon.Weapon1:
                    currentSlotNumber = 2;
                    cursor.LocalPosition = new Vector2(0.7f, 0.7f).Normalized() * cursorDistance;
                    break;
                case PlayerWeapon.Weapon2:
                    currentSlotNumber = 3;
                    cursor.LocalPosition = Vector2.right * cursorDistance;
                    break;
                case PlayerWeapon.Weapon3:
                    currentSlotNumber = 4;
                    cursor.LocalPosition = new Vector2(0.7f, -0.7f).Normalized() * cursorDistance;
                    break;
                case PlayerWeapon.Weapon4:
                    currentSlotNumber = 6;
                    cursor.LocalPosition = new Vector2(-0.7f, -0.7f).Normalized() * cursorDistance;
                    break;
                case PlayerWeapon.Weapon5:
                    currentSlotNumber = 7;
                    cursor.LocalPosition = Vector2.left * cursorDistance;
                    break;
                case PlayerWeapon.Weapon6:
                    currentSlotNumber = 8;
                    cursor.LocalPosition = new Vector2(-0.7f, 0.7f).Normalized() * cursorDistance;
                    break;
                case PlayerWeapon.Orb:
                    currentSlotNumber = 1;
                    cursor.LocalPosition = Vector2.up * cursorDistance;
                    break;
                // No weapon selects slot 0, which PlayCursorAnimation treats as no slot and
                // answers by hiding the cursor.
                case PlayerWeapon.None:
                    currentSlotNumber = 0;
                    cursor.LocalPosition = Vector2.up * cursorDistance;
                    break;
            }
            
            PlayCursorAnimation();
        }
        
        /// <summary>
        /// Starts the correct cursor animation depending on the slot number animation
        /// </summary>
        private void PlayCursorAnimation()
        {
            if (currentSlotNumber == 0)
            {
                cursorAnimator.VisualSpriteAnimatorImplementation.Hide();
                return;
            }
            
            // The animation name is built from the number, such as Slot3 for the right-hand slot.
            cursorAnimator.Play("Slot" + currentSlotNumber);            
        }

        /// <summary>
        /// Turns off the game object visibility
        /// </summary>
        public void HideRadialMenu()
        {
            menuAnimator.VisualSpriteAnimatorImplementation.Hide();
            isOpen = false;
            isActive = false;
            DisableElements();
        }

        /// <summary>
        /// Closes the current menu and sets all the corresponding slots close too.
        /// </summary>
        private void DisableElements()
        {
            cursorAnimator.VisualSpriteAnimatorImplementation.Hide();
            cursorCollider.Disable();
            slots.ForEach(slot => slot.HideSlot());
        }

        /// <summary>
        /// Changes the horizontal or vertical axis depending on the right joystick movements
        /// </summary>
        /// <param name="data">The current input action name</param>
        private void InputUpdateRadialMenu(InputData data)
        {
            //Left horizontal (0) and  left vertical (1) can also be used. It will make that the
            //cursor makes the same as moving these axis
            switch (data.ActionNameId)
            {
                case (int)InputActionNames.RightStickHorizontalActionName:
                    HorizontalRightStick = data.Axis;
                    break;
                
                case (int)InputActionNames.RightStickVerticalActionName:
                    VerticalRightStick = data.Axis;
                    break;
                
                case (int)InputActionNames.RadialMaskName:
                    if (data.ButtonUp && isMaskMode)
                    {
                        CloseMenu();
                    }

                    break;
                
                case (int)InputActionNames.RadialWeaponName:
                    if (data.ButtonUp && !isMaskMode)
                    {
                        CloseMenu();
                    }
                    break;
            }
        }

        public void CloseMenu(bool maskModeButton)
        {
            // Only the button of the current mode closes the menu; the other button is ignored.
            if (maskModeButton == isMaskMode)
            {
                CloseMenu();
            }
        }
        
        private void CloseMenu()
        {
            // When no slot was reached, the event reports no mask, the Orb weapon and false for
            // equippable.
            if (currentSlot == null)
            {
                onCloseMenu?.Invoke(isMaskMode, TowerMask.None, PlayerWeapon.Orb, false);
            }
            else
            {
                // Equippable depends on the mode: a mask counts only in mask mode, and a weapon
                // only in weapon mode.
                var isEquippeable = (isMaskMode && currentSlot.IsMaskActivable) || (!isMaskMode && currentSlot.IsWeaponActivable);
                onCloseMenu?.Invoke(isMaskMode, currentSlot.SlotMask, currentSlot.SlotWeapon, isEquippeable);
            }
            
            // isOpen is cleared before the animation so a pending open callback does nothing; the
            // menu is hidden only when this PlayOnce completes.
            isOpen = false;
            DisableElements();
            menuAnimator.PlayOnce("Open", HideRadialMenu, false);
        }
        
        /// <summary>
        /// If the menu should be forced to hide 
        /// </summary>
        public void ForceCloseMenu()
        {
            // Unlike CloseMenu, this hides the menu at once and raises no onCloseMenu event.
            isOpen = false;
            DisableElements();
            HideRadialMenu();
        }
    }
}
