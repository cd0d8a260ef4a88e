/*
 * Holds inspector-filled pairs of weapon kind and weapon prefab, and turns them into a lookup
 * keyed by kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// A non-generic pair type for the serialized weapons list.
    /// </summary>
    [Serializable]
    public class PairPlayerWeaponWeapon : Pair<PlayerWeapon, Weapon>
    {
        public PairPlayerWeaponWeapon(PlayerWeapon playerWeapon, Weapon weapon) : base(playerWeapon, weapon)
        {
        }
    }

    /// <summary>
    /// The weapon prefab of each PlayerWeapon.
    /// </summary>
    [CreateAssetMenu(fileName = "WeaponsData", menuName = "Linked Mask/Data/Weapons Data")]
    public class WeaponsData : SGScriptableObject
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [SerializeField]
        private List<PairPlayerWeaponWeapon> weapons = null;

        //**************************************************
        // METHODS
        //**************************************************

        public Dictionary<PlayerWeapon, Weapon> GetWeaponsCollectionData()
        {
            // Builds a new dictionary on every call; two pairs with the same PlayerWeapon make
            // ToDictionary throw ArgumentException, and an unset list throws
            // ArgumentNullException.
            return weapons.ToDictionary(pair => pair.Element1, pair => pair.Element2);
        }
    }
}
