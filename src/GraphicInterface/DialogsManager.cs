/*
 * Acts as a factory for every dialog the game uses. Each Request method creates the matching
 * prefab from gameDialogsData through CreateDialog, calls Initialize with the caller's previous
 * input game mode, and returns the dialog. Callers then subscribe to events and make any further
 * Initialize calls themselves.
 */
using ObveRio.Creator.GraphicInterface;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Test;
using UnityEngine;

namespace ObveRio.LinkedMask.GraphicInterface
{
public class DialogsManager : DialogsService
{
    //**************************************************
    // FIELDS
    //**************************************************

    [Header("Dialogs")]
    [SerializeField]
    private GameDialogsData gameDialogsData = null;

    //**************************************************
    // METHODS
    //**************************************************

    public EmptyDialog RequestEmptyDialog(InputGameMode previousInputGameMode)
    {
        EmptyDialog dialog = CreateDialog<EmptyDialog>(gameDialogsData.EmptyDialogPrefab);
        dialog.Initialize(previousInputGameMode);

        return dialog;
    }

    public LogoPresentationDialog RequestLogoPresentationDialog(InputGameMode previousInputGameMode)
    {
        LogoPresentationDialog dialog = CreateDialog<LogoPresentationDialog>(gameDialogsData.LogoPresentationDialogPrefab);
        dialog.Initialize(previousInputGameMode);

        return dialog;
    }

    /// <summary>
    /// StageSelectScreenEngine later calls a second Initialize on this dialog with the tower lists.
    /// </summary>
    public StageSelectDialog RequestStageSelectDialog(InputGameMode previousInputGameMode)
    {
        StageSelectDialog dialog = CreateDialog<StageSelectDialog>(gameDialogsData.StageSelectDialogPrefab);
        dialog.Initialize(previousInputGameMode);

        return dialog;
    }

    /// <summary>
    /// After creating this dialog, the stage select engine calls its parameterless Initialize and
    /// waits for OnPresentationComplete.
    /// </summary>
    public MaskedSelectedDialog RequestMaskedSelectedDialog(InputGameMode previousInputGameMode)
    {
        MaskedSelectedDialog dialog = CreateDialog<MaskedSelectedDialog>(gameDialogsData.MaskedSelectedDialogPrefab);
        dialog.Initialize(previousInputGameMode);

        return dialog;
    }

    public TestPauseDialog RequestPauseDialog(InputGameMode previousInputGameMode)
    {
        TestPauseDialog dialog = CreateDialog<TestPauseDialog>(gameDialogsData.PauseDialogPrefab);
        dialog.Initialize(previousInputGameMode);
        return dialog;
    }

    public TestTextBoxDialog RequestTextDialog(InputGameMode previousInputGameMode)
    {
        TestTextBoxDialog dialog = CreateDialog<TestTextBoxDialog>(gameDialogsData.TextDialogPrefab);
        dialog.Initialize(previousInputGameMode);
        return dialog;
    }

    public TestOptionsDialog RequestOptionsDialog(InputGameMode previousInputGameMode)
    {
        TestOptionsDialog dialog = CreateDialog<TestOptionsDialog>(gameDialogsData.OptionsDialogPrefab);
        dialog.Initialize(previousInputGameMode);
        return dialog;
    }

    public TestBinarySelectionDialog RequestBinarySelectionDialog(InputGameMode previousInputGameMode)
    {
        TestBinarySelectionDialog dialog = CreateDialog<TestBinarySelectionDialog>(gameDialogsData.BinarySelectionDialogPrefab);
        dialog.Initialize(previousInputGameMode);
        return dialog;
    }

    public TestStageIntroCinematicDialog RequestStageIntroCinematicDialog(InputGameMode previousInputGameMode)
    {
        TestStageIntroCinematicDialog dialog = CreateDialog<TestStageIntroCinematicDialog>(gameDialogsData.StageIntroCinematicDialogPrefab);
        dialog.Initialize(previousInputGameMode);
        return dialog;
    }

    /// <summary>
    /// The stage select engine follows this call with Initialize(stage) and subscribes to the
    /// dialog's close, cursor and section events.
    /// </summary>
    public TestCheckpointSelectDialog RequestCheckpointSelectDialog(InputGameMode previousInputGameMode)
    {
        TestCheckpointSelectDialog dialog =
            CreateDialog<TestCheckpointSelectDialog>(gameDialogsData.CheckpointSelectDialogPrefab);
        dialog.Initialize(previousInputGameMode);
        return dialog;
    }
}
}
