/*
 * Turns an object entering this trigger on one of the configured layers into a checkpoint report:
 * the event carries this area's priority, respawn position, camera boundaries and facing, and the
 * optional animation then plays its activation. The collider is switched off in Awake and back on
 * only by Initialize, so the area reports nothing until its owner has subscribed and called
 * Initialize.
 */
using Gamelogic.Extensions;
using ObveRio.LinkedMask.Test;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    [RequireComponent(typeof(Collider2D))]
    public class CheckpointArea : ObveRio.Creator.SGMonoBehaviour
    {
        /// <summary>
        /// Sent with every report; the controller's handler rejects reports whose priority is lower
        /// than the current checkpoint's.
        /// </summary>
        [SerializeField, NonNegative]
        private int priority;
        [SerializeField]
        private LayerMask detectForAttackLayerMask;
        [SerializeField]
        private Transform playerStartingPosition;
        [SerializeField]
        private TestPixelPerfectCamera2DNumericBoundaries startingCamera2DNumericBoundaries;
        [SerializeField]
        private bool respawnFacingLeft;
        [SerializeField]
        private OptionalCheckpointAnimation checkpointAnimation;

        // Helper Properties:
        private Creator.PixelPerfectBoxCollider2D boxCollider2D;

        public Creator.PixelPerfectBoxCollider2D BoxCollider2D
        {
            get
            {
                // Looked up on first access and cached, so Awake can use it before anything else
                // has touched the component.
                if (boxCollider2D == null)
                {
                    boxCollider2D = GetComponent<Creator.PixelPerfectBoxCollider2D>();
                }

                return boxCollider2D;
            }
        }

        // Events:
        public event EnterCheckpointDelegate OnEnterCheckpoint;

        // Unity's methods:
        public void Awake()
        {
            BoxCollider2D.Disable();
        }

        // Methods:
        public void Initialize()
        {
            BoxCollider2D.Enable();

            if (checkpointAnimation.UseValue) checkpointAnimation.Value.Initialize();
        }

        private void OnTriggerEnter2D(Collider2D collider)
        {
            // Returns when the entering object's layer bit is not in the mask: for layer 8 the bit
            // is 256, and OR-ing 256 into a mask that already holds it leaves the mask equal, so
            // only then does execution continue.
            if (detectForAttackLayerMask != (detectForAttackLayerMask | (1 << collider.gameObject.layer)))
                return;

            // Select this one as the new closest checkpoint:
            OnEnterCheckpoint(priority, playerStartingPosition.position, startingCamera2DNumericBoundaries, respawnFacingLeft);

            // The animation is activated after the event, so it plays whether or not the
            // controller accepted this checkpoint.
            if (checkpointAnimation.UseValue) checkpointAnimation.Value.ActivateCheckpoint();
        }

        public delegate void EnterCheckpointDelegate(int priority, Vector3 playerStartingPosition, TestPixelPerfectCamera2DNumericBoundaries startingCamera2DNumericBoundaries, bool respawnFacingLeft);
    }
}
