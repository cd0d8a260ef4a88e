using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rewired;
using Rewired.Dev;
using UnityEngine;

namespace ObveRio.Creator.InputConfiguration
{
    /// <summary>
    /// Hands the input of Rewired's player 0 to one callback at a time.
    /// The input game mode chooses which actions are read (the actions of the mode's Rewired categories); the callback
    /// sections form one stack and only the top one receives the input, so a new section blocks the ones below it
    /// until it is removed. Every frame, the top callback gets one InputData per action of the current mode that has
    /// activity (a button pressed, held or released, either side, or a non-zero axis), in action id order.
    /// </summary>
    public class RewiredInputController : SGMonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        private const int PlayerId = 0;

        private readonly List<Action<InputData>> callbackSections = new List<Action<InputData>>();

        private Dictionary<string, List<int>> gameModeActionIds;

        private string currentInputGameMode;

        // Changes whenever the stack or the mode changes, so a frame's dispatch stops once a callback hands over the input.
        private int inputStateVersion;

        //**************************************************
        // METHODS
        //**************************************************

        /// <summary>
        /// Sets the input game modes: mode name to the names of the Rewired action categories it reads.
        /// The action ids of each category are the constants marked with ActionIdFieldInfo (the game's RewiredConsts).
        /// </summary>
        public void Initialize(Dictionary<string, IEnumerable<string>> gameModeCategories)
        {
            Dictionary<string, List<int>> categoryActionIds = GetCategoryActionIds();

            gameModeActionIds = new Dictionary<string, List<int>>();

            foreach (KeyValuePair<string, IEnumerable<string>> gameMode in gameModeCategories)
            {
                gameModeActionIds[gameMode.Key] = gameMode.Value
                    .Where(categoryActionIds.ContainsKey)
                    .SelectMany(category => categoryActionIds[category])
                    .Distinct()
                    .OrderBy(actionId => actionId)
                    .ToList();
            }
        }

        public void ChangeInputGameMode(string inputGameMode)
        {
            if (gameModeActionIds != null && !gameModeActionIds.ContainsKey(inputGameMode))
            {
                Debug.LogWarning("RewiredInputController: the input game mode " + inputGameMode + " has no configuration, no input is read in it.");
            }

            currentInputGameMode = inputGameMode;
            inputStateVersion++;
        }

        /// <summary>
        /// Pushes a callback that receives the input until it is removed or another section is pushed on top.
        /// </summary>
        public void CreateCallbackSection(Action<InputData> inputCallback)
        {
            callbackSections.Add(inputCallback);
            inputStateVersion++;
        }

        /// <summary>
        /// Changes to the input game mode, then pushes the callback.
        /// </summary>
        public void CreateCallbackSection(string inputGameMode, Action<InputData> inputCallback)
        {
            ChangeInputGameMode(inputGameMode);
            CreateCallbackSection(inputCallback);
        }

        /// <summary>
        /// Changes to the input game mode, then pushes a callback that ignores the input (blocks the sections below).
        /// </summary>
        public void CreateEmptyCallbackSection(string inputGameMode)
        {
            ChangeInputGameMode(inputGameMode);
            CreateCallbackSection(EmptyInputCallback);
        }

        /// <summary>
        /// Pops the top callback section; the one below receives the input again.
        /// </summary>
        public void RemoveCallbackSection()
        {
            if (callbackSections.Count == 0)
            {
                Debug.LogWarning("RewiredInputController: there is no callback section to remove.");
                return;
            }

            callbackSections.RemoveAt(callbackSections.Count - 1);
            inputStateVersion++;
        }

        /// <summary>
        /// Changes to the input game mode, then pops the top callback section.
        /// </summary>
        public void RemoveCallbackSection(string inputGameMode)
        {
            ChangeInputGameMode(inputGameMode);
            RemoveCallbackSection();
        }

        private void Update()
        {
            if (gameModeActionIds == null || currentInputGameMode == null || callbackSections.Count == 0)
            {
                return;
            }

            List<int> actionIds;
            if (!gameModeActionIds.TryGetValue(currentInputGameMode, out actionIds))
            {
                return;
            }

            Player player = ReInput.players.GetPlayer(PlayerId);
            string controllerType = player.GetLastActiveControllerType().ToString();

            Action<InputData> inputCallback = callbackSections[callbackSections.Count - 1];
            int dispatchVersion = inputStateVersion;

            foreach (int actionId in actionIds)
            {
                if (inputStateVersion != dispatchVersion)
                {
                    return;
                }

                InputData inputData;
                if (TryReadInputData(player, actionId, controllerType, out inputData))
                {
                    inputCallback(inputData);
                }
            }
        }

        private static bool TryReadInputData(Player player, int actionId, string controllerType, out InputData inputData)
        {
            float axis = player.GetAxis(actionId);
            bool buttonDown = player.GetButtonDown(actionId);
            bool buttonHold = player.GetButton(actionId);
            bool buttonUp = player.GetButtonUp(actionId);
            bool negativeButtonDown = player.GetNegativeButtonDown(actionId);
            bool negativeButtonHold = player.GetNegativeButton(actionId);
            bool negativeButtonUp = player.GetNegativeButtonUp(actionId);

            bool hasActivity = axis != 0f || buttonDown || buttonHold || buttonUp
                               || negativeButtonDown || negativeButtonHold || negativeButtonUp;

            inputData = hasActivity
                ? new InputData(actionId, axis, buttonDown, buttonHold, buttonUp, negativeButtonDown, negativeButtonHold, controllerType, string.Empty)
                : null;

            return hasActivity;
        }

        /// <summary>
        /// Category name to action ids, from the int constants marked with ActionIdFieldInfo in this assembly.
        /// </summary>
        private static Dictionary<string, List<int>> GetCategoryActionIds()
        {
            var categoryActionIds = new Dictionary<string, List<int>>();

            foreach (Type type in typeof(RewiredInputController).Assembly.GetTypes())
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    ActionIdFieldInfoAttribute actionInfo = field.GetCustomAttribute<ActionIdFieldInfoAttribute>();

                    if (actionInfo == null || !field.IsLiteral || field.FieldType != typeof(int))
                    {
                        continue;
                    }

                    List<int> actionIds;
                    if (!categoryActionIds.TryGetValue(actionInfo.categoryName, out actionIds))
                    {
                        actionIds = new List<int>();
                        categoryActionIds.Add(actionInfo.categoryName, actionIds);
                    }

                    actionIds.Add((int)field.GetRawConstantValue());
                }
            }

            return categoryActionIds;
        }

        private static void EmptyInputCallback(InputData inputData)
        {
        }
    }
}
