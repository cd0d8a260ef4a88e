/*
 * A screen that, once shown, initializes and activates the player and connects each ladder's enter
 * and exit events to adding or removing that ladder on the player. Its other lifecycle overrides
 * are empty.
 */
using ObveRio.Creator.Screens;
using System.Collections.Generic;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestLadderScreenEngine : SceneScreen
    {
        [SerializeField] private Player player;
        [SerializeField] private List<TestLadder> ladders;

        public override void ScreenBeforeShows() { }
        public override void AnimateIn(float progress) { }
        public override void ScreenAfterShows()
        {
            Initialize();
        }
        public override void ScreenBeforeHides() { }
        public override void AnimateOut(float progress) { }

        private void Initialize()
        {
            player.Initialize();
            player.ActivateState();

            // Each lambda captures its own ladder, so leaving one ladder removes only that ladder
            // from the player.
            foreach (TestLadder stair in ladders)
            {
                TestLadder testStair = stair;

                stair.OnPlayerEnter += ()=> AddLadderToPlayerHandler(testStair);
                stair.OnPlayerExit += () => RemoveLadderToPlayerHandler(testStair);
            }
        }

        private void AddLadderToPlayerHandler(TestLadder ladder)
        {
            player.AddLadder(ladder);
        }

        private void RemoveLadderToPlayerHandler(TestLadder ladder)
        {
            player.RemoveLadder(ladder);
        }
    }
}
