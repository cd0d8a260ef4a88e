/*
 * A spawned heart pickup that rises, settles onto the ground, sparkles, and despawns if not
 * collected. Initialize tweens it up along a curve, and on completion raycasts down to measure the
 * fall and starts a coroutine that drops it in whole-pixel steps. Update emits a particle every
 * spawnParticleTime seconds at a random spawn point, while a delayed call starts a flicker that
 * destroys the item after totalFlickerTime. Touching the trigger heals the Player above the
 * collider, plays a sound and destroys the item. Every delayed call and coroutine goes into
 * currentCoroutines so DestroyItem can stop them, together with the tween, before the object is
 * removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ObveRio.Creator;
using Gamelogic.Extensions;
using DigitalRuby.Tween;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestHealthRecoveryItem : SGMonoBehaviour
    {
        public delegate void HealthPickupDelegate(int healthPicked, bool isSubTank);
        public event HealthPickupDelegate OnHealthPickup;

        [Header("Elements")]
        [SerializeField] private OnTrigger2DAction onTrigger2DAction;
        [SerializeField] private SpriteAnimator heartAnimator;
        [SerializeField] private Transform audioPoint;
        [SerializeField] private List<Transform> effectSpawnPositions;
        [SerializeField] private PixelPerfectTransform pixelTransform;

        [Header("Configuration")]
        [SerializeField] private int healthRecoveryValue;
        [SerializeField] private float spawnParticleTime;
        [SerializeField] private float particlesVelocity;
        [SerializeField] private float particleEffectAnimationDurationScale;

        [Header("Movement")]
        [SerializeField] private List<Transform> raycastPosition;
        [SerializeField] private LayerMask terrainLayerMask;
        [SerializeField] private AnimationCurve moveUpAnimationCurve;
        [SerializeField] private float moveUpTime;
        [SerializeField] private float moveUpDistance;
        [SerializeField] private float maxFallDistance;
        [SerializeField] private float despawnTime;
        [SerializeField] private float fallSpeed;

        [Header("Flicker")]
        [SerializeField] private float flickerTime;
        [SerializeField] private float totalFlickerTime;

        /// <summary>
        /// Time.time at which Update may emit the next particle.
        /// </summary>
        private float particleSpawnTimer;

        private float flickerTimer;

        private float destroyTimer;

        /// <summary>
        /// Fall length set by CheckForGround and consumed by FallToGround; CheckForGround must run
        /// first.
        /// </summary>
        private float distanceToFall;

        /// <summary>
        /// Leftover movement below one pixel, carried between frames of the fall.
        /// </summary>
        private float pixelRemainder;

        private Vector3 initialPosition;

        private List<Coroutine> currentCoroutines;

        private DigitalRuby.Tween.FloatTween currentTween;

        public void Initialize()
        {
            // subscribe to trigger enter
            onTrigger2DAction.OnTriggerEnter += HealthPickupHandler;

            // set up initial state
            heartAnimator.Play("Idle");
            // Schedules the first particle spawnParticleTime seconds after Initialize, not
            // immediately.
            particleSpawnTimer = Time.time + spawnParticleTime;

            // start moving up
            initialPosition = transform.position;

            // start timers
            currentCoroutines = new List<Coroutine>();
            // The despawn flicker starts despawnTime seconds after spawn, whether or not the item
            // has landed.
            currentCoroutines.Add(Invoke(StartFlicker, despawnTime));

            // move up the item until a fixed position
            currentTween = TweenFactory.Tween(null, 
                 0,
                 1, 
                 moveUpTime, 
                 TweenScaleFunctions.Linear, 
                 progress => 
            {
                // Progress runs linearly from 0 to 1 and the curve shapes it; a curve value of 0.5
                // with moveUpDistance 2 puts the item 1 unit above initialPosition.
                var delta = moveUpAnimationCurve.Evaluate(progress.CurrentValue) * moveUpDistance;
                var target = initialPosition.WithIncY(delta);
                pixelTransform.Position = target;
            },
            completion => 
            {
                // check for ground
                CheckForGround();

                // start falling
                currentCoroutines.Add(StartCoroutine(FallToGround()));
            });
        }

        private void CheckForGround()
        {
            // Starts at the maximum, so if no ray hits terrain the item falls the full
            // maxFallDistance.
            distanceToFall = maxFallDistance;

            // for every raycast check for ground and save the shortest distance
            foreach (var raycast in raycastPosition)
            {
                var result = Physics2D.Raycast(raycast.position, Vector2.down, maxFallDistance, terrainLayerMask);

                // Keeps the shortest hit; rays hitting at 1.5 and 0.8 give a fall of 0.8, so the
                // item stops on the highest ground under any ray.
                if (result && result.distance < distanceToFall) distanceToFall = result.distance;
            }
        }

        private void Update()
        {
            if (particleSpawnTimer > Time.time) return;

            particleSpawnTimer = Time.time + spawnParticleTime;
            // Picks one of the configured spawn transforms at random for this particle.
            var position = effectSpawnPositions[SGRandom.Range(0, effectSpawnPositions.Count)].position;
            GameMaster.Instance.VisualEffectsController.PlayHealthRecoveryParticleAnimation(position, "Particle", Vector2.up, particlesVelocity, particleEffectAnimationDurationScale);
        }

        private void HealthPickupHandler()
        {
            // recover health
            var player = onTrigger2DAction.ObjectCollider.GetComponentInParent<Player>();
            // Healing only happens when the entering collider has a Player in its parents; sound
            // and destruction happen either way.
            if (player != null) player.PlayerStatus.GainHealth(healthRecoveryValue, false);

            // play audio
            GameMaster.Instance.AudioManager.PlayHealthRecoveryItemPickUpSound(audioPoint);

            // destroy item
            DestroyItem();
        }

        public void DestroyItem()
        {
            // stop all coroutines
            currentCoroutines.ForEach(coroutine =>
            {
                // Null entries are skipped so stopping never receives a null coroutine.
                if (coroutine != null) StopCoroutine(coroutine);
            });

            // stop current tween
            if (currentTween != null) currentTween.Stop(DigitalRuby.Tween.TweenStopBehavior.DoNotModify);

            // destroy object
            Destroy(gameObject);
        }

        private IEnumerator FallToGround()
        {
            var currentMovement = 0f;
            pixelRemainder = 0f;

            var initialHeight = transform.position.y;

            // move the health pickup until reaching the target height
            while (currentMovement < distanceToFall)
            {
                // The step is capped by fallSpeed per second and clamped at distanceToFall, which
                // ends the loop.
                currentMovement = Mathf.MoveTowards(currentMovement + pixelRemainder, distanceToFall, fallSpeed * Time.deltaTime);
                pixelRemainder = SGMathf.Mod(currentMovement, Settings<PixelPerfect>.Instance.PixelSize);

                // Only whole pixels are applied: with a pixel size of 0.1 and a first step of
                // 0.25, the remainder is 0.05 and the item drops 0.2.
                var nextHeight = initialHeight - (currentMovement - pixelRemainder);
                pixelTransform.Position = pixelTransform.Position.WithY(nextHeight);
                yield return null;
            }
        }

        private void StartFlicker()
        {
            // Zero lets the first toggle happen on the first Flicker frame.
            flickerTimer = 0;
            destroyTimer = Time.time + totalFlickerTime;
            currentCoroutines.Add(StartCoroutine(Flicker()));;
        }

        private IEnumerator Flicker()
        {
            // Toggles visibility every flickerTime seconds until destroyTimer passes, then
            // destroys the item.
            while (destroyTimer > Time.time)
            {
                // if not time to flicker, wait
                if (flickerTimer > Time.time)
                {
                    yield return null;
                    continue;
                }

                // set flicker timer
                flickerTimer = Time.time + flickerTime;

                // flicker visiblity
                if (heartAnimator.VisualSpriteAnimatorImplementation.IsShowingSprite) heartAnimator.VisualSpriteAnimatorImplementation.Hide();
                else heartAnimator.VisualSpriteAnimatorImplementation.Show();

                yield return null;
            }

            // destroy the item
            DestroyItem();
        }
    }
}
