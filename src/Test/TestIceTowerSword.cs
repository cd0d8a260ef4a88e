/*
 * Makes a thrown weapon. When the attack animation ends, a child projectile is thrown
 * attackDistance ahead and the sword is hidden. A second Attack while the projectile is out calls
 * it back, and its return event hides it and shows the sword again. isProjectileOut, isAttacking
 * and the facing stored in forward control these steps. The flip handlers mirror the return anchor
 * so the projectile comes back to the correct side.
 */
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test {
    public class IceTowerSword : Weapon {
        [SerializeField] private IceTowerSwordProjectile projectile;
        [SerializeField] private Transform projectileSpawnPosition;
        [SerializeField] private Transform projectileReturnPosition;
        [SerializeField] private float attackDistance;

        private bool    isProjectileOut;
        /// <summary>
        /// This is the unflipped local position of the return anchor. Flipping mirrors its X from
        /// this value, so 0.5 becomes -0.5.
        /// </summary>
        private Vector3 defaultReturnLocalPosition;

        protected override void Awake() {
            isAttacking     = false;
            isFullChargeAttack = false;

            bool isFlip = weaponAnimator.VisualSpriteAnimatorImplementation.IsXFlipped;
            forward            = isFlip ? Vector2.left : Vector2.right;
            defaultReturnLocalPosition = projectileReturnPosition.localPosition;
            isProjectileOut    = false;

            // The projectile starts hidden and parented to the return anchor, so the local
            // positions set later are relative to that anchor.
            projectile.Initialize(projectileReturnPosition);
            projectile.Deactivate();
            projectile.transform.parent          = projectileReturnPosition;
            projectile.onProjectileReturned      += CatchProjectile;
            // On its return animation event, the projectile is turned to match the weapon's
            // current facing.
            projectile.onReturnAnimation += () => {
                if(forward == Vector2.right)
                    projectile.UnFlip();
                else
                    projectile.Flip();
            };

            if(isFlip)
                FlipHandler();

            OnFlip   += FlipHandler;
            OnUnFlip += UnFlipHandler;

            ShowWeapon();
        }

        private void FlipHandler() {
            projectileReturnPosition.localPosition = defaultReturnLocalPosition.WithX(-defaultReturnLocalPosition.x);

            // Only a projectile that is already moving back gets turned; otherwise it is not
            // flipped here.
            if(projectile.OnMoveBackAnimation)
                projectile.Flip();
        }

        private void UnFlipHandler() {
            projectileReturnPosition.localPosition = defaultReturnLocalPosition;

            if(projectile.OnMoveBackAnimation)
                projectile.UnFlip();
        }

        public override PlayerWeapon GetWeaponType() {
            return PlayerWeapon.Weapon5;
        }

        protected override void PlayAttackSound() {
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayFireTowerSwordAttackSound(audioPoint);
        }

        public override void ChangeWeapon() {
            ResetWeapon();
            HideWeapon();
            gameObject.SetActive(false);
        }

        public override void ResetWeapon() {
            // A projectile that is still out is deactivated at once instead of returning, then
            // placed on the anchor.
            if(isProjectileOut) {
                projectile.Deactivate();
                projectile.transform.parent        = projectileReturnPosition;
                projectile.transform.localPosition = Vector3.zero;
            }

            isAttacking     = false;
            isFullChargeAttack = false;
            isProjectileOut = false;

            bool isFlip = weaponAnimator.VisualSpriteAnimatorImplementation.IsXFlipped;
            forward = isFlip ? Vector2.left : Vector2.right;
            
            if(isFlip)
                FlipHandler();
        }

        public override bool Attack(bool isFullStamina) {
            if(isAttacking)
                return false;

            // While the projectile is out, Attack only recalls it and returns false.
            if(isProjectileOut) {
                projectile.MoveToPlayer();
                return false;
            }

            hittedObjects          = new System.Collections.Generic.List<GameObject>();
            // The throw happens in the animation callback, so isAttacking blocks new attacks until
            // then.
            weaponAnimator.PlayOnce(WeaponAnimations.Attack.ToString(), ThrowProjectile);
            isFullChargeAttack = isFullStamina;
            isAttacking     = true;
            return true;
        }

        private void ThrowProjectile() {
            HideWeapon();
            isProjectileOut = true;
            isAttacking     = false;
            // Example: at x 3 with attackDistance 4 facing left, the target x is -1.
            Vector3 targetPosition = transform.position.WithIncX(forward == Vector2.right
                                                                                        ? attackDistance
                                                                                        : -attackDistance);

            // When facing left, the spawn offset is mirrored on X in the same way as the return
            // anchor.
            Vector3 spawnPosition = forward == Vector2.right ? projectileSpawnPosition.localPosition
                                        : projectileSpawnPosition.localPosition.WithX(-projectileSpawnPosition.localPosition.x);

            projectile.Activate();
            projectile.transform.localPosition = spawnPosition;
            projectile.InitializeAttack(isFullChargeAttack, targetPosition, forward == Vector2.right);
        }

        private void CatchProjectile() {
            projectile.Deactivate();
            ShowWeapon();
            isProjectileOut = false;
        }

        private void HideWeapon() {
            weaponAnimator.VisualSpriteAnimatorImplementation.Hide();
        }

        private void ShowWeapon() {
            weaponAnimator.VisualSpriteAnimatorImplementation.Show();
            weaponAnimator.Play(WeaponAnimations.Idle.ToString());
        }
    }
}
