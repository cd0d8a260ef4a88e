/*
 * A player state machine that only allows the moves listed in a dependency dictionary, such as the
 * one PlayerStateDependencyData returns. Each public ChangeToX method passes one fixed state to
 * ChangeTo, which checks the current state's allowed targets before assigning. Initialize and
 * ResetPlayerStateMachine put the machine in Grounded without that check.
 */
using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    public class PlayerStateMachine : SGStateMachine<PlayerState>
    {
        private readonly Dictionary<PlayerState, IEnumerable<PlayerState>>
            playerStateDependenciesDictionary;

        public PlayerStateMachine(
            Dictionary<PlayerState, IEnumerable<PlayerState>> playerStateDependenciesDictionary)
        {
            this.playerStateDependenciesDictionary = playerStateDependenciesDictionary;
        }

        public void Initialize()
        {
            ResetPlayerStateMachine();
        }
        
        /// <summary>
        /// Uses SilentChangeState rather than ChangeTo, so Grounded is set regardless of the
        /// current state or its allowed targets.
        /// </summary>
        public void ResetPlayerStateMachine()
        {
            SilentChangeState(PlayerState.Grounded);
        }

        public void ChangeToGrounded()
        {
            ChangeTo(PlayerState.Grounded);
        }

        public void ChangeToJumping()
        {
            ChangeTo(PlayerState.Jumping);
        }

        public void ChangeToFalling()
        {
            ChangeTo(PlayerState.Falling);
        }

        public void ChangeToRaiding()
        {
            ChangeTo(PlayerState.Raiding);
        }

        public void ChangeToClimbing()
        {
            ChangeTo(PlayerState.Climbing);
        }

        public void ChangeToOnPipe()
        {
            ChangeTo(PlayerState.OnPipe);
        }

        public void ChangeToDead()
        {
            ChangeTo(PlayerState.Dead);
        }

        public void ChangeToCinematic()
        {
            ChangeTo(PlayerState.Cinematic);
        }

        public void ChangeToButtonSpinning()
        {
            ChangeTo(PlayerState.ButtonSpinning);
        }

        public void ChangeToWallGrab()
        {
            ChangeTo(PlayerState.WallGrab);
        }

        public void ChangeToFeatherFall()
        {
            ChangeTo(PlayerState.FeatherFalling);
        }

        public void ChangeToStickyRoof()
        {
            ChangeTo(PlayerState.StickyRoof);
        }

        public void ChangeToMagmaSpring()
        {
            ChangeTo(PlayerState.MagmaSpring);
        }

        /// <summary>
        /// With no current state, any target is accepted. Otherwise the target must appear in the
        /// current state's list, or the call is ignored; for example, if Dead maps to an empty
        /// list, every ChangeTo from Dead is dropped until a reset. The current state must have a
        /// key in the dictionary, or the lookup throws KeyNotFoundException.
        /// </summary>
        private void ChangeTo(PlayerState playerState)
        {
            if (HasState && !playerStateDependenciesDictionary[CurrentState].Contains(playerState))
            {
                return;
            }

            CurrentState = playerState;
        }

        [System.Serializable]
        private class PlayerStateDependency
        {
            [SerializeField] private PlayerState playerState;


            [SerializeField] private List<PlayerState> goesTo;

            public PlayerState PlayerState => playerState;

            public IEnumerable<PlayerState> GoesTo => goesTo;
        }
    }
}
