/*
 * Offers one public method per named screen plus a (Stage, StageSection) overload, and sends every
 * request through the private ShowScreen. That method starts a coroutine which waits until
 * PlayerDataManager reports no save in progress. It then maps the screen to a scene name through
 * SceneScreenData and passes the name to the inherited ShowNextScreen.
 */
using System.Collections;
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.Creator.Screens;
using ObveRio.LinkedMask.Test;
using UnityEngine;

namespace ObveRio.LinkedMask.Screens
{
    public class SceneScreensManager : SceneScreensService
    {
        [SerializeField] private SceneScreenData screenData;

        /// <summary>
        /// The pair is converted by GameSceneScreenExtension first, so an unsupported pair throws
        /// at this call, before any coroutine starts.
        /// </summary>
        public void ShowScreen(Stage stage, StageSection stageSection)
        {
            ShowScreen(GameSceneScreenExtension.GetGameSceneScreen(stage, stageSection));
        }

        public void ShowStartUpScreen()
        {
            ShowScreen(GameSceneScreen.StartUpScreen);
        }

        public void ShowSplashScreenScreen()
        {
            ShowScreen(GameSceneScreen.SplashScreen);
        }

        public void ShowAutoSaveWarningScreen()
        {
            ShowScreen(GameSceneScreen.AutoSaveWarningScreen);
        }

        public void ShowTitleScreen()
        {
            ShowScreen(GameSceneScreen.TitleScreen);
        }

        public void ShowStageSelectScreen()
        {
            ShowScreen(GameSceneScreen.StageSelectScreen);
        }
        
        public void ShowCreditsScreen()
        {
            ShowScreen(GameSceneScreen.CreditsScreen);
        }

        public void ShowThanksForPlayingScreen()
        {
            ShowScreen(GameSceneScreen.ThanksForPlayingScreen);
        }

        private void ShowScreen(GameSceneScreen screenToShow)
        {
            StartCoroutine(MakeSavingCheck(screenToShow));
        }

        /// <summary>
        /// Waiting on IsSaving keeps the scene switch from starting during a save. The dictionary
        /// indexer throws KeyNotFoundException if screenToShow has no row in screenData.
        /// </summary>
        private IEnumerator MakeSavingCheck(GameSceneScreen screenToShow)
        {
            yield return new WaitUntil(() => !GlobalSingleton<PlayerDataManager>.Instance.IsSaving);
            ShowNextScreen(screenData.GameSceneScreenSceneName[screenToShow]);
        }
    }
}
