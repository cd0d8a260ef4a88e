/*
 * Sets up a zone's opening and runs one of two cinematics. Initialize places the camera and
 * player, applies camera boundaries, and binds parallax backgrounds to camera movement. Its flag
 * must match the cinematic played next, since it chooses the spawn point, boundaries and limit
 * collider for that path. The walk-in cinematic locks input, waits, and feeds the player external
 * input until it passes a final point, then restores gameplay input, the HUD and the level limit.
 * The hard-checkpoint cinematic runs sit-down and stand-up steps on fixed delays. Both switch to
 * default input mode with an empty callback section, then remove it and switch to gameplay mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DigitalRuby.Tween;
using Rewired;
using ObveRio.Creator;
using ObveRio.Creator.InputConfiguration;
using ObveRio.Creator.Screens;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.Creator.ThirdPartyExtension;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ObveRio.LinkedMask
{
    public class ZoneIntroCinematicController : SGMonoBehaviour
    {
        #region Elements

        [Header("Data")] 
        [SerializeField]
        protected Player player;
        [SerializeField]
        protected TestPixelPerfectCamera2D sceneCamera;
        [SerializeField]
        protected List<BackgroundParallax> backgrounds;
        [SerializeField]
        protected GameObject hud;
        [SerializeField]
        protected PixelPerfectBoxCollider2D limitCollider2D;
    
        [Header("Intro Cinematic")]
        [SerializeField] 
        protected Transform cameraInitialPosition;
        [SerializeField]
        protected TestPixelPerfectCamera2DNumericBoundaries startingCameraBoundaries;
        [SerializeField]
        protected float waitTimeBeforeTransitionIn;
        [SerializeField]
        protected Transform walkingInPoint;
        [SerializeField]
        protected Transform walkingFinalPoint;
    
        [Header("Hard Checkpoint Cinematic")]
        [SerializeField]
        private Transform checkpointAnimationCameraInitialPosition;
        [SerializeField]
        private TestPixelPerfectCamera2DNumericBoundaries hardCheckpointCameraBoundaries;
        [SerializeField]
        private Transform checkpointAnimationSpawnPosition;
        [SerializeField]
        private float sitDownAnimationTime;
        [SerializeField]
        private float standUpAnimationTime;
    
        #endregion

        #region Public Methods
        
        public virtual void Initialize(bool isCheckpointAnimation = false)
        {
            hud.SetActive(false);
            // The walk-in positions and boundaries are applied first; the checkpoint branch below
            // overrides the player position, the boundaries and the camera position.
            sceneCamera.Transform.Position = cameraInitialPosition.position;
            player.transform.position = walkingInPoint.position;
            startingCameraBoundaries.ApplyNumericBoundaries();
            sceneCamera.Initialize();
            
            InitializeBackgrounds();

            // On the checkpoint path the limit collider is on from the start. Otherwise it stays
            // off until the walk-in ends.
            if(isCheckpointAnimation)
            {
                limitCollider2D.Enable();
                player.transform.position = checkpointAnimationSpawnPosition.position;
                hardCheckpointCameraBoundaries.ApplyNumericBoundaries();
                sceneCamera.ForceToPosition(checkpointAnimationCameraInitialPosition.position);
                return;
            }

            limitCollider2D.Disable();
        }

        protected void InitializeBackgrounds()
        {
            // With no backgrounds, no camera listener is added.
            if(!backgrounds.Any())
            {
                return;
            }

            foreach(BackgroundParallax backgroundParallax in backgrounds)
            {
                backgroundParallax.Initialize(sceneCamera.Transform.Position);
            }
            
            // Added on every call; after each camera move, every background is updated from the
            // camera's new position.
            sceneCamera.OnPostMoveUpdate += deltaTime =>
            {
                foreach(BackgroundParallax backgroundParallax in backgrounds)
                {
                    backgroundParallax.UpdateParallax(sceneCamera.Transform.Position);
                }
            };
        }

        public virtual void PlayIntroCinematic(Action onCinematicEnd)
        {
            GameMaster.Instance.InputController.ChangeInputGameMode(InputGameMode.Default.ToString());
            GameMaster.Instance.InputController.CreateCallbackSection(inputData => { });
            
            player.StopAllMovement();
            limitCollider2D.Disable();
            
            // After waitTimeBeforeTransitionIn seconds, the player is given external input (1, 0)
            // and the coroutine starts watching its position.
            waitTimeBeforeTransitionIn.Delay(tween =>
            {
                player.ExternalInput(1, 0);
                StartCoroutine(TransitionInScreen(onCinematicEnd));
            });
        }
        
        #endregion
        
        #region Private Methods

        private IEnumerator TransitionInScreen(Action onCinematicEnd)
        {
            // Polls once per frame; if the player never reaches the final point's x, the cinematic
            // never ends and input stays in default mode.
            while(player.transform.position.x < walkingFinalPoint.position.x)
            {
                yield return null;
            }
            
            // Movement stops and the limit, HUD and gameplay input come back before the end
            // callback runs.
            player.StopAllMovement();
            limitCollider2D.Enable();
            hud.SetActive(true);
            GameMaster.Instance.InputController.ChangeInputGameMode(InputGameMode.GamePlay.ToString());
            GameMaster.Instance.InputController.RemoveCallbackSection();

            // onCinematicEnd must not be null, since it is called directly.
            onCinematicEnd();
        }

        public void PlayCheckpointIntroCinematic(Action onAnimationEnd = null)
        {
            GameMaster.Instance.InputController.ChangeInputGameMode(InputGameMode.Default.ToString());
            GameMaster.Instance.InputController.CreateCallbackSection(inputData => { });
            
            player.StartHardCheckpointAnimation();

            // The shrine-up animation starts after sitDownAnimationTime, and control returns
            // standUpAnimationTime later. Example: 1.5 and 1.0 give 2.5 seconds in all before
            // onAnimationEnd.
            sitDownAnimationTime.Delay(tween =>
            {
                player.Animator.PlayShrineUp();
                standUpAnimationTime.Delay(secondTween =>
                {
                    hud.SetActive(true);
                    player.EndHardCheckpointAnimation();
                    GameMaster.Instance.InputController.ChangeInputGameMode(InputGameMode.GamePlay.ToString());
                    GameMaster.Instance.InputController.RemoveCallbackSection();
                    
                    onAnimationEnd?.Invoke();
                });
            });
        }
        
        #endregion
    }
}
