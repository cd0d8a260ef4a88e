/*
 * Moves a lava tile root vertically through a list of points in pixel-sized steps; the start
 * trigger sets it moving and the stop trigger halts it. Initialize puts the tiles on their idle
 * clip, subscribes to both triggers, records the root's starting position and resets. FixedUpdate
 * steps toward the current target's Y. On arrival, NextObjective either stops or, in ping-pong
 * mode, reverses the route and pauses in a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestRisingLava : SGMonoBehaviour, IResettable
    {
        [Header("Components")]
        [SerializeField] private PixelPerfectTransform lavaTileRoot;
        [SerializeField] private PixelPerfectBoxCollider2D lavaCollider;
        [SerializeField] private OnTrigger2DAction startTrigger;
        [SerializeField] private OnTrigger2DAction stopTrigger;
        [SerializeField, ReadOnly] private List<SpriteAnimator> lavaTiles;
        
        [Header("Prefabs")]
        [SerializeField] private SpriteAnimator lavaTilePrefab;
        [SerializeField] private PixelPerfectTransform lavaBackgroundTilePrefab;
        [SerializeField] private SpriteAnimator leftLavaTilePrefab;
        [SerializeField] private SpriteAnimator rightLavaTilePrefab;
        [SerializeField] private SpriteAnimator leftBackgroundTilePrefab;
        [SerializeField] private SpriteAnimator rightBackgroundTilePrefab;
        
        [Header("Tile set Build Options")]
        [SerializeField] private int  numberOfTiles;
        [SerializeField] private bool isUpsideDown;
        [SerializeField] private int  tilePixelWidth;
        [SerializeField] private int  tilePixelHeight;
        [SerializeField] private float lavaBackgroundHeight;
        [SerializeField, ReadOnly] private int lavaBackgroundPixelHeight;
        [SerializeField] private int  sideTileWidth;
        [SerializeField] private int  sideBackgroundTileHeight;
        [SerializeField] private int  colliderHeightDiference;
        
        [Header("Movement")]
        [SerializeField] private List<Transform> movementPoints;
        [SerializeField] private float movementSpeed;
        [SerializeField] private bool isPingPong;
        [SerializeField] private float timeBetweenMovements;

        private bool isMoving;
        private int currentObjectiveIndex;
        private List<Vector3> targetPositions;
        private Vector3 startingPosition;
        /// <summary>
        /// Part of the motion smaller than a pixel that has not yet been applied, carried from one
        /// fixed step to the next.
        /// </summary>
        private float pixelPerfectRemainder;

        private Coroutine lavaCoroutine;

        public void Initialize()
        {
            foreach (var obj in lavaTiles)
            {
                obj.Play("Idle");
            }
            startTrigger.OnTriggerEnter += OnStartHandler;
            stopTrigger.OnTriggerEnter += OnStopHandler;
            // Captured before ResetState, which writes it back onto the root.
            startingPosition = lavaTileRoot.Position;
            
            ResetState();
        }

        private void FixedUpdate()
        {
            if (!isMoving)
            {
                return;
            }
            
            // Arrival is an exact match on Y alone; the targets' X and Z are never used.
            if (lavaTileRoot.Position.y == targetPositions[currentObjectiveIndex].y)
            {
                NextObjective();
                return;
            }
            
            var newYPosition = Mathf.MoveTowards(lavaTileRoot.Position.y, targetPositions[currentObjectiveIndex].y, movementSpeed * Time.fixedDeltaTime);
            // The wanted step plus the carried remainder is split by SGMathf.Mod against the pixel
            // size. Only the part without the remainder is applied, and the remainder waits for
            // the next step. With a pixel size of 0.1 and a step of 0.25, if Mod leaves 0.05, the
            // root moves 0.2 and the next 0.25 step becomes 0.3.
            var pixels = (newYPosition - lavaTileRoot.Position.y) + pixelPerfectRemainder;
            pixelPerfectRemainder = SGMathf.Mod(pixels, Settings<PixelPerfect>.Instance.PixelSize);
            newYPosition = lavaTileRoot.Position.y + (pixels - pixelPerfectRemainder);
            lavaTileRoot.Position = lavaTileRoot.Position.WithY(newYPosition);
        }

        private void NextObjective()
        {
            if (currentObjectiveIndex >= targetPositions.Count - 1)
            {
                if (!isPingPong)
                {
                    // Returning before the increment leaves the index on the last target, so a
                    // later start trigger stops the lava again at once.
                    isMoving = false;
                    return;
                }

                // With points A, B and C the lava stops at C, and the list becomes C, B, A. Index
                // 0 plus the increment below lands on B, skipping C where the root already is.
                currentObjectiveIndex = 0;
                targetPositions.Reverse();
                lavaCoroutine = StartCoroutine(WaitForTime());
            }
            currentObjectiveIndex++;
        }

        private IEnumerator WaitForTime()
        {
            isMoving = false;
            yield return new WaitForSeconds(timeBetweenMovements);
            isMoving = true;
        }

        private void OnStartHandler()
        {
            isMoving = true;
        }

        private void OnStopHandler()
        {
            isMoving = false;
        }
        
        public void SaveState() { }

        public void ResetState()
        {
            lavaTileRoot.Position = startingPosition;
            isMoving = false;
            currentObjectiveIndex = 0;
            pixelPerfectRemainder = 0;
            if (lavaCoroutine != null)
            {
                StopCoroutine(lavaCoroutine);
            }
            // Rebuilding the list from the points' world positions also undoes any Reverse done in
            // ping-pong mode.
            targetPositions = movementPoints.Select(movementPosition => movementPosition.position).ToList();
        }

        public void ActivateState() { }
    }
}
