using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ObveRio.Creator.Screens
{
    /// <summary>
    /// Shows the screen of each loaded scene and hides it before loading the next scene.
    /// Transitions run in unscaled time, so they also play while the game is paused.
    /// </summary>
    public class SceneScreensService : SGMonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        private SceneScreen currentScreen;

        private bool isShowingScreen;

        private bool isChangingScreen;

        //**************************************************
        // METHODS
        //**************************************************

        /// <summary>
        /// Finds the screen of the loaded scene and shows it.
        /// </summary>
        public void Initialize()
        {
            isShowingScreen = false;
            isChangingScreen = false;

            currentScreen = FindObjectOfType<SceneScreen>();

            if (currentScreen == null)
            {
                Debug.LogWarning("SceneScreensService: the scene " + SceneManager.GetActiveScene().name + " has no SceneScreen.");
                return;
            }

            StartCoroutine(ShowScreen(currentScreen));
        }

        /// <summary>
        /// Hides the current screen (once it has finished showing) and then loads the given scene.
        /// </summary>
        protected void ShowNextScreen(string sceneName)
        {
            if (isChangingScreen)
            {
                Debug.LogWarning("SceneScreensService: already changing screen, " + sceneName + " is ignored.");
                return;
            }

            isChangingScreen = true;

            StartCoroutine(HideScreen(currentScreen, sceneName));
        }

        private IEnumerator ShowScreen(SceneScreen screen)
        {
            isShowingScreen = true;

            screen.ScreenBeforeShows();
            yield return AnimateTransition(screen, screen.TotalTransitionInTime, screen.AnimateIn);

            isShowingScreen = false;

            if (screen != null)
            {
                screen.ScreenAfterShows();
            }
        }

        private IEnumerator HideScreen(SceneScreen screen, string sceneName)
        {
            while (isShowingScreen && screen != null)
            {
                yield return null;
            }

            if (screen != null)
            {
                screen.ScreenBeforeHides();
                yield return AnimateTransition(screen, screen.TotalTransitionOutTime, screen.AnimateOut);
            }

            if (screen != null)
            {
                screen.ScreenAfterHides(sceneName);
            }

            SceneManager.LoadScene(sceneName);
        }

        /// <summary>
        /// Calls animate with the progress (0 to 1) every frame over the duration, ending with 1.
        /// Stops early if the screen is destroyed.
        /// </summary>
        private IEnumerator AnimateTransition(SceneScreen screen, float duration, Action<float> animate)
        {
            float elapsedTime = 0f;

            while (elapsedTime < duration)
            {
                animate(elapsedTime / duration);
                yield return null;

                if (screen == null)
                {
                    yield break;
                }

                elapsedTime += Time.unscaledDeltaTime;
            }

            animate(1f);
        }
    }
}
