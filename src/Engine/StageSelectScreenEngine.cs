/*
 * Runs the stage select scene from opening to loading the chosen stage. When the screen shows, it
 * builds the stage select dialog and an empty placeholder dialog, plays a top-bottom opening
 * transition, then starts music and reveals the tower selectors. Pressing a tower has two
 * outcomes. If the stage status has a puzzle checkpoint, the screen fades to black and opens the
 * checkpoint select dialog. Otherwise the selected face blinks, the screen closes, and a boss
 * presentation plays before the stage loads. Each step replaces the shared `transition` field, so
 * every callback closes the transition it currently holds before requesting the next one.
 */
using System.Collections.Generic;
using ObveRio.Creator;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.GraphicInterface;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Screens;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using Gamelogic.Extensions;
using ObveRio.Creator.Extensions;
using ObveRio.Creator.InputConfiguration;
using ObveRio.Creator.Screens;
using ObveRio.Creator.ThirdPartyExtension;

namespace ObveRio.LinkedMask.Engine
{
public class StageSelectScreenEngine : SceneScreen
{
    //**************************************************
    // FIELDS
    //**************************************************

    [Header("GUI")]
    [SerializeField]
    private StageSelectScreenGUIManager guiManager = null;

    /// <summary>
    /// Every ripple on this screen goes through EmitRippleEffect, which always emits at the point
    /// (0.5, 0.5).
    /// </summary>
    [Header("Elements")]
    [SerializeField]
    private CameraRippleEffect cameraRippleEffect = null;
    /// <summary>
    /// This list and the next three are passed unchanged, in this order, to
    /// StageSelectDialog.Initialize.
    /// </summary>
    [SerializeField]
    private List<string> towerNames = null;
    [SerializeField]
    private List<Sprite> aliveTowerMaskAvatar = null;
    [SerializeField]
    private List<Sprite> defeatedTowerMaskAvatar = null;
    [SerializeField]
    private List<bool> towerAvailables = null;

    /// <summary>
    /// The blink sequences last startingBlinkTransitionDelay + stageSelectTransitionOut. For
    /// example, 0.5 + 1.0 gives 1.5 seconds, so the blinking spans both the wait and the closing
    /// transition that starts after it.
    /// </summary>
    [Header("Configurations")]
    [SerializeField, NonNegative]
    private float startingBlinkTransitionDelay;
    [SerializeField, NonNegative]
    private float stageSelectTransitionOut;
    [SerializeField, NonNegative]
    private float bossPresentationTransitionInDelay;
    [SerializeField, NonNegative]
    private float bossPresentationTransitionIn;
    /// <summary>
    /// This is the number of blink steps passed to BlinkSelectedFace or RepeatActionTween in each
    /// exit sequence.
    /// </summary>
    [SerializeField, NonNegative]
    private int blinkTimes;
    /// <summary>
    /// A ripple fires on every blink whose count is a multiple of this value. With blinkTimes 6 and
    /// rate 3, ripples fire on blinks 3 and 6. This value is used as a modulo divisor, so it must
    /// be at least 1.
    /// </summary>
    [SerializeField, NonNegative]
    private int waveBlinkRate;

    [Header("Checkpoint Select")]
    [SerializeField, NonNegative]
    private float transitionToCheckpointTime;
    
    [Header("Audio")]
    [SerializeField]
    private GameMusicData gameMusicData = null;

    /// <summary>
    /// Built in Initialize and kept for the whole screen; later handlers blink its face, hide its
    /// selectors and finally close it.
    /// </summary>
    private StageSelectDialog stageSelectDialog = null;
    /// <summary>
    /// Reassigned whenever an input-blocking pause begins. It is closed by ShowSelectors,
    /// StartCheckpointSelect or ShowBossPresentation.
    /// </summary>
    private EmptyDialog emptyDialog = null;
    private TestCheckpointSelectDialog checkpointDialog = null;
    
    /// <summary>
    /// Holds the single active transition. Each step overwrites it, so a callback that calls
    /// transition.Close() acts on whichever transition was assigned most recently.
    /// </summary>
    private Transition transition;

    /// <summary>
    /// Counts blinks in the current exit sequence. It is reset to 0 before each sequence so the
    /// modulo test starts fresh.
    /// </summary>
    private int blinkCounter;

    //**************************************************
    // METHODS
    //**************************************************

    public override void ScreenBeforeShows()
    {
        // The dialogs must exist before the opening transition plays over them.
        Initialize();
        transition = GameMaster.Instance.TransitionsManager.RequestTopBottomOpenTransition();
    }

    public override void AnimateIn(float progress)
    {
        transition.Play(progress);
    }

