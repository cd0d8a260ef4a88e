/*
 * Scrolls the textures of several sprite renderers in pixel-sized steps, each at its own speed
 * along one shared direction. Awake works out, for each sprite, the texture offset that one sprite
 * pixel covers. Update grows each offset by speed times that step and writes it through
 * ValueToPixel as the main texture offset. OnDestroy returns every offset to zero.
 */
using System.Collections.Generic;
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// Pairs a renderer (Element1) with its scroll speed (Element2) as a concrete serializable type
    /// for the inspector list.
    /// </summary>
    [System.Serializable]
    public class PairSpriteRendererFloat : Pair<SpriteRenderer, float>
    {
        public PairSpriteRendererFloat(SpriteRenderer spriteRenderer, float speed) : base(spriteRenderer, speed)
        {
        }
    }
    
    public class TestSpriteScrollingBackgrounds : SGMonoBehaviour
    {
        [SerializeField] private List<PairSpriteRendererFloat> backgrounds;
        
        [SerializeField] private Vector2 scrollDirection;

        private Vector2[] scrollingBackgroundPixelSize;
        private Vector2[] scrollingBackgroundOffset;

        private void Awake()
        {
            scrollingBackgroundPixelSize = new Vector2[backgrounds.Count];
            scrollingBackgroundOffset = new Vector2[backgrounds.Count];
            
            for (int i = 0; i < backgrounds.Count; i++)
            {
                // One over the sprite's size in pixels. A sprite 4 units wide at 16 pixels per
                // unit is 64 pixels, giving an X step of 1/64 of the texture.
                scrollingBackgroundPixelSize[i] = Vector2.one.HadamardDiv(backgrounds[i].Element1.sprite.bounds.size * Settings<PixelPerfect>.Instance.PixelsPerUnit);
                scrollingBackgroundOffset[i] = Vector2.zero;
            }
        }

        private void Update()
        {
            for (int i = 0; i < backgrounds.Count; i++)
            {
                // increment the offset
                scrollingBackgroundOffset[i] += Time.deltaTime * backgrounds[i].Element2 * scrollingBackgroundPixelSize[i].HadamardMul(scrollDirection);

                // set the offset for the main texture
                float xValue = Settings<PixelPerfect>.Instance.ValueToPixel(scrollingBackgroundOffset[i].x, scrollingBackgroundPixelSize[i].x);
                // Each axis is converted with its own one-pixel step. Since the offset grows by
                // speed times that step every second, speed 32 along (1, 0) with a 1/64 step moves
                // X by half the texture each second.
                float yValue = Settings<PixelPerfect>.Instance.ValueToPixel(scrollingBackgroundOffset[i].y, scrollingBackgroundPixelSize[i].y);
                Vector2 pixelPerfectOffset = new Vector2(xValue, yValue);
                backgrounds[i].Element1.material.SetTextureOffset("_MainTex", pixelPerfectOffset);
            }
        }

        private void OnDestroy()
        {
            foreach (PairSpriteRendererFloat pair in backgrounds)
            {
                pair.Element1.material.SetTextureOffset("_MainTex", Vector2.zero);
            }
        }
    }
}
