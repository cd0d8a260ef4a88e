/*
 * Holds the player-adjustable settings for gameplay, controls, audio and video as a
 * Unity-serializable object, with one private field per setting and a pass-through property for
 * each. Two constructors give either the defaults or a field-by-field copy of another instance. A
 * few read-only properties turn the stored values into the forms other code uses: a pixel
 * resolution, a vsync count and volume factors from 0 to 1.
 */
using System;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    /// <summary>
    /// Marked Serializable so Unity can store it inside other serialized objects and show the
    /// Header groups in the Inspector.
    /// </summary>
    [Serializable]
    public class GameConfigurationData
    {
        [Header("Gameplay")]
        [SerializeField]
        private bool showDeathCounter;

        [SerializeField]
        private GameLanguage gameLanguage;

        [SerializeField]
        private bool screenShake;

        [SerializeField]
        private bool showAchievements;

        [SerializeField]
        private GameFont gameFont;

        [Header("Controls")]
        [SerializeField]
        private bool swapAccept;

        [SerializeField]
        private bool rumble;

        [Header("Audio")]
        [SerializeField]
        private bool mute;

        /// <summary>
        /// The Range attributes limit values only in the Inspector; the setters below store
        /// whatever int they receive, so the 0 to 100 range is not enforced in code.
        /// </summary>
        [SerializeField, Range(0, 100)]
        private int masterVolume;

        [SerializeField, Range(0, 100)]
        private int musicVolume;

        [SerializeField, Range(0, 100)]
        private int soundVolume;


        [Header("Video")]
        [SerializeField]
        private bool isFullScreen;

        /// <summary>
        /// Window scale multiplies the 384 by 216 base size in GameResolution; the Inspector allows
        /// 1 to 5.
        /// </summary>
        [SerializeField, Range(1, 5)]
        private int windowScale;

        [SerializeField]
        private bool isVSync;

        /// <summary>
        /// Defaults: every toggle off, English, pixel font, every volume at 100, and windowed at
        /// scale 1, which gives a 384 by 216 resolution.
        /// </summary>
        public GameConfigurationData()
        {
            // Gameplay
            showDeathCounter = false;
            gameLanguage = GameLanguage.English;
            screenShake = false;
            showAchievements = false;
            gameFont = GameFont.Pixel;

            // Controls
            swapAccept = false;
            rumble = false;

            // Audio
            mute = false;
            masterVolume = 100;
            musicVolume = 100;
            soundVolume = 100;

            // Video
            isFullScreen = false;
            windowScale = 1;
            isVSync = false;
        }

        /// <summary>
        /// Copies every setting from another instance, so the copy can be edited without touching
        /// the source; a null argument throws on the first field read.
        /// </summary>
        public GameConfigurationData(GameConfigurationData gameConfigurationData)
        {
            // Gameplay
            showDeathCounter = gameConfigurationData.showDeathCounter;
            gameLanguage = gameConfigurationData.gameLanguage;
            screenShake = gameConfigurationData.screenShake;
            showAchievements = gameConfigurationData.showAchievements;
            gameFont = gameConfigurationData.gameFont;

            // Controls
            swapAccept = gameConfigurationData.swapAccept;
            rumble = gameConfigurationData.rumble;

            // Audio
            mute = gameConfigurationData.mute;
            masterVolume = gameConfigurationData.masterVolume;
            musicVolume = gameConfigurationData.musicVolume;
            soundVolume = gameConfigurationData.soundVolume;

            // Video
            isFullScreen = gameConfigurationData.isFullScreen;
            windowScale = gameConfigurationData.windowScale;
            isVSync = gameConfigurationData.IsVSync;
        }

        public bool ShowDeathCounter
        {
            get => showDeathCounter;
            set => showDeathCounter = value;
        }

        public GameLanguage GameLanguage
        {
            get => gameLanguage;
            set => gameLanguage = value;
        }

        public bool ScreenShake
        {
            get => screenShake;
            set => screenShake = value;
        }

        public bool ShowAchievements
        {
            get => showAchievements;
            set => showAchievements = value;
        }

        public GameFont GameFont
        {
            get => gameFont;
            set => gameFont = value;
        }

        public bool SwapAccept
        {
            get => swapAccept;
            set => swapAccept = value;
        }

        public bool Rumble
        {
            get => rumble;
            set => rumble = value;
        }

        public bool Mute
        {
            get => mute;
            set => mute = value;
        }

        public int MasterVolume
        {
            get => masterVolume;
            set => masterVolume = value;
        }

        public int MusicVolume
        {
            get => musicVolume;
            set => musicVolume = value;
        }

        public int SoundVolume
        {
            get => soundVolume;
            set => soundVolume = value;
        }

        public bool IsFullScreen
        {
            get => isFullScreen;
            set => isFullScreen = value;
        }

        public int WindowScale
        {
            get => windowScale;
            set => windowScale = value;
        }

        public bool IsVSync
        {
            get => isVSync;
            set => isVSync = value;
        }

        /// <summary>
        /// Full screen ignores windowScale and uses the largest scale, 5: 384*5 by 216*5 gives 1920
        /// by 1080. Windowed at scale 2 gives 768 by 432. The 16:9 ratio holds at every scale.
        /// </summary>
        public Vector2Int GameResolution
        {
            get
            {
                var scale = isFullScreen ? 5 : windowScale;

                return new Vector2Int
                {
                    x = 384 * scale,
                    y = 216 * scale
                };
            }
        }

        /// <summary>
        /// Maps the vsync toggle to a count of 1 when on and 0 when off.
        /// </summary>
        public int VSyncCount => isVSync ? 1 : 0;

        /// <summary>
        /// Converts a 0 to 100 volume into a 0 to 1 factor, so 75 becomes 0.75; dividing by the
        /// float 100f avoids integer division, which would give 0.
        /// </summary>
        public float MasterVolumeFactor => masterVolume / 100f;

        public float MusicVolumeFactor => musicVolume / 100f;

        public float SoundVolumeFactor => soundVolume / 100f;
    }
}
