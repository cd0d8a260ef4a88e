/*
 * Runs the title scene. Before showing, it starts music with a fade-in, builds the logo dialog and
 * a placeholder dialog, and prepares a fade from black. After showing, it closes the placeholder
 * so the dialog's options appear. Pressing the start option loads or creates save slot 1, blinks
 * the button, fades out the music, and opens either stage select or the intro stage.
 */
using ObveRio.Creator;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.GraphicInterface;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Screens;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using ObveRio.Creator.Screens;

namespace ObveRio.LinkedMask.Engine
{
public class TitleScreenEngine : SceneScreen
{
	//**************************************************
	// FIELDS
	//**************************************************

	[Header("GUI")]
	[SerializeField]
	private TitleScreenGUIManager guiManager = null;

	[Header("Audio")]
	[SerializeField]
	private GameMusicData gameMusicData = null;

	private LogoPresentationDialog logoPresentationDialog = null;
	/// <summary>
	/// The placeholder's input handler ignores everything. It is created in Initialize and
	/// StartGameHandler and closed by ShowOptions.
	/// </summary>
	private EmptyDialog emptyDialog = null;

	private Transition transition = null;

	//**************************************************
	// METHODS
	//**************************************************

	public override void ScreenBeforeShows()
	{
		// Music and dialogs are set up before the fade-from-black transition that AnimateIn plays.
		Initialize();
        transition = GameMaster.Instance.TransitionsManager.RequestFadeFromBlackTransition();
    }

	public override void AnimateIn(float progress)
	{
		transition.Play(progress);
	}

	public override void ScreenAfterShows()
	{
        transition.Close();
        ShowOptions();
	}

	public override void ScreenBeforeHides()
	{
        // The fade to black requested here is the one AnimateOut plays by progress while the
        // screen hides.
        transition = GameMaster.Instance.TransitionsManager.RequestFadeToBlackTransition();
    }

	public override void AnimateOut(float progress)
	{
        transition.Play(progress);
    }

	private void Initialize()
	{
		// The version label is the prefix "v." followed by the application's version string.
		string versionText = "v." + Application.version;

		GameMaster.Instance.AudioManager.PlayMusic(gameMusicData, guiManager.DefaultAudioPoint);
		// The music fades in over TotalTransitionInTime, so it rises while the screen fades in.
		GameMaster.Instance.AudioManager.FadeInMusic(TotalTransitionInTime);

		logoPresentationDialog = GameMaster.Instance.DialogsManager.RequestLogoPresentationDialog(InputGameMode.Default);
		logoPresentationDialog.Initialize(versionText);
		// StartGameHandler runs when the dialog reports its start option pressed.
		logoPresentationDialog.onLetsGoPressed += StartGameHandler;

        guiManager.LeftPillarImage.Initialize();
        guiManager.RightPillarImage.Initialize();

        emptyDialog = GameMaster.Instance.DialogsManager.RequestEmptyDialog(InputGameMode.TitleScreenDialog);
	}

	private void ShowOptions()
	{
		emptyDialog.Close();
		logoPresentationDialog.ShowOptions();
	}

    /// <summary>
    /// Chooses save slot 1, loads it or creates it depending on the intro flag, then plays the exit
    /// sequence.
    /// </summary>
    private void StartGameHandler()
    {
        bool isIntroLevelCompleted = PlayerDataManager.Instance.CheckIfIntroLevelCompleted();
        isIntroLevelCompleted = true;
        int slotIndex = 1;

        if (isIntroLevelCompleted)
        {
            PlayerDataManager.Instance.LoadSlot(slotIndex);
        }
        else
        {
            PlayerDataManager.Instance.CreateSlot(slotIndex);
        }

        // Opens a placeholder dialog again before the blink animation starts.
        emptyDialog = GameMaster.Instance.DialogsManager.RequestEmptyDialog(InputGameMode.TitleScreenDialog);
        logoPresentationDialog.BlinkLetsGo(() =>
        {
            GameMaster.Instance.AudioManager.PlayTitleScreenWindBackgroundSound(guiManager.DefaultAudioPoint);
            // Fades the music out over TotalTransitionOutTime and then stops it, while the wind
            // background sound plays.
            GameMaster.Instance.AudioManager.FadeOutMusic(TotalTransitionOutTime,
                () => { GameMaster.Instance.AudioManager.StopMusic(); });

            if (isIntroLevelCompleted)
            {
                GameMaster.Instance.SceneScreensManager.ShowStageSelectScreen();
            }
            else
            {
                // Sends a player who has not completed the intro straight into the intro stage's
                // Start section instead of stage select.
                GameMaster.Instance.SceneScreensManager.ShowScreen(Test.Stage.Intro, Test.StageSection.Start);
            }
        });
    }
}
}
