/*
 * Runs the credits screen's show and hide phases. Before showing, it opens a top-bottom transition
 * and fades the music in; it drives that transition while animating in, then closes it and starts
 * the credits roll. Before hiding, it swaps to a fade-to-black transition and fades the music out
 * before stopping it.
 */
using ObveRio.Creator;
using ObveRio.Creator.Screens;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.GraphicInterface;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
public class CreditsScreenEngine : SceneScreen
{
    [SerializeField]
    private CreditsController creditsController;
    [HeaderAttribute("Audio")]
    [SerializeField]
    private Transform audioPoint;
    [SerializeField] private GameMusicData gameMusicData;

    /// <summary>
    /// Shared by both phases, so each Animate method plays whichever transition the matching Before
    /// method last requested.
    /// </summary>
    private Transition transition;

    public override void ScreenBeforeShows()
    {
        transition = GlobalSingleton<GameMaster>.Instance.TransitionsManager.RequestTopBottomOpenTransition();
        GlobalSingleton<GameMaster>.Instance.AudioManager.PlayMusic(gameMusicData, audioPoint, 0, false);
        GlobalSingleton<GameMaster>.Instance.AudioManager.FadeInMusic(TotalTransitionInTime, null, true);
    }

    public override void AnimateIn(float progress)
    {
        transition.Play(progress);
    }

    public override void ScreenAfterShows()
    {
        transition.Close();
        creditsController.Initialize();
    }

    public override void ScreenBeforeHides()
    {
        transition = GlobalSingleton<GameMaster>.Instance.TransitionsManager.RequestFadeToBlackTransition();
        GlobalSingleton<GameMaster>.Instance.AudioManager.FadeOutMusic(TotalTransitionOutTime, () =>
        {
            GlobalSingleton<GameMaster>.Instance.AudioManager.StopMusic();
        }, true);
    }

    public override void AnimateOut(float progress)
    {
        transition.Play(progress);
    }
}
}
