/*
 * Holds the player's health, stamina and inventory as serializable fields; the parameterless
 * constructor sets a fresh starting state and the copy constructor builds an independent snapshot
 * from another instance's properties.
 */
using Gamelogic.Extensions;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    /// <summary>
    /// Serializable so Unity can store it in a serialized field and show it in the Inspector.
    /// </summary>
    [Serializable]
    public class PlayerStatusData
    {
        [Header("Status")]
        [SerializeField]
        [Positive]
        private int maxHealth;

        [SerializeField]
        [NonNegative]
        private int currentHealth;

        [SerializeField]
        [Range(0, 1)]
        private float maxStamina;

        [SerializeField]
        [Range(0, 1)]
        private float currentStamina;

        [Header("Inventory")]
        [SerializeField]
        private List<Coin> coins;

        [SerializeField]
        private List<PlayerWeapon> weapons;

        [SerializeField]
        private PlayerWeapon equippedWeapon;

        [SerializeField]
        private List<TowerMask> masks;

        [SerializeField]
        private TowerMask equippedMask;

        [SerializeField]
        private bool hasSubTankA;

        /// <summary>
        /// The Inspector limits each sub tank's stored energy to 0 through 12.
        /// </summary>
        [SerializeField]
        [Range(0, 12)]
        private int subTankAEnergy;

        [SerializeField]
        private bool hasSubTankB;

        [SerializeField]
        [Range(0, 12)]
        private int subTankBEnergy;

        public PlayerStatusData()
        {
            // Status
            maxHealth = 3;
            // Health starts full, so a fresh player has 3 of 3.
            currentHealth = maxHealth;

            maxStamina = 1.0f;
            // Stamina is held as a 0 to 1 fraction in the Inspector, so the full value is 1.0.
            currentStamina = maxStamina;

            // Inventory
            coins = new List<Coin>();

            weapons = new List<PlayerWeapon>();
            // None marks that no weapon is equipped while the owned list is empty; masks start the
            // same way.
            equippedWeapon = PlayerWeapon.None;

            masks = new List<TowerMask>();
            equippedMask = TowerMask.None;

            hasSubTankA = false;
            subTankAEnergy = 0;

            hasSubTankB = false;
            subTankBEnergy = 0;
        }

        /// <summary>
        /// Copies every field from the given instance; each list is rebuilt as a new list, so
        /// adding or removing items on the copy leaves the source untouched, while the items
        /// themselves are copied as they are. A null argument throws on the first property read.
        /// </summary>
        public PlayerStatusData(PlayerStatusData playerStatusData)
        {
            // Status
            maxHealth = playerStatusData.MaxHealth;
            currentHealth = playerStatusData.CurrentHealth;

            maxStamina = playerStatusData.MaxStamina;
            currentStamina = playerStatusData.CurrentStamina;

            // Inventory
            coins = new List<Coin>(playerStatusData.Coins);

            weapons = new List<PlayerWeapon>(playerStatusData.Weapons);
            equippedWeapon = playerStatusData.EquippedWeapon;

            masks = new List<TowerMask>(playerStatusData.Masks);
            equippedMask = playerStatusData.EquippedMask;

            hasSubTankA = playerStatusData.HasSubTankA;
            subTankAEnergy = playerStatusData.SubTankEnergyA;

            hasSubTankB = playerStatusData.HasSubTankB;
            subTankBEnergy = playerStatusData.SubTankEnergyB;
        }

        public int MaxHealth { get => maxHealth; set => maxHealth = value; }
        public int CurrentHealth { get => currentHealth; set => currentHealth = value; }

        public float MaxStamina { get => maxStamina; set => maxStamina = value; }
        public float CurrentStamina { get => currentStamina; set => currentStamina = value; }

        /// <summary>
        /// These setters store the given list itself, so later changes through the caller's
        /// reference show up here.
        /// </summary>
        public List<Coin> Coins { get => coins; set => coins = value; }
        public List<PlayerWeapon> Weapons { get => weapons; set => weapons = value; }
        public PlayerWeapon EquippedWeapon { get => equippedWeapon; set => equippedWeapon = value; }
        public List<TowerMask> Masks { get => masks; set => masks = value; }
        public TowerMask EquippedMask { get => equippedMask; set => equippedMask = value; }
        public bool HasSubTankA { get => hasSubTankA; set => hasSubTankA = value; }
        public int SubTankEnergyA { get => subTankAEnergy; set => subTankAEnergy = value; }
        public bool HasSubTankB { get => hasSubTankB; set => hasSubTankB = value; }
        public int SubTankEnergyB { get => subTankBEnergy; set => subTankBEnergy = value; }
    }
}
