/*
 * A scene screen that fades in from black, shows a save icon, loads player data, and after a
 * configured delay hides the icon and switches to the title screen once the icon has finished
 * hiding. The transition field is replaced before showing and before hiding, so AnimateIn and
 * AnimateOut play whichever fade was requested last.
 */
using ObveRio.Creator;
using ObveRio.Creator.Screens;
using System.Collections;
using UnityEngine;

namespace ObveRio.LinkedMask.Engine
{
    public class AutoSaveWarningEngine : SceneScreen
    {
        [Header("Configuration")]
        [SerializeField]
        private float waitTimeToChangeScene;
        [SerializeField]
        private GraphicInterface.SaveDataIconWidget saveDataIconWidget;

        // Elements:
        private GraphicInterface.Transition transition;

        // Unity's methods:
        public override void ScreenBeforeShows()
        {
            transition = GlobalSingleton<GameMaster>.Instance.TransitionsManager.RequestFadeFromBlackTransition();

            saveDataIconWidget.Initialize();
        }

        public override void AnimateIn(float progress)
        {
            transition.Play(progress);
        }

        public override void ScreenAfterShows()
        {
            // The fade-in is closed before the icon appears and loading begins.
            transition.Close();

            saveDataIconWidget.Show();

            LoadGame();
        }

        public override void ScreenBeforeHides()
        {
            transition = GlobalSingleton<GameMaster>.Instance.TransitionsManager.RequestFadeToBlackTransition();
        }

        public override void AnimateOut(float progress)
        {
            transition.Play(progress);
        }

        // Main methods:
        private void LoadGame()
        {
            PlayerDataManager.Instance.LoadPlayerData();
            // The scene change is scheduled waitTimeToChangeScene seconds after loading is
            // started.
            Invoke(ShowNextScene, waitTimeToChangeScene);
        }

        private void ShowNextScene()
        {
            saveDataIconWidget.QueueHide();

            StartCoroutine(ShowTitleScreen());
        }

        private IEnumerator ShowTitleScreen()
        {
            // Polls each frame until the icon reports it is no longer showing, so the title screen
            // is not requested while the icon is still animating out.
            yield return new WaitUntil(() => { return !saveDataIconWidget.IsShowing; });

            GlobalSingleton<GameMaster>.Instance.SceneScreensManager.ShowTitleScreen();
        }
    }
}
