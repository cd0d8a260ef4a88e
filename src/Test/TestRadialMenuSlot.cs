/*
 * One slot of the radial menu. From the owned weapons and masks it decides whether it offers an
 * item in the current mode, then shows the matching option animation or hides itself. When the
 * cursor collider enters its trigger, it switches to its highlight animation and reports its
 * number through onSlotSelected. The menu calls OpenSlot on open, DeselectSlot when another slot
 * is chosen, and HideSlot on close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.U2D;

namespace ObveRio.LinkedMask.Test
{
    public class TestRadialMenuSlot : MonoBehaviour
    {
        [SerializeField] private SpriteAnimator slotAnimator;
        [SerializeField] private PolygonCollider2D slotCollider;
        [SerializeField] private PlayerWeapon slotWeapon;
        [SerializeField] private TowerMask slotMask;
        [SerializeField] private int slotNumber;

        public bool IsMaskActivable;
        public bool IsWeaponActivable;
        
        private bool isSlotActive;
        private bool isMaskMode;

        //Used to spot the cursor if it's hovering this slot
        public event System.Action<int, TestRadialMenuSlot> onSlotSelected;

        public PlayerWeapon SlotWeapon => slotWeapon;
        public TowerMask SlotMask => slotMask;
        public int SlotNumber => slotNumber;
        
               
        public void Initialize()
        {
            slotAnimator.PlayInPause = true;
            IsMaskActivable = false;
            IsWeaponActivable = false;
        }
        
        public void OpenSlot(List<PlayerWeapon> weapons, List<TowerMask> masks, int currentSlot, bool openMaskMode)
        {
            IsWeaponActivable = weapons.Contains(slotWeapon);
            // Slots 1 and 5 count as mask slots whatever masks are owned.
            IsMaskActivable = masks.Contains(slotMask) || slotNumber == 1 || slotNumber == 5;

            slotCollider.enabled = true;
            isSlotActive = false;
            isMaskMode = openMaskMode;
            
            if (isMaskMode && IsMaskActivable)
            {
                // Animation names join a prefix and the slot number, such as OptionMask3 or
                // OptionSword3.
                slotAnimator.Play("OptionMask" + slotNumber);
                Show();
            }
            else if (!isMaskMode && IsWeaponActivable)
            {
                slotAnimator.Play("OptionSword" + slotNumber);
                Show();
            }
            else
            {
                Hide();
            }
            
            //Start with the animation already done
            if (slotNumber == currentSlot)
            {
                // The slot under the preset cursor starts highlighted and marked active, so the
                // cursor already inside it does not report it a second time.
                isSlotActive = true;
                slotAnimator.Play((isMaskMode ? "SlotMask" : "SlotSword") + slotNumber);
            }
        }

        //Whenever the cursor is in this slot frame
        private void OnTriggerEnter2D(Collider2D col)
        {
            // isSlotActive blocks repeated reports until DeselectSlot, ChangeMode or OpenSlot
            // clears it.
            if (isSlotActive)
            {
                return;
            }
            
            isSlotActive = true;
            if (isMaskMode && IsMaskActivable)
            {
                slotAnimator.Play("SlotMask" + slotNumber);
            }
            else if (!isMaskMode && IsWeaponActivable)
            {
                
                slotAnimator.Play("SlotSword" + slotNumber);
            }
            
            // The event fires even when this slot offers nothing in the current mode, so the menu
            // can select an empty slot, which closing then reports as not equippable.
            onSlotSelected?.Invoke(slotNumber, this);
        }

        /// <summary>
        /// When this slot has been selected. It will show the transition from highlight to idle
        /// </summary>
        public void DeselectSlot()
        {
            isSlotActive = false;
            if (isMaskMode && IsMaskActivable)
            {
                slotAnimator.Play("OptionMask" + slotNumber);
            }
            else if (!isMaskMode && IsWeaponActivable)
            {
                slotAnimator.Play("OptionSword" + slotNumber);
            }
        }

        private void Show()
        {
            slotAnimator.VisualSpriteAnimatorImplementation.Show();
        }

        public void Hide()
        {
            slotAnimator.VisualSpriteAnimatorImplementation.Hide();
        }

        public void HideSlot()
        {
            Hide();
            slotCollider.enabled = false;
        }

        public void ChangeMode()
        {
            isMaskMode = !isMaskMode;
            isSlotActive = false;
            
            if (isMaskMode)
            {
                if (IsMaskActivable)
                {
                    slotAnimator.Play("OptionMask" + slotNumber);
                    Show();
                }
                else
                {
                    Hide();
                }
            }
            else
            {
                
                if (IsWeaponActivable)
                {
                    slotAnimator.Play("OptionSword" + slotNumber);
                    Show();
                }
                else
                {
                    Hide();
                }
            }

            // Turning the collider off and on lets physics report the overlap again, so a cursor
            // already resting here can select the slot in the new mode.
            slotCollider.enabled = false;
            slotCollider.enabled = true;
        }
    }
}
