/*
 * A settings asset that defines the pixel grid from resolution, pixels per unit and zoom. It snaps
 * world values and positions onto that grid, or turns them into whole pixel counts, using the
 * chosen rounding mode. Screen methods use the zoomed pixel size and sprite methods the unzoomed
 * one. MovingPlatform and PixelPerfectBoxCollider2D read it through
 * Settings<PixelPerfect>.Instance.
 */
using Gamelogic.Extensions;
using UnityEngine;

namespace ObveRio.Creator
{
    [CreateAssetMenu(fileName = "PixelPerfectData", menuName = "Resource Data/Pixel Perfect Data")]
    public class PixelPerfect : Settings<PixelPerfect>
    {
        [SerializeField] private Tag gameplayCameraTag;
        [SerializeField] private Tag renderCameraTag;
        
        [Header("Calculations")]
        [SerializeField, ReadOnly] Vector2 aspectRatio;
        [SerializeField, ReadOnly] Vector3 renderQuadSize;
        
        [SerializeField] private Vector2 resolution = new Vector2(1920, 1080);
        [SerializeField] private float pixelsPerUnit = 100;
        [SerializeField] private float zoom = 1;
        [SerializeField] private PixelScaleMode scaleMode = PixelScaleMode.Round;

        public Vector2 Resolution => resolution;
        /// <summary>
        /// With the defaults 100 and 1 a pixel is 0.01 units; zoom 2 makes it 0.005.
        /// </summary>
        public float PixelsPerUnit => pixelsPerUnit * zoom;
        public float PixelSize => 1f / PixelsPerUnit;
        public float HalfPixelSize => PixelSize / 2;
        /// <summary>
        /// Half the resolution height in units: 1080 / 100 / 2 = 5.4 with the defaults.
        /// </summary>
        public float OrthographicSize => resolution.y / PixelsPerUnit / 2;
        /// <summary>
        /// PixelSize times PixelsPerUnit, which is 1 up to float rounding for any settings.
        /// </summary>
        public float TileSize => PixelSize * PixelsPerUnit;

        private enum PixelScaleMode : int
        {
            Floor,
            Ceil,
            Round,
        }

        #region World to Pixel Methods

        public Vector3 WorldPositionToScreenPixel(Vector3 worldPosition)
        {
            return WorldPositionToPixel(worldPosition, PixelSize);
        }

        public Vector3 WorldPositionToSpritePixel(Vector3 worldPosition)
        {
            // Multiplying by zoom cancels it. With 100 pixels per unit and zoom 2, screen pixels
            // are 0.005 units and sprite pixels 0.01.
            var pixelSize = PixelSize * zoom;
            return WorldPositionToPixel(worldPosition, pixelSize);
        }

        public float WorldValueToScreenPixel(float value)
        {
            return ValueToPixel(value, PixelSize);
        }

        public float WorldValueToSpritePixel(float value)
        {
            var pixelSize = PixelSize * zoom;
            return ValueToPixel(value, pixelSize);
        }
        #endregion

        #region Pixel Conversion Methods

        public Vector3 WorldPositionToPixel(Vector3 worldPosition, float pixelSize)
        {
            return new Vector3(
                ValueToPixel(worldPosition.x, pixelSize),
                ValueToPixel(worldPosition.y, pixelSize),
                ValueToPixel(worldPosition.z, pixelSize)
            );
        }

        public float ValueToPixel(float value, float pixelSize)
        {
            // Snaps to a multiple of pixelSize. At pixel size 0.01, 0.013 gives 0.01 under Floor
            // and Round and 0.02 under Ceil.
            switch (scaleMode)
            {
                case PixelScaleMode.Floor:
                    return Mathf.Floor(value / pixelSize) * pixelSize;
                case PixelScaleMode.Ceil:
                    return Mathf.Ceil(value / pixelSize) * pixelSize;
                case PixelScaleMode.Round:
                    return Mathf.Round(value / pixelSize) * pixelSize;
                default:
                    // Reached only if scaleMode holds a value outside the three members.
                    throw new System.ArgumentOutOfRangeException();
            }
        }
        #endregion

        #region World to Pixel Count Methods

        public Vector3 PositionToScreenPixelCount(Vector3 worldPosition)
        {
            return PositionToPixelCount(worldPosition, PixelSize);
        }

        public Vector3 PositionToSpritePixelCount(Vector3 worldPosition)
        {
            var pixelSize = PixelSize * zoom;
            return PositionToPixelCount(worldPosition, pixelSize);
        }

        public int ValueToScreenPixelCount(float value)
        {
            return ValueToPixelCount(value, PixelSize);
        }

        public int ValueToSpritePixelCount(float value)
        {
            var pixelSize = PixelSize * zoom;
            return ValueToPixelCount(value, pixelSize);
        }
        #endregion

        #region Pixel Count Methods

        public Vector3 PositionToPixelCount(Vector3 worldPosition, float pixelSize)
        {
            return new Vector3(
                ValueToPixelCount(worldPosition.x, pixelSize),
                ValueToPixelCount(worldPosition.y, pixelSize),
                ValueToPixelCount(worldPosition.z, pixelSize)
            );
        }

        public int ValueToPixelCount(float value, float pixelSize)
        {
            // Same rounding as ValueToPixel but returns the count, so 0.013 at 0.01 gives 1, or 2
            // under Ceil.
            switch (scaleMode)
            {
                case PixelScaleMode.Floor:
                    return Mathf.FloorToInt(value / pixelSize);
                case PixelScaleMode.Ceil:
                    return Mathf.CeilToInt(value / pixelSize);
                case PixelScaleMode.Round:
                    return Mathf.RoundToInt(value / pixelSize);
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
        #endregion

        #region Auxiliar Methods

        public Vector3 Collider2DPivotToPixelOffset(Collider2DPivot collider2DPivot)
        {
            // Half a pixel toward the named side; TopRight gives (0.005, 0.005, 0) at pixel size
            // 0.01. PixelPerfectBoxCollider2D adds this to every offset it sets.
            var pixelOffset = PixelSize / 2f;

            switch (collider2DPivot)
            {
                case Collider2DPivot.Center:
                    return Vector3.zero;
                case Collider2DPivot.TopLeft:
                    return (Vector3.up + Vector3.left) * pixelOffset;
                case Collider2DPivot.Top:
                    return Vector3.up * pixelOffset;
                case Collider2DPivot.TopRight:
                    return (Vector3.up + Vector3.right) * pixelOffset;
                case Collider2DPivot.Left:
                    return Vector3.left * pixelOffset;
                case Collider2DPivot.Right:
                    return Vector3.right * pixelOffset;
                case Collider2DPivot.BottomLeft:
                    return (Vector3.down + Vector3.left) * pixelOffset;
                case Collider2DPivot.Bottom:
                    return Vector3.down * pixelOffset;
                case Collider2DPivot.BottomRight:
                    return (Vector3.down + Vector3.right) * pixelOffset;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(collider2DPivot), collider2DPivot, null);
            }
        }
        #endregion
    }
}
