/*
 * Drives the stage select screen: Initialize takes parallel lists of tower names, alive and
 * defeated face sprites and availability flags, indexed the same way as the face widgets and
 * cursor positions. Selecting a face moves both cursors onto it, shows the tower name and raises
 * OnTowerSelected; leaving a face spawns a short left-behind animation; pressing a face raises
 * OnTowerPressed only for available towers. List index i maps to tower index i + 1, so the first
 * face is tower 1.
 */
using ObveRio.Creator;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.Creator.GraphicInterface;
using ObveRio.Creator.ThirdPartyExtension;
using ObveRio.LinkedMask.Test;

namespace ObveRio.LinkedMask.GraphicInterface
{
    public class StageSelectDialog : JoystickBaseDialog
    {
        #region DELEGATES
        public delegate void StageTowerDelegate(Stage stageTower);
        #endregion

        [Header("Prefabs")]
        [SerializeField] private SpriteAnimator leftBehindFaceSelectorPrefab = null;
        [SerializeField] private Image faceBlinkImagePrefab = null;

        [Header("Elements")]
        [SerializeField] private Text towerName = null;
        [SerializeField] private SpriteAnimator faceCursor = null;        
        [SerializeField] private List<SimpleNavigationWidget> faceWidgets = null;
        [SerializeField] private SpriteAnimator towerCursor = null;        
        [SerializeField] private List<Transform> towerCursorPositions = null;
        
        #region PRIVATE FIELDS 
        /// <summary>
        /// These hold references to the caller's lists, not copies, and every list must have at
        /// least as many entries as faceWidgets.
        /// </summary>
        private List<string> towerNames = null;
        private List<Sprite> aliveFaces = null;
        private List<Sprite> defeatedFaces = null;
        private List<bool> towerAvailables = null;
        #endregion

        #region CONSTRUCTORS
        public event StageTowerDelegate OnTowerSelected;
        public event StageTowerDelegate OnTowerPressed;
        #endregion

        #region PUBLIC METHODS
        public void Initialize(List<string> towerNames, List<Sprite> aliveFaces, List<Sprite> defeatedFaces, List<bool> towerAvailables)
        {
            this.towerNames = towerNames;
            this.aliveFaces = aliveFaces;
            this.defeatedFaces = defeatedFaces;
            this.towerAvailables = towerAvailables;
            towerName.text = string.Empty;
            // Hiding the selectors also deselects the current widget before the starting widget is
            // selected again.
            HideSelectors();
            SelectStartingWidget();
            InitializeFaceWidgets();
        }

        private void InitializeFaceWidgets()
        {
            for(int i = 0; i < faceWidgets.Count; i++)
            {
                // Copied because a for loop shares one variable across iterations; capturing i
                // directly would give every handler the final count.
                int listIndex = i;
                SimpleNavigationWidget widget = faceWidgets[listIndex];
                widget.OnSelect += () => { MoveSelectorsHandler(listIndex); };
                widget.OnDeselect += () => { SpawnLeftBehindSelectorHandler(listIndex); };
                widget.OnPressed.AddListener(() => { TowerPressedHandler(listIndex); });
                // Unavailable towers always show the defeated face; available ones show it only
                // when the player's saved status for that stage marks the boss as defeated.
                if(towerAvailables[listIndex])
                {
                    Stage stage = (listIndex + 1).ParseTowerIndex();
                    StageStatusData data = GlobalSingleton<PlayerDataManager>.Instance.ReadOnlyStageStatusData.Find(stageStatusData => stageStatusData.Stage == stage);
                    widget.GetComponent<Image>().sprite = (data.BossDefeated) ? defeatedFaces[listIndex] : aliveFaces[listIndex];
                }
                else
                {
                    widget.GetComponent<Image>().sprite = defeatedFaces[listIndex];
                }
            }
        }

        private void MoveSelectorsHandler(int listIndex)
        {
            // Passing false keeps each cursor's local offset, so it snaps onto the new parent
            // instead of staying where it was in world space.
            faceCursor.transform.SetParent(faceWidgets[listIndex].transform, false);
            towerCursor.transform.SetParent(towerCursorPositions[listIndex], false);
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayStageSelectScreenOptionSelectedSound(currentFocusWidget.AudioPoint);
            towerName.text = towerNames[listIndex];
            Stage stageTower = (listIndex + 1).ParseTowerIndex();
            OnTowerSelected(stageTower);
        }

        private void SpawnLeftBehindSelectorHandler(int listIndex)
        {
            // The copy is parented to the face being left, plays LeftBehind once and destroys
            // itself when the clip ends, so quick moves can leave several copies playing at once.
            SpriteAnimator leftBehindFaceSelector = Instantiate(leftBehindFaceSelectorPrefab, faceWidgets[listIndex].transform, false);
            leftBehindFaceSelector.PlayOnce("LeftBehind", () => { Destroy(leftBehindFaceSelector.gameObject); });
        }

        private void TowerPressedHandler(int listIndex)
        {
            // Pressing an unavailable tower only plays a refusal sound and raises no event.
            if(towerAvailables[listIndex])
            {
                GlobalSingleton<GameMaster>.Instance.AudioManager.PlayPressStageSound(currentFocusWidget.AudioPoint);
                Stage stageTower = (listIndex + 1).ParseTowerIndex();
                OnTowerPressed(stageTower);
            }
            else
            {
                GlobalSingleton<GameMaster>.Instance.AudioManager.PlayStageCannotBePressedSound(currentFocusWidget.AudioPoint);
            }
        }
        
        public void ShowSelectors()
        {
            faceCursor.Play("Idle");
            towerCursor.Play("Idle");
            faceCursor.gameObject.SetActive(true);
            towerCursor.gameObject.SetActive(true);
            // The name always resets to the first tower, so Initialize must have run before this
            // is called.
            towerName.text = towerNames[0];
        }

        public void HideSelectors()
        {
            faceCursor.Stop();
            towerCursor.Stop();
            faceCursor.gameObject.SetActive(false);
            towerCursor.gameObject.SetActive(false);
            DeselectCurrentWidget();
        }

        public void BlinkSelectedFace(float duration, int times, System.Action onBlink, System.Action onComplete)
        {
            // The blink image is parented to the focused face; onBlink runs on every toggle and
            // onComplete runs once the repeats finish.
            Image faceBlinkImage = Instantiate(faceBlinkImagePrefab, currentFocusWidget.transform, false);
            TweenFactoryExtension.RepeatActionTween(duration, times, 
                () => 
                { 
                    faceBlinkImage.enabled = !faceBlinkImage.enabled;
                    onBlink();
                },
                completion =>
                {
                    onComplete();
                }
            );
        }
        #endregion 

        #region INPUT
        protected override void InputUpdateHandler(Creator.InputConfiguration.InputData data)
        {
            // Uses the same mapping as the title menu: negative on Down moves down, positive moves
            // up, negative on Right moves left, and Interact presses on button down.
            switch(data.ActionNameId)
            {
                case ActionName.Down:
                    if(data.NegativeButtonDown) MoveDown();
                    else if(data.ButtonDown) MoveUp();
                    break;
                case ActionName.Right:
                    if(data.NegativeButtonDown) MoveLeft();
                    else if(data.ButtonDown) MoveRight();
                    break;
                case ActionName.Interact:
                    if(data.ButtonDown) PressSelectedWidget();
                    break;
            }
        }
        #endregion
    }
}