    public override void ScreenAfterShows()
    {
        // The opening transition has finished playing, so it is released before music starts at
        // the GUI's default audio point.
        transition.Close();
        GameMaster.Instance.AudioManager.PlayMusic(gameMusicData, guiManager.DefaultAudioPoint);
        // Closes the placeholder dialog created in Initialize and only then lets the player move
        // between towers.
        ShowSelectors();
    }

    public override void ScreenBeforeHides()
    {
    }

    public override void AnimateOut(float progress)
    {

    }

    private void Initialize()
    {
        stageSelectDialog = GameMaster.Instance.DialogsManager.RequestStageSelectDialog(InputGameMode.Default);
        // TowerSelectedHandler fires on cursor moves and StageSelectedHandler fires on a press.
        // Both receive the Stage involved.
        stageSelectDialog.OnTowerSelected += TowerSelectedHandler;
        stageSelectDialog.OnTowerPressed += StageSelectedHandler;
        stageSelectDialog.Initialize(towerNames, aliveTowerMaskAvatar, defeatedTowerMaskAvatar, towerAvailables);

        // This placeholder has an input handler that ignores everything. It stays open through the
        // opening transition until ShowSelectors closes it.
        emptyDialog = GameMaster.Instance.DialogsManager.RequestEmptyDialog(InputGameMode.TitleScreenDialog);
    }
    
    /// <summary>
    /// The stage argument is ignored; every tower highlight just emits a ripple.
    /// </summary>
    private void TowerSelectedHandler(Stage stage)
    {
        EmitRippleEffect();
    }

    private void StageSelectedHandler(Stage stage)
    {
        // A new placeholder is opened for the exit sequence. It is closed later by
        // StartCheckpointSelect or ShowBossPresentation.
        emptyDialog = GameMaster.Instance.DialogsManager.RequestEmptyDialog(InputGameMode.StageSelectDialog);
        // The stage's status entry is looked up in the player data to decide between checkpoint
        // select and the direct boss path.
        var stageData = PlayerDataManager.Instance.ReadOnlyStageStatusData.Find(stageStatusData => stageStatusData.Stage == stage);

        // Checkpoint stages leave through a fade to black into StartCheckpointSelect. The return
        // skips the blink-and-close path below.
        if (stageData.PuzzleCheckpoint)
        {
            EmitRippleEffect();
            transition = GameMaster.Instance.TransitionsManager.RequestFromStageSelectToBlackTransition();
            transition.AutoPlay(transitionToCheckpointTime, () => StartCheckpointSelect(stage));
            
            return;
        }

        float blinkTransition = startingBlinkTransitionDelay + stageSelectTransitionOut;

        blinkCounter = 0;
        // The arguments are the total duration, the blink count, an action run on each blink
        // (ripples at the wave rate), and a completion action that starts the boss presentation
        // with the default Start section.
        stageSelectDialog.BlinkSelectedFace(blinkTransition, blinkTimes, () =>
            {
                blinkCounter++;

                if (blinkCounter % waveBlinkRate == 0)
                {
                    EmitRippleEffect();
                }
            },
            () => { ShowBossPresentation(stage); });

        stageSelectDialog.HideSelectors();

        // The close transition starts startingBlinkTransitionDelay seconds in and lasts
        // stageSelectTransitionOut seconds, so it ends together with the blinking.
        TweenFactoryExtension.Delay(startingBlinkTransitionDelay, delayCompletion =>
        {
            transition = GameMaster.Instance.TransitionsManager.RequestTopBottomCloseTransition();
            transition.AutoPlay(stageSelectTransitionOut);
        });
    }

    /// <summary>
    /// Raised by the checkpoint dialog with the chosen section. showBossAnimation picks between the
    /// full boss presentation and a direct jump into the stage.
    /// </summary>
    private void SectionSelectedHandler(Stage stage, bool showBossAnimation, StageSection startingSection)
    {
        emptyDialog = GameMaster.Instance.DialogsManager.RequestEmptyDialog(InputGameMode.StageSelectDialog);

        // Same exit as StageSelectedHandler, except that the chosen starting section is passed on
        // to the boss presentation.
        if (showBossAnimation)
        {
            float blinkTransition = startingBlinkTransitionDelay + stageSelectTransitionOut;
            blinkCounter = 0;
            stageSelectDialog.BlinkSelectedFace(blinkTransition, blinkTimes, () =>
                {
                    blinkCounter++;

                    if (blinkCounter % waveBlinkRate == 0)
                    {
                        EmitRippleEffect();
                    }
                },
                () => { ShowBossPresentation(stage, startingSection); });

            stageSelectDialog.HideSelectors();

            TweenFactoryExtension.Delay(startingBlinkTransitionDelay, delayCompletion =>
            {
                transition = GameMaster.Instance.TransitionsManager.RequestTopBottomCloseTransition();
                transition.AutoPlay(stageSelectTransitionOut);
            });
        }
        else
        {
            // Without the boss animation there is no face blink. RepeatActionTween only keeps the
            // ripple cadence, and the stage loads as soon as the close transition completes.
            EmitRippleEffect();
            float blinkTransition = startingBlinkTransitionDelay + stageSelectTransitionOut;
            blinkCounter = 0;

            TweenFactoryExtension.RepeatActionTween(blinkTransition, blinkTimes,
                () =>
                {
                    blinkCounter++;

                    if (blinkCounter % waveBlinkRate == 0)
                    {
                        EmitRippleEffect();
                    }
                }, completion => { });

            TweenFactoryExtension.Delay(startingBlinkTransitionDelay, delayCompletion =>
            {
                transition = GameMaster.Instance.TransitionsManager.RequestTopBottomCloseTransition();
                transition.AutoPlay(stageSelectTransitionOut, () => { ShowStageScreen(stage, startingSection); });
            });
        }
    }

