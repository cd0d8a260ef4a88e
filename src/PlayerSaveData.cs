using ObveRio.Creator;
using System.Collections.Generic;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    /// <summary>
    /// The data that saves the player status for each character.
    /// Created as a <see cref="ScriptableObject"/> to facilitate in data testings.
    /// </summary>
    [CreateAssetMenu(fileName = "PlayerSaveData", menuName = "Linked Mask/Save Data/Player Save Data")]
    public class PlayerSaveData : SGScriptableObject
    {
        [SerializeField]
        private PlayerStatusData playerStatusData;

        [SerializeField]
        private List<StageStatusData> stageStatusData;

        [SerializeField]
        private GameConfigurationData gameConfigurationData;

        #region Properties

        public PlayerStatusData PlayerStatusData { get { return playerStatusData; } }

        /// <summary>
        /// Returns the serialized list itself, not a copy. Callers that add, remove or edit stage
        /// entries through this property change this asset's data directly.
        /// </summary>
        public List<StageStatusData> StageStatusData { get { return stageStatusData; } }

        public GameConfigurationData GameConfigurationData { get { return gameConfigurationData; } }

        #endregion Properties
    }
}
