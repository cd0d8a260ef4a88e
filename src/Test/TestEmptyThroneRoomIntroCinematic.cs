/*
 * Controls a throne-room intro that is skipped when the player arrives from the Kaizo stage
 * section. Initialize records that case in isAfterBossDefeat and sets the gear's rotation; only on
 * a normal entry does it move the camera and player to their walk-in points. PlayIntroCinematic
 * must run after Initialize, as it reads that flag to either play the base cinematic or report
 * completion at once.
 */
using System;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestEmptyThroneRoomIntroCinematic : ZoneIntroCinematicController
    {
        [Header("Hand Room Intro")]
        [SerializeField] private TestGearMaterialAnimator gear;

        private bool isAfterBossDefeat;
        
        public override void Initialize(bool isCheckpointAnimation = false)
        {
            hud.SetActive(false);

            // Arriving from Kaizo counts as after the boss fight: the gear spins at -1 and camera
            // and player keep their current positions.
            if (GlobalSingleton<PlayerDataManager>.Instance.PreviousStageSection == StageSection.Kaizo)
            {
                isAfterBossDefeat = true;
                gear.ChangeRotationSpeed(-1f);
            }
            else
            {
                isAfterBossDefeat = false;
                // Normal entry: the limit collider is disabled, the gear stops, and the camera,
                // player and camera boundaries are set to the intro's starting state.
                limitCollider2D.Disable();
                gear.ChangeRotationSpeed(0f);
                
                sceneCamera.Transform.Position = cameraInitialPosition.position;
                player.transform.position = walkingInPoint.position;
                startingCameraBoundaries.ApplyNumericBoundaries();
            }
            
            // Runs in both branches, after any camera repositioning above.
            sceneCamera.Initialize();
            InitializeBackgrounds();
        }

        public override void PlayIntroCinematic(Action onCinematicEnd)
        {
            if (isAfterBossDefeat == false)
            {
                base.PlayIntroCinematic(onCinematicEnd);
            }
            else
            {
                // Skipping still invokes the callback, so callers proceed exactly as if a
                // cinematic had finished.
                onCinematicEnd?.Invoke();
            }
        }
    }
}
