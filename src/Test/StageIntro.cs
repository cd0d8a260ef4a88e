/*
 * Prepares the start of a stage and plays the player's intro pose. Initialize hides the HUD,
 * places the camera and player at configured points, applies the starting camera boundaries,
 * initializes the camera and parallax backgrounds, and disables the left limit collider.
 * PlayIntroCinematic installs an empty input callback section and asks the player to pose for the
 * stage. When the player raises OnStageIntroComplete, the handler restores the HUD and left limit,
 * removes an input section and calls the caller's completion action.
 */
using System;
using System.Linq;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestStageIntroCinematicController : SGMonoBehaviour
    {
        #region Inspector configuration
        
        [Header("Data")]
        [SerializeField] private Player player;
        [SerializeField] private TestPixelPerfectCamera2D sceneCamera;
        [SerializeField] private System.Collections.Generic.List<BackgroundParallax> backgrounds;
        [SerializeField] private GameObject hud;
        [SerializeField] private PixelPerfectBoxCollider2D leftColliderLimit;

        [Header("Configuration")] 
        [SerializeField] private Transform cameraInitialPosition;
        [SerializeField] private TestPixelPerfectCamera2DNumericBoundaries startingCameraBoundaries;
        [SerializeField] private Transform playerInitialPosition;

        #endregion
        
        #region Public methods

        public void Initialize()
        {
            hud.SetActive(false);
            //Override camera position
            sceneCamera.Transform.Position = cameraInitialPosition.position;
            //Position the player
            player.transform.position = playerInitialPosition.position;
            //Override camera boundaries to match the beginning of the level
            startingCameraBoundaries.ApplyNumericBoundaries(false);
            //Initialize scene camera
            sceneCamera.Initialize();
            //Initialize backgrounds
            InitializeBackgrounds();
            //Disable back boundaries
            leftColliderLimit.Disable();
        }

        /// <summary>
        /// With an empty list this returns before subscribing, so no per-move work is added.
        /// Otherwise each background starts from the current camera position and then follows it
        /// after every camera move. The handler ignores deltaTime.
        /// </summary>
        private void InitializeBackgrounds()
        {
            if (!backgrounds.Any())
                return;
            
            foreach (BackgroundParallax backGroundParallax in backgrounds)
            {
                backGroundParallax.Initialize(sceneCamera.Transform.Position);
            }
            
            // This subscription is never removed, so each call to Initialize adds another handler.
            sceneCamera.OnPostMoveUpdate += deltaTime =>
            {
                foreach (BackgroundParallax backgroundParallax in backgrounds)
                {
                    backgroundParallax.UpdateParallax(sceneCamera.Transform.Position);
                }
            };
        }

        /// <summary>
        /// Plays the player intro cinematic.
        /// </summary>
        /// <param name="currentStage">The current stage in which the player starts.</param>
        public void PlayIntroCinematic(Stage currentStage, Action onCinematicComplete)
        {
            GameMaster.Instance.InputController.CreateEmptyCallbackSection(InputConfiguration.InputGameMode.Default.ToString());
            // Each call adds a new subscription that is never removed, so repeated calls run the
            // handler, and the completion action, more than once.
            player.OnStageIntroComplete += () => StageIntroCompleteHandler(onCinematicComplete);
            player.DoPose(currentStage);
        }

        #endregion
        
        #region Private methods

        /// <summary>
        /// The caller's action runs last, after the HUD, the left limit and the input section have
        /// been restored.
        /// </summary>
        private void StageIntroCompleteHandler(Action onCinematicComplete)
        {
            hud.SetActive(true);
            leftColliderLimit.Enable();
            GameMaster.Instance.InputController.RemoveCallbackSection(InputConfiguration.InputGameMode.GamePlay.ToString());
            onCinematicComplete();
        }

        #endregion
    }
}
