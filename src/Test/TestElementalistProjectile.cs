/*
 * A projectile that holds whatever local position its owner feeds it until AttackPlayer detaches
 * it and sends it toward a fixed point. Initialize can play a creation animation, and IsReady
 * stays false until that animation ends. It also subscribes the contact handler. Any trigger
 * contact damages only a Player-type target, then destroys the projectile with an explosion.
 * DestroyProjectile removes the flight effect and the optional explosion, then the projectile
 * itself.
 */
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using UnityEngine;

namespace ObveRio.LinkedMask.Test {
	public class TestElementalistProjectile : SGMonoBehaviour {
		[Header("Components")]
		[SerializeField]
		private SpriteAnimator animator;

		[SerializeField]
		private EffectsAnimationCollectionData colliderData;

		[SerializeField]
		private OnTrigger2DAction colliderTrigger;

		[SerializeField]
		private PixelPerfectBoxCollider2D boxCollider;

		[SerializeField]
		private PixelPerfectTransform pixelTransform;

		[SerializeField]
		private SpriteAnimator towerEffectPrefab;

		[SerializeField]
		private SpriteAnimator explosionPrefab;

		[SerializeField]
		private PixelPerfectRigidbody2D rigidBody2D;

		[Header("Data")]
		[SerializeField]
		private float movementSpeed;

		[SerializeField]
		private int damage;

		[SerializeField]
		private ElementalistTrails currentTower;

		private Vector3 attackDirection;

		private bool isAttacking;

		/// <summary>
		/// The owner fires only projectiles for which this is true.
		/// </summary>
		public bool IsReady {get; private set;}

		private SpriteAnimator attackEffect;

		public void Initialize(bool animateRespawn) {
			animator.SetEffectsData (colliderData, boxCollider.SetSizeAndOffset);

			if (animateRespawn) {
				IsReady = false;
				animator.PlayOnce ("Create", () => {
					animator.Play ("Projectile", null, true, 1f);
					IsReady = true;
				}, true, 1f);
			} else {
				animator.Play ("Projectile", null, true, 1f);
				IsReady = true;
			}

			colliderTrigger.OnTriggerEnter += HitObject;

			attackEffect = null;
		}

		private void HitObject() {
			// Any collider, not just the player, destroys the projectile.
			IHittable hittableCharacter = colliderTrigger.ObjectCollider.GetComponentInParent<IHittable> ();
			if (hittableCharacter != null && hittableCharacter.GetCharacterType() == CharacterTypes.Player) {
				hittableCharacter.TakeDamage (damage, transform.position);
			}

			DestroyProjectile (explode : true);
		}

		public void SetToLocalPosition(Vector3 position) {
			// Once launched, orbit updates are ignored.
			if(isAttacking) {
				return;
			}

			pixelTransform.LocalPosition = position;
		}

		public void AttackPlayer(Vector3 playerPosition) {
			// The direction is fixed at launch, from the current position to the player's position
			// at that moment, so the projectile does not follow the player afterward.
			attackDirection = (playerPosition - transform.position).Normalized(4);

			isAttacking = true;

			attackEffect = Instantiate (towerEffectPrefab, this.gameObject, Vector3.zero, Quaternion.identity);
			attackEffect.Play (currentTower.ToString (), null, true, 1f);
			// Removing the parent stops the projectile from moving with its owner.
			transform.parent = null;

			rigidBody2D.Velocity = attackDirection * movementSpeed;
		}

		public void DestroyProjectile (bool explode = false) {
			if (attackEffect != null) {
				Destroy (attackEffect.gameObject);
			}

			if (explode) {
				// The explosion is placed under the current parent, which is null after launch, at
				// the pixel position, and it destroys itself when its animation ends.
				SpriteAnimator explosion = Instantiate (explosionPrefab, transform.parent);
				explosion.transform.position = pixelTransform.Position;

				explosion.Play ("Explode", () => Destroy (explosion.gameObject), true, 1f);

				GlobalSingleton<GameMaster>.Instance.AudioManager.PlayExplosionSound (transform);
			}

			Destroy (gameObject);
		}
	}
}
