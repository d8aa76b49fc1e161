/*
 * Keeps a per-stat table of runtime bonus values, each tagged with the source that produced it,
 * and sums them on request. UpdateBonusTable can first prune stale item-driven entries. It then
 * re-resolves every registered item resolver into the table and applies character perks in three
 * ordered passes: experience-percent bonuses, stat-to-stat conversions, then removal and steal
 * perks. SetBonusPowerUp is the upsert every pass writes through, and GetBonusPowerUpRunTime reads
 * totals scaled by the stored ratio.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static CharacterPerk;

namespace NORDEVEX
{
    public class BonusPowerUpRuntimeManager : MonoBehaviour, IBonusPowerUpRuntimeProvider
    {
        /// <summary>
        /// Item-to-resolver registrations, read on each UpdateBonusTable and emptied by
        /// ClearPowerUpBonus.
        /// </summary>
        private Dictionary<InstancedItem, DynamicPowerUpResolver> _dynamicResolverRunTime = new();

        /// <summary>
        /// Per stat, the list of contributions; each entry's bonusPowerUpRuntimeType names its
        /// source, so a later write from the same source replaces that entry.
        /// </summary>
        private Dictionary<PowerUpStatID, List<PowerUpRuntimeData>> _bonusPowerUpRunTime = new();


        /// <summary>
        /// Returns the live dictionary, so entries callers add or remove change what the next
        /// UpdateBonusTable resolves.
        /// </summary>
        public Dictionary<InstancedItem, DynamicPowerUpResolver> DynamicResolverRunTime => _dynamicResolverRunTime;

        /// <summary>
        /// Pruning runs only with rebuildStat and a non-null itemCollection, and always before item
        /// resolvers are re-applied; the perk passes run last so they see every item bonus.
        /// </summary>
        public void UpdateBonusTable(CharacterData characterData, CharacterStat characterStat,
            bool rebuildStat = false, IItemCollection itemCollection = null)
        {
            if (rebuildStat)
            {
                if (itemCollection != null)
                {
                    // Walking stats and their lists backwards by index lets entries and emptied
                    // stat keys be removed without a live enumerator.
                    for (int i = _bonusPowerUpRunTime.Count - 1; i >= 0; i--)
                    {
                        var keyPair = _bonusPowerUpRunTime.ElementAt(i);

                        var listData = keyPair.Value;

                        for (int j = listData.Count - 1; j >= 0; j--)
                        {
                            if (listData[j].bonusPowerUpRuntimeType is BonusPowerUpRuntimeDynamicResolverType
                                    bonusPowerUpRuntimeDynamicResolverType)
                            {
                                bool willBeRemove = false;

                                // A sell-sensitive resolver entry is dropped when its item is
                                // null, no longer registered in DynamicResolverRunTime, or absent
                                // from itemCollection.
                                if (bonusPowerUpRuntimeDynamicResolverType.dynamicPowerUpResolver
                                    .removeBonusValueWhenSold)
                                {
                                    if (bonusPowerUpRuntimeDynamicResolverType.instancedItem == null ||
                                        !_dynamicResolverRunTime.ContainsKey(
                                            bonusPowerUpRuntimeDynamicResolverType.instancedItem))
                                    {
                                        willBeRemove = true;
                                    }
                                    else
                                    {
                                        if (bonusPowerUpRuntimeDynamicResolverType.instancedItem != null &&
                                            !itemCollection.ContainsItem(
                                                bonusPowerUpRuntimeDynamicResolverType.instancedItem))
                                        {
                                            willBeRemove = true;
                                        }
                                    }
                                }
                                else if (bonusPowerUpRuntimeDynamicResolverType.dynamicPowerUpResolver is
                                         DynamicConvertStatToStat)
                                {
                                    willBeRemove = true;
                                }

                                if (willBeRemove)
                                {
                                    listData.RemoveAt(j);
                                }
                            }
                        }

                        // A stat whose list ends up empty is removed, so GetValueBonusPowerUp
                        // reports it as missing and no conversion runs from it.
                        if (keyPair.Value.Count <= 0)
                        {
                            _bonusPowerUpRunTime.Remove(keyPair.Key);
                        }
                    }
                }
            }

            foreach (var keyValuePair in _dynamicResolverRunTime)
            {
                // Index -1 tags an item's main value, and the extra bonuses below get 0, 1, 2… in
                // the order ResolveRuntimeBonus yields them, so SetBonusPowerUp can tell apart
                // several entries from the same item and resolver.
                var bonus = new BonusPowerUpRuntimeDynamicResolverType(keyValuePair.Value, keyValuePair.Key, -1);
                var value = keyValuePair.Value.Resolve(keyValuePair.Key, null);

                SetBonusPowerUp(value, keyValuePair.Value.powerupStatID, bonus);

                var listBonus = keyValuePair.Value.ResolveRuntimeBonus(keyValuePair.Key, null);

                // A null result means the resolver has no extra bonuses.
                if (listBonus != null)
                {
                    int n = 0;

                    foreach (var (key, valueBonus) in listBonus)
                    {
                        var bonusRuntime = new BonusPowerUpRuntimeDynamicResolverType(keyValuePair.Value,
                            keyValuePair.Key, n);

                        SetBonusPowerUp(valueBonus, key, bonusRuntime);

                        n++;
                    }
                }
            }


            PostProcessRunTimeBonusCharacterStat(characterData, characterStat);
        }

        private void PostProcessRunTimeBonusCharacterStat(CharacterData characterData, CharacterStat characterStat)
        {
            // Holds exp-percent results until every such perk is solved, so all of them read the
            // table before any of them writes to it.
            var dic = new Dictionary<Powerup, BonusPowerUpRuntimeType>();

            
            foreach (var perk in characterData.perks)
            {
                if (perk.perkType == PerkType.ExpPercentBonus)
                {
                    var result = SolveDynamicBonusPowerUpStatRunTime(perk.dynamicStatID, perk, characterStat,
                        out var isDelayedPowerUp);

                    var perkType = new BonusPowerUpRuntimeCharacterPerkType(true, PerkType.ExpPercentBonus);

                    if (!isDelayedPowerUp)
                    {
                        SetBonusPowerUp(result, perk.powerupStatID, perkType);
                    }
                    else
                    {
                        dic.Add(new Powerup()
                        {
                            value = result,
                            powerupStatID = perk.powerupStatID
                        }, perkType);
                    }
                }
            }


            foreach (var value in dic)
            {
                SetBonusPowerUp(value.Key.value, value.Key.powerupStatID, value.Value);
            }

            dic.Clear();

            // Conversions run after the exp-percent pass, so the source total they convert
            // includes those bonuses.
            foreach (var perk in characterData.perks)
            {
                if (perk.perkType == PerkType.DynamicConvertStatToStat)
                {
                    if (perk.resolver is DynamicConvertStatToStat dynamicConvertStatToStat)
                    {
                        // The raw sum is used here with ratios ignored; a stat that has no list is
                        // skipped.
                        if (GetValueBonusPowerUp(dynamicConvertStatToStat.powerUpStatIDToConvert, out var valueToConvert))
                        {
                            var bonusRuntime = new BonusPowerUpRuntimeDynamicResolverType(dynamicConvertStatToStat, null, -1);

                            SetBonusPowerUp(dynamicConvertStatToStat.Resolve(valueToConvert),
                                dynamicConvertStatToStat.powerupStatID, bonusRuntime);

                            // After converting, the source keeps 1 - Ratio when read: with Ratio
                            // 0.25, a source total of 40 is passed whole to Resolve, but
                            // GetBonusPowerUpRunTime then reports 30 for it.
                            UpdateRatioConvert(dynamicConvertStatToStat.powerUpStatIDToConvert,
                                dynamicConvertStatToStat.Ratio);
                        }
                    }
                }
            }

            foreach (var perk in characterData.perks)
            {
                // Perks are handled in list order, so a RemovePowerUpAtk that follows a
                // StealBonusPowerUpAtk on the same stat also deletes the stolen value.
                if (perk.perkType == PerkType.RemovePowerUpAtk)
                {
                    RemoveBonusPowerUp(perk.powerupStatID);
                }
                else if (perk.perkType == PerkType.StealBonusPowerUpAtk)
                {
                    var bonusRuntime = new BonusPowerUpRuntimeCharacterPerkType(true, perk.perkType);

                    // This returns 0 unless the perk's dynamicStatID is ExpPercentBonus, so a
                    // steal perk with any other ID writes a zero entry.
                    var result = SolveDynamicBonusPowerUpStatRunTime(perk.dynamicStatID, perk, characterStat, out _);

                    SetBonusPowerUp(result, perk.powerupStatID, bonusRuntime);
                }
            }
        }

        /// <summary>
        /// Only ExpPercentBonus is handled: it divides the secondary stat's non-perk bonus by
        /// secondaryValue, so 50 / 10 gives 5, and flags the result as delayed. Any other ID gives
        /// 0 and is not delayed. The division is floating-point, so a secondaryValue of 0 yields
        /// infinity or NaN rather than an exception.
        /// </summary>
        private float SolveDynamicBonusPowerUpStatRunTime(DynamicStatID dynamicStatID, CharacterPerk perk,
            CharacterStat characterStat, out bool isDelayedPowerUp)
        {
            isDelayedPowerUp = false;

            if (dynamicStatID == DynamicStatID.ExpPercentBonus)
            {
                isDelayedPowerUp = true;
                return GetBonusPowerUpRunTime(perk.secondaryStatID, false) / perk.secondaryValue;
            }

            return 0f;
        }

        /// <summary>
        /// An entry whose type Equals the given one is replaced, otherwise one is appended, and a
        /// new stat gets a fresh list; either way, the passed ratio (default 1) becomes that
        /// entry's ratio.
        /// </summary>
        private void SetBonusPowerUp(float value, PowerUpStatID powerUpStatID,
            BonusPowerUpRuntimeType bonusPowerUpRuntimeType, float ratio = 1)
        {
            if (_bonusPowerUpRunTime.ContainsKey(powerUpStatID))
            {
                var listRuntime = _bonusPowerUpRunTime[powerUpStatID];

                var index = listRuntime.FindIndex(pU => pU.bonusPowerUpRuntimeType.Equals(bonusPowerUpRuntimeType));

                if (index != -1)
                {
                    listRuntime[index] = new PowerUpRuntimeData()
                    {
                        bonusPowerUpRuntimeType = bonusPowerUpRuntimeType,
                        value = value,
                        ratio = ratio
                    };
                }
                else
                {
                    listRuntime.Add(new PowerUpRuntimeData()
                    {
                        bonusPowerUpRuntimeType = bonusPowerUpRuntimeType,
                        value = value,
                        ratio = ratio
                    });
                }
            }
            else
            {
                var listRuntime = new List<PowerUpRuntimeData>();

                listRuntime.Add(new PowerUpRuntimeData()
                {
                    bonusPowerUpRuntimeType = bonusPowerUpRuntimeType,
                    ratio = ratio,
                    value = value
                });

                _bonusPowerUpRunTime.Add(powerUpStatID, listRuntime);
            }
        }

        

        /// <summary>
        /// Sets every entry of the stat to 1 - ratio, replacing earlier ratios rather than
        /// compounding them; a missing stat is left alone.
        /// </summary>
        private void UpdateRatioConvert(PowerUpStatID powerUpStatID, float ratio = 1)
        {
            if (_bonusPowerUpRunTime.ContainsKey(powerUpStatID))
            {
                var listRuntime = _bonusPowerUpRunTime[powerUpStatID];

                for (int i = 0; i < listRuntime.Count; i++)
                {
                    listRuntime[i] = new PowerUpRuntimeData()
                    {
                        bonusPowerUpRuntimeType = listRuntime[i].bonusPowerUpRuntimeType,
                        value = listRuntime[i].value,
                        ratio = 1 - ratio,
                    };
                }
            }
        }

        bool RemoveBonusPowerUp(PowerUpStatID powerUpStatID)
        {
            if (_bonusPowerUpRunTime.ContainsKey(powerUpStatID))
            {
                _bonusPowerUpRunTime.Remove(powerUpStatID);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sums raw values without ratios and returns true whenever the stat has a list, even an
        /// empty one, in which case the value is 0.
        /// </summary>
        bool GetValueBonusPowerUp(PowerUpStatID powerUpStatID, out float value)
        {
            value = 0;

            if (_bonusPowerUpRunTime.ContainsKey(powerUpStatID))
            {
                foreach (var runtimeData in _bonusPowerUpRunTime[powerUpStatID])
                {
                    value += runtimeData.value;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Both the table and the resolver registrations are emptied, so items must be registered
        /// again before UpdateBonusTable yields item bonuses.
        /// </summary>
        public void ClearPowerUpBonus(CharacterStat characterStat)
        {
            _bonusPowerUpRunTime.Clear();
            _dynamicResolverRunTime.Clear();
        }

        /// <summary>
        /// Applies the first entry's ratio to every entry, so values 10 and 5 with ratio 0.75 give
        /// 11.25. With containPerk false, entries from perk sources flagged isPerk are skipped.
        /// Missing or empty stats return 0.
        /// </summary>
        public float GetBonusPowerUpRunTime(PowerUpStatID powerUpStatID, bool containPerk)
        {
            if (_bonusPowerUpRunTime.ContainsKey(powerUpStatID))
            {
                var list = _bonusPowerUpRunTime[powerUpStatID];

                float value = 0;

                if (list.Count > 0)
                {
                    float ratio = list[0].ratio;

                    foreach (var runtimeData in list)
                    {
                        if (!containPerk)
                        {
                            if (runtimeData.bonusPowerUpRuntimeType is BonusPowerUpRuntimeCharacterPerkType
                                    bonusPowerUpRuntimeCharacterPerkType)
                            {
                                if (bonusPowerUpRuntimeCharacterPerkType.isPerk)
                                {
                                    continue;
                                }
                            }
                        }

                        value += runtimeData.value * ratio;
                    }

                    return value;
                }
            }

            return 0;
        }
    }
}
