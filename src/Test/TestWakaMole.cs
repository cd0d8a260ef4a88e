/*
 * Controls an enemy that rises along a tween, drops under gravity and, on its first landing,
 * chases the player horizontally. It turns with a braking force when the player passes beyond an
 * offset and bounces back from walls it faces. InitializeInternalEnemyPhysicsData must run before
 * WakeUpToPosition: it zeroes gravity, disables raycasts and wires the physics, trigger and death
 * events. The tween's completion restores gravity and raycasts and clears isWakingUp, after which
 * OnGrounded starts the chase. Contact damages the player or pushes it back from a mole ahead of
 * it, while a crush or a jump from above kills it.
 */
using DigitalRuby.Tween;
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestWakaMole : TestEnemyWithPhysics, IHittable
    {
        [Header("Waka Mole Movement")]
        [SerializeField] private float initialForceMagnitude;
        [SerializeField] private float flipDistanceOffset;
        [SerializeField] private float flipForceMagnitude;
        [SerializeField] private float flipForceTime;
        [Header("Waka Mole Interactions")]
        [SerializeField] private OnTrigger2DAction moleTrigger;
        [SerializeField] [NonNegative] private int moleDamage;
        [SerializeField] private Vector2 hitWallForceDirection;
        [SerializeField] private float hitWallForceMagnitude;
        [SerializeField] private float hitWallForceTime;
        [SerializeField] private InteractiveJumpableTrigger jumpableTrigger;

        /// <summary>
        /// Direction multiplier applied to movementSpeed each step; set to forward.x, -1 or 1, and
        /// zeroed on damage.
        /// </summary>
        private float horizontalInput;
        private FloatTween currentTween;
        private Transform playerTransform;
        private bool isWakingUp;
        private bool isActive;
        private bool isHittingWall;
        
        #region Inherited Methods
        public override void SaveInternalEnemyPhysicsData()
        {
        }
        
        public override void ResetInternalEnemyPhysicsData()
        {
            this.isHittingWall = false;
            this.isActive = false;
            this.isWakingUp = false;
        }

        public override void InitializeInternalEnemyPhysicsData()
        {
            // Gravity and raycasts stay off until the wake-up tween completes.
            this.physics2D.GravityScale = 0f;
            this.isWakingUp = true;
            this.isActive = false;
            // OnGrounded can fire while waking; ActivateMole ignores it until isWakingUp is
            // cleared.
            this.physics2D.OnGrounded += this.ActivateMole;
            this.moleTrigger.OnTriggerEnter += this.HitCharacterHandler;
            this.physics2D.OnHitWall += this.HitWallHandler;
            this.physics2D.OnCrushed += this.FullDamage;
            this.jumpableTrigger.OnJumpFromTop += this.JumpFromTopHandler;
            this.OnEnemyKilled += this.OnDeathHandler;
            this.physics2D.DisableRaycasts();
        }

        private void ActivateMole()
        {
            // Activation happens once; later landings while active do nothing.
            if (this.isWakingUp || this.isActive) return;
            this.isActive = true;
            this.horizontalInput = this.forward.x;
            this.animator.PlayRun();
        }

        public void WakeUpToPosition(Vector3 position, float wakeUpTime, Player player)
        {
            this.playerTransform = player.transform;
            this.LookAtPlayer();
            Vector3 startingPosition = this.transform.position;
            // The offset from the start drives x by tween progress while y comes from the tween
            // value. With a start of (0,-1) and a target of (3,2), halfway gives (1.5, 0.5).
            Vector3 finalLocalPosition = position - startingPosition;
            // Passes the ratio of wakeUpTime to the clip length; 1 s over a 0.5 s clip gives 2.
            this.animator.PlayWakeUp(wakeUpTime / this.animator.GetAnimationTimeLength(EnemyAnimations.WakeUp));
            this.currentTween = TweenFactory.Tween(null, this.transform.position.y, position.y, wakeUpTime, TweenScaleFunctions.Linear, (progress) =>
                {
                    float xPos = progress.CurrentProgress * finalLocalPosition.x + startingPosition.x;
                    this.physics2D.SetTo(new Vector3(xPos, progress.CurrentValue, 0));
                }, completion =>
                {
                    this.physics2D.GravityScale = 1f;
                    // A small upward force over 0.2 s, then the fall animation; the chase starts
                    // on the next OnGrounded.
                    this.physics2D.QueueForce(Vector2.up, this.initialForceMagnitude, 0.2f);
                    this.animator.PlayFall();
                    this.isWakingUp = false;
                    this.physics2D.EnableRaycasts();
                }
            );
        }
        
        public void FixedUpdate()
        {
            // Dead or stunned moles skip the update entirely; before activation, the base update
            // runs instead.
            if (!this.isAlive || this.isStunned) return;
            if (this.isWakingUp || !isActive)
            {
                base.FixedUpdate();
                return;
            }

            // Turning and wall bouncing only queue forces; the horizontal speed is applied by the
            // pixel-perfect step below.
            this.FollowPlayer();
            
            if (this.isHittingWall)
            {
                this.BounceFromWall();
            }
            
            float xSpeed = this.horizontalInput * this.movementSpeed;
            this.physics2D.PixelPerfectFixedUpdate(xSpeed);
        }

        private void FollowPlayer()
        {
            // The offset is a dead zone. With an offset of 1 and the mole at x=5, it heads left
            // only once the player is below 4 and right above 6; in between it keeps its
            // direction.
            if (this.playerTransform.position.x < this.transform.position.x - this.flipDistanceOffset)
            {
                if (this.horizontalInput > 0)
                {
                    // The force is queued along the old forward before LookAtPlayer flips it.
                    this.physics2D.QueueForce(this.forward, this.flipForceMagnitude, this.flipForceTime);
                    this.LookAtPlayer();
                }
                
                this.horizontalInput = -1;
            }
            else if (this.playerTransform.position.x > this.transform.position.x + this.flipDistanceOffset)
            {
                if (this.horizontalInput < 0)
                {
                    this.physics2D.QueueForce(this.forward, this.flipForceMagnitude, this.flipForceTime);
                    this.LookAtPlayer();
                }
                
                this.horizontalInput = 1;
            }
        }

        /// <summary>
        /// Changes facing only when forward is exactly left or right and the player is on the other
        /// side; at equal x it leaves facing alone.
        /// </summary>
        private void LookAtPlayer()
        {
            if (this.playerTransform.position.x > this.transform.position.x && this.forward == Vector2.left)
            {
                this.animator.Flip();
                this.forward = Vector2.right;
            }
            else if (this.playerTransform.position.x < this.transform.position.x && this.forward == Vector2.right)
            {
                this.animator.UnFlip();
                this.forward = Vector2.left;
            }
        }
        
        private void BounceFromWall()
        {
            // Motion is stopped, then the configured force is queued, mirrored in x when the right
            // wall is blocked. Clearing the flag gives one bounce per wall hit.
            this.physics2D.StopAllMovement();
            Vector2 direction = this.hitWallForceDirection;
            if (this.physics2D.IsRightWallBlocked)
            {
                direction.x = -direction.x;
            }
            this.physics2D.QueueForce(direction, this.hitWallForceMagnitude, this.hitWallForceTime);
            this.isHittingWall = false;
        }
        #endregion

        #region Interactions
        private void HitCharacterHandler()
        {
            if (this.isStunned) return;
            
            // Player contact deals moleDamage. Another mole only causes a push back when it is at
            // or ahead of this one in its facing direction.
            IHittable hittable = this.moleTrigger.ObjectCollider.GetComponentInParent<IHittable>();
            
            if (hittable != null && hittable.GetCharacterType() == CharacterTypes.Player)
            {
                hittable.TakeDamage(this.moleDamage, this.transform.position);
            }
            else if (hittable != null && hittable.GetCharacterType() == CharacterTypes.WakaMole)
            {
                if ((this.forward.x > 0 && hittable.GetCharacterPosition().x >= this.transform.position.x) ||
                    (this.forward.x < 0 && hittable.GetCharacterPosition().x <= this.transform.position.x))
                {
                    Vector2 direction = this.hitWallForceDirection;
                    if (this.forward.x > 0)
                    {
                        // The x of the wall force is mirrored when facing right, so the push
                        // points back against the facing.
                        direction.x = -direction.x;
                    }
                    this.Push(direction, this.hitWallForceMagnitude, this.hitWallForceTime);
                }
            }
        }
        
        public CharacterTypes GetCharacterType()
        {
            return CharacterTypes.WakaMole;
        }

        public GameObject GetGameObject()
        {
            return this.gameObject;
        }

        public Vector3 GetCharacterPosition()
        {
            return this.transform.position;
        }

        public bool IsAlive()
        {
            return this.isAlive;
        }

        public TestCharacterHitState TakeDamage(int damage, Vector3 attackerPosition)
        {
            this.horizontalInput = 0;
            // isAlive is cleared before the base TakeDamage runs, so the returned state reflects
            // whatever that call leaves in isAlive.
            this.isAlive = false;
            this.StopAllMovement();
            this.TakeDamage(damage);
            return this.isAlive ? TestCharacterHitState.Hit : TestCharacterHitState.Killed;
        }
        
        public void FullDamage()
        {
            this.horizontalInput = 0;
            this.isAlive = false;
            this.StopAllMovement();
            this.PlayDeath();
        }

        public void Bounce()
        {
        }

        public void Bounce(Vector2 forceDirection, float forceValue, float forceTimer, bool isResetBlink = false, bool isOverrideVelocity = true)
        {
            this.physics2D.QueueForce(forceDirection, forceValue, forceTimer, isOverrideVelocity);
        }

        public void Push(Vector2 forceDirection, float forceValue, float forceTime)
        {
            // Pushes are ignored while wasHitted is set.
            if (this.wasHitted)
            {
                return;
            }
            
            this.Bounce(forceDirection, forceValue, forceTime, false);
        }

        public void Stun(float stunDuration)
        {
            // Every coroutine in enemyCoroutine is stopped before the stun begins.
            this.enemyCoroutine.ForEach(coroutine => this.StopCoroutine(coroutine));
            this.StopAllMovement();
            this.GetStunned(stunDuration);
        }

        public void StopAllMovement()
        {
            this.physics2D.StopAllMovement();
        }

        public void StopTween()
        {
            if (this.currentTween != null)
            {
                // DoNotModify leaves the mole wherever the tween had moved it.
                this.currentTween.Stop(TweenStopBehavior.DoNotModify);
            }
        }
        #endregion
        #region Private Methods
        
        private void HitWallHandler()
        {
            // Ignored while waking, inactive, on an upward slope, or already flagged.
            if (this.isWakingUp || !this.isActive || this.physics2D.IsInLeftInclinationUp || this.physics2D.IsInRightInclinationUp || this.isHittingWall) return;

            // A blocked side behind the mole does not count; only the wall it faces sets the flag,
            // which BounceFromWall consumes on the next step.
            if ((this.physics2D.IsRightWallBlocked && this.forward == Vector2.left) ||
                (this.physics2D.IsLeftWallBlocked && this.forward == Vector2.right))
            {
                return;
            }
            
            this.isHittingWall = true;
        }

        private bool JumpFromTopHandler(IHittable character, bool isHittingOthers, bool isSpinning)
        {
            // Always reports the stomp as handled: it bounces the character and kills the mole.
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlaySpinHitSound(audioPoint);
            character.Bounce();
            this.FullDamage();
            return true;
        }

        private void OnDeathHandler()
        {
            this.enemyCollider.Disable();
        }
        #endregion
    }
}
