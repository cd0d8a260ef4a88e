/*
 * An enemy that either walks or hops without stopping, and turns around at walls. FixedUpdate
 * drives horizontal movement at jump or ground speed while the enemy is alive, not falling and not
 * hit, and Update picks the walk, jump or fall animation from the physics state. In jump mode, an
 * OnGrounded handler queues an upward force on each landing. Taking damage while jumping swaps
 * that handler for one that clears isFalling on the next landing, which leaves the enemy walking.
 * Its trigger pushes and damages the player, pushes NorrisChuck, and fully damages two other enemy
 * types while jumping; being jumped on bounces the jumper and damages this enemy.
 */
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
  public class TestJujujump : TestEnemyWithPhysics, IHittable
  {
    [Header("Jujujump Movement")]
    [SerializeField]
    private bool startsJumping;
    [SerializeField]
    private float jumpHorizontalMovementSpeed;
    [SerializeField]
    private float jumpForce;
    [SerializeField]
    private float jumpForceTime;
    [SerializeField]
    private float groundHorizontalMovementSpeed;

    [Header("Jujujump Interactions")]
    [SerializeField]
    private OnTrigger2DAction jujujumpTrigger;
    [SerializeField]
    private PixelPerfectBoxCollider2D jujujumpCollider;
    [SerializeField]
    protected InteractiveJumpableTrigger jumpableTrigger;
    [SerializeField]
    private int attackDamage;
    [SerializeField]
    private float pushForce;
    [SerializeField]
    private float pushForceTimer;
    [SerializeField]
    private int damageOnJump;
    [SerializeField]
    private int damageOnSpinJump;

    /// <summary>
    /// Set from startsJumping on reset and cleared by StopJumpingOnTakeDamage; nothing here sets it
    /// back to true except the next reset.
    /// </summary>
    private bool isInJumpMode;
    private bool isFalling;
    private float currentHorizontalVelocity;

    private bool isInitialized;

    public void Bounce()
    {
      // Uses the same fourth argument slot that the other overload fills with isOverrideVelocity.
      physics2D.QueueForce(Vector2.up, jumpForce, jumpForceTime, true);
    }

    public void Bounce(Vector2 forceDirection, float forceValue, float forceTimer, bool isResetBlink = false, bool isOverrideVelocity = true)
    {
      physics2D.QueueForce(forceDirection, forceValue, forceTimer, isOverrideVelocity);
    }

    public void Push(Vector2 forceDirection, float forceValue, float forceTime)
    {
      // Pushes are ignored while the enemy is recovering from a hit or is in jump mode.
      if (wasHitted || isInJumpMode)
      {
        return;
      }
      Bounce(forceDirection, forceValue, forceTime);
    }

    public TestCharacterHitState TakeDamage(int damage, Vector3 attackerPosition)
    {
      // A hit that lands during recovery returns Immune and leaves HP unchanged.
      if (wasHitted)
      {
        return TestCharacterHitState.Immune;
      }

      wasHitted = true;
      currentHP -= damage;
      float returnToIdleTime = 0f;
      if (isInJumpMode)
      {
        animator.PlayHittedInAir();
        returnToIdleTime = animator.GetAnimationTimeLength(EnemyAnimations.HittedInAir);
      }
      else
      {
        animator.PlayHitted();
        returnToIdleTime = animator.GetAnimationTimeLength(EnemyAnimations.Hitted);
      }
      // After the hit clip's length, the enemy dies if HP is at or below 0, otherwise it can be
      // hit again; for example, HP 2 and damage 2 give HP 0 and death once the clip ends.
      enemyCoroutine.Add(Invoke(() =>
      {
        if (currentHP <= 0)
        {
          PlayDeath();
          return;
        }
        wasHitted = false;
      }, returnToIdleTime));

      // Jumping stops immediately, so the enemy falls during the hit animation instead of bouncing
      // again.
      if (isAlive && isInJumpMode)
      {
        StopJumpingOnTakeDamage();
      }

      return TestCharacterHitState.Hit;
    }

    public void FullDamage()
    {
      animator.PlayHitted();
      PlayDeath();
    }

    public Vector3 GetCharacterPosition()
    {
      return transform.position;
    }

    public CharacterTypes GetCharacterType()
    {
      return CharacterTypes.Jujujump;
    }

    public GameObject GetGameObject()
    {
      return gameObject;
    }

    public bool IsAlive()
    {
      return isAlive;
    }

    public void Stun(float stunDuration)
    {
      // Stopping every stored coroutine also cancels any pending hit-recovery or death callback
      // queued by TakeDamage.
      enemyCoroutine.ForEach(coroutine => StopCoroutine(coroutine));
      StopAllMovement();
      GetStunned(stunDuration);
    }

    public void StopAllMovement()
    {
      physics2D.StopAllMovement();
    }

    public override void InitializeInternalEnemyPhysicsData()
    {
      physics2D.OnHitWall += OnHitWallHandler;
      jujujumpTrigger.OnTriggerEnter += AttackHandler;
      jumpableTrigger.OnJumpFromTop += JumpFromTopHandler;
      OnEnemyKilled += () =>
      {
        jujujumpCollider.Disable();
      };
      animator.PlayWalk();
      isInitialized = true;
    }

    public override void ResetInternalEnemyPhysicsData()
    {
      // The handler is added only when the enemy is not already in jump mode, so resetting a
      // jumping enemy does not subscribe it twice.
      if (!isInJumpMode && startsJumping)
      {
        physics2D.OnGrounded += JumpOnHitGroundHandler;
      }
      isInJumpMode = startsJumping;
      isFalling = false;
      transform.position = initialPosition;
    }

    public override void SaveInternalEnemyPhysicsData()
    {
    }

    private void JumpOnHitGroundHandler()
    {
      if (isStunned || !isAlive)
      {
        return;
      }
      Bounce();
    }

    private void OnHitWallHandler()
    {
      // Turns only when the wall ahead is blocked and is not an upward incline, so the enemy
      // climbs slopes instead of reversing on them.
      if (forward == Vector2.left && physics2D.IsLeftWallBlocked && !physics2D.IsInLeftInclinationUp ||
        forward == Vector2.right && physics2D.IsRightWallBlocked && !physics2D.IsInRightInclinationUp)
      {
        Flip();
      }
    }

    private void StartWalkingHandler()
    {
      // One-shot: it unsubscribes itself on the first landing after the enemy was knocked out of
      // jump mode.
      physics2D.OnGrounded -= StartWalkingHandler;
      isFalling = false;
    }

    private void AttackHandler()
    {
      if (isStunned)
      {
        return;
      }

      IHittable hittedCharacter = jujujumpTrigger.ObjectCollider.GetComponentInParent<IHittable>();
      // y is forced to be non-negative and x is taken from the facing direction, so a target
      // below-left while facing right still gives a push with x equal to forward.x and an upward
      // y.
      Vector3 horizontalDirectionToHittedCharacter = (hittedCharacter.GetCharacterPosition() - transform.position).Normalized(4);
      horizontalDirectionToHittedCharacter.y = Mathf.Abs(horizontalDirectionToHittedCharacter.y);
      horizontalDirectionToHittedCharacter.x = forward.x;

      if (hittedCharacter.GetCharacterType() == CharacterTypes.Player)
      {
        hittedCharacter.Push(horizontalDirectionToHittedCharacter, pushForce, pushForceTimer);
        hittedCharacter.TakeDamage(attackDamage, transform.position);
      }
      else if (isInJumpMode && hittedCharacter.GetCharacterType() == CharacterTypes.NorrisChuck)
      {
        hittedCharacter.Push(horizontalDirectionToHittedCharacter, pushForce, pushForceTimer);
      }
      else if (isInJumpMode)
      {
        // In jump mode, only GirlSlime and FlyFlyDude take full damage; other types are left
        // alone.
        if (hittedCharacter.GetCharacterType() == CharacterTypes.GirlSlime || hittedCharacter.GetCharacterType() == CharacterTypes.FlyFlyDude)
        {
          hittedCharacter.FullDamage();
        }
      }
    }

    private bool JumpFromTopHandler(IHittable character, bool isHittingOthers, bool isSpinning)
    {
      character.Bounce();
      // Spinning jumps apply damageOnSpinJump and plain jumps apply damageOnJump; the method
      // returns true in both cases.
      TakeDamage(isSpinning ? damageOnSpinJump : damageOnJump);
      return true;
    }

    private void StopJumpingOnTakeDamage()
    {
      physics2D.StopAllMovement();
      animator.PlayFall();
      // The landing bounce is swapped for the walk-resume handler, and isFalling stays true until
      // that handler runs, which holds horizontal speed at zero.
      physics2D.OnGrounded -= JumpOnHitGroundHandler;
      physics2D.OnGrounded += StartWalkingHandler;
      isFalling = true;
      isInJumpMode = false;
    }

    public void FixedUpdate()
    {
      if (!isInitialized)
      {
        return;
      }
      if (isStunned)
      {
        return;
      }

      if (isAlive && !isFalling && !wasHitted)
      {
        currentHorizontalVelocity = isInJumpMode ? jumpHorizontalMovementSpeed : groundHorizontalMovementSpeed;
        // Only horizontal velocity is supplied; for example, speed 2 while facing left gives -2.
        physics2D.PixelPerfectFixedUpdate(currentHorizontalVelocity * forward.x, 0);
      }
      else
      {
        physics2D.PixelPerfectFixedUpdate(0, 0);
      }
    }

    public void Update()
    {
      // While dying or stunned, the base Update runs instead of these animation choices.
      if (isDying || isStunned)
      {
        base.Update();
        return;
      }

      SetAnimations();
    }

    [InspectorButton]
    private void Flip()
    {
      if (forward == Vector2.left)
      {
        forward = Vector2.right;
        animator.Flip();
      }
      else
      {
        forward = Vector2.left;
        animator.UnFlip();
      }
    }

    private void SetAnimations()
    {
      // Hit animations are left playing until recovery.
      if (wasHitted)
      {
        return;
      }
      if (physics2D.IsGrounded)
      {
        if (!isInJumpMode)
        {
          animator.PlayWalk();
        }
      }
      else if (physics2D.TotalVelocity.y > 0)
      {
        animator.PlayJump();
      }
      else
      {
        animator.PlayFall();
      }
    }
  }
}