    /// <summary>
    /// Called while the screen is black. It releases the fade transition and the placeholder from
    /// StageSelectedHandler, then fades back in over the new checkpoint dialog.
    /// </summary>
    private void StartCheckpointSelect(Stage stage)
    {
        transition.Close();
        emptyDialog.Close();
        EmitRippleEffect();
        
        checkpointDialog = GameMaster.Instance.DialogsManager.RequestCheckpointSelectDialog(InputGameMode.StageSelectDialog);
        checkpointDialog.Initialize(stage);
        // Closing the dialog returns to tower selection, cursor moves ripple, and choosing a
        // section enters SectionSelectedHandler.
        checkpointDialog.OnClosed += CloseCheckpointSelect;
        checkpointDialog.OnCrusorMove += EmitRippleEffect;
        checkpointDialog.OnSectionSelected += SectionSelectedHandler;
        
        transition = GameMaster.Instance.TransitionsManager.RequestFromBlackToStageSelectTransition();
        transition.AutoPlay(transitionToCheckpointTime, () => { transition.Close(); });
    }

    /// <summary>
    /// Fades to black, closes the checkpoint dialog while the screen is hidden, then fades back to
    /// the stage select view that is still open.
    /// </summary>
    private void CloseCheckpointSelect()
    {
        EmitRippleEffect();
        transition = GameMaster.Instance.TransitionsManager.RequestFromStageSelectToBlackTransition();
        transition.AutoPlay(transitionToCheckpointTime, () =>
        {
            // The dialog is closed only after the fade to black completes, so it is never removed
            // in view.
            checkpointDialog.Close();
            transition.Close();
            transition = GameMaster.Instance.TransitionsManager.RequestFromBlackToStageSelectTransition();
            transition.AutoPlay(transitionToCheckpointTime, () => { transition.Close(); });
        });
    }

    private void
        EmitRippleEffect()
    {
        cameraRippleEffect.Emit(new Vector2(0.5f, 0.5f));
    }

    private void ShowSelectors()
    {
        emptyDialog.Close();
        stageSelectDialog.ShowSelectors();
    }

    private void ShowBossPresentation(Stage stage, StageSection startingSection = StageSection.Start)
    {
        // Closed immediately. The delayed block below then swaps the top-bottom close transition
        // for the boss presentation transition.
        stageSelectDialog.Close();

        TweenFactoryExtension.Delay(bossPresentationTransitionInDelay, delayCompletion =>
        {
            // This placeholder was created by StageSelectedHandler or SectionSelectedHandler when
            // the exit began.
            emptyDialog.Close();
            transition.Close();
            transition = GameMaster.Instance.TransitionsManager.RequestBossPresentationTransition();
            transition.AutoPlay(bossPresentationTransitionIn,
                () => { transition.Close(); });

            MaskedSelectedDialog maskedSelectedDialog =
                GameMaster.Instance.DialogsManager.RequestMaskedSelectedDialog(InputGameMode.MaskedSelected);
            maskedSelectedDialog.Initialize();
            // The stage loads only when the masked dialog reports that its presentation is
            // complete.
            maskedSelectedDialog.OnPresentationComplete += () => { ShowStageScreen(stage, startingSection); };
        });
    }
    
    private void ShowStageScreen(Stage stage, StageSection startingSection = StageSection.Start)
    {
        // Player data is set for the stage and section before the scene manager shows that stage's
        // screen.
        PlayerDataManager.Instance.SetForNewStage(stage, startingSection);
        GameMaster.Instance.SceneScreensManager.ShowScreen(stage, startingSection);
    }
}
}
