/*
 * Holds a playable character's configuration as serialized fields and answers perk questions by
 * scanning the perks list on every call. Those questions are whether a perk type is present,
 * whether a ForbidStat perk forbids a given stat, and the summed weapon stat bonus that
 * PowerUpWeapon perks give a weapon.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace NORDEVEX
{
    /// <summary>
    /// A playable character's asset: its prefab, starting stats, perks, starting weapons and items,
    /// run behaviours and voice sounds.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/CharacterData")]
    public class CharacterData : UnlockableScriptableObject
    {
        public CharacterID characterID;
        public string characterName;

        [Header("Prefab")]
        public AssetReference characterPrefab;
        public bool useModificationData;
        public AssetReference modificationData;

        [Header("Stats")]
        public CharacterStat stat;
        public List<CharacterPerk> perks = new List<CharacterPerk>();
        public List<CharacterBehavior> behaviors = new List<CharacterBehavior>();

        [Header("Starting inventory")]
        public InventoryMask startingInventoryMask;
        public List<ItemID> startingWeapons = new List<ItemID>();
        public List<ItemID> startingItems = new List<ItemID>();
        public List<ItemID> startingWeaponsSelection = new List<ItemID>();
        public List<ItemID> startingItemsSelection = new List<ItemID>();
        public List<ItemID> extraStartingWeapons = new List<ItemID>();
        public List<ItemID> extraStartingItems = new List<ItemID>();

        [Header("Sounds")]
        public List<CharacterSoundBundle> audios = new List<CharacterSoundBundle>();

        /// <summary>
        /// True as soon as any perk has the OverhealBehavior type; other perks are not looked at.
        /// </summary>
        public bool HasOverhealBehavior => perks.Exists(x => x.perkType == CharacterPerk.PerkType.OverhealBehavior);

        // A ForbidStat perk names the stat it forbids in powerupStatID.
        public bool ForbidRegenHealth => IsStatForbidden(PowerUpStatID.Recovery) || IsStatForbidden(PowerUpStatID.Regeneration);

        /// <summary>
        /// One ForbidStat perk naming LifeSteal is enough; duplicates change nothing.
        /// </summary>
        public bool ForbidLifeSteal => IsStatForbidden(PowerUpStatID.LifeSteal);

        public bool HasPerk(CharacterPerk.PerkType perkType, out CharacterPerk perk)
        {
            // Find returns the first perk of the type, or null when there is none, which is what
            // the return value tests; with duplicates only the first is handed out.
            perk = perks.Find(x => x.perkType == perkType);
            return perk != null;
        }

        /// <summary>
        /// Sums the PowerUpWeapon perks that raise statID on weapons of the perk's category (every
        /// weapon when the perk has no category). False when none applies.
        /// </summary>
        public bool TryGetPerkPowerupBonus(ItemStatID statID, InstancedItem instancedItem, InventoryWeaponData weaponData, out float bonus)
        {
            bonus = 0f;
            var found = false;
            foreach (var perk in perks)
            {
                // Only PowerUpWeapon perks for exactly the requested stat take part.
                if (perk.perkType != CharacterPerk.PerkType.PowerUpWeapon || perk.weaponStatID != statID)
                    continue;

                if (perk.weaponCategory != null)
                {
                    // The instanced item wins when both are given; weaponData is read only when
                    // instancedItem is null, and with both null a perk that has a category is
                    // skipped.
                    var hasTag = instancedItem != null ? instancedItem.HasTag(perk.weaponCategory) : weaponData != null && weaponData.HasTag(perk.weaponCategory);
                    if (!hasTag)
                        continue;
                }

                // Matching perks add up, e.g. two perks of value 10 and 5 give a bonus of 15.
                bonus += perk.value;
                found = true;
            }

            // found tells "no perk applied" apart from perks that summed to 0.
            return found;
        }

        private bool IsStatForbidden(PowerUpStatID statID)
        {
            return perks.Exists(x => x.perkType == CharacterPerk.PerkType.ForbidStat && x.powerupStatID == statID);
        }
    }
}
