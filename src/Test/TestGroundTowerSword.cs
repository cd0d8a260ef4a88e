/*
 * Gives a melee weapon a two-hit stun. A fully charged hit marks a TestEnemy for markTime. Any hit
 * on a marked enemy moves it to the stunned list and spawns a second icon whose callback damages
 * and stuns it. A stunned enemy cannot be marked again until stunCooldownPerCharacter has passed.
 * Both expiries run as delayed calls, and their handles are kept so that Reset and ResetWeapon can
 * stop them.
 */
using System.Collections.Generic;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test {
    public class GroundTowerSword : Weapon {
        [Header("Ground Sword")]
        [SerializeField] private TestStatusIcon firstHitIconPrefab;
        [SerializeField] private TestStatusIcon secondHitIconPrefab;
        [SerializeField] private float markTime;
        [SerializeField] private float stunCooldownPerCharacter;
        [SerializeField] private int stunDamage;
        [SerializeField] private float stunDuration;

        /// <summary>
        /// An enemy is never in both lists at once. Marking requires that it is not stunned, and
        /// stunning removes the mark.
        /// </summary>
        private List<IHittable> markedEnemies;
        private List<IHittable> stunnedEnemies;
        private List<Coroutine> coroutines;

        protected override void Awake() {
            base.Awake();

            markedEnemies  = new List<IHittable>();
            stunnedEnemies = new List<IHittable>();
            coroutines     = new List<Coroutine>();

            OnEnemyHit += ElectricSwordOnHitHandler;
        }

        private void ElectricSwordOnHitHandler(Collider2D collider, IHittable hittableCharacter) {
            IHittable   character = hittableCharacter;
            // Only hits whose collider has a TestEnemy parent take part, because the icon is
            // attached through that component.
            TestEnemy enemy     = collider.GetComponentInParent<TestEnemy>();
            if(enemy == null)
                return;

            // The second hit needs no full charge; an existing mark alone triggers the stun.
            if(markedEnemies.Contains(character)) {
                markedEnemies.Remove(character);
                stunnedEnemies.Add(character);
                coroutines.Add(Invoke(() => StunCooldown(character), stunCooldownPerCharacter));

                TestStatusIcon statusIcon = Instantiate(secondHitIconPrefab,
                                                         transform.position,
                                                         Quaternion.identity);

                statusIcon.Initialize(true, () => {
                    character.TakeDamage(stunDamage, character.GetCharacterPosition());
                    character.Stun(stunDuration);
                });

                enemy.SetStatusIcon(statusIcon);
            }else if(isFullChargeAttack && !stunnedEnemies.Contains(character)) {
                markedEnemies.Add(character);

                TestStatusIcon statusIcon = Instantiate(firstHitIconPrefab,
                                                         transform.position,
                                                         Quaternion.identity);

                statusIcon.Initialize(false, null);
                statusIcon.DestroyOnTime(markTime);

                // If the enemy was stunned before this delay fires, RemoveMark finds it unmarked
                // and does nothing.
                coroutines.Add(Invoke(() => RemoveMark(character), markTime));
                enemy.SetStatusIcon(statusIcon);
            }
        }

        private void StunCooldown(IHittable character) {
            if(character == null)
                return;

            stunnedEnemies.Remove(character);
        }

        private void RemoveMark(IHittable character) {
            if(character == null || !markedEnemies.Contains(character))
                return;

            markedEnemies.Remove(character);
        }

        public override PlayerWeapon GetWeaponType() {
            return PlayerWeapon.Weapon3;
        }

        protected override void PlayAttackSound() {
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayFireTowerSwordAttackSound(audioPoint);
        }

        /// <summary>
        /// Reset stops the pending expiries and empties both lists in place. ResetWeapon also
        /// resets the base weapon and swaps in new lists and a new handle list.
        /// </summary>
        public void Reset() {
            foreach(Coroutine coroutine in coroutines) {
                if(coroutine != null)
                    StopCoroutine(coroutine);
            }

            markedEnemies.Clear();
            markedEnemies.TrimExcess();

            stunnedEnemies.Clear();
            stunnedEnemies.TrimExcess();
        }

        public override void ResetWeapon() {
            base.ResetWeapon();

            markedEnemies  = new List<IHittable>();
            stunnedEnemies = new List<IHittable>();

            foreach(Coroutine coroutine in coroutines) {
                if(coroutine != null)
                    StopCoroutine(coroutine);
            }

            coroutines = new List<Coroutine>();
        }

        public override void ChangeWeapon() {
            Hide();
            gameObject.SetActive(false);
        }
    }
}
