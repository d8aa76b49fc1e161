using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Set bonuses: counts the held items of each tag and grants the tag's set bonus for that
    /// count. An item whose IncreaseSetBonusData is set (AddSetBonus resolvers) counts
    /// numberIncreaseBonus times more, and its bonusEffectiveness raises the bonus of its tags.
    /// </summary>
    public class TagBonusProvider
    {
        private readonly TagManifest _tagManifest;
        private readonly Dictionary<ItemTag, int> _counts = new Dictionary<ItemTag, int>();
        private readonly Dictionary<ItemTag, float> _effectiveness = new Dictionary<ItemTag, float>();

        public TagBonusProvider(TagManifest tagManifest)
        {
            _tagManifest = tagManifest;
        }

        public void Clear()
        {
            _counts.Clear();
            _effectiveness.Clear();
        }

        public void UpdateBonus(IEnumerable<InstancedItem> instancedItems)
        {
            Clear();
            foreach (var instancedItem in instancedItems)
            {
                var setBonusData = instancedItem.IncreaseSetBonusData;
                foreach (var tag in instancedItem.ListTag())
                {
                    if (tag == null) continue;
                    _counts.TryGetValue(tag, out var count);
                    _counts[tag] = count + 1 + Mathf.Max(0, setBonusData.numberIncreaseBonus);
                    if (setBonusData.bonusEffectiveness != 0)
                    {
                        _effectiveness.TryGetValue(tag, out var effectiveness);
                        _effectiveness[tag] = effectiveness + setBonusData.bonusEffectiveness;
                    }
                }
            }
        }

        // Number of held items counted for the tag.
        public int GetValue(ItemTag tag)
        {
            return tag != null && _counts.TryGetValue(tag, out var count) ? count : 0;
        }

        // ratio multiplies the tag's set bonus: 1 unless some item raises its effectiveness.
        public bool ContainTagIncreaseBonus(ItemTag tag, out float ratio)
        {
            if (tag != null && _effectiveness.TryGetValue(tag, out var effectiveness))
            {
                ratio = 1f + effectiveness;
                return true;
            }

            ratio = 1f;
            return false;
        }

        /// <summary>
        /// Adds each tag's bonus for its count to the stat. setBonusCount is the number of tags
        /// held at least twice, i.e. the sets formed.
        /// </summary>
        public void ApplyBonus(CharacterData characterData, CharacterStat characterStat, CharacterStatMod characterStatMod, out int setBonusCount)
        {
            setBonusCount = 0;
            foreach (var (tag, count) in _counts)
            {
                if (tag.setBonuses == null || tag.setBonuses.Count == 0 || count <= 0) continue;
                if (count >= 2) setBonusCount++;

                var bonus = tag.setBonuses[Mathf.Min(count, tag.setBonuses.Count) - 1];
                if (bonus == null) continue;
                ContainTagIncreaseBonus(tag, out var ratio);
                characterStat.AddPowerup(new Powerup { powerupStatID = bonus.powerupStatID, value = bonus.value * ratio }, characterStatMod);
            }
        }

        public void InspectBonuses()
        {
            foreach (var (tag, count) in _counts)
            {
                ContainTagIncreaseBonus(tag, out var ratio);
                Debug.Log($"Set bonus {tag.Id}: {count} item(s), ratio {ratio}");
            }
        }
    }
}
