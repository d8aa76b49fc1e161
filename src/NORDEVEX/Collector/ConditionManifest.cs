/*
 * Holds the list of unlock entries that map collector conditions to rewards and material costs,
 * plus tools that inspect or bulk-edit that list. Each entry has one condition, optional
 * prerequisite conditions, a reward and two material amounts. The private helpers either fill the
 * inspector result fields (Conditions, resultFindCondition) or rewrite entries in place. Because
 * each rewritten entry is stored back with list[i] = e, the edits also stick when UnlockableEntry
 * is a value type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NORDEVEX.Collector
{ 
    [CreateAssetMenu(menuName = "CollectorSystem/ConditionManifest")]
    public class ConditionManifest : ScriptableObject
    {
        public List<UnlockableEntry> list;


        [Header("Show Condition in Manifest")]

        public List<Condition> Conditions;

        [Header("Condition Unlock Statue")]
        public Condition conditionUnlockStatue;

        [Header("Find Condition Entry")]
        public List<UnlockableEntry> resultFindCondition;

        /// <summary>
        /// Returns each distinct condition once, in first-seen order, with an entry's own condition
        /// listed before its prerequisites. Contains is a linear scan, so the cost grows with the
        /// square of the number of conditions.
        /// </summary>
        public List<Condition> GetAllCondition() {
            List<Condition> resultConditions = new List<Condition>();
            foreach (var entry in list) {
                if (!resultConditions.Contains(entry.condition)) {
                    resultConditions.Add(entry.condition);
                }
                var prerequistes = entry.prerequisites;
                if (prerequistes != null && prerequistes.Length > 0) {
                    foreach (var condition in prerequistes) {
                        if (!resultConditions.Contains(condition)) {
                            resultConditions.Add(condition);
                        }
                    }
                }
            }
            return resultConditions;
        }

        private void ButtonCountCondition() {
            Conditions = GetAllCondition();
        }

        private void ClearListConditions()
        {
            Conditions = new List<Condition>();
        }

        /// <summary>
        /// The old results are cleared first, so the field holds only the matches of the latest
        /// search, and a condition can match several entries.
        /// </summary>
        private void FindConditionProgress(Condition condition)
        {
            resultFindCondition.Clear();
            foreach(var entry in list)
            {
                if (condition == entry.condition)
                {                    
                    resultFindCondition.Add(entry);
                }
            }
        }

        /// <summary>
        /// Entries with prerequisites are replaced by a copy that has an empty array, keeping
        /// condition, reward and both materials. Entries that already have none are left as they
        /// are.
        /// </summary>
        private void RemoveAllPrerequisites() {
            for (var i = 0; i < list.Count; ++i) {
                if (list[i].prerequisites != null && list[i].prerequisites.Length > 0) {
                    var e = new UnlockableEntry() {
                        condition = list[i].condition,
                        unlockReward = list[i].unlockReward,
                        rewardMaterial1 = list[i].rewardMaterial1,
                        rewardMaterial2 = list[i].rewardMaterial2,
                        prerequisites = new Condition[0]
                    };
                    list[i] = e;
                }
            }
        }

        /// <summary>
        /// Returns unique items from the item manifest that no entry uses as its unlockReward.
        /// Non-unique items are never returned.
        /// </summary>
        private List<InventoryItemData> ListUnconfiguredUniqueItems(InventoryItemManifest itemManifest) {
            var result = new List<InventoryItemData>();
            foreach (var item in itemManifest.AllItems()) {
                if (!item.isUnique) continue;
                var configured = list.Any(x => x.unlockReward == item);
                if (!configured) {
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Only entries without a reward item are changed. For example, an entry at 5 and 0 becomes
        /// 10 and 0 with the defaults. Entries with a reward and non-zero materials are only
        /// logged.
        /// </summary>
        private void ResetRewardPrice(int mat1 = 10, int mat2 = 0) {
            for (var i = 0; i < list.Count; ++i) {
                var e = list[i];
                if (e.unlockReward == null) {
                    if (e.rewardMaterial1 != mat1 || e.rewardMaterial2 != mat2) {
                        Debug.Log($"Update Reward for quest {e.condition} current {e.rewardMaterial1} {e.rewardMaterial2}");
                        e.rewardMaterial1 = mat1;
                        e.rewardMaterial2 = mat2;
                        list[i] = e;
                    }
                } else {
                    if (e.rewardMaterial1 != 0 || e.rewardMaterial2 != 0) {
                        Debug.Log("Reduce Reward for quest " + e.condition);
                    }
                }
            }
        }

        /// <summary>
        /// This returns -1 when no entry has the condition.
        /// </summary>
        private int FindQuestIndex(Condition cond) {
            return list.FindIndex((x) => {
                    return x.condition == cond;
                });
        }

        /// <summary>
        /// Only entries whose reward is a CharacterData are repriced, and entries already at mat1
        /// and mat2 are skipped.
        /// </summary>
        private void ConfigureCharacterUnlockQuest(int mat1, int mat2) {
            for (var i = 0; i < list.Count; ++i) {
                var e = list[i];
                if (e.unlockReward != null && e.unlockReward is CharacterData) {
                    if (e.rewardMaterial1 != mat1 || e.rewardMaterial2 != mat2) {
                        e.rewardMaterial1 = mat1;
                        e.rewardMaterial2 = mat2;
                        list[i] = e;
                    }
                }
            }
        }

        /// <summary>
        /// This works like the character version but for InventoryItemData rewards, with defaults
        /// of 5 and 0.
        /// </summary>
        private void ConfigureItemUnlockQuest(int mat1 = 5, int mat2 = 0) {
            for (var i = 0; i < list.Count; ++i) {
                var e = list[i];
                if (e.unlockReward != null && e.unlockReward is InventoryItemData) {
                    if (e.rewardMaterial1 != mat1 || e.rewardMaterial2 != mat2) {
                        e.rewardMaterial1 = mat1;
                        e.rewardMaterial2 = mat2;
                        list[i] = e;
                    }
                }
            }
        }

        /// <summary>
        /// x is the sum of rewardMaterial1 over all entries and y is the sum of rewardMaterial2.
        /// </summary>
        private Vector2Int GetSumReward() {
            var r = 0;
            var r2 = 0;
            foreach (var e in list) {
                r += e.rewardMaterial1;
                r2 += e.rewardMaterial2;
            }

            return new Vector2Int(r, r2);
        }
    }
}
