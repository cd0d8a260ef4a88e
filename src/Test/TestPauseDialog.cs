/*
 * Runs a pause menu that stops game time, shows the player's status and inventory, and lets a
 * cursor move between the weapons, masks, options, leave-tower and sub-tank widgets. Initialize
 * must be called first. It zeroes Time.timeScale, prepares the scrolling background and hands the
 * same PlayerStatusData to the status and inventory widgets. PlayerOpen then wires events and
 * navigation and plays the intro, while SubTankOpen plays a fixed obtain-tank sequence and closes
 * itself. Input arrives through InputUpdateHandler, where the isInWeaponWidget and isInMaskWidget
 * flags decide whether Execute backs out of an inventory or closes the dialog. On closing,
 * CloseDialog collects the widgets' final values into a new PlayerStatusData for OnPauseClose.
 */
using System;
using System.Collections;
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.Creator.GraphicInterface;
using ObveRio.Creator.InputConfiguration;
using ObveRio.LinkedMask.GraphicInterface;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Debug = System.Diagnostics.Debug;
using Object = UnityEngine.Object;

namespace ObveRio.LinkedMask.Test
{
    public class TestPauseDialog : JoystickBaseDialog
    {
        #region Public Events

        /// <summary>
        /// Receives the status that CloseDialog builds from the widgets' final values, not the
        /// object passed to Initialize.
        /// </summary>
        public delegate void ClosePauseDelegate(PlayerStatusData playerStatusData);

        public event ClosePauseDelegate OnPauseClose;

        #endregion

        #region Private Fields

        [Header("Elements")]
        [SerializeField]
        private SpriteAnimator transitionAnimator;
        [SerializeField]
        private Image scrollingBackground;
        [SerializeField]
        private TestStatusWidget statusWidget;
        [SerializeField]
        private TestInventoryWidget inventoryWidget;
        [SerializeField]
        private Text informationText;

        [Header("Navigation Widgets")]
        [SerializeField]
        private TestShowImageNavigationWidget weaponsCursor;
        [SerializeField]
        private TestShowImageNavigationWidget masksCursor;
        [SerializeField]
        private HighlightNavigationWidget optionsWidget;
        [SerializeField]
        private HighlightNavigationWidget leaveTowerWidget;
        [SerializeField]
        private TestShowImageNavigationWidget subTankCursorA;
        [SerializeField]
        private TestShowImageNavigationWidget subTankCursorB;

        /// <summary>
        /// scrollSpeed is the number of background pixels moved per second of unscaled time along
        /// scrollDirection; see ScrollBackground.
        /// </summary>
        [Header("Scrolling Background Configuration")]
        [SerializeField, Positive]
        private int scrollSpeed;
        [SerializeField]
        private Vector2Int scrollDirection;

        [Header("Text Information Configuration")]
        [SerializeField]
        private string optionsInformation;
        [SerializeField]
        private string leaveTowerInformation;
        [SerializeField]
        private string equipWeaponInformation;
        [SerializeField]
        private string equipMaskInformation;
        [SerializeField]
        private string subTankInformation;

        /// <summary>
        /// These flags are set while the weapon or mask inventory is open, and at most one is set
        /// at a time. Execute uses them to close that inventory instead of the dialog.
        /// </summary>
        private bool isInWeaponWidget;
        private bool isInMaskWidget;

        /// <summary>
        /// The first field is the accumulated texture offset in UV units; the second is the UV size
        /// of one image pixel per axis (1 divided by the image size).
        /// </summary>
        private Vector2 scrollingBackgroundOffset;
        private Vector2 scrollingBackgroundPixelSize;

        #endregion

        #region Unity Callbacks

        /// <summary>
        /// This keeps running while paused, because ScrollBackground uses unscaled time.
        /// </summary>
        private void Update()
        {
            ScrollBackground();
        }

        private void OnDestroy()
        {
            // Resets the offset on the image's material so it doesn't keep the last scroll
            // position once the dialog is gone.
            scrollingBackground.material.SetTextureOffset("_MainTex", Vector2.zero);
        }

