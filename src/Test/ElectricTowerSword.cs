/*
 * Implements a weapon whose full-stamina attacks spawn a push effect at the weapon's position. The
 * effect gets the sprite's current X-flip state along with the configured speed and damage.
 * Regular attacks add nothing beyond the base `Weapon` behaviour.
 */
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class ElectricTowerSword : Weapon
    {
        [Header("Electric Tower Sword")]
        [SerializeField]
        private float pushEffectSpeed;
        [SerializeField]
        private int pushEffectDamage;
        [SerializeField]
        private TestElectricSwordPushEffect pushEffectPrefab;

        protected override void Awake()
        {
            base.Awake();
            // Subscribed only to the full-stamina attack end, so ordinary attacks never create a
            // push effect.
            OnFullStaminaAttackEnd += InstantiatePushEffect;
        }

        private void InstantiatePushEffect()
        {
            TestElectricSwordPushEffect pushEffect = Instantiate(pushEffectPrefab, transform.position, Quaternion.identity);
            // Passes the X-flip flag of the weapon's sprite at the moment the attack ends,
            // together with the serialized speed and damage.
            pushEffect.Initialize(weaponAnimator.VisualSpriteAnimatorImplementation.IsXFlipped,
                                  pushEffectSpeed,
                                  pushEffectDamage);
        }

        public override PlayerWeapon GetWeaponType()
        {
            return PlayerWeapon.Weapon2;
        }

        protected override void PlayAttackSound()
        {
            // Uses the same attack sound call as the botanic sword.
            GameMaster.Instance.AudioManager.PlayFireTowerSwordAttackSound(audioPoint);
        }

        public override void ChangeWeapon()
        {
            Hide();
            gameObject.SetActive(false);
        }

        public override void ResetWeapon()
        {
            base.ResetWeapon();
        }
    }
}
