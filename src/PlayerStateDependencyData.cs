/*
 * A Unity asset that lists, for each player state, the states it may move to, and turns that list
 * into a lookup dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    [CreateAssetMenu(fileName = "PlayerStateDependencyData",
        menuName = "Linked Mask/Player/PlayerStateDependencyData")]
    public class PlayerStateDependencyData : SGScriptableObject
    {
        [SerializeField] private List<PlayerStateDependency> playerStateDependencies;

        /// <summary>
        /// Keys are each entry's state and values are its goesTo list. Two entries with the same
        /// state make ToDictionary throw, and a state with no entry is absent from the result.
        /// </summary>
        public Dictionary<PlayerState, IEnumerable<PlayerState>> GetPlayerStateDependency()
        {
            return playerStateDependencies.ToDictionary(
                playerStateDependency => playerStateDependency.PlayerState,
                playerStateDependency => playerStateDependency.GoesTo);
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