        #endregion

        #region Public Methods

        public void Initialize(PlayerStatusData playerStatusData)
        {
            // Stops scaled game time while the dialog is open; the OnClose handler restores it to
            // 1.
            Time.timeScale = 0f;

            OnClose += () => Time.timeScale = 1f;

            isInWeaponWidget = false;
            isInMaskWidget = false;
            
            scrollingBackgroundOffset = Vector2.zero;
            // For example, a 256x128 image gives (1/256, 1/128), the UV width of one pixel on each
            // axis.
            scrollingBackgroundPixelSize = Vector2.one.HadamardDiv(scrollingBackground.rectTransform.sizeDelta);
            scrollingBackground.material.SetTextureOffset("_MainTex", scrollingBackgroundOffset);

            // Clears any focus left over from an earlier use before the widgets are reset.
            DeselectCurrentWidget();

            statusWidget.Initialize(playerStatusData);
            inventoryWidget.Initialize(playerStatusData);

            weaponsCursor.Initialize();
            masksCursor.Initialize();
            optionsWidget.Initialize();
            leaveTowerWidget.Initialize();
            subTankCursorA.Initialize();
            subTankCursorB.Initialize();
        }

        public void PlayerOpen()
        {
            // The inventory reports slot text directly. Each cursor selection plays the option
            // sound at that widget's audio point and then refreshes the info text through
            // DisplayInformation.
            inventoryWidget.OnSlotSelect += DisplaySlotInformationHandler;
            weaponsCursor.OnSelect += () => SelectCursorHandler(weaponsCursor.AudioPoint);
            masksCursor.OnSelect += () => SelectCursorHandler(masksCursor.AudioPoint);
            optionsWidget.OnSelect += () => SelectCursorHandler(optionsWidget.AudioPoint);
            leaveTowerWidget.OnSelect += () => SelectCursorHandler(leaveTowerWidget.AudioPoint);
            subTankCursorB.OnSelect += () => SelectCursorHandler(subTankCursorB.AudioPoint);
            subTankCursorA.OnSelect += () => SelectCursorHandler(subTankCursorA.AudioPoint);

            // Right-navigation depends on the tanks owned. With both, weapons leads to tank A,
            // masks leads to tank B, and the two tanks link vertically. With only A, both rows
            // lead to A. Without A there is no right neighbour, whatever HasSubTankB says.
            if (inventoryWidget.HasSubTankA)
            {
                if (inventoryWidget.HasSubTankB)
                {
                    weaponsCursor.RightNavigationWidget = subTankCursorA;
                    masksCursor.RightNavigationWidget = subTankCursorB;

                    subTankCursorA.DownNavigationWidget = subTankCursorB;
                    subTankCursorB.UpNavigationWidget = subTankCursorA;
                }
                else
                {
                    weaponsCursor.RightNavigationWidget = subTankCursorA;
                    masksCursor.RightNavigationWidget = subTankCursorA;
                }
            }
            else
            {
                weaponsCursor.RightNavigationWidget = null;
                masksCursor.RightNavigationWidget = null;
            }

            // SelectStartingWidget runs when the intro finishes; after that, the Hide appended by
            // PlayTransitionIn removes the transition sprite.
            PlayTransitionIn(SelectStartingWidget);
        }

        /// <summary>
        /// Chains the intro, then the inventory's obtained-tank display, then the outro, then Close
        /// and onAnimationComplete. No navigation or input wiring happens here.
        /// </summary>
        public void SubTankOpen(Action onAnimationComplete = null)
        {
            inventoryWidget.InitializeObtainSubTank();
            Action onComplete = () =>
            {
                inventoryWidget.ShowObtainedSubTank(() =>
                {
                    PlayTransitionOut(() =>
                    {
                        Close();
                        onAnimationComplete?.Invoke();
                    });
                });
            };
            
            PlayTransitionIn(onComplete);
        }
        #endregion
        
        #region Private Methods

