/*
 * Sets up an elevator test scene once the screen has shown: the player is initialized and
 * activated, then each enemy is initialized, then both elevators. Both elevators' OnButtonUsed is
 * routed to StopPlayer, so the player's movement halts as a trip begins. The animation and other
 * show/hide hooks do nothing.
 */
using System.Collections.Generic;
using ObveRio.Creator.Screens;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestElevatorScreenEngine : SceneScreen
    {
        [SerializeField] private Player player;
        [SerializeField] private TestElevator testElevatorOne;
        [SerializeField] private TestElevator testElevatorTwo;
        [SerializeField] private List<TestEnemy> enemies;
        
        public override void AnimateIn(float progress)
        {
        }

        public override void AnimateOut(float progress)
        {
        }

        public override void ScreenAfterShows()
        {
            Initialize();
        }

        public override void ScreenBeforeHides()
        {
        }

        public override void ScreenBeforeShows()
        {
        }

        private void Initialize()
        {
            player.Initialize();
            player.ActivateState();

            foreach (TestEnemy enemy in enemies)
            {
                enemy.Initialize();
            }

            // Subscribed before the elevators activate, since a press can only raise OnButtonUsed
            // after ActivateState.
            testElevatorOne.OnButtonUsed += StopPlayer;
            testElevatorTwo.OnButtonUsed += StopPlayer;
            testElevatorOne.Initialize();
            testElevatorOne.ActivateState();
            testElevatorTwo.Initialize();
            testElevatorTwo.ActivateState();
        }

        private void StopPlayer()
        {
            player.StopAllMovement();
        }
    }
}
