/*
 * Wires a test raid scene together once the screen has shown: it initializes the player, then
 * subscribes to every starting point, end point and raid core in the lists. Starting points begin
 * a raid with a position and a direction, and end points finalize it. Each core's three areas
 * toggle the player's raid movement, input controls and movement circle. Most core handlers act
 * only while the player is in the Raiding state.
 */
using System.Collections.Generic;
using ObveRio.Creator.Screens;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestRaidScreenEngine: SceneScreen
    {
        [SerializeField] private Player player;
        [SerializeField] private List<TestRaidStartingPoint> raidStartingPoints;
        [SerializeField] private List<TestRaidEndPoint> raidEndPoints;
        [SerializeField] private List<TestRaidCore> raidCores;

        public override void ScreenBeforeShows()
        {
        }

        public override void AnimateIn(float progress)
        {
        }

        public override void ScreenAfterShows()
        {
            // Setup waits until the screen has finished showing; every other screen hook is empty.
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

            foreach (var startingPoint in raidStartingPoints)
            {
                startingPoint.OnPlayerEnter += StartPlayerRaidHandler;
            }
            
            foreach (var endPoint in raidEndPoints)
            {
                endPoint.OnPlayerEnter += EndPlayerRaidHandler;
            }
            
            foreach (var core in raidCores)
            {
                // The foreach variable is new for each iteration, so each lambda keeps its own
                // core, and the right core gets the sound and the circle.
                core.OnPlayerEnterToMoveArea += () => EnablePlayerRaidMovementHandler(core);
                core.OnPlayerExitMoveArea += DisablePlayerRaidMovementHandler;
                core.OnPlayerEnterInputArea += () =>
                {
                    // Input and circle changes are ignored outside Raiding, so entering a core's
                    // areas in any other state creates nothing.
                    if (player.CurrentState != PlayerState.Raiding)
                    {
                        return;
                    }
                    player.IsInRaidInputArea = true;
                    player.InstantiateRaidMovementInputs();
                };
                core.OnPlayerExitInputArea += () =>
                {
                    if (player.CurrentState != PlayerState.Raiding)
                    {
                        return;
                    }
                    player.IsInRaidInputArea = false;
                    player.DestroyRaidMovementInput();
                };
                core.OnPlayerEnterCircleArea += () =>
                {
                    if (player.CurrentState != PlayerState.Raiding)
                    {
                        return;
                    }
                    player.InstantiateRaidMovementCircle(core);
                };
                core.OnPlayerExitCircleArea += () =>
                {
                    if (player.CurrentState != PlayerState.Raiding)
                    {
                        return;
                    }
                    player.DestroyRaidMovementCircle();
                };
            }
        }
        
        private void StartPlayerRaidHandler(Vector3 position, Vector3 direction)
        {
            player.InitializeRaid(position, direction);
        }

        private void EndPlayerRaidHandler()
        {
            player.FinalizeRaid();
        }
        
        private void EnablePlayerRaidMovementHandler(TestRaidCore core)
        {
            // Only a raiding player gets the core sound and permission to move.
            if (player.CurrentState != PlayerState.Raiding)
            {
                return;
            }
            core.PlayRaidCoreSound();
            player.CanMoveOnRaid = true;
        }
        
        /// <summary>
        /// Exit clears movement permission without the state check, so leaving a move area ends it
        /// even after the state has changed.
        /// </summary>
        private void DisablePlayerRaidMovementHandler()
        {
            player.CanMoveOnRaid = false;
        }
    }
}