        private void ScrollBackground()
        {
            // For example, with scrollSpeed 32, direction (1,0) and a 256-pixel-wide image, x
            // grows by 32/256 = 0.125 per second, which is 32 pixels. Unscaled time keeps it
            // moving while timeScale is zero.
            scrollingBackgroundOffset += Time.unscaledDeltaTime * scrollSpeed * scrollingBackgroundPixelSize.HadamardMul((Vector2)scrollDirection);

            // Each axis is passed through the PixelPerfect settings together with that axis' pixel
            // size before being applied.
            var pixelX = Settings<PixelPerfect>.Instance.ValueToPixel(scrollingBackgroundOffset.x, scrollingBackgroundPixelSize.x);
            var pixelY = Settings<PixelPerfect>.Instance.ValueToPixel(scrollingBackgroundOffset.y, scrollingBackgroundPixelSize.y);

            Vector2 offset = new Vector2(pixelX, pixelY);
            scrollingBackground.materialForRendering.SetTextureOffset("_MainTex", offset);
        }

        /// <summary>
        /// Delegate addition puts Hide after the caller's action, so onComplete runs first and the
        /// sprite is hidden afterwards. PlayInPause is set because Initialize has stopped game
        /// time.
        /// </summary>
        private void PlayTransitionIn(Action onComplete)
        {
            onComplete += transitionAnimator.VisualSpriteAnimatorImplementation.Hide;
            
            transitionAnimator.VisualSpriteAnimatorImplementation.Show();
            transitionAnimator.PlayInPause = true;
            transitionAnimator.PlayOnce("IntroPauseMenu", onComplete);
        }
        
        /// <summary>
        /// Plays the same clip as the intro, with false as the third argument. Unlike
        /// PlayTransitionIn, it leaves the sprite shown.
        /// </summary>
        private void PlayTransitionOut(Action onComplete)
        {
            transitionAnimator.VisualSpriteAnimatorImplementation.Show();
            transitionAnimator.PlayInPause = true;
            transitionAnimator.PlayOnce("IntroPauseMenu", onComplete, false);
        }
        
        private void SelectCursorHandler(Transform audioPoint)
        {
            GameMaster.Instance.AudioManager.PlayOptionSelectedSound(audioPoint);
            DisplayInformation();
        }

        private void DisplayInformation()
        {
            // The text is cleared first, so a focused widget that matches none of the cases leaves
            // it empty; the first matching case returns.
            informationText.text = string.Empty;
            
            if (currentFocusWidget == optionsWidget)
            {
                informationText.text = optionsInformation;
                return;
            }
            if (currentFocusWidget == leaveTowerWidget)
            {
                informationText.text = leaveTowerInformation;
                return;
            }
            if (currentFocusWidget == weaponsCursor)
            {
                informationText.text = equipWeaponInformation;
                return;
            }
            if (currentFocusWidget == masksCursor)
            {
                informationText.text = equipMaskInformation;
                return;
            }
            if (currentFocusWidget == subTankCursorA || currentFocusWidget == subTankCursorB)
            {
                informationText.text = subTankInformation;
            }
        }

        private void DisplaySlotInformationHandler(string slotInformation)
        {
            informationText.text = slotInformation;
        }

        /// <summary>
        /// Drops focus from the weapons cursor before the inventory opens and passes SelectWidget
        /// as the inventory's callback. The flags send the next Execute press to
        /// CloseWeaponInventory.
        /// </summary>
        public void OpenWeaponsInspectorHandler()
        {
            DeselectCurrentWidget();

            isInWeaponWidget = true;
            isInMaskWidget = false;
            
            inventoryWidget.OpenWeaponInventory(SelectWidget);
        }

        /// <summary>
        /// Works the same way as OpenWeaponsInspectorHandler, but for the mask inventory.
        /// </summary>
        public void OpenMasksInspectorHandler()
        {
            DeselectCurrentWidget();
            
            isInWeaponWidget = false;
            isInMaskWidget = true;
            
            inventoryWidget.OpenMasksInventory(SelectWidget);
        }

