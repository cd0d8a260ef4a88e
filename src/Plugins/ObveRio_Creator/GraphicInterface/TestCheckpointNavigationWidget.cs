/*
 * Drives a checkpoint button in a navigation menu. Initialize reads the stage's unlock flags to
 * decide whether this checkpoint is usable and picks its sprite. SetNavigation then wires the
 * upward link, and selecting or deselecting swaps between the on and off sprites while raising
 * events. SetNavigation reads the upper widget's IsActive, which defaults to false, so every
 * widget should be initialized before any navigation is set.
 */
using System;
using ObveRio.LinkedMask;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObveRio.Creator.GraphicInterface
{
public class TestCheckpointNavigationWidget : NavigationWidget
{
    [SerializeField] private HardCheckpoints checkpoint;
    [SerializeField] private Image targetImage;
    [SerializeField] private Sprite offSprite;
    [SerializeField] private Sprite onSprite;
    [SerializeField] private Sprite lockedSprite;
    [SerializeField] private TestCheckpointNavigationWidget upCheckpointWidget;

    public HardCheckpoints Checkpoint => checkpoint;
    public event Action<HardCheckpoints> OnSelect;
    public event Action OnDeselect;
    public event Action<HardCheckpoints> OnCheckpointPressed; 
    public bool IsActive { get; private set; }

    /// <summary>
    /// Back is always active, and the other checkpoints copy their stage flag. An active Back shows
    /// onSprite, other active checkpoints show offSprite, and inactive ones show lockedSprite. Each
    /// call adds another pressed listener.
    /// </summary>
    public void Initialize(StageStatusData stageStatusData)
    {
        switch (checkpoint)
        {
            case HardCheckpoints.Back:
                IsActive = true;
                break;
            case HardCheckpoints.Entrance:
                IsActive = stageStatusData.EntranceCheckpoint;
                break;
            case HardCheckpoints.Puzzle:
                IsActive = stageStatusData.PuzzleCheckpoint;
                break;
            case HardCheckpoints.Kaizo:
                IsActive = stageStatusData.KaizoCheckpoint;
                break;
            case HardCheckpoints.HandRoom:
                IsActive = stageStatusData.HandRoomCheckpoint;
                break;
            case HardCheckpoints.LastCorridor:
                IsActive = stageStatusData.LastCorridorCheckpoint;
                break;
        }

        targetImage.sprite = IsActive
            ? checkpoint == HardCheckpoints.Back
                ? onSprite
                : offSprite
            : lockedSprite;

        OnPressed.AddListener(() => { OnCheckpointPressed.Invoke(checkpoint); });
    }

    public void SetNavigation(NavigationWidget defaultOption)
    {
        if (!IsActive)
        {
            return;
        }

        // Inactive widgets keep their existing up link, while active ones fall back to
        // defaultOption when the widget above is locked.
        UpNavigationWidget = upCheckpointWidget.IsActive ? upCheckpointWidget : defaultOption;
    }

    public override void SelectButton()
    {
        targetImage.sprite = onSprite;
        OnSelect?.Invoke(checkpoint);
    }

    public override void DeselectButton()
    {
        targetImage.sprite = offSprite;
        OnDeselect?.Invoke();
    }
}
}
