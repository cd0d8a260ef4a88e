/*
 * A ladder platform that passes its vision field's enter and exit on as OnPlayerEnter and
 * OnPlayerExit, and measures character distance between colliders. Start must run before any
 * trigger fires, since it attaches the handlers and caches the BoxCollider2D.
 */
using Gamelogic.Extensions;
using ObveRio.Creator;
using System;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestLadder : MovingPlatform
    {
        [Header("Vision Field")]
        [SerializeField] private OnTrigger2DAction ladderVisionField;

        private BoxCollider2D boxCollider;

        public event Action OnPlayerEnter;
        public event Action OnPlayerExit;

        private void Start()
        {
            Initialize();

            ladderVisionField.OnTriggerEnter += TriggerEnterLadderHandler;
            ladderVisionField.OnTriggerExit += TriggerExitHandler;

            boxCollider = GetComponent<BoxCollider2D>();
        }

        private void TriggerEnterLadderHandler()
        {
            OnPlayerEnter();
        }

        private void TriggerExitHandler()
        {
            OnPlayerExit();
        }

        public override float GetDistanceToCharacter(Vector3 characterPosition, Collider2D characterCollider)
        {
            // Collider2D.Distance is negative when the colliders overlap, and Abs turns that
            // overlap depth into a positive distance.
            return Math.Abs(boxCollider.Distance(characterCollider).distance);
        }

        public bool GetPixelPerfectStatus()
        {
            return true;
        }
    }
}