        /// <summary>
        /// Closes the screen with a top-bottom transition lasting one second of real time while a
        /// no-op input section is active, then continues in OpenOptionsDialog.
        /// </summary>
        public void OptionsInspectorHandler()
        {
            var closeTransition = GameMaster.Instance.TransitionsManager.RequestTopBottomCloseTransition();
            GameMaster.Instance.InputController.CreateCallbackSection(_ => { });

            closeTransition.AutoPlayInRealTime(1f, () => { StartCoroutine(OpenOptionsDialog(closeTransition)); });
        }

        private IEnumerator OpenOptionsDialog(Transition closeTransition)
        {
            // Waits until any save in progress has finished before removing the closing transition
            // and its input section.
            yield return new WaitUntil(() => !PlayerDataManager.Instance.IsSaving);
            
            closeTransition.Close();
            GameMaster.Instance.InputController.RemoveCallbackSection();
            
            // The options dialog is created behind the closed transition. An opening transition
            // then reveals it, again running for one real-time second under a no-op input section
            // that is removed when it ends.
            var optionsDialog = GameMaster.Instance.DialogsManager.RequestOptionsDialog(inputGameMode);
            optionsDialog.Initialize();
            
            var openTransition = GameMaster.Instance.TransitionsManager.RequestTopBottomOpenTransition();
            GameMaster.Instance.InputController.CreateCallbackSection(_ => { });

            openTransition.AutoPlayInRealTime(1f, () =>
            {
                openTransition.Close();
                GameMaster.Instance.InputController.RemoveCallbackSection();
            });
        }

        public void UseSubTankHandler(bool isSubtankA)
        {
            // A player at full health can't use a tank.
            if (statusWidget.WidgetPlayerStatusData.CurrentHealth == statusWidget.WidgetPlayerStatusData.MaxHealth)
            {
                return;
            }

            if (isSubtankA)
            {
                // Only a tank whose energy has reached SubTankEnergy can be used.
                if (inventoryWidget.FinalSubTankAEnergy < inventoryWidget.SubTankEnergy)
                {
                    return;
                }
                
                // Replaces the active input section with a no-op one for the length of the
                // animation; the completion callback puts InputUpdateHandler back.
                GameMaster.Instance.InputController.RemoveCallbackSection();
                GameMaster.Instance.InputController.CreateCallbackSection(_ => { });

                // Health is capped at the maximum: max 16, current 10 and tank 8 give min(16, 18)
                // = 16.
                var nextHealth = Mathf.Min(statusWidget.WidgetPlayerStatusData.MaxHealth,statusWidget.WidgetPlayerStatusData.CurrentHealth + inventoryWidget.FinalSubTankAEnergy);
                // When the animation ends, the capped health is applied and tank A is emptied.
                // SetHealth and the starting health, max health and tank energy are also handed to
                // UseTankAnimation.
                inventoryWidget.UseTankAnimation(isSubtankA, ()=>
                {                    
                    statusWidget.SetHealth(nextHealth, statusWidget.WidgetPlayerStatusData.MaxHealth);
                    statusWidget.WidgetPlayerStatusData.SubTankEnergyA = 0;

                    GameMaster.Instance.InputController.RemoveCallbackSection();
                    GameMaster.Instance.InputController.CreateCallbackSection(InputUpdateHandler);
                    
                }, statusWidget.SetHealth, statusWidget.WidgetPlayerStatusData.CurrentHealth, statusWidget.WidgetPlayerStatusData.MaxHealth, statusWidget.WidgetPlayerStatusData.SubTankEnergyA);
            }
            else
            {
                // Follows the same flow as tank A, using tank B's energy and clearing
                // SubTankEnergyB.
                if (inventoryWidget.FinalSubTankBEnergy < inventoryWidget.SubTankEnergy)
                {
                    return;
                }
                
                GameMaster.Instance.InputController.RemoveCallbackSection();
                GameMaster.Instance.InputController.CreateCallbackSection(_ => { });
                
                var nextHealth = Mathf.Min(statusWidget.WidgetPlayerStatusData.MaxHealth,statusWidget.WidgetPlayerStatusData.CurrentHealth + inventoryWidget.FinalSubTankBEnergy);
                inventoryWidget.UseTankAnimation(isSubtankA, ()=>
                {                    
                    statusWidget.SetHealth(nextHealth, statusWidget.WidgetPlayerStatusData.MaxHealth);
                    statusWidget.WidgetPlayerStatusData.SubTankEnergyB = 0;
                    
                    GameMaster.Instance.InputController.RemoveCallbackSection();
                    GameMaster.Instance.InputController.CreateCallbackSection(InputUpdateHandler);
                }, statusWidget.SetHealth, statusWidget.WidgetPlayerStatusData.CurrentHealth, statusWidget.WidgetPlayerStatusData.MaxHealth, statusWidget.WidgetPlayerStatusData.SubTankEnergyB);
            }
        }
        
