using System.Collections;
using UnityEngine;

namespace ObveRio.Creator
{
    /// <summary>
    /// Wraps the object's Rigidbody2D. While pixel perfect, after every physics step the body is put on the
    /// screen pixel grid and the sub-pixel part of its movement is kept for the next step, so a slow or
    /// off-grid velocity still moves it whole pixels at the right average speed.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public class PixelPerfectRigidbody2D : SGMonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [SerializeField] private bool isUsingPixelPerfect = true;

        private Rigidbody2D unityRigidbody2D;
        private Vector2 pixelRemainder;
        private Coroutine snapCoroutine;

        //**************************************************
        // PROPERTIES
        //**************************************************

        public Rigidbody2D UnityRigidbody2D
        {
            get
            {
                if (unityRigidbody2D == null)
                {
                    unityRigidbody2D = GetComponent<Rigidbody2D>();
                }

                return unityRigidbody2D;
            }
        }

        public bool IsUsingPixelPerfect
        {
            get { return isUsingPixelPerfect; }
            set { isUsingPixelPerfect = value; }
        }

        public Vector2 Velocity
        {
            get { return UnityRigidbody2D.velocity; }
            set { UnityRigidbody2D.velocity = value; }
        }

        public Vector3 Position
        {
            get { return transform.position; }
            set
            {
                transform.position = value;
                UnityRigidbody2D.position = value;
            }
        }

        //**************************************************
        // METHODS
        //**************************************************

        private void OnEnable()
        {
            snapCoroutine = StartCoroutine(SnapAfterEveryPhysicsStep());
        }

        private void OnDisable()
        {
            if (snapCoroutine != null)
            {
                StopCoroutine(snapCoroutine);
                snapCoroutine = null;
            }
        }

        /// <summary>
        /// Moves the body to the position in the next physics step (on the pixel grid while pixel perfect).
        /// </summary>
        public void MovePosition(Vector3 position)
        {
            UnityRigidbody2D.MovePosition(isUsingPixelPerfect ? (Vector2)ToScreenPixel(position) : (Vector2)position);
        }

        public void ResetPixelRemainder()
        {
            pixelRemainder = Vector2.zero;
        }

        private IEnumerator SnapAfterEveryPhysicsStep()
        {
            var waitForFixedUpdate = new WaitForFixedUpdate();

            while (true)
            {
                yield return waitForFixedUpdate;

                if (isUsingPixelPerfect)
                {
                    SnapToPixelGrid();
                }
            }
        }

        private void SnapToPixelGrid()
        {
            var position = transform.position;
            var exactPosition = new Vector3(position.x + pixelRemainder.x, position.y + pixelRemainder.y, position.z);
            var pixelPosition = ToScreenPixel(exactPosition);

            pixelRemainder = exactPosition - pixelPosition;

            if (pixelPosition == position)
            {
                return;
            }

            transform.position = pixelPosition;
            UnityRigidbody2D.position = pixelPosition;
        }

        private static Vector3 ToScreenPixel(Vector3 position)
        {
            var pixelPosition = Settings<PixelPerfect>.Instance.WorldPositionToScreenPixel(position);
            return new Vector3(pixelPosition.x, pixelPosition.y, position.z);
        }
    }
}
