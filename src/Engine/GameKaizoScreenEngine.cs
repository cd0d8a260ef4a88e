/*
 * Moves the player straight into the sword room when they arrive back from the sword stage
 * section, instead of using the default start. The initialization hook is the only caller, and it
 * uses the inherited HUD, player, key door and camera.
 */
using DigitalRuby.Tween;
using UnityEngine;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using Rewired;

using ObveRio.LinkedMask.Test;

namespace ObveRio.LinkedMask.Engine
{
    public class GameKaizoScreenEngine : GameStageSectionScreenEngine
    {
        [Group("Kaizo Engine", "")]
        [SerializeField]
        private TestPixelPerfectCamera2DNumericBoundaries swordRoomCamera2DNumericBoundaries = default(TestPixelPerfectCamera2DNumericBoundaries);

        //Constructors
        public GameKaizoScreenEngine() : base() {}

        //Events
        protected override void InitializeInternalData()
        {
            this.SetSwordRoomStartingPosition();
        }

        //Private methods
        private void SetSwordRoomStartingPosition()
        {
            // Any arrival other than from the sword section keeps the normal starting setup.
            if (PlayerDataManager.Instance.PreviousStageSection != StageSection.Sword) return;

            this.hudRoot.gameObject.SetActive(true);

            this.player.transform.position = this.keyDoor.PlayerSpawn.position;

            // The sword-room limits go in before the camera snaps to its target, so the snap is
            // made inside these limits rather than the previous ones.
            this.swordRoomCamera2DNumericBoundaries.ApplyNumericBoundaries(false);
            this.mainCamera.ResetToTargetPosition();
        }
    }
}
