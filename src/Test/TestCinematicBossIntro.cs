/*
 * Stages a boss-fight intro: Initialize hides both HUDs, places camera and player, applies the
 * first boundaries, starts parallax and requests a fade-from-white transition. PlayIntroCinematic
 * needs that transition, so Initialize must run first. It applies the final boundaries, plays the
 * fade, waits, shows the HUDs and invokes the caller's callback.
 */
using ObveRio.Creator;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;
using Gamelogic.Extensions;
using UnityEngine;
using ObveRio.LinkedMask.GraphicInterface;

namespace ObveRio.LinkedMask.Test
{
    public class TestCinematicBossIntro : SGMonoBehaviour
    {
        #region Inspector
        [Header("Data"), SerializeField] Player player = null;
        [SerializeField] TestPixelPerfectCamera2D sceneCamera = null;
        [SerializeField] List<BackgroundParallax> backgrounds = null;

        [SerializeField] Transform audioPoint = null;

        [SerializeField] GameObject playerHUD = null;
        [SerializeField] GameObject bossHUD = null;

        [Header("Configuration"), SerializeField] Transform cameraInitialPosition = null;
        [SerializeField] Transform playerInitialPosition = null;
        [SerializeField] TestPixelPerfectCamera2DNumericBoundaries initialCameraBoundery = null;
        [SerializeField] TestPixelPerfectCamera2DNumericBoundaries finalCameraBoundery = null;
        [SerializeField] float transitionTime = 0.0f;
        [SerializeField] float waitTime = 0.0f;
        #endregion

        #region Local Declaration
        Transition transition = null;
        #endregion

        #region Public Methods
        public void Initialize()
        {
            playerHUD.SetActive(false);
            bossHUD.SetActive(false);

            sceneCamera.Transform.Position = cameraInitialPosition.position;
            player.transform.position = playerInitialPosition.position;

            // Applied with false, unlike the final boundaries, which use true.
            initialCameraBoundery.ApplyNumericBoundaries(false);

            sceneCamera.Initialize();

            InitializeBackgrounds();

            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayKaizoBossFightStartSound(audioPoint);
            transition = GlobalSingleton<GameMaster>.Instance.TransitionsManager.RequestFadeFromWhiteTransition();
        }

        /// <summary>
        /// An empty list returns before subscribing, so no per-move update is added; otherwise each
        /// background starts at the camera position and follows it after every camera move.
        /// </summary>
        void InitializeBackgrounds()
        {
            if (!backgrounds.Any())
            {
                return;
            }

            foreach (BackgroundParallax background in backgrounds)
            {
                background.Initialize(sceneCamera.Transform.Position);
            }

            sceneCamera.OnPostMoveUpdate += (deltaTime) =>
            {
                foreach (BackgroundParallax background in backgrounds)
                {
                    background.UpdateParallax(sceneCamera.Transform.Position);
                }
            };
        }

        public void PlayIntroCinematic(Action onIntroCompleted)
        {
            finalCameraBoundery.ApplyNumericBoundaries(true);

            // The callback runs when the fade finishes; the transition is then closed and the HUDs
            // stay hidden for waitTime more.
            transition.AutoPlay(transitionTime, () =>
            {
                StartCoroutine(WaitToStart(onIntroCompleted));
            });
        }

        IEnumerator WaitToStart(Action onIntroCompleted)
        {
            transition.Close();

            yield return new WaitForSeconds(waitTime);

            playerHUD.SetActive(true);
            bossHUD.SetActive(true);

            // Called only after both HUDs are active again.
            onIntroCompleted();
        }

        #endregion
    }
}
