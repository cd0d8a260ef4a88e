/*
 * A ScriptableObject asset that keeps two serialized lists of key/AudioClip pairs, one for
 * background sounds and one for other sounds. Each accessor turns its list into a lookup keyed by
 * the string form of each pair's first element.
 */
using System.Collections.Generic;
using System.Linq;
using Gamelogic.Extensions;
using UnityEngine;
using UnityEngine.Serialization;
using ObveRio.Creator;

namespace ObveRio.LinkedMask.AudioConfiguration
{
    [CreateAssetMenu(fileName = "GameSoundData", menuName = "Linked Mask/Audio/Game Sound Data")]
    public class GameSoundData : SGScriptableObject
    {
        #region Object pairs

        [Header("File Pairs")]
        [SerializeField] private List<PairBackgroundSoundAudioClip> backgroundSoundAudioPairs;
        [SerializeField] private List<PairSoundAudioClip> soundAudioPairs;

        #endregion

        #region Accessors

        /// <summary>
        /// Builds a new dictionary on each call. Two pairs whose first elements give the same
        /// string make ToDictionary throw, and a null list throws as well.
        /// </summary>
        public Dictionary<string, AudioClip> GetBackgroundSoundAudioClips() =>
            backgroundSoundAudioPairs.ToDictionary(pair => pair.Element1.ToString(), pair => pair.Element2);
        
        public Dictionary<string, AudioClip> GetSoundAudioClips() =>
            soundAudioPairs.ToDictionary(pair => pair.Element1.ToString(), pair => pair.Element2);

        #endregion
    }
}
