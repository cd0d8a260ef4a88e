// Stand-in for Rewired's ReInput, PlayerHelper, Player and ControllerType (Rewired asset): action reads from the stand-in InputState.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// Only Keyboard exists in this stub; Rewired's ControllerType also has Mouse, Joystick and
    /// Custom.
    /// </summary>
    public enum ControllerType
    {
        Keyboard
    }

    public static class ReInput
    {
        public static PlayerHelper players { get; } = new PlayerHelper();
    }

    public sealed class PlayerHelper
    {
        private readonly Dictionary<int, Player> playersById = new Dictionary<int, Player>();

        internal PlayerHelper()
        {
        }

        /// <summary>
        /// This stub creates a player for any unknown id, whereas Rewired returns null for an
        /// invalid id.
        /// </summary>
        public Player GetPlayer(int playerId)
        {
            if (!playersById.TryGetValue(playerId, out Player player))
            {
                player = new Player(playerId);
                playersById[playerId] = player;
            }
            return player;
        }
    }

    // Every player reads the same input state.
    public class Player
    {
        private const float ButtonThreshold = 0.5f;

        public int id;

        internal Player(int id)
        {
            this.id = id;
        }

        public bool GetButton(int actionId)
        {
            return InputState.GetAxis(actionId) > ButtonThreshold;
        }

        public bool GetButtonDown(int actionId)
        {
            return InputState.GetAxis(actionId) > ButtonThreshold && !(InputState.GetPreviousAxis(actionId) > ButtonThreshold);
        }

        public bool GetButtonUp(int actionId)
        {
            return !(InputState.GetAxis(actionId) > ButtonThreshold) && InputState.GetPreviousAxis(actionId) > ButtonThreshold;
        }

        public bool GetNegativeButton(int actionId)
        {
            return InputState.GetAxis(actionId) < -ButtonThreshold;
        }

        public bool GetNegativeButtonDown(int actionId)
        {
            return InputState.GetAxis(actionId) < -ButtonThreshold && !(InputState.GetPreviousAxis(actionId) < -ButtonThreshold);
        }

        public bool GetNegativeButtonUp(int actionId)
        {
            return !(InputState.GetAxis(actionId) < -ButtonThreshold) && InputState.GetPreviousAxis(actionId) < -ButtonThreshold;
        }

        public float GetAxis(int actionId)
        {
            return InputState.GetAxis(actionId);
        }

        public ControllerType GetLastActiveControllerType()
        {
            return InputState.ControllerType;
        }
    }
}
