/*
 * Runs an ice block that first flickers in place for spawnTime, then arms its collider and spikes
 * and is pushed by the force given to Initialize. While the body is awake, FixedUpdate raycasts
 * only on the side it is moving toward. Hitting a wall calls Explode, which freezes the block,
 * runs a despawn flicker, spreads explosions over explosionTime, launches debris at half that time
 * and destroys the object at twice that time. Objects riding the block get its velocity each
 * physics step through the onMoveAttachedObjects delegate. Initialize must run before Explode or
 * DestroyBlock, because it creates the lists they use.
 */
namespace ObveRio.LinkedMask.Test
{
    using DigitalRuby.Tween;
    using Gamelogic.Extensions;
    using ObveRio.Creator;
    using ObveRio.Creator.ThirdPartyExtension;
    using ObveRio.Creator.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public class TestIceBlock : SGMonoBehaviour, IPlatformable, IMovableCollider, IHittable
    {
        /// <summary>
        /// Kept asleep until the spawn flicker ends; FixedUpdate treats a sleeping body as "do
        /// nothing", both before spawning and after exploding.
        /// </summary>
        [SerializeField]
        private Rigidbody2D rigidBody2D;

        [SerializeField]
        private PixelPerfectBoxCollider2D blockCollider;

        [SerializeField]
        private SpriteRenderer blockSprite;

        [SerializeField]
        private Transform audioPoint;

        /// <summary>
        /// Length in seconds of both the spawn flicker and the despawn flicker.
        /// </summary>
        [SerializeField]
        private float spawnTime;

        /// <summary>
        /// Seconds between sprite toggles; with spawnTime 1 and flickerTime 0.1 the sprite toggles
        /// about ten times, counted per frame so the exact count can vary.
        /// </summary>
        [SerializeField]
        private float flickerTime;

        /// <summary>
        /// Read when the block is not moving right; the first raycast that reports a hit makes the
        /// block explode.
        /// </summary>
        [SerializeField]
        private List<PixelPerfectRaycast2D> leftRaycasts;

        [SerializeField]
        private List<PixelPerfectRaycast2D> rightRaycast;

        [SerializeField]
        private LayerMask checkForCollisionLayerMask;

        [Title("Spikes")]
        [SerializeField]
        private List<TestSpike> spikes;

        [Title("Explosion")]
        [SerializeField]
        private List<Transform> explosionsPositions;

        [SerializeField]
        private SpriteAnimator explosionPrefab;

        /// <summary>
        /// Number of explosions per Explode; positions are reused when this exceeds the count of
        /// explosionsPositions.
        /// </summary>
        [SerializeField, NonNegative]
        private int explosionsQuantity;

        /// <summary>
        /// Explosions are spread across this time, debris spawns at half of it and the block
        /// destroys itself at double it.
        /// </summary>
        [SerializeField, NonNegative]
        private float explosionTime;

        [Title("Debris")]
        [SerializeField]
        private List<Rigidbody2D> debrisParticlesPrefabs;

        [SerializeField]
        private Transform originPosition;

        [SerializeField]
        private MinMaxInt debrisQuantity;

        /// <summary>
        /// x is the largest horizontal force either way and y the largest upward force; the
        /// smallest upward force is y / 2.
        /// </summary>
        [SerializeField]
        private Vector2 debrisLaunchForce;

        /// <summary>
        /// Absolute Time.time deadline that ends the current flicker loop; shared by both flicker
        /// coroutines and reset by Explode.
        /// </summary>
        private float spawnTimer;

        private float flickerTimer;

        /// <summary>
        /// Holds each coroutine started by this block so DestroyBlock can stop them.
        /// </summary>
        private List<Coroutine> blockCoroutines;

        private List<SpriteAnimator> explosions;

        private List<Rigidbody2D> debrisParticles;

        /// <summary>
        /// Multicast delegate called with the velocity, this block and the pixel-perfect flag.
        /// </summary>
        private Action<Vector2, IPlatformable, bool> onMoveAttachedObjects;

        public float ExplosionTime
        {
            get
            {
                return explosionTime;
            }
        }

        // <summary>
        // Awake this instance.
        // </summary>
        private void Awake()
        {
            // Leaves the block inert until Initialize's flicker finishes: no physics, no block
            // collider and harmless spikes.
            rigidBody2D.Sleep();
            blockSprite.enabled = true;
            blockCollider.Disable();
            spikes.ForEach(spike => spike.DisableCollider());
        }

        /// <summary>
        /// Needs Initialize to have run, since the lists are created there. The null checks skip
        /// objects Unity already destroyed, such as explosions that removed themselves after their
        /// animation, because Unity's == reports destroyed objects as null.
        /// </summary>
        public void DestroyBlock()
        {
            foreach (var debris in debrisParticles)
            {
                if (debris != null)
                {
                    UnityEngine.Object.Destroy(debris.gameObject);
                }
            }

            foreach (var coroutine in blockCoroutines)
            {
                if (coroutine != null)
                {
                    StopCoroutine(coroutine);
                }
            }

            foreach (var explosion in explosions)
            {
                if (explosion != null)
                {
                    UnityEngine.Object.Destroy(explosion.gameObject);
                }
            }

            UnityEngine.Object.Destroy(gameObject);
        }

        // <summary>
        // Fixed update this instance.
        // </summary>
        private void FixedUpdate()
        {
            // The body sleeps while spawning and again after Explode, so both phases skip the wall
            // checks here.
            if (rigidBody2D.IsSleeping())
            {
                return;
            }

            // Only the leading side is tested; a velocity.x of exactly zero falls through to the
            // left check.
            if (rigidBody2D.velocity.x > 0)
            {
                if (CheckRightWall())
                {
                    Explode();
                }
            }
            else
            {
                if (CheckLeftWall())
                {
                    Explode();
                }
            }

            // Keep moving the attached objects (if any).
            MoveAttachedObjects(rigidBody2D.velocity, false);
        }

        // <summary>
        // Checks the left wall.
        // </summary>
        // <returns><c>true</c>, if left wall was checked, <c>false</c> otherwise.</returns>
        private bool CheckLeftWall()
        {
            // Returns true at the first raycast that hits; an empty list returns false, so the
            // block never explodes on that side.
            foreach (PixelPerfectRaycast2D leftRaycast in leftRaycasts)
            {
                if (leftRaycast.CheckAllRaycast(
                    checkForCollisionLayerMask,
                    blockCollider.UnityBoxCollider2D,
                    Vector2.right,
                    0.0f,
                    5,
                    0.0f,
                    true,
                    true))
                {
                    return true;
                }
            }

            return false;
        }

        // <summary>
        // Checks the right wall.
        // </summary>
        // <returns><c>true</c>, if right wall was checked, <c>false</c> otherwise.</returns>
        private bool CheckRightWall()
        {
            foreach (PixelPerfectRaycast2D rightRaycast in rightRaycast)
            {
                if (rightRaycast.CheckAllRaycast(
                    checkForCollisionLayerMask,
                    blockCollider.UnityBoxCollider2D,
                    Vector2.left,
                    0.0f,
                    5,
                    0.0f,
                    true,
                    true))
                {
                    return true;
                }
            }

            return false;
        }

        // <summary>
        // Initialize the specified force.
        // </summary>
        // <param name="force">Force.</param>
        public void Initialize(Vector2 force)
        {
            blockCoroutines = new List<Coroutine>();
            explosions = new List<SpriteAnimator>();
            debrisParticles = new List<Rigidbody2D>();
            // Both deadlines use the scaled clock, so the flicker stalls while Time.timeScale is
            // 0.
            flickerTimer = Time.time + flickerTime;
            spawnTimer = Time.time + spawnTime;
            // Stored so DestroyBlock can stop the block mid-spawn.
            blockCoroutines.Add(StartCoroutine(SpawnFlicker(force)));
        }

        // <summary>
        // Spawns the flicker.
        // </summary>
        // <returns>The flicker.</returns>
        private System.Collections.IEnumerator SpawnFlicker(Vector2 force)
        {
            // Runs once per frame because of the yield below; the spikes follow the sprite, so
            // they blink together.
            while (spawnTimer > Time.time)
            {
                if (flickerTimer <= Time.time)
                {
                    flickerTimer = Time.time + flickerTime;
                    blockSprite.enabled = !blockSprite.enabled;
                    if (blockSprite.enabled)
                    {
                        spikes.ForEach(spike => spike.ShowSpikes());
                    }
                    else
                    {
                        spikes.ForEach(spike => spike.HideSpikes());
                    }
                }

                yield return null;
            }

            // The block is forced visible whatever the toggle parity was, and the collider and
            // spikes are armed before the push, so it can collide from its first moving physics
            // step.
            blockSprite.enabled = true;
            blockCollider.Enable();
            spikes.ForEach(spike => spike.ShowSpikes());
            spikes.ForEach(spike => spike.EnableCollider());
            PushBlock(force);
        }

        // <summary>
        // Pushs the block.
        // </summary>
        private void PushBlock(Vector2 force)
        {
            // WakeUp is needed because Awake put the body to sleep; a sleeping body would make
            // FixedUpdate return early.
            rigidBody2D.WakeUp();
            rigidBody2D.AddForce(force);
        }

        public Collider2D GetCollider2D()
        {
            return blockCollider.UnityBoxCollider2D;
        }

        public void Attach(Action<Vector2, IPlatformable, bool> onMove, GameObject gameObject)
        {
            // Calls the delegate at once so a newly attached object gets the current velocity
            // before the next FixedUpdate.
            onMoveAttachedObjects += onMove;

            MoveAttachedObjects(rigidBody2D.velocity, false);
        }

        public void Detach(Action<Vector2, IPlatformable, bool> onMove, GameObject gameObject)
        {
            onMoveAttachedObjects -= onMove;
        }

        public void DetachAll()
        {
            onMoveAttachedObjects = null;
        }

        // <summary>
        // Gets the distance to character.
        // </summary>
        // <returns>The distance to character.</returns>
        // <param name="characterPosition">Character position.</param>
        public float GetDistanceToCharacter(Vector3 characterPosition, Collider2D characterCollider)
        {
            // Measures only the horizontal gap; any vertical offset is ignored.
            return Math.Abs(transform.position.x - characterPosition.x);
        }

        // <summary>
        // Gets the pixel perfect status.
        // </summary>
        // <returns><c>true</c>, if pixel perfect status was gotten, <c>false</c> otherwise.</returns>
        public bool GetPixelPerfectStatus()
        {
            return false;
        }

        // <summary>
        // Moves the object.
        // </summary>
        // <param name="speed">Speed.</param>
        private void MoveAttachedObjects(Vector2 speed, bool isUsingPixelPerfect = true)
        {
            if (onMoveAttachedObjects == null)
            {
                return;
            }

            // Both callers in this class pass false, which matches GetPixelPerfectStatus returning
            // false.
            onMoveAttachedObjects(speed, this, isUsingPixelPerfect);
        }

        public Vector2 GetObjectVelocity()
        {
            return rigidBody2D.velocity;
        }

        public Vector2 GetObjectPreviousVelocity()
        {
            return rigidBody2D.velocity;
        }

        // <summary>
        // Method to get the collider2D component on your player class
        // </summary>
        // <returns>The object collider.</returns>
        public Collider2D GetObjectCollider()
        {
            return blockCollider.UnityBoxCollider2D;
        }

        public Vector3 GetPosition()
        {
            return transform.position;
        }

        // <summary>
        // Explode this instance.
        // </summary>
        private void Explode()
        {
            // Zero velocity, zero gravity and sleep freeze the block where it hit, and the sleep
            // stops FixedUpdate from calling Explode again.
            rigidBody2D.velocity = Vector2.zero;
            rigidBody2D.gravityScale = 0f;
            rigidBody2D.Sleep();
            spikes.ForEach(spike => spike.DisableCollider());
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayPropRockDestroyedSound(audioPoint);
            blockCollider.Disable();
            // Resetting both deadlines gives DespawnFlicker a full spawnTime window from this
            // moment.
            flickerTimer = Time.time + flickerTime;
            spawnTimer = Time.time + spawnTime;
            blockCoroutines.Add(StartCoroutine(DespawnFlicker()));
            InstantiateExplosions();
            // With explosionTime 1, explosions start between 0 and 1 s, debris spawns at 0.5 s and
            // the object is destroyed at 2 s. The returned coroutine is stored so DestroyBlock can
            // cancel it.
            Coroutine disableCoroutine = Invoke(() => { Destroy(gameObject); }, explosionTime * 2);
            blockCoroutines.Add(disableCoroutine);
            TweenFactoryExtension.Delay(
                null,
                explosionTime / 2,
                completion =>
            {
                InstantiateDebris();
            });
        }

        // <summary>
        // Despawns the flicker.
        // </summary>
        // <returns>The flicker.</returns>
        private System.Collections.IEnumerator DespawnFlicker()
        {
            while (spawnTimer > Time.time)
            {
                if (flickerTimer <= Time.time)
                {
                    flickerTimer = Time.time + flickerTime;
                    blockSprite.enabled = !blockSprite.enabled;
                    if (blockSprite.enabled)
                    {
                        spikes.ForEach(spike => spike.ShowSpikes());
                    }
                    else
                    {
                        spikes.ForEach(spike => spike.HideSpikes());
                    }
                }

                yield return null;
            }

            // Ends with the block and spikes hidden, unlike SpawnFlicker, which ends visible.
            blockSprite.enabled = false;
            spikes.ForEach(spike => spike.HideSpikes());
        }

        // <summary>
        // Instantiates the explosion.
        // </summary>
        private void InstantiateExplosions()
        {
            // Without this guard the loop below could never finish, because taking from an empty
            // list adds nothing.
            if (explosionsPositions.Count == 0)
            {
                return;
            }

            // With explosionTime 1 and 5 explosions the spacing is 0.2 s, so the delays are 0,
            // 0.2, 0.4, 0.6 and 0.8 s. This is float division, so a quantity of 0 does not throw
            // and the loop schedules nothing.
            float durationBetweenExplosions = explosionTime / explosionsQuantity;
            List<Transform> choosenExplosionsPositions = new List<Transform>();
            int explosionPositionsQuantity = explosionsPositions.Count;

            // Each pass takes at most the number still needed from a shuffle of all positions;
            // with 3 positions and 5 explosions it takes 3, then 2.
            while (choosenExplosionsPositions.Count < explosionsQuantity)
            {
                var partialPositions = explosionsPositions.Shuffle().
                    Take(explosionPositionsQuantity > explosionsQuantity - choosenExplosionsPositions.Count ?
                    explosionsQuantity - choosenExplosionsPositions.Count :
                    explosionPositionsQuantity);
                choosenExplosionsPositions = choosenExplosionsPositions.Concat(partialPositions).ToList();
            }

            // Replaces the list created in Initialize, so DestroyBlock only sees explosions from
            // this call.
            explosions = new List<SpriteAnimator>();

            for (int i = 0; i < choosenExplosionsPositions.Count; i++)
            {
                Transform explosionPosition = choosenExplosionsPositions[i];
                // explosionPosition is declared inside the loop, so each delayed closure captures
                // its own transform; the delay itself is computed immediately from i.
                Coroutine explosionTimeCoroutine = Invoke(() => { InstantiateExplosion(explosionPosition); }, durationBetweenExplosions * i);
                blockCoroutines.Add(explosionTimeCoroutine);
            }
        }

        // <summary>
        // Instantiates the explosion.
        // </summary>
        // <param name="position">Position.</param>
        private void InstantiateExplosion(Transform position)
        {
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayExplosionSound(audioPoint);
            SpriteAnimator explosion = UnityEngine.Object.Instantiate(
                explosionPrefab,
                position.position,
                Quaternion.identity);

            // Each explosion destroys itself when its Explode animation completes; the list keeps
            // the reference so DestroyBlock can remove any still running.
            explosion.Play("Explode", () =>
                {
                    Destroy(explosion.gameObject);
                });

            explosions.Add(explosion);
        }

        // <summary>
        // Instantiates the debris.
        // </summary>
        private void InstantiateDebris()
        {
            int quantity = debrisQuantity.GetRandomInclusive();
            List<Rigidbody2D> debrisParticlesPiecesToSpawn = new List<Rigidbody2D>();

            for (int i = 0; i < quantity; i++)
            {
                // Each piece picks its prefab independently, so the same prefab can appear several
                // times.
                debrisParticlesPiecesToSpawn.Add(debrisParticlesPrefabs.GetRandom());
            }

            debrisParticles = new List<Rigidbody2D>();

            foreach (Rigidbody2D piece in debrisParticlesPiecesToSpawn)
            {
                Rigidbody2D debrisRigidbody = Instantiate(
                    piece,
                    originPosition.position,
                    Quaternion.identity);

                // Recorded so DestroyBlock can remove debris that is still in the scene.
                debrisParticles.Add(debrisRigidbody);
                LaunchDebris(debrisRigidbody);
            }
        }

        // <summary>
        // Launches the debris.
        // </summary>
        // <param name="debrisRigidbody">Debris rigidbody.</param>
        private void LaunchDebris(Rigidbody2D debrisRigidbody)
        {
            // With debrisLaunchForce (100, 200), x falls between -100 and 100 and y between 100
            // and 200, so debris always goes up and scatters to both sides.
            Vector2 launchForce = new Vector2(
                                      UnityEngine.Random.Range(-debrisLaunchForce.x, debrisLaunchForce.x),
                                      UnityEngine.Random.Range(debrisLaunchForce.y / 2, debrisLaunchForce.y));
            debrisRigidbody.AddForce(launchForce, ForceMode2D.Force);
        }

        // <summary>
        // Returns the character type
        // </summary>
        // <returns>The object enemy type.</returns>
        public CharacterTypes GetCharacterType()
        {
            return CharacterTypes.IceBlock;
        }

        // <summary>
        // Use this when your object needs to return the GameObject
        // </summary>
        // <returns>The GameObject that belongs to your player.</returns>
        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public Vector3 GetCharacterPosition()
        {
            return transform.position;
        }        

        public bool IsAlive()
        {
            // Together with TakeDamage returning Immune, this keeps hits from damaging the block.
            return false;
        }

        public TestCharacterHitState TakeDamage(int damage, Vector3 attackerPosition)
        {
            return TestCharacterHitState.Immune;
        }

        public void FullDamage()
        {
            // Do nothing.
        }

        public void Bounce()
        {
            // Do not bounce.
        }

        public void Bounce(
            Vector2 forceDirection,
            float forceValue,
            float forceTimer,
            bool isResetBlink = false,
            bool isOverrideVelocity = true)
        {
            L.Method("Bounce");
            // Adds forceDirection scaled by forceValue as a one-time force, so a bounce can change
            // the block's speed and direction.
            rigidBody2D.AddForce(forceDirection * forceValue);
        }

        public void Push(Vector2 forceDirection, float forceValue, float forceTime)
        {
            // Currently not being used.
        }

        public void Stun(float stunDuration)
        {
            // Can't stun an ice block.
        }

        public void StopAllMovement()
        {
        }
    }
}
