/*
 * Plays the boss's end sequence as a chain of callbacks. Initialize applies the final camera
 * bounds, poses the player and boss dummies, hides both HUDs and the final image, and fades in
 * from white. After waitForTextTime a text dialog opens at the top. Closing it starts a fade to
 * white that reveals the final image, then a fade from white. After finalImageTime the image plays
 * FadeOff, and its end shows the stage's LastCorridor screen.
 */
using System.Collections;
using UnityEngine;
using ObveRio.Creator;

namespace ObveRio.LinkedMask.Test
{
    public class TestKaizoBossEndCinematic : SGMonoBehaviour
    {
        #region Inspector Variables
        [Header("Elements")]
        [SerializeField] private SpriteAnimator playerDummy;
        [SerializeField] private SpriteAnimator bossDummy;
        [SerializeField] private SpriteAnimator finalImage;
        [SerializeField] private TestPixelPerfectCamera2DNumericBoundaries finalSceneBoundary;
        [SerializeField] private GameObject playerHUD;
        [SerializeField] private GameObject bossHUD;

        [Header("Configuration")]
        [SerializeField] private float transitionInTime;
        [SerializeField] private float waitForTextTime;
        [SerializeField] private float transitionOutTime;
        [SerializeField] private float transitionToEndTime;
        [SerializeField] private float finalImageTime;

        [Header("Text")]
        [SerializeField] private TextBoxData textBoxData;
        #endregion
        
        #region Functions
        public void Initialize()
        {
            finalSceneBoundary.ApplyNumericBoundaries(false);
            playerDummy.Play("BossDeath");
            bossDummy.Play("Death");

            playerHUD.SetActive(false);
            bossHUD.SetActive(false);

            finalImage.VisualSpriteAnimatorImplementation.Hide();

            var transition = GlobalSingleton<GameMaster>.Instance.TransitionsManager.RequestFadeFromWhiteTransition();
            transition.AutoPlay(transitionInTime,() => 
            {
                Time.timeScale = 1.0f;
                transition.Close();
                StartCoroutine(InstantiateTextBox());
            });
        }

        private IEnumerator InstantiateTextBox()
        {
            // Scaled time, which the fade-in callback has just set back to 1.
            yield return new WaitForSeconds(waitForTextTime);
            var textDialog = GlobalSingleton<GameMaster>.Instance.DialogsManager.RequestTextDialog(InputConfiguration.InputGameMode.GamePlay);
            textDialog.Initialize(textBoxData, null);
            textDialog.SetTopPosition();
            // The sequence only continues once the player closes this dialog.
            textDialog.OnClose += TransitionToSprite;
        }
        
        private void TransitionToSprite()
        {
            var transition = GlobalSingleton<GameMaster>.Instance.TransitionsManager.RequestFadeToWhiteTransition();
            transition.AutoPlay(transitionOutTime, () => 
            {
                // The image is shown and playing before this fade closes and the fade from white
                // is requested.
                finalImage.VisualSpriteAnimatorImplementation.Show();
                finalImage.Play("Idle");
                transition.Close();

                var transition2 = GlobalSingleton<GameMaster>.Instance.TransitionsManager.RequestFadeFromWhiteTransition();
                transition2.AutoPlay(transitionToEndTime, () =>
                {
                    transition2.Close();

                    Invoke(() => 
                    {
                        finalImage.PlayOnce("FadeOff", ChangeScene);

                    }, finalImageTime);
                });
            });
        }

        private void ChangeScene()
        {
            GlobalSingleton<GameMaster>.Instance.SceneScreensManager.ShowScreen(GlobalSingleton<PlayerDataManager>.Instance.CurrentStage, StageSection.LastCorridor);
        }
        #endregion
    }
}
