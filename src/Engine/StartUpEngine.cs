/*
 * Serves as the first screen. When it has shown, it loads the game configuration from player data,
 * waits waitTimeToChangeScene seconds, and then asks the scene screens manager for the splash
 * screen. Its before-show, before-hide and animation hooks do nothing.
 */
using ObveRio.Creator;
using ObveRio.Creator.Screens;
using UnityEngine;

namespace ObveRio.LinkedMask.Engine
{
public class StartUpEngine : SceneScreen
{
    //**************************************************
    // FIELDS
    //**************************************************

    [Header("Configuration")]
    [SerializeField]
    private float waitTimeToChangeScene;

    //**************************************************
    // METHODS
    //**************************************************
    
    public override void ScreenBeforeShows()
    {
    }

    public override void AnimateIn(float progress)
    {
        
    }

    public override void ScreenAfterShows()
    {
        StartUpGame();
    }

    public override void ScreenBeforeHides()
    {

    }

    public override void AnimateOut(float progress)
    {
        
    }

    private void StartUpGame()
    {
        PlayerDataManager.Instance.LoadGameConfiguration();
        
        // The scene change is scheduled after the configured wait instead of happening immediately
        // after the load call.
        Invoke(ChangeSceneHandler, waitTimeToChangeScene);
    }

    private void ChangeSceneHandler()
    {
        GameMaster.Instance.SceneScreensManager.ShowSplashScreenScreen();
    }
}
}
