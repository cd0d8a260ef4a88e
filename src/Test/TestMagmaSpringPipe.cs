/*
 * Links two optional triggers to the player's magma-pipe transitions. Entering the exit trigger
 * turns the player into the magma spring and moves it toward exitFinalPosition; entering the enter
 * trigger moves it from the initial to the final enter position in the configured direction.
 * Initialize must run to subscribe, and only triggers whose UseValue is set are hooked up.
 */
using UnityEngine;
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;

#pragma warning disable RCS1036 // Remove unnecessary blank line

namespace ObveRio.LinkedMask.Test
{
    public class TestMagmaSpringPipe : MonoBehaviour
    {
        #region Fields

        #region SerializedField

        [SerializeField] private OptionalOnTrigger2DAction exitPipeTrigger;
        [SerializeField] private OptionalOnTrigger2DAction enterPipeTrigger;
        [SerializeField] private Collider2D pipeCollider;

        [Header("If Exit Pipe")]
        [SerializeField] private Transform exitFinalPosition;

        [Header("If Enter Pipe")]
        [SerializeField] private Creator.Extensions.VectorExtensions.Vector2Directions direction;
        [SerializeField] private Transform enterPipeInitialPosition;
        [SerializeField] private Transform enterPipeFinalPosition;
        #endregion SerializedField

        #endregion Fields

        #region Methods

        public void Initialize()
        {
            if (exitPipeTrigger.UseValue)
            {
                exitPipeTrigger.Value.OnTriggerEnter += ExitMagmaPipe;
            }

            if (enterPipeTrigger.UseValue)
            {
                enterPipeTrigger.Value.OnTriggerEnter += EnterMagmaPipe;
            }
        }

        private void ExitMagmaPipe()
        {
            // The Player is found on the entering collider's object or one of its parents.
            var player = exitPipeTrigger.Value.ObjectCollider.GetComponentInParent<Player>();
            player.ChangeToMagmaSpring();
            player.ExitMagmaPipe(exitFinalPosition.position, pipeCollider);
        }

        private void EnterMagmaPipe()
        {
            // The search starts from the collider's parent transform, so a Player on the
            // collider's own object is not found.
            var player = enterPipeTrigger.Value.ObjectCollider.transform.parent.GetComponentInParent<Player>();
            player.EnterMagmaPipe(enterPipeInitialPosition.position, enterPipeFinalPosition.position, direction.GetDirection(), pipeCollider);
        }

        #endregion Methods
    }
}
