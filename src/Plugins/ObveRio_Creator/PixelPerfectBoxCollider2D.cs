/*
 * Keeps a BoxCollider2D's offset and size on the pixel grid. Each is stored both as a world value
 * and as a pixel count, and paired properties keep the two in step. The offset lives either in the
 * PixelPerfectTransform's local position or in the collider's own offset. Every offset written
 * gets a half-pixel shift toward collider2DPivot. SetSizeAndOffset builds the box from two
 * opposite corners, picks the pivot from the pixel counts, then writes Size and then Offset.
 */
using System;
using System.Linq;
using Gamelogic.Extensions;
using ObveRio.Creator.Extensions;
using UnityEngine;

namespace ObveRio.Creator
{
    [RequireComponent(typeof(BoxCollider2D), typeof(PixelPerfectTransform))]
    public class PixelPerfectBoxCollider2D : SGMonoBehaviour
    {
        [Header("Position")] [SerializeField] private Collider2DPivot collider2DPivot;
        [SerializeField] private Vector2Int pixelCenterOffset;
        [SerializeField] private bool usePositionOffset;

        [Header("Extra offset")] 
        [SerializeField] private bool usePixelSizeOffset;
        
        [Header("Size")]
        [SerializeField] private Vector2Int pixelSize;
        
        /// <summary>
        /// Because of this name, "transform" inside this class means the PixelPerfectTransform,
        /// hiding Component.transform.
        /// </summary>
        private PixelPerfectTransform transform;
        public PixelPerfectTransform Transform
        {
            get
            {
                if (transform == null)
                {
                    transform = GetComponent<PixelPerfectTransform>();
                }

                return transform;
            }
        }

        private BoxCollider2D unityBoxCollider2D;
        public BoxCollider2D UnityBoxCollider2D
        {
            get
            {
                if (unityBoxCollider2D == null)
                {
                    unityBoxCollider2D = GetComponent<BoxCollider2D>();
                }

                return unityBoxCollider2D;
            }
        }

        #region PublicPosition
        public Vector2 Offset
        {
            get
            {
                return (usePositionOffset ? Transform.LocalPosition.To2DXY() : UnityBoxCollider2D.offset);
            }

            set
            {
                // The value is snapped first and the pivot shift added afterwards, so any pivot
                // but Center leaves the result between grid lines.
                var clampedOffset = Settings<PixelPerfect>.Instance.Collider2DPivotToPixelOffset(collider2DPivot) + Settings<PixelPerfect>.Instance.WorldPositionToScreenPixel(value);
                if(usePositionOffset)
                {
                    Transform.UnityTransform.localPosition = clampedOffset;
                }
                else
                {
                    UnityBoxCollider2D.offset = clampedOffset;
                }

                // Recomputed from the written offset, pivot shift included, so it can differ from
                // the count passed to PixelOffset.
                pixelCenterOffset = Settings<PixelPerfect>.Instance.PositionToScreenPixelCount(Offset).ToVector2Int();
            }
        }

        public Vector2Int PixelOffset
        {
            get
            {
                return pixelCenterOffset;
            }
            set
            {
                pixelCenterOffset = value;
                Offset = pixelCenterOffset.ToVector2() * Settings<PixelPerfect>.Instance.PixelSize;
            }
        }
        #endregion

        #region PublicSize
        public Vector2 Size
        {
            get
            {
                return UnityBoxCollider2D.size;
            }
            set
            {
                // Cast to Vector3 so it can be subtracted from the snapped position; z is dropped
                // when assigned to size.
                var sizeOffset = (Vector3)(usePixelSizeOffset ? Vector2.one * Settings<PixelPerfect>.Instance.PixelSize : Vector2.zero);

                UnityBoxCollider2D.size = Settings<PixelPerfect>.Instance.WorldPositionToScreenPixel(value) - sizeOffset;
                // Counted from the value before the one-pixel reduction. (0.05, 0.03) at 0.01 with
                // usePixelSizeOffset gives size (0.04, 0.02) and counts (5, 3).
                pixelSize = Settings<PixelPerfect>.Instance.PositionToScreenPixelCount(value).ToVector2Int();
            }
        }

        public Vector2Int PixelSize
        {
            get
            {
                return pixelSize;
            }
            set
            {
                pixelSize = value;
                Size = pixelSize.ToVector2() * Settings<PixelPerfect>.Instance.PixelSize;
            }
        }
        #endregion

        public Bounds Bounds => UnityBoxCollider2D.bounds;
        /// <summary>
        /// World-space rectangle built from the collider's bounds.
        /// </summary>
        public Rect Rectangle => new Rect(Bounds.min, Bounds.size);

        #region ExecutionMethods
        public bool IsEnable => UnityBoxCollider2D.enabled;

        public void Enable()
        {
            UnityBoxCollider2D.enabled = true;
        }

        public void Disable()
        {
            UnityBoxCollider2D.enabled = false;
        }

        public void SetSizeAndOffset(EffectData effectData)
        {
            if (effectData.keyPositions.Count <= 0)
            {
                Disable();
                return;
            }
            Enable();
            var firstPosition = effectData.keyPositions.First();
            // A key counts as the opposite corner when it differs from the first in both x and y.
            // Keys on one line, or a single point, disable the collider.
            Func<Vector2, bool> isOppositeCorner = position => firstPosition.x != position.x && firstPosition.y != position.y;
            if (!effectData.keyPositions.Any(isOppositeCorner))
            {
                Disable();
                return;
            }
            var secondPosition = effectData.keyPositions.First(isOppositeCorner);
            
            // Reset to Center so the overload changes it only when the pixel counts call for it.
            collider2DPivot = Collider2DPivot.Center;

            SetSizeAndOffset(firstPosition, secondPosition, effectData.spriteHeight, effectData.pivot);
        }

        public void SetSizeAndOffset(Vector2 firstPosition, Vector2 secondPosition, float spriteHeight, Vector2 pivot)
        {
            // Only the y part is used, to lower the box by the pivot's share of the sprite height.
            var pivotHeightVectorCount = pivot * spriteHeight;

            // Height is signed and includes the row at secondPosition. First (0, 0) and second
            // (0.04, 0.02) at pixel size 0.01 give size (0.04, 0.03).
            var colliderSize = new Vector2
            (
                Mathf.Abs(firstPosition.x - secondPosition.x),
                secondPosition.y + Settings<PixelPerfect>.Instance.PixelSize - firstPosition.y
            );

            // Midpoint raised by half a pixel; the same corners give (0.02, 0.015) before the
            // pivot height is subtracted.
            var colliderOffset = (firstPosition + secondPosition).To3DXY().WithIncY(Settings<PixelPerfect>.Instance.PixelSize) / 2f;
            colliderOffset = colliderOffset.WithIncY(-pivotHeightVectorCount.y);
            
            // The (int) cast truncates the pixel counts.
            var isPairY = SGMathf.IsPair((int)(colliderSize.y / Settings<PixelPerfect>.Instance.PixelSize));
            var isPairX = SGMathf.IsPair((int)(colliderSize.x / Settings<PixelPerfect>.Instance.PixelSize));

            // When IsPair holds for both counts the pivot keeps its current value, which is Center
            // when called from the EffectData overload.
            if (!isPairX && !isPairY)
            {
                collider2DPivot = Collider2DPivot.TopRight;
            }
            else if (!isPairX)
            {
                collider2DPivot = Collider2DPivot.Right;
            }
            else if (!isPairY)
            {
                collider2DPivot = Collider2DPivot.Top;
            }

            Size = colliderSize;
            Offset = colliderOffset;
        }
        #endregion
    }
}
