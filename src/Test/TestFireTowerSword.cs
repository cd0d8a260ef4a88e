/*
 * A melee weapon that adds knockback to the base Weapon hit handling and supplies its own weapon
 * slot and attack sound.
 */
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test {
    public class FireTowerSword : Weapon {
        [Header("Fire Tower Sword")]
        [SerializeField] private float fullChargeKnockBack;
        [SerializeField] private float normalKnockBack;
        [SerializeField] private float knockBackForceTimer;

        protected override void Awake() {
            base.Awake();

            OnEnemyHit += FireSwordOnHitHandler;
        }

        private void FireSwordOnHitHandler(Collider2D collider, IHittable enemy) {
            Vector3 colliderPosition = collider.transform.position;
            // The direction is not normalized and points from the sword to the hit collider:
            // (3,1,0) minus (1,1,0) gives (2,0,0). The force magnitude depends only on whether the
            // current attack is fully charged.
            Vector3 forceDirection   = colliderPosition - transform.position;
            enemy.Push(forceDirection, isFullChargeAttack ? fullChargeKnockBack : normalKnockBack, knockBackForceTimer);
        }

        public override PlayerWeapon GetWeaponType() {
            return PlayerWeapon.Weapon1;
        }

        protected override void PlayAttackSound() {
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayFireTowerSwordAttackSound(audioPoint);
        }

        public override void ResetWeapon() {
            base.ResetWeapon();
        }

        /// <summary>
        /// Switching away hides and deactivates the object without resetting its state.
        /// </summary>
        public override void ChangeWeapon() {
            Hide();
            gameObject.SetActive(false);
        }
    }
}
