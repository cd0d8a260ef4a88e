/*
 * Turns three trigger relays around a raid core into six enter and exit events, and plays the
 * core's directional animation. Start subscribes to the relays, picks the clip from the serialized
 * direction and converts that direction into CoreDirection. TestRaidScreenEngine listens to the
 * events to toggle the player's raid movement, input and circle. When it enables movement it calls
 * PlayRaidCoreSound.
 */
using System;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestRaidCore: SGMonoBehaviour
    {
        [SerializeField] private OnTrigger2DAction movementField;
        [SerializeField] private OnTrigger2DAction inputField;
        [SerializeField] private OnTrigger2DAction circleField;

        [SerializeField] private VectorExtensions.Vector2Directions direction;
        [SerializeField] private PixelPerfectBoxCollider2D boxCollider2D;
        [SerializeField] private PixelPerfectBoxCollider2D inputBoxCollider2D;
        [SerializeField] private PixelPerfectBoxCollider2D circleBoxCollider2D;
        [SerializeField] private float movementFieldWidth;
        [SerializeField] private float movementFieldLength;
        [SerializeField] private float inputFieldLength;
        [SerializeField] private float circleFieldLength;

        [SerializeField] private SpriteAnimator animator;

        [SerializeField] private Transform audioPoint;

        public event Action OnPlayerEnterToMoveArea;
        public event Action OnPlayerExitMoveArea;
        public event Action OnPlayerEnterInputArea;
        public event Action OnPlayerExitInputArea;
        public event Action OnPlayerEnterCircleArea;
        public event Action OnPlayerExitCircleArea;

        /// <summary>
        /// Set once in Start from the serialized direction, so reading it before Start gives the
        /// default zero vector.
        /// </summary>
        public Vector2 CoreDirection { get; private set; }

        private void Start()
        {
            movementField.OnTriggerEnter += TriggerEnterHandler;
            movementField.OnTriggerExit += TriggerExitHandler;
            inputField.OnTriggerEnter += TriggerEnterInputHandler;
            inputField.OnTriggerExit += TriggerExitInputHandler;
            circleField.OnTriggerEnter += TriggerEnterCircleHandler;
            circleField.OnTriggerExit += TriggerExitCircleHandler;
            
            // The clip name is "RaidCore" followed by the enum member's name, so each direction
            // used needs a matching clip in the animator.
            animator.Play("RaidCore" + direction.ToString());

            CoreDirection = direction.GetDirection();
        }

        /// <summary>
        /// Each of the six handlers re-raises one relay callback unchanged as the matching public
        /// event, with no filtering or state of its own.
        /// </summary>
        private void TriggerEnterHandler()
        {
            OnPlayerEnterToMoveArea();
        }

        private void TriggerExitHandler()
        {
            OnPlayerExitMoveArea();
        }

        private void TriggerEnterInputHandler()
        {
            OnPlayerEnterInputArea();
        }

        private void TriggerExitInputHandler()
        {
            OnPlayerExitInputArea();
        }

        private void TriggerEnterCircleHandler()
        {
            OnPlayerEnterCircleArea();
        }

        private void TriggerExitCircleHandler()
        {
            OnPlayerExitCircleArea();
        }

        public void PlayRaidCoreSound()
        {
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayRaidCoreSound(audioPoint);
        }
    }
}
