/*
 * Shows one of two test rooms by moving the camera onto the room and the player onto the room's
 * starting point. After the screen shows, the player is initialized and activated, and the hub
 * room loads first. Two public handlers switch to the hub room or the platforming room at any
 * later time.
 */
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using ObveRio.Creator.Screens;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestRoomScreenEngine : SceneScreen
    {
        [SerializeField] private Player player;
        [SerializeField] private Transform mainCameraTransform;

        [Header("Test Rooms")]
        [SerializeField] private TestRoom hubTestRoom;
        [SerializeField] private TestRoom platformingTestRoom;
        
        public override void ScreenBeforeShows()
        {
        }

        public override void AnimateIn(float progress)
        {
        }
        
        public override void ScreenAfterShows()
        {
            Initialize();
        }

        public override void ScreenBeforeHides()
        {
        }

        public override void AnimateOut(float progress)
        {
        }
        
        private void Initialize()
        {
            player.Initialize();
            player.ActivateState();
            
            LoadTestRoom(hubTestRoom);
        }

        private void LoadTestRoom(TestRoom testRoom)
        {
            // Only X and Y come from the room's transform, through SetXY.
            mainCameraTransform.SetXY(testRoom.transform.position);
            // The player is moved by setting its transform directly, without any other player
            // call.
            player.transform.position = testRoom.StartingPosition.position;
        }
        
        public void LoadHubTestRoomInspectorHandler()
        {
            LoadTestRoom(hubTestRoom);
        }
        
        public void LoadPlatformingTestRoomInspectorHandler()
        {
            LoadTestRoom(platformingTestRoom);
        }
    }
}
