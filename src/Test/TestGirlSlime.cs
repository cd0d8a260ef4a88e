/*
 * Drives a walking enemy that moves at a fixed speed through its physics component and turns
 * around at walls, slopes and ledges. The grounded and edge events from the physics component set
 * movementDirection. FixedUpdate turns that into a horizontal velocity, steps the physics, stops
 * against a blocked wall and flips the sprite to match. A jump from above bounces the jumper and
 * kills the slime only when spinning. Touching the slime trigger damages the player unless the
 * slime is stunned. Death disables the jump trigger, and reset restores it along with the walking
 * direction from forward.
 */
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestGirlSlime : TestEnemyWithPhysics, IHittable
    {
        [Header("Elements")]
        [SerializeField] private InteractiveJumpableTrigger jumpableTrigger = default;
        [SerializeField] private OnTrigger2DAction slimeTrigger = default;
        [SerializeField] private int onHitDamage = default;

        /// <summary>
        /// Last velocity passed to the physics step; DetectOverTheEdge reads its sign to tell which
        /// way the slime is moving.
        /// </summary>
        private float horizontalInputVelocity = 0;

        private int movementDirection = 0;
        private bool leftWallBlocked;
        private bool rightWallBlocked;

        public override void InitializeInternalEnemyPhysicsData()
        {
            animator.PlayWalk();
            physics2D.OnGrounded += DetectHittingAWall;
            physics2D.OnOverEdge += DetectOverTheEdge;
            OnEnemyKilled += OnDeathHandler;

            // Walking resumes after a stun only if the slime survived it.
            OnRecoveredFromStun += ()=> 
            {
                if (isAlive)
                {
                    animator.PlayWalk();
                }
            };

            jumpableTrigger.OnJumpFromTop += JumpFromTopHandler;
            slimeTrigger.OnTriggerEnter += HitPlayer;
            // Reset runs once here so the direction and the jump trigger are set before the first
            // FixedUpdate.
            ResetInternalEnemyPhysicsData();

            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayGirlSlimeEnemySound(audioPoint);
        }

        private void DetectHittingAWall()
        {
            // Slopes up or down count as walls, so the slime turns around at them instead of
            // walking onto them.
            leftWallBlocked = physics2D.IsLeftWallBlocked || physics2D.IsInLeftInclinationUp ||
                              physics2D.IsInLeftInclinationDown;
            rightWallBlocked = physics2D.IsRightWallBlocked || physics2D.IsInRightInclinationUp ||
                               physics2D.IsInRightInclinationDown;

            if (!leftWallBlocked && !rightWallBlocked)
            {
                return;
            }

            // The left side is checked first, so when both sides are blocked the slime heads
            // right.
            if (leftWallBlocked)
            {
                movementDirection = 1;
                return;
            }

            if (rightWallBlocked)
            {
                movementDirection = -1;
            }
        }

        private void DetectOverTheEdge()
        {
            // Turns only when moving toward the edge it is at; at a left edge while moving right,
            // the direction is kept.
            if (physics2D.IsAtEdgeLeft && horizontalInputVelocity < 0f)
            {
                movementDirection = 1;
                return;
            }

            if (physics2D.IsAtEdgeRight && horizontalInputVelocity > 0f)
            {
                movementDirection = -1;
            }
        }

        private bool JumpFromTopHandler(IHittable character, bool isHittingOthers, bool isSpinning)
        {
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayGirlSlimeJumpOnSound(audioPoint);
            character.Bounce();
            // A plain jump does no damage; the handler returns true in every case.
            if (isSpinning)
            {
                PlayDeath();
            }

            return true;
        }

        private void FixedUpdate()
        {
            if (!isAlive || isStunned)
            {
                return;
            }

            // With movementDirection -1 and movementSpeed 2, the velocity is -2 and FlipGraphics
            // faces left.
            horizontalInputVelocity = movementDirection * movementSpeed;
            physics2D.PixelPerfectFixedUpdate(horizontalInputVelocity, 0);

            // Checked after the physics step, so motion into a wall found blocked at the last
            // grounded event is cancelled.
            if((horizontalInputVelocity > 0 && rightWallBlocked) || (horizontalInputVelocity < 0 && leftWallBlocked))
            {
                physics2D.StopAllMovement();
            }
            FlipGraphics();
        }

        private void FlipGraphics()
        {
            // At zero velocity the facing stays unchanged.
            if (horizontalInputVelocity < 0)
            {
                animator.UnFlip();
                forward = Vector2.left;
            }
            else if (horizontalInputVelocity > 0)
            {
                animator.Flip();
                forward = Vector2.right;
            }
        }

        private void HitPlayer()
        {
            if(isStunned)
            {
                return;
            }
            var hittableCharacter = slimeTrigger.ObjectCollider.GetComponentInParent<IHittable>();
            // Only characters of type Player take contact damage.
            if (hittableCharacter == null || hittableCharacter.GetCharacterType() != CharacterTypes.Player)
            {
                return;
            }
            hittableCharacter.TakeDamage(onHitDamage,transform.position);
        }

        #region IHittable Implementation

        public CharacterTypes GetCharacterType()
        {
            return CharacterTypes.GirlSlime;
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
            return isAlive;
        }

        public TestCharacterHitState TakeDamage(int damage, Vector3 attackerPosition)
        {
            TakeDamage(damage);
            return isAlive ? TestCharacterHitState.BlockedByAdversary : TestCharacterHitState.KilledAdversary;
        }

        public void FullDamage()
        {
            TakeDamage(maxHP);
        }

        public void Bounce()
        {
        }

        public void Bounce(Vector2 forceDirection, float forceValue, float forceTimer, bool isResetBlink = false, bool isOverrideVelocity = true)
        {
            // Every bounce, and every push through Push, is queued as a force on the physics
            // component.
            physics2D.QueueForce(forceDirection, forceValue, forceTimer, true);
        }

        public void Push(Vector2 forceDirection, float forceValue, float forceTime)
        {
            Bounce(forceDirection, forceValue, forceTime);
        }

        public void Stun(float stunDuration)
        {
            StopAllMovement();
            GetStunned(stunDuration);
        }

        public void StopAllMovement()
        {
            horizontalInputVelocity = 0f;
            physics2D.StopAllMovement();
        }

        #endregion

        private void OnDeathHandler()
        {
            // Without the jump trigger the dead slime can no longer be jumped on;
            // ResetInternalEnemyPhysicsData enables it again.
            jumpableTrigger.GetComponent<Collider2D>().enabled = false;
            physics2D.StopAllMovement();
        }

        #region TestEnemyWithPhisics Implementation

        public override void SaveInternalEnemyPhysicsData()
        {
        }

        public override void ResetInternalEnemyPhysicsData()
        {
            jumpableTrigger.GetComponent<Collider2D>().enabled = true;
            horizontalInputVelocity = 0;
            animator.PlayWalk();
            // Walking restarts in the facing direction: a forward of (-1, 0) gives -1.
            movementDirection = forward.x.Sign();
        }

        #endregion

        #region Test Only

        [InspectorButton]
        private void TestStun()
        {
            Stun(2f);
        }

        private void DebugOnConsole()
        {
        }

        #endregion
    }
}
