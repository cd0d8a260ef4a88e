/*
 * Stores one inspector-assigned Transition prefab for each screen transition the game plays: fades
 * to and from black and white, a top-bottom close and open, a boss presentation, a death circle
 * open and close, and the moves between the stage select screen and black. Every field shares the
 * Transition type, so the only thing telling them apart is which property a caller reads, and
 * swapping two assignments in the asset would play the wrong effect without any error. Fields left
 * unassigned stay null.
 */
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.GraphicInterface
{
    [CreateAssetMenu(fileName = "GameTransitionsData", menuName = "Linked Mask/Data/Game Transitions Data")]
    public class GameTransitionsData : SGScriptableObject
    {
        [SerializeField] 
        private Transition blackScreenTransitionPrefab = null;

        [SerializeField] 
        private Transition fadeFromBlackTransitionPrefab = null;
        
        [SerializeField] 
        private Transition fadeToBlackTransitionPrefab = null;

        [SerializeField] 
        private Transition fadeFromWhiteTransitionPrefab = null;
        
        [SerializeField] 
        private Transition fadeToWhiteTransitionPrefab = null;

        [SerializeField]
        private Transition topBottomCloseTransitionPrefab = null;

        [SerializeField] 
        private Transition topBottomOpenTransitionPrefab = null;

        [SerializeField] 
        private Transition bossPresentationTransitionPrefab = null;

        [SerializeField]
        private Transition deathCircleOpenTransitionPrefab = null;

        [SerializeField]
        private Transition deathCircleCloseTransitionPrefab = null;

        [SerializeField]
        private Transition fromStageSelectToBlackTransitionPrefab = null;
        [SerializeField]
        private Transition fromBlackToStageSelectTransitionPrefab = null;

        /// <summary>
        /// The properties are get-only, so callers can read the prefab references but cannot
        /// replace them at runtime; any change has to be made in the asset itself.
        /// </summary>
        public Transition BlackScreenTransitionPrefab { get => blackScreenTransitionPrefab; }
        public Transition FadeFromBlackTransitionPrefab { get => fadeFromBlackTransitionPrefab; }
        public Transition FadeToBlackTransitionPrefab { get => fadeToBlackTransitionPrefab; }
        public Transition FadeFromWhiteTransitionPrefab { get => fadeFromWhiteTransitionPrefab; }
        public Transition FadeToWhiteTransitionPrefab { get => fadeToWhiteTransitionPrefab; }
        public Transition TopBottomCloseTransitionPrefab { get => topBottomCloseTransitionPrefab; }
        public Transition TopBottomOpenTransitionPrefab { get => topBottomOpenTransitionPrefab; }
        public Transition BossPresentationTransitionPrefab { get => bossPresentationTransitionPrefab; }
        public Transition DeathCircleOpenTransitionPrefab { get => deathCircleOpenTransitionPrefab; }
        public Transition DeathCircleCloseTransitionPrefab { get => deathCircleCloseTransitionPrefab; }
        /// <summary>
        /// These two use expression-bodied getters, which behave exactly like the get blocks above.
        /// </summary>
        public Transition FromStageSelectToBlackTransitionPrefab => fromStageSelectToBlackTransitionPrefab;
        public Transition FromBlackToStageSelectTransitionPrefab => fromBlackToStageSelectTransitionPrefab;

    }
}
