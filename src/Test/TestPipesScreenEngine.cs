/*
 * Test screen that, once shown, initializes and activates the player and connects the player's
 * pipe handlers to each entry point's enter and exit events and each corner's enter event. The
 * work happens in ScreenAfterShows; the other screen hooks are empty.
 */
using ObveRio.Creator;
using ObveRio.Creator.GraphicInterface;
using ObveRio.Creator.Screens;
using ObveRio.Creator.SoundManagement;
using ObveRio.LinkedMask.GraphicInterface;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestPipesScreenEngine : SceneScreen
    {
        [SerializeField]
        private Player player;
        [SerializeField]
        private TestPipeCorner[] pipeCorners;
        [SerializeField]
        private TestPipeEntryPoint[] pipeEntryPoint;

        public override void ScreenBeforeShows() {}

        public override void AnimateIn(float progress) {}

        public override void ScreenAfterShows()
        {
            Initialize();
        }

        public override void ScreenBeforeHides() {}

        public override void AnimateOut(float progress) {}

        /// <summary>
        /// The player is initialized and activated before any pipe event is connected to it.
        /// </summary>
        private void Initialize()
        {
            player.Initialize();
            player.ActivateState();
            
            foreach (var entrancePoint in pipeEntryPoint)
            {
                entrancePoint.OnPlayerEnter += player.TouchingPipeEntranceHandler;
                entrancePoint.OnPlayerExit += player.LeavingPipeEntranceHandler;
            }

            foreach (var pipeCorner in pipeCorners)
            {
                pipeCorner.OnPlayerEnter += player.ChangePipeDirectionHandler;
            }
        }
    }
}
