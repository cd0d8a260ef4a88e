/*
 * Inventory slot for one tower mask. When its handler is triggered and the inherited isObtained
 * flag is set, it raises OnEquipTowerMask with the configured mask. An unobtained slot does
 * nothing, and the event may have no subscribers.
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
    public class TestTowerMaskInventorySlot : TestInventorySlot
    {
        #region Public Events
        
        public delegate void EquipTowerMaskDelegate(TowerMask towerMask);

        public event EquipTowerMaskDelegate OnEquipTowerMask;
        #endregion

        #region Private fields
        
        [SerializeField]
        private TowerMask towerMask;
        #endregion
        
        #region Public methods

        public void EquipTowerMaskInspectorHandler()
        {
            if (!isObtained)
            {
                return;
            }
            
            OnEquipTowerMask?.Invoke(towerMask);
        }
        #endregion
    }
}
