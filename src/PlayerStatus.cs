/*
 * Owns the player's live status data (health, stamina, coins, weapons, masks, sub tanks and the
 * key) and raises an event for each change. Initialize loads the data from PlayerDataManager and
 * equips the stored weapon. SaveState keeps a checkpoint copy that ResetState restores, and
 * unlocks, upgrades and sub-tank pickups are written to both copies so they survive a reset.
 * SaveState must run before ResetState, UpgradeHealth, UnlockWeapon, UnlockMask or PickUpSubTank,
 * because each of these reads the saved copy. Weapons are instantiated once per type, cached, and
 * reused when equipped again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Test;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    public class PlayerStatus : SGMonoBehaviour
    {
        /// <summary>
        /// Stamina gained per second of game time by RestoreStamina; the Inspector limits it to 0
        /// to 1.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float staminaGainRate;

        [Header("Elements")] [SerializeField] private WeaponsData weaponsData;

        [SerializeField] private TestKey keyPrefab;
        /// <summary>
        /// Live status data, replaced wholesale by ResetState; ReadOnly affects only its Inspector
        /// display.
        /// </summary>
        [SerializeField, ReadOnly] private PlayerStatusData playerStatusData;

        [Header("SubTanks")] [SerializeField] private float TankPercentagePerHealthPoint;

        [SerializeField, NonNegative] private float subTankPickUpTime;

        private TestKey keyObject;

        private PlayerAnimator playerAnimator;
        /// <summary>
        /// Checkpoint copy taken by SaveState; it stays null until SaveState runs.
        /// </summary>
        private PlayerStatusData savedPlayerStatusData;


        private Weapon currentEquippedWeapon;

        /// <summary>
        /// Every weapon instantiated so far, one per type, kept so that re-equipping reuses the
        /// instance and ResetStatus can reset them all.
        /// </summary>
        private List<Weapon> createdWeapons;
        private Dictionary<PlayerWeapon, Weapon> weaponsPrefabDictionary;
        public int CurrentHealth => playerStatusData.CurrentHealth;

        public int MaxHealth => playerStatusData.MaxHealth;

        public float CurrentStamina => playerStatusData.CurrentStamina;

        public float MaxStamina => playerStatusData.MaxStamina;

        public TestKey KeyObject => keyObject;

        public bool IsBarrierProtected { get; private set; }


        /// <summary>
        /// Number of values in the Coin enum; holding this many coins counts as having them all.
        /// </summary>
        private int numberOfCoins;
        /// <summary>
        /// When false, showing a newly equipped weapon skips its particle animation; it is false
        /// from Initialize until ActivateState.
        /// </summary>
        private bool showWeaponChangeAnimation;

        public event Action OnReset;

        public event Action OnBarrierActivated;

        public event ChangeHealthDelegate OnGainHealth;

        public event ChangeHealthDelegate OnLoseHealth;

        public event Action OnFullHealth;

        public event Action OnEmptyHealth;


        public event ChangeStaminaDelegate OnGainStamina;

        public event ChangeStaminaDelegate OnLoseStamina;

        public event Action ResetStamina;

        public event GetCoinDelegate OnGetCoin;

        public event AllCoinsCollectedDelegate OnAllCoinCollected;

        public event Action OnRespawnWithKey;

        public event EquipMaskDelegate OnEquipMask;

        public event UpgradeHealthDelegate OnUpgradeHealth;

        public event PickUpSubTankDelegate OnPickUpSubTank;

        public event Action OnKeySpawned;

        /// <summary>
        /// Builds a new PlayerStatusData from the live data on each access, so callers get a
        /// separate object rather than the field itself.
        /// </summary>
        public PlayerStatusData ReadOnlyPlayerStatusData => new PlayerStatusData(playerStatusData);

        /// <summary>
        /// Order matters here: playerStatusData and the weapon dictionary must be set before
        /// EquipWeapon runs. The animation flag is false at that point, so the first equip shows
        /// the weapon without particles.
        /// </summary>
        public void Initialize(PlayerAnimator playerAnimator)
        {
            this.playerAnimator = playerAnimator;

            playerStatusData = GlobalSingleton<PlayerDataManager>.Instance.ReadOnlyPlayerStatusData;

            numberOfCoins = Enum.GetValues(typeof(Coin)).Length;
            weaponsPrefabDictionary = weaponsData.GetWeaponsCollectionData();
            createdWeapons = new List<Weapon>();
            showWeaponChangeAnimation = false;

            EquipWeapon(playerStatusData.EquippedWeapon);
        }

        public void SaveState()
        {
            savedPlayerStatusData = new PlayerStatusData(playerStatusData);
        }

        /// <summary>
        /// The equipped mask, equipped weapon and both sub tanks are first copied from the live
        /// data into the checkpoint, so they persist. Everything else, such as health, stamina and
        /// coins, reverts to the checkpoint values.
        /// </summary>
        public void ResetState()
        {
            savedPlayerStatusData.EquippedMask = playerStatusData.EquippedMask;
            savedPlayerStatusData.EquippedWeapon = playerStatusData.EquippedWeapon;

            savedPlayerStatusData.HasSubTankA = playerStatusData.HasSubTankA;
            savedPlayerStatusData.SubTankEnergyA = playerStatusData.SubTankEnergyA;

            savedPlayerStatusData.HasSubTankB = playerStatusData.HasSubTankB;
            savedPlayerStatusData.SubTankEnergyB = playerStatusData.SubTankEnergyB;

            playerStatusData = new PlayerStatusData(savedPlayerStatusData);

            // Any spawned key is destroyed here, because the key is re-created below only if the
            // restored coins call for it.
            if (keyObject != null)
            {
                Destroy(keyObject.gameObject);
                keyObject = null;
            }

            // When all coins are held at the checkpoint and the current stage's key door is not
            // yet opened, the key is re-created without its spawn animation, put back at its reset
            // position, and OnRespawnWithKey fires.
            if (playerStatusData.Coins.Count == numberOfCoins &&
                !GlobalSingleton<PlayerDataManager>.Instance.ReadOnlyCurrentStageStatusData.KeyDoorOpened)
            {
                InstantiateKey(false);
                keyObject.ResetKeyPosition();
                OnRespawnWithKey?.Invoke();
            }

            // The weapon is shown without particles and unflipped, and the barrier is cleared, so
            // no facing or shield from before the reset carries over.
            ShowWeapon(false);
            UnFlipWeapon();
            DeactivateBarrier();

            OnReset?.Invoke();
        }

        public void ActivateState()
        {
            showWeaponChangeAnimation = true;
        }


        /// <summary>
        /// Fills health and stamina and raises the gain events with the max values. Every cached
        /// weapon is then reset, including ones not currently equipped.
        /// </summary>
        public void ResetStatus()
        {
            playerStatusData.CurrentHealth = MaxHealth;
            RegainFullStamina();

            OnGainHealth?.Invoke(MaxHealth);
            OnGainStamina?.Invoke(MaxStamina);
            ResetStamina?.Invoke();

            foreach (var weapon in createdWeapons)
            {
                weapon.ResetWeapon();
            }
        }

        /// <summary>
        /// At full health, healing that does not come from a sub tank goes into a sub tank instead.
        /// Otherwise health is capped at max: current 10, max 12 and amount 5 give 12, and then
        /// OnFullHealth fires.
        /// </summary>
        public void GainHealth(int amount, bool isFromSubTank = false)
        {
            if (playerStatusData.CurrentHealth == playerStatusData.MaxHealth && !isFromSubTank)
            {
                ChargeSubTank(amount);
                return;
            }

            var health = Mathf.Min(playerStatusData.CurrentHealth + amount, playerStatusData.MaxHealth);

            // OnGainHealth fires before the field is updated, so handlers that read CurrentHealth
            // still see the old value.
            OnGainHealth?.Invoke(health);

            playerStatusData.CurrentHealth = health;

            if (playerStatusData.CurrentHealth == playerStatusData.MaxHealth)
            {
                OnFullHealth?.Invoke();
            }
        }

        public void LoseHealth(int amount)
        {
            // Clamped at 0: current 3 and amount 5 give 0, and OnEmptyHealth fires. Unlike in
            // GainHealth, the field is set before OnLoseHealth fires.
            var health = Mathf.Max(playerStatusData.CurrentHealth - amount, 0);

            playerStatusData.CurrentHealth = health;

            OnLoseHealth?.Invoke(health);

            if (playerStatusData.CurrentHealth == 0)
            {
                OnEmptyHealth?.Invoke();
            }
        }

        /// <summary>
        /// Heals by MaxHealth so any current value reaches max; at full health this amount goes to
        /// ChargeSubTank instead.
        /// </summary>
        public void RegainFullHealth()
        {
            GainHealth(playerStatusData.MaxHealth);
        }

        public void LoseAllHealth()
        {
            LoseHealth(playerStatusData.MaxHealth);
        }

        /// <summary>
        /// Raises max health by one and refills health in both the live and the checkpoint data, so
        /// the upgrade survives ResetState, then records it with PlayerDataManager.
        /// </summary>
        public void UpgradeHealth()
        {
            playerStatusData.MaxHealth++;
            playerStatusData.CurrentHealth = playerStatusData.MaxHealth;

            savedPlayerStatusData.MaxHealth++;
            savedPlayerStatusData.CurrentHealth = savedPlayerStatusData.MaxHealth;

            GlobalSingleton<PlayerDataManager>.Instance.UpdateCurrentSectionHealthUpgradeState(playerStatusData);

            OnUpgradeHealth?.Invoke();
        }

        /// <summary>
        /// Scaled by Time.deltaTime, so a rate of 0.5 over a 0.02 s frame adds 0.01.
        /// </summary>
        public void RestoreStamina()
        {
            GainStamina(staminaGainRate * Time.deltaTime);
        }

        private void GainStamina(float amount)
        {
            var stamina = Mathf.Min(playerStatusData.CurrentStamina + amount, playerStatusData.MaxStamina);

            OnGainStamina?.Invoke(stamina);

            playerStatusData.CurrentStamina = stamina;

            // CallFullStamina runs on every gain that ends at max, not only on the gain that first
            // reaches it.
            if (currentEquippedWeapon != null && stamina == playerStatusData.MaxStamina)
            {
                currentEquippedWeapon.CallFullStamina();
            }
        }

        private void LoseStamina(float amount)
        {
            var stamina = Mathf.Max(playerStatusData.CurrentStamina - amount, 0f);

            OnLoseStamina?.Invoke(stamina);

            playerStatusData.CurrentStamina = stamina;
        }

        private void RegainFullStamina()
        {
            GainStamina(playerStatusData.MaxStamina);
        }

        public void LoseAllStamina()
        {
            LoseStamina(playerStatusData.MaxStamina);
        }

        /// <summary>
        /// Each coin may be collected only once; collecting it again throws. OnAllCoinCollected is
        /// invoked when the count reaches the number of Coin values.
        /// </summary>
        public void GetCoin(Coin coin)
        {
            if (playerStatusData.Coins.Contains(coin))
            {
                throw new Exception("Obtaining an already obtained Coin: " + coin);
            }

            playerStatusData.Coins.Add(coin);

            OnGetCoin?.Invoke(coin);

            if (playerStatusData.Coins.Count != numberOfCoins)
            {
                return;
            }

            OnAllCoinCollected();
        }

        /// <summary>
        /// Spawns the key above the player, then reparents it to the player's parent while keeping
        /// its world position, so it is a sibling of the player rather than a child.
        /// </summary>
        public void InstantiateKey(bool animateSpawn = true)
        {
            var pos = playerAnimator.AbovePosition.position;

            keyObject = Instantiate(keyPrefab, pos, Quaternion.identity);

            keyObject.transform.SetParent(transform.parent, true);

            keyObject.Initialize(transform, animateSpawn);

            // The OnKeySpawned delegate is added as it stands at this call, so handlers subscribed
            // to OnKeySpawned later are not reached by this key's OnAnimationEnd.
            KeyObject.OnAnimationEnd += OnKeySpawned;
        }

        /// <summary>
        /// Adds the weapon to both the live and the checkpoint data, records the unlock, and equips
        /// it with the particle animation suppressed; the flag is left true afterwards.
        /// </summary>
        public void UnlockWeapon(PlayerWeapon playerWeapon)
        {
            playerStatusData.Weapons.Add(playerWeapon);
            savedPlayerStatusData.Weapons.Add(playerWeapon);
            GlobalSingleton<PlayerDataManager>.Instance.UpdateSwordUnlocked(playerStatusData);

            showWeaponChangeAnimation = false;
            EquipWeapon(playerWeapon);
            showWeaponChangeAnimation = true;
        }

        /// <summary>
        /// Needs at least StaminaUse stamina. Attack is told whether stamina was full, and stamina
        /// is spent only if Attack reports that an attack happened. With too little stamina, only
        /// the empty-stamina sound plays.
        /// </summary>
        public void UseWeapon()
        {
            if (currentEquippedWeapon == null)
            {
                return;
            }

            if (playerStatusData.CurrentStamina >= currentEquippedWeapon.StaminaUse)
            {
                var usingMaxStamina = playerStatusData.CurrentStamina == playerStatusData.MaxStamina;

                var hasAttack = currentEquippedWeapon.Attack(usingMaxStamina);

                if (hasAttack)
                {
                    LoseStamina(currentEquippedWeapon.StaminaUse);
                }
            }
            else
            {
                GlobalSingleton<GameMaster>.Instance.AudioManager.PlayStaminaEmptySound(transform);
            }
        }

        /// <summary>
        /// Equipping the type already held does nothing; otherwise the choice is stored in the data
        /// before CreateWeapon swaps the instance.
        /// </summary>
        public void EquipWeapon(PlayerWeapon playerWeapon)
        {
            if (currentEquippedWeapon != null && currentEquippedWeapon.GetWeaponType() == playerWeapon)
            {
                return;
            }

            playerStatusData.EquippedWeapon = playerWeapon;

            CreateWeapon(playerWeapon);
        }

        /// <summary>
        /// The old weapon is notified of the change first. None leaves no weapon equipped. Other
        /// types reuse a cached instance or instantiate the prefab under this object; a type
        /// missing from the prefab dictionary throws.
        /// </summary>
        private void CreateWeapon(PlayerWeapon playerWeapon)
        {
            if (currentEquippedWeapon != null)
            {
                currentEquippedWeapon.ChangeWeapon();
            }

            if (playerWeapon == PlayerWeapon.None)
            {
                currentEquippedWeapon = null;
            }
            else
            {
                var createdWeapon =
                    createdWeapons.Find(weapon => weapon.GetWeaponType() == playerWeapon);

                if (createdWeapon != null)
                {
                    currentEquippedWeapon = createdWeapon;
                }
                else
                {
                    currentEquippedWeapon =
                        SGMonoBehaviour.Instantiate(weaponsPrefabDictionary[playerWeapon], gameObject,
                            Vector3.zero, Quaternion.identity);

                    createdWeapons.Add(currentEquippedWeapon);

                    // Only Weapon2 links its full-stamina attack to the barrier, and only when it
                    // is created, so re-equipping does not add the handler twice.
                    if (playerWeapon == PlayerWeapon.Weapon2)
                    {
                        currentEquippedWeapon.OnFullStaminaAttackEnd += ActivateBarrier;
                    }
                }

                ShowWeapon(showWeaponChangeAnimation);
            }
        }

        public void FlipWeapon()
        {
            if (currentEquippedWeapon == null)
            {
                return;
            }

            currentEquippedWeapon.Flip();
        }

        public void UnFlipWeapon()
        {
            if (currentEquippedWeapon == null)
            {
                return;
            }

            currentEquippedWeapon.UnFlip();
        }

        public void ShowWeapon(bool playParticleAnimation)
        {
            if (currentEquippedWeapon == null)
            {
                return;
            }

            currentEquippedWeapon.Show(playParticleAnimation);
        }

        public void HideWeapon()
        {
            if (currentEquippedWeapon == null)
            {
                return;
            }

            currentEquippedWeapon.Hide();
        }

        /// <summary>
        /// The barrier stays up until DeactivateBarrier or ResetState clears it.
        /// </summary>
        private void ActivateBarrier()
        {
            IsBarrierProtected = true;
            OnBarrierActivated?.Invoke();
        }

        public void DeactivateBarrier()
        {
            IsBarrierProtected = false;
        }

        public void UnlockMask(TowerMask towerMask)
        {
            playerStatusData.Masks.Add(towerMask);
            savedPlayerStatusData.Masks.Add(towerMask);
        }

        /// <summary>
        /// Re-equipping the same mask does nothing, so OnEquipMask fires only on a real change.
        /// </summary>
        public void EquipMask(TowerMask towerMask)
        {
            if (playerStatusData.EquippedMask == towerMask)
            {
                return;
            }

            playerStatusData.EquippedMask = towerMask;

            OnEquipMask?.Invoke(towerMask);
        }

        /// <summary>
        /// Fills slot A first and then B, each starting empty, in both the live and the checkpoint
        /// data. With both tanks already held, nothing happens and no pause animation runs.
        /// </summary>
        public void PickUpSubTank()
        {
            if (playerStatusData.HasSubTankA && playerStatusData.HasSubTankB)
            {
                return;
            }

            if (!playerStatusData.HasSubTankA)
            {
                playerStatusData.HasSubTankA = true;
                playerStatusData.SubTankEnergyA = 0;

                savedPlayerStatusData.HasSubTankA = true;
                savedPlayerStatusData.SubTankEnergyA = 0;
            }
            else
            {
                playerStatusData.HasSubTankB = true;
                playerStatusData.SubTankEnergyB = 0;

                savedPlayerStatusData.HasSubTankB = true;
                savedPlayerStatusData.SubTankEnergyB = 0;
            }

            GlobalSingleton<PlayerDataManager>.Instance.UpdateCurrentSectionSubTankUpgradeState(playerStatusData);

            StartCoroutine(PickSubTankAnimation());
        }

        /// <summary>
        /// Pauses the game by setting timeScale to 0; WaitForSecondsRealtime still elapses while
        /// paused. The pause dialog then opens through SubTankOpen, and the saved time scale is
        /// restored when its callback runs.
        /// </summary>
        private IEnumerator PickSubTankAnimation()
        {
            var currentTimeScale = Time.timeScale;
            Time.timeScale = 0f;

            yield return new WaitForSecondsRealtime(subTankPickUpTime);

            var pauseDialog = GlobalSingleton<GameMaster>.Instance.DialogsManager.RequestPauseDialog(
                InputGameMode.GamePlay);

            pauseDialog.Initialize(playerStatusData);
            pauseDialog.SubTankOpen(() => { Time.timeScale = currentTimeScale; });
        }

        /// <summary>
        /// Each tank holds at most 12. A fills first and B only once A is full; any overflow is
        /// dropped, so A at 10 plus 5 becomes 12 and B stays unchanged.
        /// </summary>
        private void ChargeSubTank(int healthPoints)
        {
            if (!playerStatusData.HasSubTankA && !playerStatusData.HasSubTankB)
            {
                return;
            }

            if (playerStatusData.HasSubTankA && playerStatusData.SubTankEnergyA < 12)
            {
                playerStatusData.SubTankEnergyA = Mathf.Min(12, playerStatusData.SubTankEnergyA + healthPoints);
            }
            else if (playerStatusData.HasSubTankB && playerStatusData.SubTankEnergyB < 12)
            {
                playerStatusData.SubTankEnergyB = Mathf.Min(12, playerStatusData.SubTankEnergyB + healthPoints);
            }
        }

        /// <summary>
        /// Writes only to tanks the player holds; values for a tank not held are ignored, and
        /// nothing is clamped.
        /// </summary>
        public void UpdateSubTank(int SubTankEnergyA, int SubTankEnergyB)
        {
            if (playerStatusData.HasSubTankA)
            {
                playerStatusData.SubTankEnergyA = SubTankEnergyA;
            }

            if (playerStatusData.HasSubTankB)
            {
                playerStatusData.SubTankEnergyB = SubTankEnergyB;
            }
        }

        public delegate void AllCoinsCollectedDelegate();

        public delegate void ChangeHealthDelegate(int health);

        public delegate void ChangeStaminaDelegate(float stamina);

        public delegate void EquipMaskDelegate(TowerMask towerMask);

        public delegate void GetCoinDelegate(Coin coin);

        public delegate void PickUpSubTankDelegate();

        public delegate void UpgradeHealthDelegate();
    }
}
