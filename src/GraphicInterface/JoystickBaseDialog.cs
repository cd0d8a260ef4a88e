/*
 * Base for dialogs driven by a gamepad or keyboard: Initialize selects the first widget, switches
 * the input controller to this dialog's input mode by name and routes input to the subclass's
 * InputUpdateHandler, and closing the dialog undoes both.
 */
using ObveRio.Creator;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.Creator.GraphicInterface;

namespace ObveRio.LinkedMask.GraphicInterface
{
    public abstract class JoystickBaseDialog : InputBaseDialog
    {
        [Header("Input")]
        [SerializeField] protected InputGameMode inputGameMode;

        #region PUBLIC METHODS
        public void Initialize(InputGameMode previousInputGameMode)
        {
            SelectStartingWidget();
            GlobalSingleton<GameMaster>.Instance.InputController.ChangeInputGameMode(inputGameMode.ToString());
            GlobalSingleton<GameMaster>.Instance.InputController.CreateCallbackSection(InputUpdateHandler);
            // The previous mode is captured here, so closing restores whatever mode was active
            // before this call; note that a new closure is added on every call to Initialize.
            OnClose += () => 
            {
                GlobalSingleton<GameMaster>.Instance.InputController.ChangeInputGameMode(previousInputGameMode.ToString());
                GlobalSingleton<GameMaster>.Instance.InputController.RemoveCallbackSection();
            };
        }
        #endregion
    }
}
