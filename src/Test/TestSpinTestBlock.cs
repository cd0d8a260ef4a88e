/*
 * Breakable block that explodes when jumped on from above and later respawns. Explode ignores
 * repeats while the block is broken. It hides the sprite and collider, schedules explosions spread
 * over explosionTime, launches random debris and starts RespawnBlock. RespawnBlock waits
 * respawnTime and then runs Flicker, which toggles the sprite until the flicker window ends and
 * restores the block. Coroutines, explosions and debris are tracked so that ResetState can stop
 * and destroy them and return the block to its intact state. The lists are created in Start, so
 * Start must run before any explosion or reset.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using ObveRio.LinkedMask;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ObveRio.LinkedMask.Test
{
    public class TestSpintBlock : SGMonoBehaviour, IResettable
    {   
        #region Inspector Configuration

        [SerializeField] private PixelPerfectBoxCollider2D blockCollider;
        [SerializeField] private SpriteRenderer spriteRenderer;
        [SerializeField] private InteractiveJumpableTrigger jumpTrigger;
        [SerializeField] private float respawnTime;
        /// <summary>
        /// This is the interval between sprite toggles. With 0.1 here and a totalFlickerTime of 1,
        /// the sprite toggles about ten times.
        /// </summary>
        [SerializeField] private float flickerTime;        
        [SerializeField] private float totalFlickerTime;
        
        [Header("Explosion")]
        [SerializeField] private List<Transform> explosionsPositions;
        [SerializeField] private SpriteAnimator explosionPrefab;
        [SerializeField] private Transform audioPoint;
        [SerializeField] private List<Rigidbody2D> debrisParticlesPrefabs;
        [SerializeField] private Transform originPosition;
        /// <summary>
        /// GetRandomInclusive picks the debris count from this range on each explosion.
        /// </summary>
        [SerializeField] private MinMaxInt debrisQuantity;
        /// <summary>
        /// Horizontal force ranges from -x to x, and vertical force from half of y up to y. For
        /// example, (4, 10) gives x in [-4, 4] and y in [5, 10].
        /// </summary>
        [SerializeField] private Vector2 debrisLaunchForce;
        /// <summary>
        /// This also divides explosionTime. At zero the fill loop never runs, so no explosions are
        /// spawned.
        /// </summary>
        [SerializeField, NonNegative] private int explosionsQuantity;
        [SerializeField, NonNegative] private float explosionTime;

        #endregion

        #region Members

        private List<SpriteAnimator> explosions;
        private List<Rigidbody2D> debrisParticles;
        /// <summary>
        /// This list holds the respawn, flicker and delayed explosion coroutines so that ResetState
        /// can stop them.
        /// </summary>
        private List<Coroutine> coroutines;

        /// <summary>
        /// This flag blocks a second explosion until Flicker or ResetState restores the block.
        /// </summary>
        private bool isDestroyed;
        /// <summary>
        /// Both timers hold absolute Time.time values, not durations.
        /// </summary>
        private float flickerTimer;
        private float timeForNextFlick;

        #endregion
        
        #region Unity methods

        public void Start()
        {
            jumpTrigger.OnJumpFromTop += ExplodeOnJumpHandler;

            blockCollider.Enable();
            explosions = new List<SpriteAnimator>();
            debrisParticles = new List<Rigidbody2D>();
            coroutines = new List<Coroutine>();
            isDestroyed = false;
        }

        #endregion
        
        #region Private methods

        /// <summary>
        /// This always reports the hit as handled. Only a character that is not spinning is
        /// bounced, but both cases reach Explode, which ignores the hit if the block is already
        /// broken.
        /// </summary>
        private bool ExplodeOnJumpHandler(IHittable character, bool isHittingOthers, bool isSpinning)
        {
            L.Method("HIT");
            if (!isSpinning)
                character.Bounce();
            Explode();
            return true;
        }
        
        private IEnumerator RespawnBlock()
        {
            yield return new WaitForSeconds(respawnTime);
            // The flicker window and the first toggle are measured from the moment the respawn
            // delay ends.
            flickerTimer = Time.time + totalFlickerTime;
            timeForNextFlick = Time.time + flickerTime;
            coroutines.Add(StartCoroutine(Flicker()));
        }

        private IEnumerator Flicker()
        {
            // Runs once per frame and toggles the sprite only when timeForNextFlick has passed.
            while (flickerTimer > Time.time)
            {
                if (Time.time >= timeForNextFlick)
                {
                    spriteRenderer.enabled = !spriteRenderer.enabled;
                    timeForNextFlick = Time.time + flickerTime;
                }

                yield return null;
            }

            // The sprite is forced back on, whatever state the last toggle left it in.
            blockCollider.Enable();
            spriteRenderer.enabled = true;
            isDestroyed = false;
        }

        private void Explode()
        {
            if (isDestroyed) return;
            isDestroyed = true;
            GameMaster.Instance.AudioManager.PlayPropRockDestroyedSound(audioPoint);
            spriteRenderer.enabled = false;
            blockCollider.Disable();
            InstantiateExplosions();
            InstantiateDebris();
            // InstantiateExplosions replaces the coroutine list when positions exist, so the
            // respawn is added after it to keep it tracked.
            coroutines.Add(StartCoroutine(RespawnBlock()));
        }

        private void InstantiateExplosions()
        {
            // With no positions, no explosions spawn, and the existing explosion and coroutine
            // lists are kept.
            if (explosionsPositions.Count == 0)
                return;

            // Explosions are spaced evenly. With explosionTime 1 and quantity 4 they start at 0,
            // 0.25, 0.5 and 0.75 seconds.
            float subTime = explosionTime / explosionsQuantity;
            
            List<Transform> instantiationTransforms = new List<Transform>();
            int possibleInstantiationsPerLoop = explosionsPositions.Count;
            // Each pass takes up to all positions in shuffled order without repeats inside the
            // pass. With 3 positions and quantity 7, the passes add 3, 3 and 1, so positions
            // repeat across passes.
            while (instantiationTransforms.Count < explosionsQuantity)
            {
                IEnumerable<Transform> toAdd =
                    explosionsPositions.Shuffle().Take(possibleInstantiationsPerLoop > (explosionsQuantity - instantiationTransforms.Count) ?
                        explosionsQuantity - instantiationTransforms.Count : possibleInstantiationsPerLoop);
                instantiationTransforms = instantiationTransforms.Concat(toAdd).ToList();
            }
            
            explosions = new List<SpriteAnimator>();
            coroutines = new List<Coroutine>();
            
            for (int i = 0; i < instantiationTransforms.Count; i++)
            {
                Transform explosionPosition = instantiationTransforms[i];
                // The loop variable is copied into explosionPosition before the lambda captures
                // it, and the i-th explosion waits subTime times i.
                Coroutine coroutine = Invoke(() => InstantiateExplosion(explosionPosition), subTime * i);
                coroutines.Add(coroutine);
            }
        }

        private void InstantiateExplosion(Transform position)
        {
            GameMaster.Instance.AudioManager.PlayExplosionSound(audioPoint);
            // Each explosion destroys itself when its Explode animation completes, so the list can
            // hold destroyed entries, which ResetState skips through its null check.
            var explosion = Instantiate(explosionPrefab, position.position, Quaternion.identity);
            explosion.Play("Explode", () =>
            {
                Destroy(explosion.gameObject);
            });
            explosions.Add(explosion);
        }

        private void InstantiateDebris()
        {
            // Prefabs are picked at random with replacement, so the same debris type can appear
            // several times.
            int quantity = debrisQuantity.GetRandomInclusive();
            List<Rigidbody2D> toInstantiate = new List<Rigidbody2D>();
            for (int i = 0; i < quantity; i++)
            {
                toInstantiate.Add(debrisParticlesPrefabs.GetRandom());
            }

            debrisParticles = new List<Rigidbody2D>();
            
            foreach (Rigidbody2D rigidbody in toInstantiate)
            {
                Rigidbody2D debris = Instantiate(rigidbody, originPosition.position, Quaternion.identity);
                debrisParticles.Add(debris);
                LaunchDebris(debris);
            }
        }

        private void LaunchDebris(Rigidbody2D debrisRigidbody)
        {
            // Unity's float Random.Range includes both ends, so the vertical force is never below
            // half of y.
            Vector2 launchForce = new Vector2(Random.Range(-debrisLaunchForce.x, debrisLaunchForce.x), Random.Range(debrisLaunchForce.y / 2, debrisLaunchForce.y));
            // A single Force-mode call changes velocity by force times the physics timestep
            // divided by mass.
            debrisRigidbody.AddForce(launchForce, ForceMode2D.Force);
        }

        #endregion

        #region IResettable methods

        public void SaveState()
        {
            //Doesn't need to save anything, the object is completely reset.
        }

        /// <summary>
        /// Stops every tracked coroutine, destroys leftover debris and explosions, and restores the
        /// intact block. Null checks skip finished coroutines and objects that have already been
        /// destroyed.
        /// </summary>
        public void ResetState()
        {
            foreach (Coroutine coroutine in coroutines)
            {
                if (coroutine != null)
                    StopCoroutine(coroutine);
            }
            coroutines.Clear();
            coroutines.TrimExcess();

            foreach (Rigidbody2D debrisRigidbody in debrisParticles)
            {
                if (debrisRigidbody != null)
                    Destroy(debrisRigidbody.gameObject);
            }
            debrisParticles.Clear();
            debrisParticles.TrimExcess();

            foreach (SpriteAnimator explosion in explosions)
            {
                if(explosion != null)
                    Destroy(explosion.gameObject);
            }
            explosions.Clear();
            explosions.TrimExcess();
            
            blockCollider.Enable();
            spriteRenderer.enabled = true;
            isDestroyed = false;
        }

        public void ActivateState()
        {
        }

        #endregion
    }
}
