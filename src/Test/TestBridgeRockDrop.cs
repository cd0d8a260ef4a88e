/*
 * Drops a random burst of debris when the player jumps inside this trigger while facing the
 * configured direction and moving sideways. A collider on a detected layer entering the trigger
 * subscribes to the player's jump event, and any exit unsubscribes. On a jump that qualifies,
 * prefabs are picked at random, spawned at the origin point and pushed with a random force. This
 * object then unsubscribes and destroys itself, so the drop happens at most once.
 */
using System.Collections.Generic;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestBridgeRockDrop : SGMonoBehaviour
    {
        #region Elements

        [Header("Elements")]
        [SerializeField]
        private Player player;

        [SerializeField]
        private List<Rigidbody2D> debrisParticlesPrefabs;
        
        [Title("Debris")]
        [SerializeField]
        private Transform originPosition;
        [SerializeField] 
        private MinMaxInt debrisQuantity;
        [SerializeField] 
        private Vector2 debrisLaunchForce;

        [SerializeField]
        private LayerMask detectionLayerMask;
        [SerializeField]
        private bool isDetectedLookingRight;

        private List<Rigidbody2D> debrisParticles;
        
        #endregion

        /// <summary>
        /// Either +1 or -1, compared with the x of the player's looking direction.
        /// </summary>
        private int detectionLookingDirection;
        #region MonoBehaviour Methods

        private void Awake()
        {
            detectionLookingDirection = isDetectedLookingRight ? 1 : -1;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // OR-ing the other object's layer bit into the mask leaves the mask unchanged only
            // when that bit is already set. Example: mask 0b0100 with layer 2 stays 0b0100 and
            // passes; layer 3 gives 0b1100 and is rejected.
            if(((int)detectionLayerMask | (1 << other.gameObject.layer)) != (int)detectionLayerMask)
            {
                return;
            }

            player.PlayerMovement.OnJump += DropRocksHandler;
        }
        
        private void OnTriggerExit2D(Collider2D other)
        {
            // Unsubscribes on any exit, with no layer check; removing a handler that was never
            // added leaves a C# event unchanged.
            player.PlayerMovement.OnJump -= DropRocksHandler;
        }
        
        #endregion

        #region Utilities

        private void DropRocksHandler()
        {
            if(player.LookingDirection.x != detectionLookingDirection)
            {
                return;
            }
            
            // A jump with no horizontal velocity does not drop the rocks.
            if(player.PlayerMovement.PixelPhysics2D.TotalVelocity.x == 0)
            {
                return;
            }
            
            InstantiateDebris();

            player.PlayerMovement.OnJump -= DropRocksHandler;
            Destroy(gameObject);
        }

        private void InstantiateDebris()
        {
            // If the random count is zero, nothing spawns, but the caller still unsubscribes and
            // destroys this object.
            int debrisCount = debrisQuantity.GetRandomInclusive();

            var selectedDebrisPrefabs = new List<Rigidbody2D>();

            for(int i = 0; i < debrisCount; i++)
            {
                // A prefab is picked separately for each slot, so the same prefab can appear more
                // than once.
                selectedDebrisPrefabs.Add(debrisParticlesPrefabs.GetRandom());
            }

            debrisParticles = new List<Rigidbody2D>();

            foreach(var selectedDebrisPrefab in selectedDebrisPrefabs)
            {
                var debris = Instantiate(selectedDebrisPrefab, originPosition.position, Quaternion.identity);
                debrisParticles.Add(debris);
                
                LaunchDebris(debris);
            }
        }
        
        private void LaunchDebris(Rigidbody2D debrisRigidbody)
        {
            // Horizontal force is random from 0 to x, and vertical force from half of y to y.
            // Example: a launch force of (4, 10) gives x in [0, 4] and y in [5, 10].
            var totalForce = new Vector2(Random.Range(0f, debrisLaunchForce.x), Random.Range(debrisLaunchForce.y / 2f, debrisLaunchForce.y));

            // ForceMode2D.Force applies the vector as a continuous force, scaled by the physics
            // step, rather than as an instant impulse.
            debrisRigidbody.AddForce(totalForce, ForceMode2D.Force);
        }

        #endregion
    }
}
