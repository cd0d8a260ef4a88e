/*
 * Drives a crusher hazard. When its detection trigger fires, it pulls back a few pixels, then
 * drives along its configured direction until the pixel physics reports contact. It then plays a
 * crash with explosions and glides back to its start. The detect trigger starts the pull-back
 * tween, FixedUpdate drives the crusher and checks for contact, and a delayed MoveBackToPosition
 * coroutine re-arms detection at the end; isAttacking and isChargingAttack gate each stage so a
 * new charge cannot start mid-cycle. Separate damage, collision and top triggers hurt characters
 * regardless of the attack cycle. FullDamage starts a flickering death with timed explosions, and
 * ResetState cancels every pending tween and coroutine and restores the starting pose.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DigitalRuby.Tween;
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using UnityEngine;
using VectorExtensions = ObveRio.Creator.Extensions.VectorExtensions;

namespace ObveRio.LinkedMask.Test
{
    public class TestCrusher : SGMonoBehaviour, IResettable, IHittable
    {
        [SerializeField]
        private float movementSpeed;

        [SerializeField]
        private float returnToPositionMovementSpeed;

        [SerializeField]
        private VectorExtensions.Vector2Directions direction;

        [SerializeField]
        private float maxPixelDistance;

        [SerializeField]
        private int pixelMoveBackDistance;

        [SerializeField]
        private int pixelTriggerWidth;

        [SerializeField]
        private float moveBackTime;

        [SerializeField]
        private float chrashedAnimationTime;

        [SerializeField]
        private int pasiveDamage;

        [SerializeField]
        private float bounceBackTimeScale;

        [Header("Components")]
        [SerializeField]
        private OnTrigger2DAction detectTrigger;

        [SerializeField]
        private OnTrigger2DAction collisionTrigger;

        [SerializeField]
        private OnTrigger2DAction damageTrigger;

        [SerializeField]
        private OnTrigger2DAction topDamageTrigger;

        [SerializeField]
        private InteractiveJumpableTrigger jumpableTrigger;

        [SerializeField]
        private PixelPerfectBoxCollider2D detectCollider;

        [SerializeField]
        private PixelPerfectBoxCollider2D crusherCollider;

        [SerializeField]
        private PixelPerfectPhysics2D physics2D;

        [SerializeField]
        private SpriteAnimator animator;

        [SerializeField]
        private SpriteAnimator explosionPrefab;

        [SerializeField]
        private Transform audioPoint;

        [Header("Death Options")]
        [SerializeField]
        private List<Transform> explosionPoints;

        [SerializeField]
        private float flickerFrecuency;

        [SerializeField]
        private float deathTime;

        [SerializeField]
        private float explosionsTime;

        [SerializeField]
        private int numberOfExplosions;

        /// <summary>
        /// Captured once in Initialize; every reset and every return trip targets this position.
        /// </summary>
        private Vector3 startingPosition;

        /// <summary>
        /// Step vector from the configured direction; whether its x component is nonzero decides if
        /// the pull-back tween animates x or y.
        /// </summary>
        private Vector3 attackDirection;

        /// <summary>
        /// True only while driving forward, between the end of the pull-back tween and contact or a
        /// bounce.
        /// </summary>
        private bool isAttacking;

        /// <summary>
        /// Covers both the pull-back tween and the return trip, and blocks ChargeAttack while set.
        /// </summary>
        private bool isChargingAttack;

        /// <summary>
        /// Set and cleared by the damage trigger's enter and exit handlers; FixedUpdate reads it
        /// together with player to apply passive damage.
        /// </summary>
        private bool isPlayerOnDamageArea;

        private bool isDying;

        private Player player;

        private Vector3 currentObjective;

        /// <summary>
        /// The active pull-back tween, kept so a reset or death can stop it.
        /// </summary>
        private FloatTween currentTween;

        /// <summary>
        /// Every coroutine and delayed call the crusher starts, so StopTweensAndCoroutines can
        /// cancel them all at once.
        /// </summary>
        private List<Coroutine> crusherCoroutines;

        /// <summary>
        /// Time.time at which the death flicker ends.
        /// </summary>
        private float deathTimer;

        /// <summary>
        /// Multiplier on the return speed: 1 after a reset, and bounceBackTimeScale after a Bounce,
        /// where it stays until the next ResetState.
        /// </summary>
        private float moveBackScale;

        /// <summary>
        /// Must run once before use: it captures the start position and subscribes the trigger
        /// handlers, then resets so the crusher begins idle with detection enabled.
        /// </summary>
        public void Initialize()
        {
            physics2D.Initialize();

            startingPosition = transform.position;
            attackDirection = direction.GetDirection();

            detectTrigger.OnTriggerEnter += ChargeAttack;
            collisionTrigger.OnTriggerEnter += HitOnCollision;
            jumpableTrigger.OnJumpFromTop += JumpFromTopHandler;
            damageTrigger.OnTriggerEnter += DetectPlayerMovementHandler;
            damageTrigger.OnTriggerExit += StopDetectPlayerHandler;
            topDamageTrigger.OnTriggerEnter += HitFromTopHandler;

            currentTween = null;
            crusherCoroutines = new List<Coroutine>();

            SaveState();
            ResetState();
        }

        public void SaveState()
        {
            //No state to save
        }

        public void ResetState()
        {
            // Cancelling first keeps a pending tween or delayed move-back from repositioning the
            // crusher after it has been restored.
            StopTweensAndCoroutines();

            transform.position = startingPosition;

            physics2D.ResetPhysics();
            // Runs one physics step with no movement from the restored position.
            physics2D.PixelPerfectFixedUpdate(0);

            // The idle clip is named after the direction value, for example "Down".
            animator.Play(direction.ToString());

            isAttacking = false;
            isChargingAttack = false;
            isPlayerOnDamageArea = false;
            isDying = false;

            player = null;
            currentObjective = Vector3.zero;
            deathTimer = 0;
            moveBackScale = 1f;

            detectCollider.Enable();
            crusherCollider.Enable();
        }

        private void StopTweensAndCoroutines()
        {
            if (currentTween != null)
            {
                // DoNotModify leaves the crusher wherever the tween had moved it; callers set the
                // position themselves afterwards.
                currentTween.Stop(TweenStopBehavior.DoNotModify);
            }

            currentTween = null;

            foreach (var crusherCoroutine in crusherCoroutines)
            {
                if (crusherCoroutine != null)
                {
                    StopCoroutine(crusherCoroutine);
                }
            }

            // A fresh list drops the stopped handles, including any null entries.
            crusherCoroutines = new List<Coroutine>();
        }

        public void ActivateState()
        {
            //No state to save
        }

        public void FixedUpdate()
        {
            if (isDying)
            {
                return;
            }

            // Passive damage is applied every fixed step while the player stays in the damage area
            // and ShouldHitPlayer sees them pushing toward the crusher, whatever the attack state.
            if (isPlayerOnDamageArea && ShouldHitPlayer(player))
            {
                player.TakeDamage(pasiveDamage, transform.position);
            }

            if (!isAttacking)
            {
                return;
            }

            // Contact ends the attack: the crash sound, animation and edge explosions play, and
            // the return coroutine starts after chrashedAnimationTime. Both the delayed call and
            // the coroutine it starts are recorded, so a reset or death can cancel them.
            if (Crashed())
            {
                GlobalSingleton<GameMaster>.Instance.AudioManager.PlayCrusherEndingSound(audioPoint);
                animator.Play("Crushing");
                CrashAnimations();

                crusherCoroutines.Add(Invoke(() => crusherCoroutines.Add(StartCoroutine(MoveBackToPosition())),
                                             chrashedAnimationTime));

                isAttacking = false;
                // Setting isChargingAttack here, rather than leaving both flags clear, keeps
                // ChargeAttack from firing again until MoveBackToPosition finishes.
                isChargingAttack = true;

                physics2D.StopAllMovement();
                detectCollider.Disable();

                return;
            }

            // Moves movementSpeed along attackDirection through the pixel physics; Crashed reads
            // the physics contact flags on the next fixed step.
            Vector3 attackMovement = attackDirection * movementSpeed;
            physics2D.PixelPerfectFixedUpdate(attackMovement.x, attackMovement.y);
        }

        public void Update()
        {
            // Update only drives the death flicker; all movement runs in FixedUpdate.
            if (!isDying)
            {
                return;
            }

            AnimationFlicker();
        }

        public CharacterTypes GetCharacterType()
        {
            return CharacterTypes.Crusher;
        }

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
            return !isDying;
        }

        /// <summary>
        /// Ordinary damage is always blocked; only FullDamage ends the crusher.
        /// </summary>
        public TestCharacterHitState TakeDamage(int damage, Vector3 attackerPosition)
        {
            return TestCharacterHitState.Block;
        }

        /// <summary>
        /// Death: movement and every pending tween or coroutine stop, and both colliders are
        /// disabled. The sprite flickers in Update until deathTimer, and InstantiateExplosions
        /// schedules the explosions and the final deactivation.
        /// </summary>
        public void FullDamage()
        {
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayCrusherDeathSound(audioPoint);

            physics2D.StopAllMovement();

            StopTweensAndCoroutines();

            isDying = true;

            animator.Play("Crushing");
            deathTimer = Time.time + deathTime;

            crusherCollider.Disable();
            detectCollider.Disable();

            InstantiateExplosions(explosionPoints, numberOfExplosions, explosionsTime);
        }

        public void Bounce()
        {
            //No bounce needed
        }

        /// <summary>
        /// Any bounce cancels the attack and starts the return trip at bounceBackTimeScale times
        /// the normal return speed; the force arguments are not used.
        /// </summary>
        public void Bounce(Vector2 forceDirection, float forceValue, float forceTimer, bool isResetBlink = false,
                           bool isOverrideVelocity = true)
        {
            physics2D.StopAllMovement();
            moveBackScale = bounceBackTimeScale;
            isAttacking = false;
            isChargingAttack = true;

            crusherCoroutines.Add(StartCoroutine(MoveBackToPosition()));
        }

        public void Push(Vector2 forceDirection, float forceValue, float forceTime)
        {
            //no push needed
        }

        public void Stun(float stunDuration)
        {
            //Can't be stunned
        }

        public void StopAllMovement()
        {
            //Not needed
        }

        /// <summary>
        /// Fires from the detect trigger. It pulls the crusher back pixelMoveBackDistance pixels
        /// against the attack direction over moveBackTime, then switches to attacking. Example:
        /// with pixelMoveBackDistance 4 and a pixel size of 0.0625, the objective is 0.25 units
        /// behind the current position.
        /// </summary>
        private void ChargeAttack()
        {
            // Ignores detections during an attack, the pull-back or the return trip.
            if (isAttacking || isChargingAttack)
            {
                return;
            }

            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayCrusherActivatedSound(audioPoint);

            detectCollider.Disable();
            isChargingAttack = true;

            currentObjective = transform.position -
                               attackDirection * pixelMoveBackDistance * Settings<PixelPerfect>.Instance.PixelSize;

            float currentValue = attackDirection.x != 0 ? transform.position.x : transform.position.y;
            float toAdvance = attackDirection.x != 0 ? currentObjective.x : currentObjective.y;
            animator.Play($"{direction}Falling");
            currentTween = TweenFactory.Tween(null, currentValue, toAdvance, moveBackTime, TweenScaleFunctions.Linear,
                                              progress =>
                                              {
                                                  // Only the tweened axis changes; the other
                                                  // coordinate is kept from the current position.
                                                  Vector3 nextPosition = attackDirection.x != 0
                                                                             ? transform.position.WithX(
                                                                                   progress.CurrentValue)
                                                                             : transform.position.WithY(
                                                                                   progress.CurrentValue);
                                                  physics2D.SetTo(nextPosition);
                                              }, onCompletion =>
                                                 {
                                                     // From here FixedUpdate drives the crusher forward
                                                     // each step until Crashed reports contact.
                                                     isAttacking = true;
                                                     isChargingAttack = false;

                                                     currentObjective = startingPosition +
                                                                        attackDirection * maxPixelDistance *
                                                                        Settings<PixelPerfect>.Instance.PixelSize;
                                                 });
        }

        /// <summary>
        /// Returns the crusher to startingPosition on the pixel grid, one step per fixed update,
        /// then re-arms detection.
        /// </summary>
        private IEnumerator MoveBackToPosition()
        {
            animator.Play(direction.ToString());
            bool inMovement = true;

            while (inMovement)
            {
                // Step length is returnToPositionMovementSpeed * fixedDeltaTime * moveBackScale,
                // for example 2 * 0.02 * 1 = 0.04 units.
                Vector3 nextPosition = Vector3.MoveTowards(transform.position, startingPosition,
                                                           returnToPositionMovementSpeed * Time.fixedDeltaTime *
                                                           moveBackScale);

                // Snapping to the pixel grid can round the step past the start.
                nextPosition =
                    Settings<PixelPerfect>.Instance.WorldPositionToScreenPixel(nextPosition);

                //Correct objetive due to pixel perfect movement.
                if (Vector3.Distance(transform.position, nextPosition) >
                    Vector3.Distance(transform.position, startingPosition))
                {
                    // If the snapped step would land farther away than the start itself, the
                    // crusher lands exactly on the start; otherwise the exact equality test below
                    // could keep missing it.
                    nextPosition = startingPosition;
                }

                physics2D.SetTo(nextPosition);

                // Exact equality ends the loop; the clamp above is what makes it reachable.
                if (nextPosition == startingPosition)
                {
                    inMovement = false;
                }

                yield return new WaitForFixedUpdate();
            }

            // One zero-movement physics step after arriving, as in ResetState.
            physics2D.PixelPerfectFixedUpdate(0);

            // Clearing the flag and enabling detection last means the next charge can start only
            // once the crusher is home.
            isChargingAttack = false;

            detectCollider.Enable();
        }

        /// <summary>
        /// Contact test for the configured direction only. Up checks the roof and down the ground;
        /// left or right checks a blocking wall, an inclined roof or an upward slope on that side.
        /// </summary>
        private bool Crashed()
        {
            if (direction == VectorExtensions.Vector2Directions.Up)
            {
                if (physics2D.IsRoofed)
                {
                    return true;
                }
            }

            if (direction == VectorExtensions.Vector2Directions.Down)
            {
                if (physics2D.IsGrounded)
                {
                    return true;
                }
            }

            if (direction == VectorExtensions.Vector2Directions.Left)
            {
                if (physics2D.IsLeftWallBlocked || physics2D.IsInLeftInclinedRoof || physics2D.IsInLeftInclinationUp)
                {
                    return true;
                }
            }

            if (direction == VectorExtensions.Vector2Directions.Right)
            {
                if (physics2D.IsRightWallBlocked || physics2D.IsInRightInclinedRoof || physics2D.IsInRightInclinationUp)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Spawns explosions at the outer rays of the side facing the crash.
        /// </summary>
        private void CrashAnimations()
        {
            if (direction == VectorExtensions.Vector2Directions.Up)
            {
                CheckRaycasts(physics2D.Raycast2DUp);
            }

            else if (direction == VectorExtensions.Vector2Directions.Down)
            {
                CheckRaycasts(physics2D.Raycast2DDown);
            }

            else if (direction == VectorExtensions.Vector2Directions.Left)
            {
                CheckRaycasts(physics2D.Raycast2DLeft);
            }

            else if (direction == VectorExtensions.Vector2Directions.Right)
            {
                CheckRaycasts(physics2D.Raycast2DRight);
            }
        }

        /// <summary>
        /// Anything hit by the collision trigger takes full damage while the crusher is attacking,
        /// and passive damage otherwise.
        /// </summary>
        private void HitOnCollision()
        {
            IHittable hittable = collisionTrigger.ObjectCollider.GetComponentInParent<IHittable>();

            if (hittable == null)
            {
                return;
            }

            if (isAttacking)
            {
                hittable.FullDamage();
            }
            else
            {
                hittable.TakeDamage(pasiveDamage, transform.position);
            }
        }

        /// <summary>
        /// An explosion appears at the first and the last ray position when that ray hits, so there
        /// are at most two per crash.
        /// </summary>
        private void CheckRaycasts(PixelPerfectRaycast2D raycast)
        {
            if (raycast.Hits.First())
            {
                InstantiateExplosion(raycast.RaysPositions.First());
            }

            if (raycast.Hits.Last())
            {
                InstantiateExplosion(raycast.RaysPositions.Last());
            }
        }

        private void InstantiateExplosion(Vector3 position)
        {
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayExplosionSound(audioPoint);

            SpriteAnimator explosion = Instantiate(explosionPrefab, position, Quaternion.identity);
            // Each explosion destroys its own object when the Explode clip ends.
            explosion.Play("Explode", () => { Destroy(explosion.gameObject); });
        }

        /// <summary>
        /// Picks explosion points by reshuffling the list until there are enough, fires them evenly
        /// over totalTime, then deactivates the object at twice totalTime. Example: with 3 points,
        /// 5 explosions and a totalTime of 1, the first pass takes all 3 points and the second
        /// takes 2. The explosions fire at 0, 0.2, 0.4, 0.6 and 0.8 seconds, and the object
        /// deactivates at 2 seconds.
        /// </summary>
        private void InstantiateExplosions(List<Transform> positions, int explosions, float totalTime)
        {
            if (positions.Count == 0)
            {
                return;
            }

            float interval = totalTime / explosions;

            List<Transform> explosionsPositionsToInstantiate = new List<Transform>();

            while (explosionsPositionsToInstantiate.Count < explosions)
            {
                var randomedExplosionsPositionsToInstantiate = positions.Shuffle();
                // Takes the whole shuffled list, or only as many as are still missing when fewer
                // remain.
                var explosionsPositions = randomedExplosionsPositionsToInstantiate
                                         .Take(positions.Count > explosions - explosionsPositionsToInstantiate.Count
                                                   ? explosions - explosionsPositionsToInstantiate.Count
                                                   : positions.Count);

                explosionsPositionsToInstantiate = explosionsPositionsToInstantiate.Concat(explosionsPositions).ToList();
            }

            for (int i = 0; i < explosionsPositionsToInstantiate.Count; i++)
            {
                var explosionPosition = explosionsPositionsToInstantiate[i];

                crusherCoroutines.Add(Invoke(() => InstantiateExplosion(explosionPosition.position), interval * i));
            }

            // Deactivation is recorded too, so ResetState cancels it if the stage resets during
            // the death.
            crusherCoroutines.Add(Invoke(() => { gameObject.SetActive(false); }, totalTime * 2));
        }

        private void AnimationFlicker()
        {
            // Visible while the sine is positive, which is half of each period; with
            // flickerFrecuency 2, the sprite switches every 0.25 seconds.
            float value = Mathf.Sin((Time.time * 2f * Mathf.PI) * flickerFrecuency);

            if (value > 0)
            {
                animator.VisualSpriteAnimatorImplementation.Show();
            }
            else
            {
                animator.VisualSpriteAnimatorImplementation.Hide();
            }

            // Once the death time passes, the flag is cleared to stop the flicker and the sprite
            // is left hidden.
            if (deathTimer < Time.time)
            {
                isDying = false;
                animator.VisualSpriteAnimatorImplementation.Hide();
            }
        }

        /// <summary>
        /// Any jump from the top plays the hit sound; only a spinning character is bounced, and
        /// only then does the handler return true.
        /// </summary>
        private bool JumpFromTopHandler(IHittable character, bool isHittingOthers, bool isSpinning)
        {
            if (isDying)
            {
                return false;
            }

            GlobalSingleton<GameMaster>.Instance.AudioManager.PlaySpinHitSound(audioPoint);

            if (isSpinning)
            {
                character.Bounce();
                return true;
            }

            return false;
        }

        private void DetectPlayerMovementHandler()
        {
            player = damageTrigger.ObjectCollider.GetComponentInParent<Player>();
            isPlayerOnDamageArea = true;
        }

        private void StopDetectPlayerHandler()
        {
            isPlayerOnDamageArea = false;
            player = null;
        }

        /// <summary>
        /// True only when the player stands fully beside the crusher's collider and pushes toward
        /// it by input or velocity. Example: a player to the right with an axis of -1 or a negative
        /// x velocity is hit, while a player within the collider's horizontal extent never is.
        /// </summary>
        private bool ShouldHitPlayer(Player player)
        {
            if (isDying)
            {
                return false;
            }

            float playerVelocity = player.PlayerMovement.PixelPhysics2D.TotalVelocity.x;

            if (player.transform.position.x > transform.position.x + crusherCollider.Bounds.extents.x)
            {
                if (player.CurrentHorizontalAxis < 0 || playerVelocity < 0)
                {
                    return true;
                }
            }

            if (player.transform.position.x < transform.position.x - crusherCollider.Bounds.extents.x)
            {
                if (player.CurrentHorizontalAxis > 0 || playerVelocity > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Damages a player entering the top trigger unless that player is spinning and not moving
        /// upward; a rising player is always damaged.
        /// </summary>
        private void HitFromTopHandler()
        {
            if (isDying)
            {
                return;
            }

            Player hittedPlayer = topDamageTrigger.ObjectCollider.GetComponentInParent<Player>();
            float playerVelocity = hittedPlayer.PlayerMovement.PixelPhysics2D.TotalVelocity.y;

            if (!hittedPlayer.PlayerMovement.IsSpinning && playerVelocity <= 0)
            {
                hittedPlayer.TakeDamage(pasiveDamage, transform.position);
            }
            else if (playerVelocity > 0)
            {
                hittedPlayer.TakeDamage(pasiveDamage, transform.position);
            }
        }
    }
}
