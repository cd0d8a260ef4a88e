/*
 * An enemy that bobs up and down along an animation curve while a ring of projectiles orbits it.
 * When the player enters the vision field, the ring spins faster and the eye turns to face the
 * player. While the player is in the attack field, the eye fires its ready projectiles one at a
 * time. The trigger handlers registered in InitializeInternalData set playerTransform,
 * isOnAttackRange and the respawn timer, and FixedUpdate reads that shared state on every physics
 * step. Once the last slot has fired, or the player leaves attack range, a full ring is rebuilt
 * after projectilesRespawnTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test {
	public class TestElementalistEye : TestEnemy, IHittable {

		[Header("Components")]
		[SerializeField]
		private int pixelAnimationDistance;

		[SerializeField]
		private PixelPerfectTransform pixelTransform;

		[SerializeField]
		private AnimationCurve animationCurve;

		[SerializeField]
		private List<Transform> projectileTransform;

		[SerializeField]
		private OnTrigger2DAction colliderTrigger;

		[SerializeField]
		private OnTrigger2DAction visionField;

		[SerializeField]
		private OnTrigger2DAction attackField;

		[SerializeField]
		private TestElementalistProjectile projectilePrefab;

		[Header("Stats")]

		[SerializeField]
		private int onHitDamage;

		[SerializeField]
		private int projectilesPixelDistance;

		[SerializeField]
		private float projectilesAngularSpeed;

		[SerializeField]
		private float projectilesAngularSpeedAttack;

		[SerializeField]
		private float projectilesRespawnTime;

		[SerializeField]
		private float attacksPerSecond;

		private Transform playerTransform;

		private bool isOnAttackRange;

		/// <summary>
		/// Set when the highest slot fires; it stops AttackRangeHandler from cancelling the refill
		/// that this schedules.
		/// </summary>
		private bool outOfProjectiles;

		private float animationTimer;

		private float currentProjectileAngle;

		private float currentProjectileAngularSpeed;

		/// <summary>
		/// Zero means no refill is scheduled; any other value is the Time.time after which
		/// FixedUpdate rebuilds the ring.
		/// </summary>
		private float projectilesRespawnTimer;

		private float nextAttackTime;

		private TestElementalistProjectile[] currentProjectiles;

		/// <summary>
		/// Fired projectiles are kept here so that a reset can destroy them too.
		/// </summary>
		private List<TestElementalistProjectile> launchedProjectiles;

		public override void InitializeInternalData() {
			colliderTrigger.OnTriggerEnter += HitPlayerHandler;
			visionField.OnTriggerEnter += OnPlayerFoundHandler;
			visionField.OnTriggerExit += OnPlayerMissingHandler;

			attackField.OnTriggerEnter += AttackRangeHandler;
			attackField.OnTriggerExit += StopAttackPlayerHandler;

			OnEnemyHitted += OnHittedHandler;
			OnEnemyKilled += OnDeathHandler;

			OnRecoveredFromStun += () => {
				animator.PlayIdle();
			};

			// Both collections must exist before ResetState, because ResetInternalData walks them.
			currentProjectiles = new TestElementalistProjectile[projectileTransform.Count()];
			launchedProjectiles = new List<TestElementalistProjectile> ();

			// ResetInternalData moves the eye to initialPosition, which SaveInternalData records,
			// so the save has to happen first.
			SaveState ();
			ResetState ();

			ActivateState ();
		}

		public override void SaveInternalData() {
			initialPosition = transform.position;
		}

		public override void ResetInternalData() {
			animator.PlayIdle ();
			animationTimer = 0f;

			currentProjectileAngle = 0f;
			// No projectiles exist yet on the first reset, so this only places the anchors at
			// angle 0, and the null checks skip the empty slots.
			SetProjectilePositions (currentProjectileAngle);

			projectilesRespawnTimer = 0f;
			nextAttackTime = 0f;
			currentProjectileAngularSpeed = projectilesAngularSpeed;

			pixelTransform.Position = initialPosition;

			playerTransform = null;
			enemyCollider.Enable ();
			isOnAttackRange = false;

			foreach (TestElementalistProjectile projectile in currentProjectiles) {
				if (projectile != null) {
					projectile.DestroyProjectile ();
				}
			}
			// A fresh array leaves every slot null, so InstantiateProjectiles refills all of them.
			currentProjectiles = new TestElementalistProjectile[projectileTransform.Count()];

			foreach (TestElementalistProjectile projectile in launchedProjectiles) {
				if (projectile != null) {
					projectile.DestroyProjectile ();
				}
			}
			launchedProjectiles = new List<TestElementalistProjectile> ();

			// Passing false makes the projectiles ready at once, with no creation animation.
			InstantiateProjectiles (false);
		}

		/// <summary>
		/// Fills only the null slots, so surviving projectiles keep their places, then clears the
		/// spent flag and the timer so FixedUpdate stops triggering refills.
		/// </summary>
		private void InstantiateProjectiles(bool animateRespawn = true) {
			for (int i = 0; i < projectileTransform.Count (); i++) {
				if (currentProjectiles [i] == null) {
					// The projectile is placed under the anchor's parent at the anchor's local
					// position, not under the anchor itself.
					currentProjectiles [i] = Instantiate(projectilePrefab, projectileTransform[i].parent.gameObject, projectileTransform [i].localPosition, Quaternion.identity);
					currentProjectiles [i].Initialize (animateRespawn);
				}
			}
			outOfProjectiles = false;
			projectilesRespawnTimer = 0f;
		}

		private void LookAtPlayer() {
			// Equal x values fall through to Flip.
			if (playerTransform.position.x < transform.position.x) {
				animator.UnFlip ();
			} else {
				animator.Flip ();
			}
		}

		public void FixedUpdate () {
			if (!isAlive) {
				return;
			}

			// While stunned the ring keeps turning, but bobbing, refills and attacks pause.
			if (isStunned) {
				RotateProjectiles ();
				return;
			}

			// Bob offset = curve value × pixelAnimationDistance × pixel size; a curve value of
			// 0.5, a distance of 4 and a pixel size of 0.0625 give 0.125 world units.
			pixelTransform.LocalPosition = pixelTransform.LocalPosition.WithY(
				animationCurve.Evaluate(animationTimer) 
					* pixelAnimationDistance 
					* Settings<PixelPerfect>.Instance.PixelSize
			);

			// Wrapping at the last key's time loops the bob, so the curve needs at least one key,
			// and the last key's time must be above zero.
			animationTimer = (animationTimer + Time.fixedDeltaTime) % animationCurve.keys.Last ().time;

			RotateProjectiles ();

			if (projectilesRespawnTimer != 0 && projectilesRespawnTimer < Time.time) {
				InstantiateProjectiles ();
			}

			// With no target, the eye neither turns nor attacks.
			if (playerTransform == null) {
				return;
			}

			LookAtPlayer ();

			if (isOnAttackRange) {
				AttackPlayer ();
			}
		}

		private void AttackPlayer() {
			if (nextAttackTime > Time.time) {
				return;
			}
			// Slots are scanned in index order and at most one ready projectile fires per call, so
			// the ring empties from slot 0 upward.
			for (int i = 0; i < projectileTransform.Count; i++) {
				if (currentProjectiles [i] != null && currentProjectiles [i].IsReady) {
					currentProjectiles [i].AttackPlayer (playerTransform.position);
					launchedProjectiles.Add (currentProjectiles [i]);
					currentProjectiles [i] = null;
					nextAttackTime = Time.time + 1f / attacksPerSecond;

					// Firing the highest slot marks the ring as spent and schedules the refill.
					if (i == projectileTransform.Count - 1) {
						outOfProjectiles = true;
						projectilesRespawnTimer = Time.time + projectilesRespawnTime;
					}

					return;
				}
			}
		}

		private void OnHittedHandler() {
			animator.PlayIdle ();
		}

		private void HitPlayerHandler() {
			if (isStunned) {
				return;
			}
			// Damage goes to the IHittable found above whatever collider entered the body trigger.
			colliderTrigger.ObjectCollider.GetComponentInParent<IHittable> ().TakeDamage (onHitDamage, transform.position);
		}

		private void OnDeathHandler() {
			playerTransform = null;
			enemyCollider.Disable ();
			// Only projectiles still in orbit explode; launched ones keep flying.
			foreach (TestElementalistProjectile projectile in currentProjectiles) {
				if (projectile != null) {
					projectile.DestroyProjectile (explode : true);
				}
			}
		}

		private void OnPlayerFoundHandler() {
			playerTransform = visionField.ObjectCollider.transform;
			LookAtPlayer ();
			currentProjectileAngularSpeed = projectilesAngularSpeedAttack;
		}

		private void OnPlayerMissingHandler() {
			playerTransform = null;
			currentProjectileAngularSpeed = projectilesAngularSpeed;
		}

		private void AttackRangeHandler() {
			isOnAttackRange = true;
			// If the ring is not spent, entering range cancels the refill that leaving range
			// scheduled; a spent ring keeps its pending refill.
			if (!outOfProjectiles) {
				projectilesRespawnTimer = 0f;
			}
		}

		private void StopAttackPlayerHandler() {
			isOnAttackRange = false;
			// Leaving range schedules a refill only when none is already pending.
			if (projectilesRespawnTimer == 0f) {
				projectilesRespawnTimer = Time.time + projectilesRespawnTime;
			}
		}
			

		private void RotateProjectiles() {
			SetProjectilePositions (currentProjectileAngle);
			// The angle falls by the current speed on each step; a speed of 2 gives −2° per step,
			// and the modulo keeps it within (−360, 360).
			currentProjectileAngle = (currentProjectileAngle - currentProjectileAngularSpeed) % 360f;
		}

		private void SetProjectilePositions(float initialAngle) {
			for (int i = 0; i < projectileTransform.Count; i++) {
				// The slot spacing uses integer division starting from straight up: 4 slots sit at
				// 0, 90, 180 and 270 degrees, while 7 slots step by 51 degrees.
				Vector3 projectileDirection = Quaternion.AngleAxis (initialAngle + 360 / projectileTransform.Count * i, Vector3.forward) * Vector3.up;
				projectileTransform[i].localPosition = Settings<PixelPerfect>.Instance.WorldPositionToScreenPixel (projectileDirection * projectilesPixelDistance * Settings<PixelPerfect>.Instance.PixelSize);
				
				// Launched projectiles have already been removed from their slots, so the orbit no
				// longer moves them.
				if (currentProjectiles [i] != null) {
					currentProjectiles [i].SetToLocalPosition(projectileTransform[i].localPosition);
				}
			}
		}
			
		public CharacterTypes GetCharacterType() {
			return CharacterTypes.ElementalistEye;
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

		/// <summary>
		/// Hands the damage to the base class and reports whether that hit killed the eye.
		/// </summary>
		public TestCharacterHitState TakeDamage(int damage, Vector3 attackerPosition) {
			TakeDamage (damage);
			return isAlive ? TestCharacterHitState.NotKilled : TestCharacterHitState.Killed;
		}

		public void FullDamage() {
			TakeDamage (maxHP);
		}

		public void Bounce() {
		}

		public void Bounce(Vector2 forceDirection, float forceValue, float forceTimer, bool isResetBlink = false, bool isOverrideVelocity = true) {
		}

		public void Push(Vector2 forceDirection, float forceValue, float forceTime) {
		}

		/// <summary>
		/// Every coroutine in enemyCoroutine is stopped before the stun begins.
		/// </summary>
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
