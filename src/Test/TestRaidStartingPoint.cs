/*
 * Starts a raid when its vision field relay reports an enter. It plays the start sound at
 * audioPoint, then raises OnPlayerEnter with this point's position and direction vector. Its clip
 * is "StartingCircle" followed by the direction's name.
 */
using System;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestRaidStartingPoint: SGMonoBehaviour
    {
        [SerializeField] private OnTrigger2DAction visionField;
        [SerializeField] private VectorExtensions.Vector2Directions direction;
        [SerializeField] private SpriteAnimator animator;
        [SerializeField] private Transform audioPoint;

        public event Action<Vector3,Vector3> OnPlayerEnter;

        private void Start()
        {
            visionField.OnTriggerEnter += TriggerEnterHandler;
            
            animator.Play("StartingCircle" + direction.ToString());
        }

        private void TriggerEnterHandler()
        {
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayRaidStartSound(audioPoint);
            // The screen engine passes both vectors on to Player.InitializeRaid.
            OnPlayerEnter(transform.position, direction.GetDirection());
        }
    }
}
