using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using UnityEngine;
using UnityEngine.UI;

namespace ObveRio.LinkedMask.Host
{
    /// <summary>
    /// The game's art is not here: every sprite is a blank placeholder and every clip has two blank frames.
    /// </summary>
    public static class Placeholders
    {
        public const float FrameDuration = 0.1f;

        public static Sprite BlankSprite(string name)
        {
            Sprite sprite = Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f), 16);
            sprite.name = name;
            return sprite;
        }

        public static SpriteAnimationCollectionData Clips(params string[] clipNames)
        {
            var collection = ScriptableObject.CreateInstance<SpriteAnimationCollectionData>();
            List<SpriteAnimationData> animations = clipNames.Select(clip => new SpriteAnimationData(clip, 0, 1, new List<SpriteData>
            {
                new SpriteData(0, BlankSprite(clip + "_0"), FrameDuration),
                new SpriteData(1, BlankSprite(clip + "_1"), FrameDuration)
            })).ToList();
            EngineLoop.SetSerializedField(collection, "animations", animations);
            return collection;
        }

        /// <summary>A SpriteAnimator drawn by a SpriteRenderer, or by an Image on UI objects.</summary>
        public static SpriteAnimator AddSpriteAnimator(GameObject gameObject, bool onCanvas, params string[] clipNames)
        {
            if (onCanvas)
            {
                gameObject.AddComponent<RectTransform>();
                gameObject.AddComponent<Image>();
            }
            else
            {
                gameObject.AddComponent<SpriteRenderer>();
            }
            var visual = gameObject.AddComponent<VisualSpriteAnimatorImplementation>();
            var animator = gameObject.AddComponent<SpriteAnimator>();
            EngineLoop.SetSerializedField(animator, "visualSpriteAnimatorImplementation", visual);
            EngineLoop.SetSerializedField(animator, "spriteAnimationCollection", Clips(clipNames));
            return animator;
        }

        public static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        public static T Child<T>(GameObject parent, string name) where T : Component
        {
            return Child(parent, name).AddComponent<T>();
        }

        public static AudioClip Clip(string name, float seconds)
        {
            return AudioClip.Create(name, (int)(seconds * 44100), 2, 44100, false);
        }
    }
}
