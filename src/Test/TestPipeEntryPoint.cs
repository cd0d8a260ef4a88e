/*
 * Marks a pipe opening. Its trigger area raises OnPlayerEnter with the entrance direction, this
 * position, the objective's position, the pipe collider and the exit-only flag, and raises
 * OnPlayerExit with the direction when the area is left. As an IResettable, it records at save
 * time whether its trigger collider was disabled, and it re-enables exit-only entries on reset.
 */
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;

namespace ObveRio.LinkedMask.Test
{
    public class TestPipeEntryPoint : SGMonoBehaviour, IResettable
    {
        public delegate void EnterPipeDelegate(Vector2 entranceDirection, Vector3 entrancePosition, Vector3 exitPosition, Collider2D pipeCollider, bool isExitOnly);

        public event EnterPipeDelegate OnPlayerEnter;

        public delegate void ExitPipeDelegate(Vector2 entranceDirection);

        public event ExitPipeDelegate OnPlayerExit;

        
        #region Private fields

        [SerializeField]
        private OnTrigger2DAction visionField;

        [SerializeField]
        private VectorExtensions.Vector2Directions direction;

        [SerializeField]
        private Transform audioPoint;

        [SerializeField]
        private Collider2D pipeCollider;

        [SerializeField]
        private Transform objective;

        [SerializeField]
        private bool isExitOnly;
        
        /// <summary>
        /// Set once SaveState sees the trigger disabled and never cleared here, so later resets
        /// leave that trigger alone.
        /// </summary>
        private bool isDeactivated;
        #endregion


        #region Unity callback functions

        private void Start()
        {
            visionField.OnTriggerEnter += TriggerEnterHandler;
            visionField.OnTriggerExit += TriggerExitHandler;
        }
        #endregion

        #region Private methods

        private void TriggerEnterHandler()
        {
            OnPlayerEnter.Invoke(direction.GetDirection(), transform.position, objective.position, pipeCollider, isExitOnly);
        }

        private void TriggerExitHandler()
        {
            OnPlayerExit.Invoke(direction.GetDirection());
        }
        
        #endregion

        public void SaveState()
        {
            if (!visionField.Collider2D.enabled)
            {
                isDeactivated = true;
            }
        }

        public void ResetState()
        {
            // Only exit-only points that were still active at the last save get their trigger
            // re-enabled; other points are left as they are.
            if (isExitOnly && !isDeactivated)
            {
                visionField.Collider2D.enabled = true;
            }
        }

        public void ActivateState()
        {
            
        }
    }
}
