using UnityEngine;

namespace ObveRio.Creator
{
    /// <summary>
    /// Moves its object on the screen pixel grid of the PixelPerfect settings: positions set through it are
    /// snapped in x and y (z is kept as given, depth is not on the grid).
    /// </summary>
    public class PixelPerfectTransform : SGMonoBehaviour
    {
        //**************************************************
        // PROPERTIES
        //**************************************************

        public Transform UnityTransform => transform;

        public Vector3 Position
        {
            get { return transform.position; }
            set { transform.position = SnapToPixelGrid(value); }
        }

        public Vector3 LocalPosition
        {
            get { return transform.localPosition; }
            set { transform.localPosition = SnapToPixelGrid(value); }
        }

        //**************************************************
        // METHODS
        //**************************************************

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            transform.SetParent(parent, worldPositionStays);
        }

        private static Vector3 SnapToPixelGrid(Vector3 position)
        {
            var pixelPosition = Settings<PixelPerfect>.Instance.WorldPositionToScreenPixel(position);
            return new Vector3(pixelPosition.x, pixelPosition.y, position.z);
        }
    }
}
