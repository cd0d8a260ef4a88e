/*
 * Stores a table of screens and the scene names they map to in a ScriptableObject asset. The table
 * is exposed as two dictionaries, one for each lookup direction. Each dictionary is built from the
 * serialized list the first time its property is read, and then cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Screens
{
    /// <summary>
    /// Element1 holds the screen and Element2 the scene name, which is how both dictionaries below
    /// read the pair.
    /// </summary>
    [Serializable]
    public class PairGameSceneScreenSceneName : Pair<GameSceneScreen, string>
    {
        public PairGameSceneScreenSceneName(GameSceneScreen gameSceneScreen, string sceneName) : base(gameSceneScreen,
            sceneName)
        {
        }
    }

    [CreateAssetMenu(fileName = "SceneScreenData", menuName = "Linked Mask/Scenes/Scene Screen Data")]
    public class SceneScreenData : SGScriptableObject
    {
        [SerializeField, ReadOnly]
        private List<PairGameSceneScreenSceneName> sceneGameSceneScreens;

        
        /// <summary>
        /// Built on first read with ToDictionary, which throws ArgumentException if two entries
        /// share a scene name. The result is cached, so changes to the list after that first read
        /// are not seen.
        /// </summary>
        public Dictionary<string, GameSceneScreen> SceneNameGameSceneScreen
        {
            get
            {
                if (sceneNameGameSceneScreen == null)
                {
                    sceneNameGameSceneScreen = sceneGameSceneScreens.ToDictionary(pair => pair.Element2,
                        pair => pair.Element1);
                }

                return sceneNameGameSceneScreen;
            }
        }

        private Dictionary<string, GameSceneScreen> sceneNameGameSceneScreen;

        /// <summary>
        /// Built the same lazy way but keyed by screen. Two entries for the same screen throw here,
        /// even if SceneNameGameSceneScreen built without error.
        /// </summary>
        public Dictionary<GameSceneScreen, string> GameSceneScreenSceneName
        {
            get
            {
                if (gameSceneScreenSceneName == null)
                {
                    gameSceneScreenSceneName = sceneGameSceneScreens.ToDictionary(pair => pair.Element1,
                        pair => pair.Element2);
                }

                return gameSceneScreenSceneName;
            }
        }

        private Dictionary<GameSceneScreen, string> gameSceneScreenSceneName;
    }
}
