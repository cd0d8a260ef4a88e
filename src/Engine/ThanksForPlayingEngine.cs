/*
 * Shows a closing screen between two top-bottom transitions. ScreenBeforeShows and
 * ScreenBeforeHides each request a transition that the matching Animate method drives by progress.
 * Once the screen is shown, the title screen is scheduled after displayTime seconds.
 */
using ObveRio.Creator.Screens;
using ObveRio.LinkedMask.GraphicInterface;
using UnityEngine;
using ObveRio.Creator;

namespace ObveRio.LinkedMask.Engine
{
public class ThanksForPlayingScreenEngine : SceneScreen
{
    //**************************************************
    // FIELDS
    //**************************************************

    [SerializeField]
    private float displayTime;

    /// <summary>
    /// Holds the opening transition while the screen shows and the closing transition while it
    /// hides.
    /// </summary>
    private Transition transition = null;

    //**************************************************
    // METHODS
    //**************************************************
    
    public override void ScreenBeforeShows()
    {
        transition = GameMaster.Instance.TransitionsManager.RequestTopBottomOpenTransition();
    }

    public override void AnimateIn(float progress)
    {
        transition.Play(progress);
    }

    public override void ScreenAfterShows()
    {
        transition.Close();
        // Schedules the return to the title screen; the hide hooks below then drive the closing
        // transition.
        Invoke(GameMaster.Instance.SceneScreensManager.ShowTitleScreen, displayTime);
    }

    public override void ScreenBeforeHides()
    {
        transition = GameMaster.Instance.TransitionsManager.RequestTopBottomCloseTransition();
    }

    public override void AnimateOut(float progress)
    {
        transition.Play(progress);
    }
}
}
