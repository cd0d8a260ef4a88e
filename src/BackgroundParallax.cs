/*
 * Moves a background layer by a scaled share of camera movement and, when scrolling is enabled,
 * scrolls the main texture of each listed renderer every frame. Initialize must run first: it
 * records the starting camera and layer positions, computes per-pixel texture steps and starts the
 * scroll coroutine. Until it finishes, OnEnable and OnDisable do nothing. Outside code then calls
 * UpdateParallax with the camera position. Each scroll frame also raises OnScroll with the frame's
 * world-space step.
 */
using System.Collections;
using System.Collections.Generic;
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    public class BackgroundParallax : SGMonoBehaviour
    {
        #region Delegates

        /// <summary>
        /// Receives the frame's world step, this object's world position, the first background's
        /// sprite bounds and the backgroundAmounts vector.
        /// </summary>
        public delegate void ScrollDelegate(Vector3 absoluteOffset, Vector3 spritePosition, Bounds spriteBounds,
            Vector2 size);
        
        #endregion

        #region Events

        public event ScrollDelegate OnScroll;
        
        #endregion
        
        #region Scene Objects
        
        /// <summary>
        /// Per-axis multiplier on camera movement; (0.5, 0) moves the layer half as far as the
        /// camera horizontally and not at all vertically.
        /// </summary>
        [Header("Parallax")]
        [SerializeField] Vector2 speedScale;
        [Header("Looping")]
        [SerializeField] private bool useLooping;
        [Header("Scrolling")]
        [SerializeField] private bool useScrolling;
        /// <summary>
        /// Only forwarded as the size argument of OnScroll.
        /// </summary>
        [SerializeField, ReadOnly] Vector2 backgroundAmounts;
        /// <summary>
        /// Initialize reads the sprite bounds of entry 0, so an empty list throws when scrolling is
        /// enabled.
        /// </summary>
        [SerializeField, ReadOnly] private List<SpriteRenderer> backgrounds;
        [SerializeField] private float scrollingSpeed;
        [SerializeField] Vector2 scrollDirection;
        /// <summary>
        /// Stays at DefaultShaderID until Initialize looks up "_MainTex"; ResetScrolling writes
        /// nothing while it holds that value.
        /// </summary>
        int mainTextureShaderID;
        Vector3 lastCameraPosition;
        Vector3 cameraDistance;
        [Header("Test")]
        [SerializeField, ReadOnly] private Vector3 realBackgroundLocalPosition;
        const int DefaultShaderID = -1;
        Bounds backgroundBounds;
        Vector3 backgroundSize;
        Vector2 scrollingBackgroundPixelSize;
        Vector2 scrollingBackgroundOffset;
        /// <summary>
        /// Cached so the coroutine yields the same instance every frame.
        /// </summary>
        WaitForEndOfFrame waitForEndOfFrame;
        Coroutine scrollingCoroutine;
        #endregion

        #region Properties

        public float ScrollingSpeed
        {
            get
            {
                return scrollingSpeed;
            }
            set
            {
                scrollingSpeed = value;
            }
        }
        
        public Vector2 ScrollingDirection
        {
            get
            {
                return scrollDirection;
            }
            set
            {
                scrollDirection = value;
            }
        }

        #endregion

        #region Variables

        private Vector2 backgroundUnitSize;
        [SerializeField, ReadOnly] private Vector3 startingBackgroundLocalPosition;
        private bool isInitialized;
        #endregion

        #region Methods
        
        /// <summary>
        /// Resets first, which also stops any running scroll coroutine, so calling this again
        /// restarts cleanly. Example: a 4x2-unit sprite at 16 pixels per unit is 64x32 pixels,
        /// giving texture steps of (1/64, 1/32) per pixel.
        /// </summary>
        public void Initialize(Vector3 startingCameraPosition)
        {
            ResetInternalValues();
            lastCameraPosition = startingCameraPosition;
            startingBackgroundLocalPosition = transform.localPosition;
            realBackgroundLocalPosition = startingBackgroundLocalPosition;
            
            if (useScrolling)
            {
                mainTextureShaderID = Shader.PropertyToID("_MainTex");
                backgroundBounds = backgrounds[0].sprite.bounds;
                backgroundSize = backgroundBounds.size;
                scrollingBackgroundPixelSize = Vector2.one.HadamardDiv(
                    (Vector2)(backgroundSize * Settings<PixelPerfect>.Instance.PixelsPerUnit));
                ResetScrolling();
                waitForEndOfFrame = new WaitForEndOfFrame();
                // If the object is inactive now, OnEnable starts the coroutine later, because
                // isInitialized is set just below.
                if (gameObject.activeInHierarchy)
                {
                    scrollingCoroutine = StartCoroutine(ScrollBackgrounds());
                }
            }
            isInitialized = true;
        }
        
        /// <summary>
        /// Clears isInitialized, so the enable and disable handlers stay idle until Initialize
        /// completes.
        /// </summary>
        private void ResetInternalValues()
        {
            mainTextureShaderID = DefaultShaderID;
            lastCameraPosition = Vector3.zero;
            cameraDistance = Vector3.zero;
            realBackgroundLocalPosition = Vector3.zero;
            backgroundBounds = default;
            backgroundSize = Vector3.zero;
            scrollingBackgroundPixelSize = Vector2.zero;
            scrollingBackgroundOffset = Vector3.zero;
            waitForEndOfFrame = null;
            if (scrollingCoroutine != null)
            {
                StopCoroutine(scrollingCoroutine);
            }
            scrollingCoroutine = null;
            isInitialized = false;
        }
        
        private void OnEnable()
        {
            if (!isInitialized)
            {
                return;
            }
            if (!useScrolling)
            {
                return;
            }
            scrollingCoroutine = StartCoroutine(ScrollBackgrounds());
        }

        private void OnDisable()
        {
            if (!isInitialized)
            {
                return;
            }
            if (scrollingCoroutine == null)
            {
                return;
            }
            StopCoroutine(scrollingCoroutine);
        }

        public void ResetScrolling()
        {
            scrollingBackgroundOffset = Vector3.zero;
            
            if (!useScrolling)
            {
                return;
            }
            
            foreach(var backgroundRenderer in backgrounds)
            {
                if (mainTextureShaderID == DefaultShaderID)
                {
                    continue;
                }
                
                if (!backgroundRenderer.material.HasProperty(mainTextureShaderID))
                {
                    continue;
                }
                backgroundRenderer.material.SetTextureOffset(mainTextureShaderID, scrollingBackgroundOffset);
            }
        }
        
        /// <summary>
        /// The last camera position is updated even while inactive, so reactivation does not jump
        /// by motion that happened in between. Example: a camera step of (2, 1, 0) with speedScale
        /// (0.5, 0.25) adds (1, 0.25, 0), since the cast sets z to 0.
        /// </summary>
        public void UpdateParallax(Vector3 cameraPosition)
        {
            cameraDistance = cameraPosition - lastCameraPosition;
            lastCameraPosition = cameraPosition;
            
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            realBackgroundLocalPosition +=
                cameraDistance.HadamardMul((Vector3) speedScale);

            transform.localPosition =
                Settings<PixelPerfect>.Instance.WorldPositionToScreenPixel(realBackgroundLocalPosition);
        }
        
        /// <summary>
        /// Each frame adds deltaTime × speed × per-pixel step × direction to the unsnapped texture
        /// offset. Example: speed 32, deltaTime 0.016 and direction (1, 0) add 0.512/64 = 0.008 on
        /// x. Each axis then goes through ValueToPixel before being written.
        /// </summary>
        IEnumerator ScrollBackgrounds()
        {
            while (true)
            {
                var cachedScrollingSpeed = Time.deltaTime * scrollingSpeed;
                var currentOffset = cachedScrollingSpeed *
                                    scrollingBackgroundPixelSize.HadamardMul(scrollDirection);
                scrollingBackgroundOffset += currentOffset;
                var xPixelScrolling = Settings<PixelPerfect>.Instance.ValueToPixel(
                    scrollingBackgroundOffset.x,
                    scrollingBackgroundPixelSize.x);
                var yPixelScrolling = Settings<PixelPerfect>.Instance.ValueToPixel(
                    scrollingBackgroundOffset.y,
                    scrollingBackgroundPixelSize.y);
                var pixelScrollingOffset = new Vector2(xPixelScrolling, yPixelScrolling);

                // Unlike ResetScrolling, this loop does not check whether each material has the
                // property.
                foreach(var backgroundRenderer in backgrounds)
                {
                    backgroundRenderer.material.SetTextureOffset(mainTextureShaderID, pixelScrollingOffset);
                }

                if (OnScroll != null)
                {
                    // The (-1, -1, 0) factor flips the sign of the direction: raising a texture
                    // offset moves the shown image the opposite way. The reported step uses the
                    // unsnapped per-frame amount.
                    var worldDirection = Vector3.down + Vector3.left;
                    var absoluteOffset = cachedScrollingSpeed *
                                         Settings<PixelPerfect>.Instance.PixelSize *
                                         worldDirection.HadamardMul((Vector3)scrollDirection);
                    OnScroll.Invoke(absoluteOffset, transform.position, backgroundBounds, backgroundAmounts);
                }

                // Waits until the end of the frame, so the loop body runs once per frame.
                yield return waitForEndOfFrame;
            }
        }

        /// <summary>
        /// Puts the texture offsets back to zero before the coroutine is stopped.
        /// </summary>
        private void OnDestroy()
        {
            if (useScrolling)
            {
                ResetScrolling();
            }
            if (scrollingCoroutine != null)
            {
                StopCoroutine(scrollingCoroutine);
            }
        }

        #endregion
    }
}
