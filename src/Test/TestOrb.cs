/*
 * Keeps the base Weapon behaviour, adding only its weapon type and orb attack sound, and hides and
 * deactivates itself when switched away.
 */
using ObveRio.Creator;

namespace ObveRio.LinkedMask.Test {
    public class Orb : Weapon {
        public override PlayerWeapon GetWeaponType() {
            return PlayerWeapon.Orb;
        }

        protected override void PlayAttackSound() {
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayOrbAttackSound(audioPoint);
        }

        public override void ChangeWeapon() {
            Hide();
            gameObject.SetActive(false);
        }
    }
}
