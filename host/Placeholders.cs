/*
 * Builds blank game content in code: blank sprites, two-frame sprite clips, sprite animators,
 * child objects, silent audio clips, Koreography songs with beat events, and music data. Assets
 * the game would serialize are put together by writing their serialized fields by name through
 * EngineLoop.SetSerializedField. Clip lengths and beat positions both use MusicFrequency, so a
 * beat given in seconds lines up with the clip made by Clip or Song.
 */
using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using ObveRio.LinkedMask.AudioConfiguration;
using SonicBloom.Koreo;
using UnityEngine;
using UnityEngine.UI;

namespace ObveRio.LinkedMask.Host
{
    /// <summary>
    /// The game's art is not here: every sprite is a blank placeholder and every clip has two blank frames.
    /// </summary>
    public static class Placeholders
    {
        /// <summary>
        /// Each clip frame shows for 0.1 s, so a two-frame clip lasts 0.2 s.
        /// </summary>
        public const float FrameDuration = 0.1f;

        /// <summary>
        /// Samples per second for audio clips and beat positions, e.g. 2 seconds is 88200 samples.
        /// </summary>
        public const int MusicFrequency = 44100;

        public static Sprite BlankSprite(string name)
        {
            // A 16×16 texture drawn at 16 pixels per unit makes a sprite one world unit wide,
            // pivoted on its centre.
            Sprite sprite = Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f), 16);
            sprite.name = name;
            return sprite;
        }

        public static SpriteAnimationCollectionData Clips(params string[] clipNames)
        {
            var collection = ScriptableObject.CreateInstance<SpriteAnimationCollectionData>();
            // Each clip name becomes one animation with two frames named after it, e.g. "Idle"
            // gives sprites "Idle_0" and "Idle_1".
            List<SpriteAnimationData> animations = clipNames.Select(clip => new SpriteAnimationData(clip, 0, 1, new List<SpriteData>
            {
                new SpriteData(0, BlankSprite(clip + "_0"), FrameDuration),
                new SpriteData(1, BlankSprite(clip + "_1"), FrameDuration)
            })).ToList();
            // The list is written into the collection's serialized "animations" field by name.
            EngineLoop.SetSerializedField(collection, "animations", animations);
            return collection;
        }

        /// <summary>A SpriteAnimator drawn by a SpriteRenderer, or by an Image on UI objects.</summary>
        public static SpriteAnimator AddSpriteAnimator(GameObject gameObject, bool onCanvas, params string[] clipNames)
        {
            // Only one drawing component is added: VisualSpriteAnimatorImplementation uses the
            // SpriteRenderer when there is one, else the Image.
            if (onCanvas)
            {
                // The RectTransform goes on before the Image, so the object is laid out as a UI
                // element.
                gameObject.AddComponent<RectTransform>();
                gameObject.AddComponent<Image>();
            }
            else
            {
                gameObject.AddComponent<SpriteRenderer>();
            }
            var visual = gameObject.AddComponent<VisualSpriteAnimatorImplementation>();
            var animator = gameObject.AddComponent<SpriteAnimator>();
            // The animator is linked to its drawing component and to a fresh clip collection built
            // from the given names.
            EngineLoop.SetSerializedField(animator, "visualSpriteAnimatorImplementation", visual);
            EngineLoop.SetSerializedField(animator, "spriteAnimationCollection", Clips(clipNames));
            return animator;
        }

        public static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            // worldPositionStays false keeps the new child's local position, rotation and scale at
            // their defaults, so it sits on the parent's origin.
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        public static T Child<T>(GameObject parent, string name) where T : Component
        {
            return Child(parent, name).AddComponent<T>();
        }

        /// <summary>A child on the canvas: UI objects have a RectTransform.</summary>
        public static T UiChild<T>(GameObject parent, string name) where T : Component
        {
            GameObject child = Child(parent, name);
            // Added before T, so a UI component of type T is created on an object that already has
            // a RectTransform.
            child.AddComponent<RectTransform>();
            return child.AddComponent<T>();
        }

        public static AudioClip Clip(string name, float seconds)
        {
            // The length in samples per channel is truncated, e.g. 2.5 s gives 110250 samples; the
            // clip is stereo and not streamed.
            return AudioClip.Create(name, (int)(seconds * MusicFrequency), 2, MusicFrequency, false);
        }

        /// <summary>A song with no events yet: silent, of the given length.</summary>
        public static Koreography Song(string name, float seconds)
        {
            var song = ScriptableObject.CreateInstance<Koreography>();
            // The Koreography's length comes from its source clip; no tracks or events are added
            // here.
            song.SourceClip = Clip(name, seconds);
            return song;
        }

        /// <summary>One-off events at the given seconds of the song.</summary>
        public static void AddBeats(KoreographyTrack track, params float[] seconds)
        {
            foreach (float second in seconds)
            {
                // Seconds become samples by truncation, e.g. 1.5 s is sample 66150; start and end
                // are equal, so each event is one-off.
                int sample = (int)(second * MusicFrequency);
                track.AddEvent(new KoreographyEvent { StartSample = sample, EndSample = sample });
            }
        }

        /// <summary>The music data of one song: its body, and the intro played before it when one is given.</summary>
        public static GameMusicData Music(string songName, Koreography body, bool loopBody, Koreography intro = null, string endOfIntroEventID = null)
        {
            var option = new GameMusicData.KoreographerMusicData();
            EngineLoop.SetSerializedField(option, "songName", songName);
            // The intro is used only when one is given; endOfIntroEventID is stored as passed,
            // null included.
            EngineLoop.SetSerializedField(option, "useIntro", intro != null);
            EngineLoop.SetSerializedField(option, "endOfIntroEventID", endOfIntroEventID);
            EngineLoop.SetSerializedField(option, "loopBody", loopBody);
            EngineLoop.SetSerializedField(option, "intro", intro);
            EngineLoop.SetSerializedField(option, "body", body);
            var music = ScriptableObject.CreateInstance<GameMusicData>();
            // The music data holds exactly one option.
            EngineLoop.SetSerializedField(music, "musicalOptions", new List<GameMusicData.KoreographerMusicData> { option });
            return music;
        }
    }
}
