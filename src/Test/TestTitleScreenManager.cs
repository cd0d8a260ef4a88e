/*
 * Restarts the current scene whenever R is pressed, reloading the active scene by name from Update
 * through the legacy Input API.
 */
using Rewired;
using ObveRio.Creator;
using ObveRio.Creator.InputConfiguration;
using ObveRio.LinkedMask.InputConfiguration;
using UnityEngine;
using UnityEngine.SceneManagement;
using KeyCode = UnityEngine.KeyCode;

namespace ObveRio.LinkedMask.Test
{
    public class TestKoreographyTitleScreenManager : SGMonoBehaviour
    {
        private void Update()
        {
            if (!Input.GetKeyDown(KeyCode.R))
            {
                return;
            }

            string sceneName = SceneManager.GetActiveScene().name;
            SceneManager.LoadScene(sceneName);
        }
    }
}
