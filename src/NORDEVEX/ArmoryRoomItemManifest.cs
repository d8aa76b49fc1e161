/*
 * Holds per-item unlock requirements for the armory as an editor-created asset, checked against an
 * InventoryItemManifest. The manifest's public query, GetConditionUnlock, returns the stored
 * Requirement for an item, or a zeroed one with haveCondition false. The private helpers fill,
 * sort, validate and relabel lockItems. Because the entries are structs, each helper writes back
 * whole ArmoryRoomItemData values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct ConditionUnlockItem
    {
        public string description;
        public ConditionUnlock conditionUnlock;
        public int number;
        public ItemTag itemTag;
        
        /// <summary>
        /// True for both counting conditions, while CheckByTag narrows it to the tag-filtered one.
        /// </summary>
        bool CheckByNumber => conditionUnlock == ConditionUnlock.CountNumberItemUnlocked || conditionUnlock == ConditionUnlock.CountNumberItemUnlockedByTag;
        bool CheckByTag => conditionUnlock == ConditionUnlock.CountNumberItemUnlockedByTag;

        bool HaveCondition => conditionUnlock != ConditionUnlock.None;
    }

    [Serializable]
    public struct ArmoryRoomItemData
    {
        public ItemID itemID;
        public Requirement requirement;

        public string ItemData
        {
            get
            {
                // Loads the inventory manifest from Resources on every read. A missing asset gives
                // null, and so does a null result from GetItem.
                var inventoryItemManifest = Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest");;

                if (inventoryItemManifest) return inventoryItemManifest.GetItem(itemID)?.itemName;
                return null;
            }
        }
    }

    [CreateAssetMenu(menuName = "Database/ArmoryRoomItemManifest")]
    public class ArmoryRoomItemManifest : ScriptableObject
    {
        public InventoryItemManifest inventoryItemManifest;
        public List<ArmoryRoomItemData> lockItems;

        /// <summary>
        /// Appends an entry with the given requirement for every ItemID enum value that is in the
        /// inventory manifest and not yet in lockItems. None is skipped with a warning, and
        /// existing entries keep their requirement.
        /// </summary>
        private void AddItemNotInList(Requirement requirement)
        {
            foreach (ItemID id in Enum.GetValues(typeof(ItemID)))
            {
                // Skip None item id and items not in inventoryItemManifest
                if (id == ItemID.None || inventoryItemManifest.items.FindIndex(x => x.ItemID == id) == -1)
                {
                    Debug.LogWarning($"Item {id} not in inventory manifest");
                    continue;
                }

                var findResult = lockItems.FindIndex(x => x.itemID == id);
                if (findResult == -1)
                    lockItems.Add(new ArmoryRoomItemData
                    {
                        itemID = id,
                        requirement = requirement
                    });
            }
        }

        private void AddItemToLockList(ItemID itemID, Requirement requirement)
        {
            // Check item in manifest
            var result = inventoryItemManifest.items.Find(item => item.ItemID == itemID);
            if (result != null)
            {
                // Check item in list ?
                var listData = lockItems.FindAll(item => item.itemID == itemID);
                // Duplicates are refused with an error instead of being added a second time.
                if (listData.Count <= 0)
                    lockItems.Add(new ArmoryRoomItemData
                    {
                        itemID = itemID,
                        requirement = requirement
                    });
                else
                    Debug.LogError($"Item {itemID} already in list");
            }
            else
            {
                Debug.LogError($"Item {itemID} not in inventory item manifest");
            }
        }

        void SortByID()
        {
            // Orders by the enum's underlying value, not by name.
            lockItems.Sort((info1, info2) => info1.itemID.CompareTo(info2.itemID));
        }

        /// <summary>
        /// Only reports stale entries through the log and removes nothing.
        /// </summary>
        private void FindItemIdNotInInventoryManifest()
        {
            foreach (var itemData in lockItems)
            {
                int index = inventoryItemManifest.items.FindIndex(x => x.ItemID == itemData.itemID);
                if (index == -1)
                {
                    Debug.LogError($"Item {itemData.itemID} not in inventory manifest");
                }
            }
        }

        public Requirement GetConditionUnlock(ItemID itemID, out bool haveCondition)
        {
            haveCondition = false;
            // Returns the first entry with that itemID, so later duplicates are never read.
            int index = lockItems.FindIndex(x => x.itemID == itemID);
            if (index != -1)
            {
                haveCondition = true;
                return lockItems[index].requirement;
            }

            // The fallback has ConditionUnlock.None, zero material costs, a null tag and an empty
            // description.
            return new Requirement
            {
                material1 = 0,
                material2 = 0,
                conditionUnlockItem = new ConditionUnlockItem()
                {
                    conditionUnlock = ConditionUnlock.None,
                    description = "",
                    itemTag = null,
                    number = 0
                }
            };
        }

        private void SetDescriptionForItemHaveRequirement(ConditionUnlock conditionUnlock, string description)
        {
            for (var i = 0; i < lockItems.Count; i++)
            {
                // ArmoryRoomItemData is a struct, so the copy is edited and stored back at index
                // i. Without that assignment the change would be lost.
                ArmoryRoomItemData itemData = lockItems[i];
                if (itemData.requirement.conditionUnlockItem.conditionUnlock == conditionUnlock)
                {
                    itemData.requirement.conditionUnlockItem.description = description;
                    lockItems[i] = itemData;
                }
            }
        }
    }
}
