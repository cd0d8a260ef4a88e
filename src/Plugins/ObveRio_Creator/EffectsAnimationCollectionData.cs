/*
 * Stores effect descriptions per sprite and hands out copies, mirrored horizontally on request.
 * GetEffectData uses the sprite's Id as an index into the list, so entry i must describe the
 * sprite with Id i.
 */
using System;
using System.Collections.Generic;
using Gamelogic.Extensions;
using UnityEngine;

namespace ObveRio.Creator
{
	[System.Serializable]
	public struct EffectData
	{
		public int id;
		public float spriteHeight;
		public float spriteWidth;
		public float contentCenter;
		public float contentWidth;
		public string clipName;
		public List<Vector2> keyPositions;
		public Vector2 pivot;

		/// <summary>
		/// Gives the copy its own keyPositions list, so mirroring the copy leaves the stored asset
		/// data unchanged.
		/// </summary>
		public EffectData Clone()
		{
			var effect = new EffectData
			{
				id = id,
				spriteHeight = spriteHeight,
				spriteWidth = spriteWidth,
				contentWidth = contentWidth,
				contentCenter = contentCenter,
				clipName = clipName,
				keyPositions = new List<Vector2>(keyPositions),
				pivot = pivot
			};

			return effect;
		}
	}
	
	[CreateAssetMenu(fileName = "EffectsAnimationCollectionData", menuName = "Creator/Effects Animation Data")]
	public class EffectsAnimationCollectionData : SGScriptableObject
	{
		[SerializeField]
		private List<EffectData> effects = null;

		public EffectData GetEffectData(SpriteData spriteData, bool mirror)
		{
			// An Id outside the list throws from the list indexer.
			var data = effects[spriteData.Id].Clone();

            //mirror all key positions in the raycast
            if(mirror)
            {
                for(int i = 0; i < data.keyPositions.Count; i++)
                {
                    var value = data.keyPositions[i];
	                // Only x is negated: (0.5, 2) becomes (-0.5, 2).
	                value = value.WithX(value.x * -1.0f);
                    data.keyPositions[i] = value;
                }
            }

            return data;
		}
	}
}
