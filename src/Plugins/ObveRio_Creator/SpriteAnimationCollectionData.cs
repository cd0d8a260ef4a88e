/*
 * Data assets for sprite animation: a collection of named clips, where each clip is an ordered
 * list of frames holding a sprite, an id and a duration. Clips are looked up by name or by list
 * index. SpritePivot turns a stored pivot into normalised coordinates, dividing by the frame size
 * when the pivot was entered in pixels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Gamelogic.Extensions;
using Gamelogic.Extensions.Algorithms;
using UnityEngine;

namespace ObveRio.Creator
{
	[Serializable]
	public class SpritePivot
	{
		[SerializeField]
		private bool inPixels = false;

		[SerializeField]
		private Vector2 pivot;

		/// <summary>
		/// Example: a pixel pivot of (32, 16) on a 64 by 32 frame gives (0.5, 0.5); a pivot not in
		/// pixels is returned unchanged.
		/// </summary>
		public Vector2 GetPivot(float frameWidth, float frameHeight)
		{
			var tempPivot = new Vector2(pivot.x, pivot.y);
			if (inPixels)
			{
				tempPivot.x = tempPivot.x/frameWidth;
				tempPivot.y = tempPivot.y/frameHeight;
			}

			return tempPivot;
		}
	}
	
	[Serializable]
	public class OptionalSpritePivot : Optional<SpritePivot>
	{
		
	}
	
	[CreateAssetMenu(fileName = "SpriteAnimationData", menuName = "Creator/Sprite Animation Data")]
	public class SpriteAnimationCollectionData : SGScriptableObject
	{
		[SerializeField]
		private TextAsset jsonDefinition = null;

		[SerializeField]
		private Texture spriteSheet = null;

		[SerializeField]
		[Positive]
		private int pixelsPerUnit = 1;

		[SerializeField]
		private OptionalSpritePivot pivot = null;

		[SerializeField]
		private bool alphaIsTransparency = false;

		[SerializeField]
		private bool readAndWriteEnable = false;
		
		[SerializeField]
		private List<SpriteAnimationData> animations = null;

		public ReadOnlyCollection<string> GenerateAnimationsIDs()
		{
			// Builds a new read-only list on each call, in the same order that GetClipNameAt uses.
			return animations.Select(animation => animation.Name).ToList().AsReadOnly();
		}

		public bool HasAnimationClip(string clipName)
		{
			return animations.Any(animation => animation.Name == clipName);
		}

		public SpriteAnimationData GetAnimationClip(string clipName)
		{
			// A missing name throws an InvalidOperationException that names the clip; when names
			// repeat, the first match wins.
			if (animations.All(animation => animation.Name != clipName))
			{
				throw new InvalidOperationException("This sprite animator doesn't have the animation '" + clipName + "'");
			}

			return animations.First(animation => animation.Name == clipName);
		}
        
        public int CountClips()
        {
            return animations.Count;
        }
    
        public string GetClipNameAt(int index)
        {
            return animations[index].Name;
        }

		public OptionalSpritePivot GetSpritePivot()
		{
			return pivot;
		}
	}

	[Serializable]
	public class SpriteAnimationData
	{
		[SerializeField]
		private string name;

		[SerializeField]
		private int from;

		[SerializeField]
		private int to;

		/// <summary>
		/// Frames in playback order; SpriteAnimator steps through them by index.
		/// </summary>
		[SerializeField]
		private List<SpriteData> sprites;

		public SpriteAnimationData(string name, int from, int to, List<SpriteData> sprites)
		{
			this.name = name;
			this.from = from;
			this.to = to;
			this.sprites = sprites;
		}

		public string Name
		{
			get { return name; }
		}

		public int From
		{
			get { return from; }
		}

		public int To
		{
			get { return to; }
		}

		public int TotalSprites
		{
			get { return sprites.Count; }
		}

		public SpriteData GetSpriteData(int index)
		{
			return sprites[index];
		}

		public Sprite GetSprite(int index)
		{
			return sprites[index].Sprite;
		}

		/// <summary>
		/// Sum of the frame durations: three frames of 0.1, 0.1 and 0.2 give 0.4.
		/// </summary>
		public float GetTotalDuration()
		{
			return sprites.Sum(sprite => sprite.Duration);
		}

		public float GetFrameDuration(int index)
		{
			return sprites[index].Duration;
		}
	}
	
	/// <summary>
	/// EffectsAnimationCollectionData uses Id as an index into its effects list. SpriteAnimator
	/// adds Duration to Unity's clock, so Duration is in seconds.
	/// </summary>
	[Serializable]
	public class SpriteData
	{
		[SerializeField]
		[ReadOnly]
		private int id;

		[SerializeField]
		private Sprite sprite;

		[SerializeField]
		private float duration;

		public SpriteData(int id, Sprite sprite, float duration)
		{
			this.id = id;
			this.sprite = sprite;
			this.duration = duration;
		}

		public int Id
		{
			get { return id; }
		}

		public Sprite Sprite
		{
			get { return sprite; }
		}

		public float Duration
		{
			get { return duration; }
		}
	}
}
