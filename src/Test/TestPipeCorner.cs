/*
 * Reports a pipe corner. When its trigger area fires, OnPlayerEnter receives the two configured
 * directions as vectors plus the corner's world position. Start must run before the trigger can
 * reach the handler.
 */
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestPipeCorner : SGMonoBehaviour
    {
        #region Public Events

        public delegate void EnterPipeCornerDelegate(Vector2 firstDirection, Vector2 secondDirection, Vector3 pipePosition);

        public event EnterPipeCornerDelegate OnPlayerEnter;
        #endregion

        #region Private Fields

        [SerializeField]
        private OnTrigger2DAction visionField;

        [SerializeField]
        private VectorExtensions.Vector2Directions direction1;

        [SerializeField]
        private VectorExtensions.Vector2Directions direction2;

        #endregion

        #region Unity callback

        private void Start()
        {
            visionField.OnTriggerEnter += TriggerEnterHandler;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// The directions are converted with GetDirection on every trigger, and direction1 is
        /// always passed first.
        /// </summary>
        private void TriggerEnterHandler()
        {
            OnPlayerEnter.Invoke(direction1.GetDirection(), direction2.GetDirection(), transform.position);
        }
        #endregion
    }
}
