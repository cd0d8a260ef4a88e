/*
 * Plays the "EndCircle" clip on start and raises OnPlayerEnter whenever its vision field relay
 * reports an enter. TestRaidScreenEngine subscribes to that event to finalize the raid.
 */
using System;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestRaidEndPoint: SGMonoBehaviour
    {
        [SerializeField] private OnTrigger2DAction visionField;

        [SerializeField] private SpriteAnimator animator;

        public event Action OnPlayerEnter;

        private void Start()
        {
            visionField.OnTriggerEnter += TriggerEnterHandler;
            
            animator.Play("EndCircle");
        }

        private void TriggerEnterHandler()
        {
            OnPlayerEnter();
        }
    }
}
