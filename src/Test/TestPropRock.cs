/*
 * Runs a destructible rock prop: each hit plays a sound and lowers its health by one, and at zero
 * the rock explodes. Explode starts a timed sequence measured against explosionTime: staggered
 * explosion sprites, a flicker coroutine, debris thrown halfway through, and the object switched
 * off at twice that time. Every tween, coroutine and spawned object from that sequence is kept in
 * fields. ResetState can then cancel and destroy them and restore full health, and Start also
 * calls it once to set the rock up.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator.Extensions;
using DigitalRuby.Tween;
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.Creator.ThirdPartyExtension;
using UnityEngine;
using Random = UnityEngine.Random;


namespace ObveRio.LinkedMask.Test {
    
    public class TestPropRock : SGMonoBehaviour, IHittable, IResettable {
        
        [Header("Elements")]
        [SerializeField] private SpriteAnimator animator;
        /// <summary>
        /// These spawn points place the explosion sprites, and DropHealthItem picks one of them at
        /// random to place the health drop.
        /// </summary>
        [SerializeField] private List<Transform> explosionsPositions;
        [SerializeField] private BoxCollider2D boxCollider2D;
        [SerializeField] private List<Rigidbody2D> debrisParticlesPrefabs;
        [SerializeField] private SpriteAnimator explosionPrefab;
        [SerializeField] private Transform audioPoint;

        [Header("Health Drops")]
        [SerializeField] private TestHealthRecoveryItem healthDropPrefab;
        [Range(0, 1)]
        [SerializeField] private float healthDropProbability;

        [Header("Configuration")] 
        [Title("Status")]
        [SerializeField] private int health;

        [Title("Explosion")]
        [NonNegative]
        [SerializeField] private int explosionsQuantity;
        [NonNegative]
        [SerializeField] private float explosionTime;
        /// <summary>
        /// Minimum time between two visibility toggles while the rock flickers.
        /// </summary>
        [SerializeField] private float flickerTime;
        
        [Title("Debris")]
        [SerializeField] private Transform originPosition;
        [SerializeField] private MinMaxInt debrisQuantity;
        /// <summary>
        /// Upper bounds of the launch force: x sets the sideways range in both directions, and y
        /// sets the top of the upward range; see LaunchDebris.
        /// </summary>
        [SerializeField] private Vector2 debrisLaunchForce;

        private int currentHealth;
        /// <summary>
        /// The pending tween that throws the debris, kept so ResetState can stop it before it
        /// fires.
        /// </summary>
        private DelayTween delayTween;
        private List<SpriteAnimator> explosions;
        private List<Rigidbody2D> debrisParticles;
        /// <summary>
        /// Holds every coroutine started by the destruction sequence, including delayed explosions
        /// and the deactivation, so ResetState can stop them.
        /// </summary>
        private List<Coroutine> coroutines;
        private float flickerTimer;
        private bool isFlickering;
        private TestHealthRecoveryItem droppedHealthItem;

        #region UNITY

        /// <summary>
        /// Use this for initialization
        /// </summary>
        private void Start()
        {
            explosions = new List<SpriteAnimator>();
            debrisParticles = new List<Rigidbody2D>();
            coroutines = new List<Coroutine>();
            
            // The Idle animation starts at a random index, so rocks placed together need not
            // animate in step.
            var animationIndex = SGRandom.Range(1, 8);
            animator.PlayFromIndex("Idle", animationIndex);
            
            // ResetState sets currentHealth, the collider and the sprite visibility, so the rock
            // is ready as soon as Start ends.
            SaveState();
            ResetState();
        }

        #endregion
        
        #region BOUNCE AND PUSH

        public void Bounce() { }
        
        public void Bounce(Vector2 forceDirection, float forceValue, float forceTimer, bool isResetBlink = false, bool isOverrideVelocity = true) {}
        
        public void Push(Vector2 forceDirection, float forceValue, float forceTime)
        {
            // Do nothing
        }

        #endregion

        #region LIFE

        /// <summary>
        /// Makes the character take damage
        /// </summary>
        /// <param name="damage">How much damage to make</param>
        public TestCharacterHitState TakeDamage(int damage, Vector3 attackerPosition)
        {
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayPropRockHitSound(audioPoint);
            // Each call removes one point whatever the damage value: with health 3, the third call
            // brings currentHealth to 0 and triggers Explode.
            currentHealth--;
            
            if (currentHealth <= 0)
            {
                Explode();
            }

            // Returns Hit on every call, including the one that destroys the rock.
            return TestCharacterHitState.Hit;
        }
        
        /// <summary>
        /// All damage must be sent as instant damage
        /// </summary>
        public void FullDamage()
        {
            // Setting health straight to zero makes IsAlive false at once, before the same
            // destruction sequence a lethal hit starts.
            currentHealth = 0;
            Explode();
        }
        
        /// <summary>
        /// Gets the character type
        /// </summary>
        public CharacterTypes GetCharacterType()
        {
            return CharacterTypes.Prop;
        }

        /// <summary>
        /// Gets the character game object
        /// </summary>
        public GameObject GetGameObject()
        {
            return gameObject;
        }
        
        /// <summary>
        /// Gets the character position in vector3 
        /// </summary>
        public Vector3 GetCharacterPosition()
        {
            return transform.position;
        }
        
        /// <summary>
        /// Checks if the object is alive or not
        /// </summary>
        public bool IsAlive()
        {
            return currentHealth > 0;
        }
        
        /// <summary>
        /// Stuns the object for a while
        /// </summary>
        /// <param name="stunDuration">Duration of the stun</param>
        public void Stun(float stunDuration)
        {
            //Empty
        }
        
        /// <summary>
        /// Cancels all current movements
        /// </summary>
        public  void StopAllMovement()
        {
            //Empty
        }
        
        /// <summary>
        /// Take a snapshot of the current data to be reseated when the character reset
        /// as a result of death or whatever
        /// </summary>
        public void SaveState()
        {
            // Nothing to save
        }

        /// <summary>
        /// Reset the character to it's default value.
        /// </summary>
        public void ResetState()
        {
            // The object is reactivated first, because the destruction sequence ends by
            // deactivating it.
            gameObject.SetActive(true);

            if (delayTween != null)
            {
                // Stops the pending debris tween; clearing the field afterwards lets a later
                // Explode store a fresh one.
                delayTween.Stop(TweenStopBehavior.DoNotModify);
            }

            delayTween = null;
            
            // Stops delayed explosions, the flicker loop and the scheduled deactivation, which
            // would otherwise hide the rock again after the reset.
            foreach (var coroutine in coroutines)
            {
                StopCoroutine(coroutine);
            }

            coroutines = new List<Coroutine>();
            
            foreach (var explosion in explosions)
            {
                // Explosions destroy themselves when their animation ends, so some entries may
                // already be destroyed and compare equal to null.
                if (explosion == null)
                {
                    continue;
                }
                
                Destroy(explosion.gameObject);
            }

            explosions = new List<SpriteAnimator>();
            
            // Debris pieces stay in the scene until a reset, so every piece still alive is
            // destroyed here.
            foreach (var debrisParticle in debrisParticles)
            {
                if (debrisParticle == null)
                {
                    continue;
                }
                
                Destroy(debrisParticle.gameObject);
            }

            debrisParticles = new List<Rigidbody2D>();
            
            // Removes a health item left over from an earlier destruction.
            if (droppedHealthItem != null)
            {
                droppedHealthItem.DestroyItem();
            }

            // Restores the full hit count and undoes the collider and sprite changes that Explode
            // and FlickerSprite made.
            currentHealth = health;
            flickerTimer = 0;
            isFlickering = false;
            boxCollider2D.enabled = true;
            animator.VisualSpriteAnimatorImplementation.Show();
        }

        public void ActivateState()
        { }
        
        #endregion

        /// <summary>
        /// Staring the explosion
        /// </summary>
        private void Explode()
        {
            // The drop and the destruction sound happen at once; everything after them is
            // scheduled relative to this call.
            DropHealthItem();
            
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayPropRockDestroyedSound(audioPoint);
            
            InstantiateExplosions();

            // With explosionTime 1 and five explosions, explosions start at 0, 0.2, 0.4, 0.6 and
            // 0.8. This tween ends the flicker and throws debris at 0.5, and the object is
            // deactivated at 2.
            delayTween = TweenFactoryExtension.Delay(null, explosionTime / 2f, completion =>
            {
                isFlickering = false;
                InstantiateDebris();
            });

            // With the collider off, the broken rock no longer collides while the sequence plays.
            boxCollider2D.enabled = false;
            
            coroutines.Add(StartCoroutine(FlickerSprite()));

            // The deactivation is stored with the other coroutines so ResetState can cancel it.
            coroutines.Add(Invoke(() => { gameObject.SetActive(false); }, explosionTime * 2));
        }

        /// <summary>
        /// Drops a health item depending of the probability used
        /// </summary>
        private void DropHealthItem()
        {
            var random = SGRandom.Range(0, 1f);
            // A drop happens when the roll is at least 1 - healthDropProbability. With a
            // probability of 0.25, a roll of 0.8 drops an item and a roll of 0.6 does not.
            if (random < 1 - healthDropProbability)
            {
                return;
            }

            // Only one dropped item is tracked, so an earlier one is destroyed before the new one
            // takes its place.
            if (droppedHealthItem != null)
            {
                droppedHealthItem.DestroyItem();
            }
            
            droppedHealthItem = Instantiate(healthDropPrefab, explosionsPositions.GetRandom().position, Quaternion.identity);
            droppedHealthItem.Initialize();
        }
        
        /// <summary>
        /// Instantiates all the required explosions in the rock
        /// </summary>
        private void InstantiateExplosions()
        {
            // With no positions, the loop below could never reach explosionsQuantity, so the
            // method returns here.
            if (explosionsPositions.Count == 0)
            {
                return;
            }
                
            // The gap between explosion starts, chosen so that all of them begin within
            // explosionTime.
            var everyTime = explosionTime / explosionsQuantity;

            var acceptedExplosionsPosition = new List<Transform>();
            int explosionsList = explosionsPositions.Count;
                    
            // Each pass adds a shuffled batch of at most the remaining count, so positions repeat
            // only when more explosions than positions are needed. With 3 positions and 5
            // explosions, a batch of 3 is followed by a batch of 2.
            while (acceptedExplosionsPosition.Count < explosionsQuantity)
            {
                var list = explosionsPositions.Shuffle().Take(explosionsList >  explosionsQuantity - acceptedExplosionsPosition.Count ? explosionsQuantity - acceptedExplosionsPosition.Count : explosionsList);
                acceptedExplosionsPosition = acceptedExplosionsPosition.Concat(list).ToList();
            }

            explosions = new List<SpriteAnimator>();
            for (var i = 0; i < acceptedExplosionsPosition.Count; i++)
            {
                var explosionPosition = acceptedExplosionsPosition[i];
                // Explosion i is scheduled everyTime * i after the call, so the first starts at
                // once; the handles are kept so ResetState can stop any that are still pending.
                coroutines.Add(Invoke(() => InstantiateExplosion(explosionPosition), everyTime * i));	
            }
                  
        }
        
        /// <summary>
        /// Instantiates every explosion in the rock
        /// </summary>
        /// <param name="position">Position where the explosion will be instantiated</param>
        private void InstantiateExplosion(Transform position)
        {
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayExplosionSound(audioPoint);
            var explosion = Instantiate(explosionPrefab, position.position, Quaternion.identity);
                    
            // The explosion removes itself when its Explode animation completes, and it is also
            // listed so ResetState can remove those still playing.
            explosion.Play("Explode", () =>
            {
                Destroy(explosion.gameObject);
            });

            explosions.Add(explosion);
        }

        /// <summary>
        /// When the explosion time has ended, the debris has to be created and animated.
        /// </summary>
        private void InstantiateDebris()
        {
            // Each piece picks a prefab at random, so the same prefab can appear several times.
            var debrisQuantityAmount = debrisQuantity.GetRandomInclusive();
            
            var debrisToInstantiate = new List<Rigidbody2D>();
            for (var i = 0; i < debrisQuantityAmount; i++)
            {
                debrisToInstantiate.Add(debrisParticlesPrefabs.GetRandom());	
            }

            debrisParticles = new List<Rigidbody2D>();
            foreach (var debris in debrisToInstantiate)
            {
                // All pieces start at originPosition and spread apart only through their random
                // launch forces.
                var debrisParticle = Instantiate(debris, originPosition.position, Quaternion.identity);
                debrisParticles.Add(debrisParticle);
                LaunchDebris(debrisParticle);
            }
        }

        /// <summary>
        /// Start to launch the debris to a direction
        /// </summary>
        private void LaunchDebris(Rigidbody2D debrisRigidbody)
        {
            // With debrisLaunchForce (100, 200), x falls between -100 and 100 and y between 100
            // and 200, so each piece goes upward with at least half the maximum for a positive y.
            var force = new Vector2(Random.Range(-debrisLaunchForce.x, debrisLaunchForce.x), Random.Range(debrisLaunchForce.y / 2, debrisLaunchForce.y));
            debrisRigidbody.AddForce(force);
        }
        
        /// <summary>
        /// Flicks the sprite an arbitrary number of times
        /// </summary>
        private IEnumerator FlickerSprite()
        {
            // Starts marked as hidden, so the first toggle calls Show and the second hides the
            // sprite.
            var isHidden = true;
            isFlickering = true;
            flickerTimer = Time.time + flickerTime;

            // The debris tween in Explode clears isFlickering, and that ends this loop.
            while (isFlickering)
            {
                // When flickerTime has not yet passed, the loop waits one frame and then toggles
                // anyway, so each toggle comes one or two frames after the previous one.
                if (flickerTimer > Time.time)
                {
                    yield return new WaitForEndOfFrame();
                }

                if (isHidden)
                {
                    animator.VisualSpriteAnimatorImplementation.Show();
                    isHidden = false;
                }
                else
                {
                    animator.VisualSpriteAnimatorImplementation.Hide();
                    isHidden = true;
                }

                flickerTimer = Time.time + flickerTime;
                yield return new WaitForEndOfFrame();
            }
			
            // Ends hidden, so the rock stays invisible for the rest of the sequence until it is
            // deactivated.
            animator.VisualSpriteAnimatorImplementation.Hide();
        }

    }
}
