/*
 * A stationary guardian that wakes when something enters its vision field. After the wake-up
 * animation it spawns attacker objects at attacksPerSecond. When the vision field is left, a
 * sleepTime countdown starts, and the guardian goes dormant when it ends. Separately, the side
 * damage trigger hurts a player moving toward the guardian, and the top trigger hurts a player
 * landing without spinning. FixedUpdate combines these through isActivated, canAttack and several
 * timers, where a timer of zero means unset, and a hit wakes the guardian at once.
 */
using System.Collections.Generic;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test {
	public class TestElementalistGuardian : TestEnemy, IHittable {
		/// <summary>
		/// The chosen value's name is passed as a string to each spawned attacker.
		/// </summary>
		private enum ElementalistType {
			Tower1,
			Tower2,
			Tower3,
			Tower4,
			Tower5,
			Tower6
		}

		[Header("Guardian Components")]

		[SerializeField]
		private OnTrigger2DAction visionField;

		[SerializeField]
		private OnTrigger2DAction topDamageTrigger;

		[SerializeField]
		private OnTrigger2DAction damageTrigger;

		[SerializeField]
		private PixelPerfectBoxCollider2D visionFieldCollider;

		[SerializeField]
		private PixelPerfectBoxCollider2D damageCollider;

		[SerializeField]
		private PixelPerfectBoxCollider2D topDamageCollider;

		[SerializeField]
		private Transform attackInitialPosition;

		[SerializeField]
		private TestElementalistAttacker attackerPrefab;

		[SerializeField]
		private InteractiveJumpableTrigger jumpableTrigger;

		[Header("Guardian Stats")]

		[SerializeField]
		private int damage;

		[SerializeField]
		private float sleepTime;

		[SerializeField]
		private float attacksPerSecond;

		[SerializeField]
		private Vector2Int visionFieldSize;

		[SerializeField]
		private int visionFieldVerticalOffset;

		[SerializeField]
		private int attackLength;

		[SerializeField]
		private float attackAnimationTime;

		[SerializeField]
		private ElementalistType tower;

		private bool isActivated;

		private bool canAttack;

		/// <summary>
		/// Zero means no deactivation is pending.
		/// </summary>
		private float deactivateGuardianTimer;

		private float nextAttackTime;

		/// <summary>
		/// Zero means no attack animation is running.
		/// </summary>
		private float attackAnimationTimer;

		private List<TestElementalistAttacker> attackers;

		private Player player;

		private bool isPlayerOnDamageArea;

		public override void InitializeInternalData() {
			OnEnemyKilled += DisableEnemyHandler;
			OnEnemyHitted += RecoverFromHitHandler;

			visionField.OnTriggerEnter += ActivateGuardianHandler;
			visionField.OnTriggerExit += PrepareToDeactivateHandler;

			damageTrigger.OnTriggerEnter += DetectPlayerMovementHandler;
			damageTrigger.OnTriggerExit += StopDetectPlayerHandler;

			topDamageTrigger.OnTriggerEnter += HitFromTopHandler;

			jumpableTrigger.OnJumpFromTop += JumpFromTopHandler;

			attackers = new List<TestElementalistAttacker> ();
		}

		public override void ResetInternalData() {
			animator.PlayDeactivated ();
			enemyCollider.Enable ();
			damageCollider.Enable ();
			topDamageCollider.Enable ();
			// Attackers whose objects are already gone compare equal to null and are skipped.
			foreach (TestElementalistAttacker attacker in attackers) {
				if (attacker != null) {
					attacker.DestroyGameObject ();
				}
			}

			isActivated = false;
			canAttack = false;
			isPlayerOnDamageArea = false;

			player = null;

			nextAttackTime = 0f;
			deactivateGuardianTimer = 0f;
			attackAnimationTimer = 0f;
		}

		public override void SaveInternalData() {
		}

		public void FixedUpdate() {
			// A stun freezes everything, contact damage included.
			if (isStunned) {
				return;
			}
			PlayIdleAnimation ();

			// Contact damage is checked before the activation check, so it also applies while the
			// guardian is dormant.
			if (isPlayerOnDamageArea && ShouldHitPlayer(player)) {
				player.TakeDamage (damage, transform.position);
			}

			if (!isAlive || !isActivated) {
				return;
			}

			if (deactivateGuardianTimer != 0 && deactivateGuardianTimer < Time.time) {
				DeactivateGuardian ();
			}

			if (canAttack) {
				Attack ();
			}
		}

		private void PlayIdleAnimation() {
			// Hit and death animations are never replaced by idle.
			if (wasHitted || isDying) {
				return;
			}
			if (!isActivated) {
				return;
			}

			// For example, an attack at t = 10 with attackAnimationTime 0.4 returns to idle on the
			// first step after t = 10.4.
			if (attackAnimationTimer == 0f || attackAnimationTimer > Time.time) {
				return;
			}

			animator.PlayIdle ();
			attackAnimationTimer = 0f;
		}

		private void Attack() {
			// A guardian that has just been hit skips its attacks.
			if (nextAttackTime > Time.time || wasHitted) {
				return;
			}
			animator.PlayAttack ();
			attackAnimationTimer = Time.time + attackAnimationTime;

			// The attacker is created at the world position of attackInitialPosition, with no
			// parent.
			TestElementalistAttacker attacker = Instantiate (attackerPrefab, attackInitialPosition.position, Quaternion.identity) as TestElementalistAttacker;

			attacker.Initialize (attackLength, tower.ToString(), forward, damage);

			attackers.Add (attacker);

			nextAttackTime = Time.time + 1f / attacksPerSecond;
		}

		private void DeactivateGuardian() {
			animator.PlayWakeUp (false, () => {
				animator.PlayDeactivated();
			});

			isActivated = false;
			canAttack = false;
			deactivateGuardianTimer = 0f;
			visionFieldCollider.Disable ();
			visionFieldCollider.Enable ();
		}

		/// <summary>
		/// The player counts as approaching when beyond the collider's right edge and pushing or
		/// moving left, or beyond the left edge and moving right. With the guardian at x = 0 and
		/// extents 0.5, a player at x = 1 with input −1 is hit, while one at x = 1 with input +1
		/// and zero velocity is not. Positions within the extents never hit.
		/// </summary>
		private bool ShouldHitPlayer(Player player) {
			if (isDying) {
				return false;
			}

			float playerVelocity = player.PlayerMovement.PixelPhysics2D.TotalVelocity.x;

			if (player.transform.position.x > transform.position.x + enemyCollider.Bounds.extents.x) {
				if (player.CurrentHorizontalAxis < 0f || playerVelocity < 0f) {
					return true;
				}
			}

			if (player.transform.position.x < transform.position.x - enemyCollider.Bounds.extents.x) {
				if (player.CurrentHorizontalAxis > 0f || playerVelocity > 0f) {
					return true;
				}
			}

			return false;
		}

		private void ActivateGuardianHandler() {
			// Re-entering while active cancels a pending sleep.
			if (isActivated) {
				deactivateGuardianTimer = 0f;
				return;
			}
			animator.PlayWakeUp (true);

			// Attacks are enabled only after the wake-up animation's length has passed, and the
			// first attack comes one interval after that.
			Invoke (() => {
				animator.PlayIdle();

				canAttack = true;
				nextAttackTime = Time.time + 1f / attacksPerSecond;
			}, animator.GetAnimationTimeLength(EnemyAnimations.WakeUp));

			// Setting this at once stops a second entry during wake-up from restarting the
			// animation.
			isActivated = true;
		}

		private void PrepareToDeactivateHandler() {
			if (!isActivated) {
				return;
			}
			deactivateGuardianTimer = Time.time + sleepTime;
		}

		private void RecoverFromHitHandler() {
			// A hit while dormant, or while a countdown is running, restarts the sleep countdown.
			// A hit while active with no countdown (player in view) leaves the guardian awake with
			// no timer.
			if (!isActivated || deactivateGuardianTimer != 0f) {
				deactivateGuardianTimer = Time.time + sleepTime;
			}
			// A hit wakes the guardian at once and skips the wake-up animation.
			isActivated = true;
			canAttack = true;
			animator.PlayIdle ();
		}

		private void DisableEnemyHandler() {
			enemyCollider.Disable ();
			damageCollider.Disable ();
			topDamageCollider.Disable ();
		}

		/// <summary>
		/// Only a spinning jump bounces the jumper and returns true; a jump without spinning
		/// returns false and is left to HitFromTopHandler.
		/// </summary>
		private bool JumpFromTopHandler(IHittable character, bool isHittingOthers, bool isSpinning) {
			if (isSpinning) {
				GlobalSingleton<GameMaster>.Instance.AudioManager.PlaySpinHitSound (audioPoint);
				character.Bounce ();
				return true;
			}

			return false;
		}

		private void HitFromTopHandler() {
			// This expects the collider that entered to have a Player above it.
			Player player = topDamageTrigger.ObjectCollider.GetComponentInParent<Player> ();

			if (!player.PlayerMovement.IsSpinning) {
				player.TakeDamage (damage, transform.position);
			}
		}

		private void DetectPlayerMovementHandler() {
			player = damageTrigger.ObjectCollider.GetComponentInParent<Player> ();
			isPlayerOnDamageArea = true;
		}

		private void StopDetectPlayerHandler() {
			isPlayerOnDamageArea = false;
			player = null;
		}


		public CharacterTypes GetCharacterType() {
			return CharacterTypes.ElementalistGuardian;
		}

		public GameObject GetGameObject() {
			return gameObject;
		}

		public Vector3 GetCharacterPosition() {
			return transform.position;
		}

		public bool IsAlive() {
			return isAlive;
		}

		public TestCharacterHitState TakeDamage(int damage, Vector3 attackerPosition) {
			TakeDamage (damage);
			return isAlive ? TestCharacterHitState.NotKilled : TestCharacterHitState.Killed;
		}

		public void FullDamage() {
			TakeDamage (maxHP);
		}

		public void Bounce() {
			//jumpable platform calls this method. For guardian we use custom logic
		}

		public void Bounce(Vector2 forceDirection, float forceValue, float forceTimer, bool isResetBlink = false, bool isOverrideVelocity = true) {
		}

		public void Push(Vector2 forceDirection, float forceValue, float forceTime) {
		}

		public void Stun(float stunDuration) {
			enemyCoroutine.ForEach (coroutine => {
				StopCoroutine (coroutine);
			});
			StopAllMovement ();

			GetStunned (stunDuration);
		}

		public void StopAllMovement() {
		}
	}
}
