/*
 * Holds, as a project asset created from the editor's Create menu, one inspector-assigned prefab
 * reference for each dialog type the game opens, and exposes each through a read-only property so
 * callers can instantiate dialogs without scene references. Nothing here creates or checks the
 * prefabs; a field left unassigned in the asset stays null and its property returns null.
 */
using ObveRio.Creator;
using UnityEngine;
using ObveRio.LinkedMask.GraphicInterface;
using ObveRio.LinkedMask.Test;

namespace ObveRio.LinkedMask.GraphicInterface
{
    /// <summary>
    /// The menu path places this asset next to the transitions data asset under the same data
    /// submenu; fileName is only the default name given to a newly created asset.
    /// </summary>
    [CreateAssetMenu(fileName = "GameDialogsData", menuName = "Linked Mask/Data/Game Dialogs Data")]
    public class GameDialogsData : SGScriptableObject
    {
        [SerializeField] 
        private EmptyDialog emptyDialogPrefab = null;
        
        [SerializeField] 
        private LogoPresentationDialog logoPresentationDialogPrefab = null;
        
        [SerializeField]
        private StageSelectDialog stageSelectDialogPrefab = null;
        
        [SerializeField] 
        private MaskedSelectedDialog maskedSelectedDialogPrefab = null;

        /// <summary>
        /// The fields from here down are typed as the Test dialog classes, so the asset must
        /// reference prefabs that carry those exact components, not other dialog types.
        /// </summary>
        [SerializeField]
        private TestPauseDialog pauseDialogPrefab = null;

        [SerializeField]
        private TestTextBoxDialog textDialogPrefab = null;

        [SerializeField]
        private TestOptionsDialog optionsDialogPrefab = null;

        [SerializeField]
        private TestBinarySelectionDialog binarySelectionDialogPrefab = null;

        [SerializeField]
        private TestStageIntroCinematicDialog stageIntroCinematicDialogPrefab = null;

        [SerializeField]
        private TestCheckpointSelectDialog checkpointSelectDialogPrefab = null;
        
        public EmptyDialog EmptyDialogPrefab { get => emptyDialogPrefab; }
        public LogoPresentationDialog LogoPresentationDialogPrefab { get => logoPresentationDialogPrefab; }
        public StageSelectDialog StageSelectDialogPrefab { get => stageSelectDialogPrefab; }
        public MaskedSelectedDialog MaskedSelectedDialogPrefab { get => maskedSelectedDialogPrefab; }
        public TestPauseDialog PauseDialogPrefab => pauseDialogPrefab;
        public TestTextBoxDialog TextDialogPrefab => textDialogPrefab;
        public TestOptionsDialog OptionsDialogPrefab => optionsDialogPrefab;
        public TestBinarySelectionDialog BinarySelectionDialogPrefab => binarySelectionDialogPrefab;
        public TestStageIntroCinematicDialog StageIntroCinematicDialogPrefab => stageIntroCinematicDialogPrefab;
        public TestCheckpointSelectDialog CheckpointSelectDialogPrefab => checkpointSelectDialogPrefab;
    }
}
