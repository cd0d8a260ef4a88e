using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using ObveRio.LinkedMask.InputConfiguration;
using Rewired;
using Rewired.Dev;
using UnityEngine;

namespace ObveRio.LinkedMask.Host
{
    /// <summary>
    /// Typed input: one command a line, played one frame at a time before each frame runs.
    ///   &lt;action&gt; [value]   a Rewired action by its friendly name (RewiredConsts), e.g. "Select" or "Move Vertical -1":
    ///                       held for one frame at the value (1 when none is given), then released for one frame;
    ///   hold &lt;action&gt; [value], release &lt;action&gt;   the action held at the value until its release (one frame each), as
    ///                       a player holds a direction or a jump while other input goes on;
    ///   key &lt;key&gt;           a keyboard key (a KeyCode, e.g. "key R"): held for one frame, then released for one frame;
    ///   wait &lt;seconds&gt;      no input for that long (60 frames a second).
    /// Blank lines are skipped.
    /// </summary>
    public sealed class InputScript
    {
        private const int FramesPerSecond = 60;

        // One entry a frame: what to do with the input before that frame runs (null: nothing).
        private readonly Queue<Action> frames = new Queue<Action>();

        public static InputScript Read(TextReader reader)
        {
            Dictionary<string, int> actionIds = ActionIdsByName();
            var script = new InputScript();
            string line;
            int lineNumber = 0;
            while ((line = reader.ReadLine()) != null)
            {
                lineNumber++;
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                script.Add(line, lineNumber, actionIds);
            }
            return script;
        }

        /// <summary>Sets the input for the frame about to run.</summary>
        public void BeforeFrame()
        {
            if (frames.Count > 0)
            {
                frames.Dequeue()?.Invoke();
            }
        }

        private void Add(string line, int lineNumber, Dictionary<string, int> actionIds)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words[0] == "wait")
            {
                if (words.Length != 2 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) || seconds < 0f)
                {
                    throw new FormatException("line " + lineNumber + ": 'wait' takes a number of seconds: " + line);
                }
                for (int frame = Mathf.RoundToInt(seconds * FramesPerSecond); frame > 0; frame--)
                {
                    frames.Enqueue(null);
                }
                return;
            }

            if (words[0] == "key")
            {
                if (words.Length != 2 || !Enum.TryParse(words[1], true, out KeyCode key) || key == KeyCode.None)
                {
                    throw new FormatException("line " + lineNumber + ": 'key' takes a key: " + line);
                }
                frames.Enqueue(() =>
                {
                    Console.WriteLine($"== Input '{line}' at {Time.time:0.00}s");
                    EngineLoop.SetKey(key, true);
                });
                frames.Enqueue(() => EngineLoop.SetKey(key, false));
                return;
            }

            bool hold = words[0] == "hold";
            bool release = words[0] == "release";
            if (hold || release)
            {
                words = words.Skip(1).ToArray();
            }
            float value = 1f;
            string name = string.Join(" ", words);
            if (words.Length > 1 && float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float axis))
            {
                value = axis;
                name = string.Join(" ", words.Take(words.Length - 1));
            }
            if (!actionIds.TryGetValue(name, out int actionId))
            {
                throw new FormatException("line " + lineNumber + ": no action '" + name + "'; the actions are: " + string.Join(", ", actionIds.Keys));
            }

            frames.Enqueue(() =>
            {
                Console.WriteLine($"== Input '{line}' at {Time.time:0.00}s");
                InputState.SetAxis(actionId, release ? 0f : value);
            });
            if (!hold && !release)
            {
                frames.Enqueue(() => InputState.SetAxis(actionId, 0f));
            }
        }

        /// <summary>The Rewired actions by friendly name, as RewiredConsts lists them.</summary>
        private static Dictionary<string, int> ActionIdsByName()
        {
            return typeof(RewiredConsts.Action).GetNestedTypes()
                .SelectMany(category => category.GetFields(BindingFlags.Public | BindingFlags.Static))
                .Where(field => field.GetCustomAttribute<ActionIdFieldInfoAttribute>() != null)
                .ToDictionary(field => field.GetCustomAttribute<ActionIdFieldInfoAttribute>().friendlyName,
                    field => (int)field.GetRawConstantValue(), StringComparer.OrdinalIgnoreCase);
        }
    }
}
