/*
 * Inventory slot for one weapon. When its handler is triggered and the inherited isObtained flag
 * is set, it raises OnEquipWeapon with the configured weapon. An unobtained slot does nothing, and
 * the event may have no subscribers.
 */
using ObveRio.Creator;
using ObveRio.Creator.GraphicInterface;
using ObveRio.Creator.InputConfiguration;
using ObveRio.LinkedMask.GraphicInterface;
using UnityEngine;
using UnityEngine.UI;
using Debug = System.Diagnostics.Debug;

namespace ObveRio.LinkedMask.Test
{
    public class TestWeaponInventorySlot : TestInventorySlot
    {
        #region Public Events
        
        public delegate void EquipWeaponDelegate(PlayerWeapon playerWeapon);

        public event EquipWeaponDelegate OnEquipWeapon;
        #endregion

        #region Private fields

        [SerializeField]
        private PlayerWeapon playerWeapon;
        #endregion
        
        #region Public methods

        public void EquipWeaponInspectorHandler()
        {
            if (!isObtained)
            {
                return;
            }
            
            OnEquipWeapon?.Invoke(playerWeapon);
        }
        #endregion
    }
}
