// Stand-in only (no Rewired counterpart): the action values the host and the tests set for Rewired's players to read.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static class InputState
    {
        // The live values, the values at the start of this frame, and those at the start of the previous frame.
        private static readonly Dictionary<int, float> axes = new Dictionary<int, float>();
        private static Dictionary<int, float> frameAxes = new Dictionary<int, float>();
        private static Dictionary<int, float> previousFrameAxes = new Dictionary<int, float>();

        static InputState()
        {
            EngineLoop.FrameStarting += RollOver;
            EngineLoop.Resetting += Clear;
        }

        internal static ControllerType ControllerType { get; private set; } = ControllerType.Keyboard;

        public static void SetAxis(int actionId, float value)
        {
            axes[actionId] = value;
        }

        internal static float GetAxis(int actionId)
        {
            return axes.TryGetValue(actionId, out float value) ? value : 0f;
        }

        // The value the previous frame saw.
        internal static float GetPreviousAxis(int actionId)
        {
            return previousFrameAxes.TryGetValue(actionId, out float value) ? value : 0f;
        }

        private static void RollOver()
        {
            previousFrameAxes = frameAxes;
            frameAxes = new Dictionary<int, float>(axes);
        }

        private static void Clear()
        {
            axes.Clear();
            frameAxes.Clear();
            previousFrameAxes.Clear();
            ControllerType = ControllerType.Keyboard;
        }
    }
}