        public void LeaveTowerInspectorHandler()
        {
            // Only option A ("Yes") is subscribed here, and it goes straight to the stage select
            // screen.
            var binaryDialog = GameMaster.Instance.DialogsManager.RequestBinarySelectionDialog(inputGameMode);
            
            binaryDialog.Initialize("Are you sure you want to leave the Tower?", "Yes", "No");
            binaryDialog.OnOptionA += LeaveAndSaveTestMethod;
        }

        private void LeaveAndSaveTestMethod()
        {
            GameMaster.Instance.SceneScreensManager.ShowStageSelectScreen();
        }

        private void CloseDialog()
        {
            // Close runs before OnPauseClose. The reported status is a new object built from the
            // widgets' Final values.
            Close();
            
            var playerStatusData = new PlayerStatusData
            {
                EquippedWeapon = inventoryWidget.FinalEquippedWeapon,
                EquippedMask = inventoryWidget.FinalEquippedMask,
                CurrentHealth = statusWidget.FinalCurrentHealth,
                SubTankEnergyA = inventoryWidget.FinalSubTankAEnergy,
                SubTankEnergyB = inventoryWidget.FinalSubTankBEnergy,
            };
                
            OnPauseClose.Invoke(playerStatusData);
        }

        #endregion

        #region InputController implementation

        protected override void InputUpdateHandler(InputData data)
        {
            switch (data.ActionNameId)
            {
                // Inside an inventory, Execute closes it and refocuses its cursor once it has
                // closed; otherwise Execute plays the outro and then CloseDialog. The flags are
                // cleared at once, before the close callback runs.
                case TestInputActions.EXECUTE:
                    if (data.ButtonDown && currentFocusWidget != null)
                    {
                        if (isInWeaponWidget || isInMaskWidget)
                        {
                            DeselectCurrentWidget();
                            
                            if (isInWeaponWidget)
                            {
                                inventoryWidget.CloseWeaponInventory(() => { SelectWidget(weaponsCursor); });
                            }
                            else if (isInMaskWidget)
                            {
                                inventoryWidget.CloseMasksInventory(() => { SelectWidget(masksCursor); });
                            }

                            isInWeaponWidget = false;
                            isInMaskWidget = false;
                            return;
                        }
                        DeselectCurrentWidget();
                        PlayTransitionOut(CloseDialog);
                    }
                    break;
                    
                case TestInputActions.SELECT:
                    if (data.ButtonDown)
                    {
                        PressSelectedWidget();
                    }
                    break;
                    
                // A negative press moves left and returns; otherwise a positive press moves right.
                case TestInputActions.WIDGET_NAVIGATION_HORIZONTAL:
                    if (data.NegativeButtonDown)
                    {
                        MoveLeft();
                        return;
                    }
                    if (data.ButtonDown)
                    {
                        MoveRight();
                    }
                    break;
                    
                // Negative vertical input moves down and positive input moves up.
                case TestInputActions.WIDGET_NAVIGATION_VERTICAL:
                    if (data.NegativeButtonDown)
                    {
                        MoveDown();
                        return;
                    }
                    if (data.ButtonDown)
                    {
                        MoveUp();
                    }
                    break;
            }
        }

        #endregion
    }
}
