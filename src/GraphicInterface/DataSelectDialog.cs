/*
 * Handles input for a dialog that lists data slot widgets. The confirm action presses the selected
 * widget, and the scroll axis moves the selection up or down.
 */
using System.Collections.Generic;
using ObveRio.LinkedMask.InputConfiguration;
using UnityEngine;

namespace ObveRio.LinkedMask.GraphicInterface
{
public class DataSelectDialog : JoystickBaseDialog
{
    [SerializeField]
    private List<DataSlotWidget> dataSlotWidgets;
    
    protected override void InputUpdateHandler(Creator.InputConfiguration.InputData data)
    {
        // ActionNameId is an int, so each InputActionType value is cast before it is compared.
        switch (data.ActionNameId)
        {
            case (int) InputActionType.Confirm:
                if (data.ButtonDown)
                    PressSelectedWidget();
                break;
            case (int) InputActionType.ScrollControl:
                // The negative button is checked first, so if both directions report down in the
                // same frame, the selection moves down.
                if (data.NegativeButtonDown)
                    MoveDown();
                else if (data.ButtonDown)
                    MoveUp();
                break;
        }
    }
}
}
