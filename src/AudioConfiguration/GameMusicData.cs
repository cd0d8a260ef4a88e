/*
 * A ScriptableObject asset that holds a list of song entries, each pairing an optional intro and a
 * body Koreography with playback flags. Per-song names are derived from one base name, so an entry
 * with an intro exposes separate "-Intro" and "-Body" names while an entry without one uses the
 * base name for the body. Consumers read the list through MusicalOptions; nothing here validates
 * entries.
 */
using System.Collections.Generic;
using Gamelogic.Extensions;
using SonicBloom.Koreo;
using UnityEngine;
using ObveRio.Creator;

namespace ObveRio.LinkedMask.AudioConfiguration
{
    /// <summary>
    /// Adds a menu entry for creating this asset in the Unity editor under the given path, with the
    /// given default file name.
    /// </summary>
    [CreateAssetMenu(fileName = "GameMusicData", menuName = "Linked Mask/Audio/Game Music Data")]
    public class GameMusicData : SGScriptableObject
    {
        #region Object pairs

        [SerializeField] private List<KoreographerMusicData> musicalOptions;

        #endregion

        #region Accessors

        /// <summary>
        /// Returns the serialized list itself, so changes callers make to it change the asset's
        /// data.
        /// </summary>
        public List<KoreographerMusicData> MusicalOptions
        {
            get => musicalOptions;
        }

        #endregion
        
        #region Inner classes

        [System.Serializable]
        public class KoreographerMusicData
        {
            #region General configuration
            
            [Header("Configuration")]
            [SerializeField] private string songName;
            [SerializeField] private bool useIntro = false;
            /// <summary>
            /// Stored and exposed as-is; the EventID attribute only affects how the field is
            /// edited.
            /// </summary>
            [SerializeField, EventID] private string endOfIntroEventID;
            [SerializeField] private bool loopBody = false;

            #endregion
            
            #region Song Parts

            [Header("Song parts")]
            [SerializeField] private Koreography intro;
            [SerializeField] private Koreography body;

            #endregion

            #region Accessors

            public bool UseIntro
            {
                get => useIntro;
            }
            
            public string EndOfIntroEventID
            {
                get => endOfIntroEventID;
            }
            
            public bool LoopBody
            {
                get => loopBody;
            }
            
            public Koreography Intro
            {
                get => intro;
            }

            /// <summary>
            /// With an intro and songName "Theme" this gives "Theme-Intro"; without an intro it
            /// gives an empty string.
            /// </summary>
            public string IntroSongName
            {
                get => useIntro ? $"{songName}-Intro" :  string.Empty;
            }
            
            public Koreography Body
            {
                get => body;
            }
            
            /// <summary>
            /// With an intro and songName "Theme" this gives "Theme-Body"; without one the body
            /// uses "Theme" unchanged, so the body's name depends on useIntro as well.
            /// </summary>
            public string BodySongName
            {
                get => useIntro ?  $"{songName}-Body" : songName;
            }
            
            #endregion
        }

        /// <summary>
        /// Closes Optional&lt;Koreography&gt; over a concrete, serializable class with no members
        /// of its own.
        /// </summary>
        [System.Serializable]
        public class OptionalKoreography : Optional<Koreography>
        {
        }
        #endregion
    }
}
