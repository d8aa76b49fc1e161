using System.Collections.Generic;
using System.Linq;
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Puts a set of items into the inventory grid at once (the starting weapons and items). It
    /// looks for a layout where all of them fit together, largest first, instead of dropping each
    /// at the first free spot; when no layout fits them all it places as many as fit, in order.
    /// </summary>
    public class InventoryGridHelper : MonoBehaviour
    {
        // Layouts tried before giving up on fitting every item.
        private const int MaxArrangeSteps = 100000;

        private static readonly Dir[] dirs = {Dir.Down, Dir.Left, Dir.Up, Dir.Right};

        [SerializeField] private InventoryGrid inventoryGrid;
        [SerializeField] private InventoryItemManifest inventoryItemManifest;

        private int _steps;

        public InventoryGrid InventoryGrid => inventoryGrid ? inventoryGrid : inventoryGrid = GetComponent<InventoryGrid>();

        public void InsertItemsSmart(List<(ItemID, ItemRarity)> items)
        {
            var pending = new List<InstancedItem>();
            foreach (var (itemID, rarity) in items)
            {
                var itemData = inventoryItemManifest.GetItem(itemID);
                if (itemData == null)
                {
                    Debug.Log($"No item with ID {itemID}");
                    continue;
                }

                pending.Add(new InstancedItem(itemData, rarity));
            }

            // Largest first: they have the fewest places left once the others are in.
            pending = pending.OrderByDescending(x => x.ItemData.GetGridPositionList(Vector2Int.zero, Dir.Down).Count).ToList();

            var free = new HashSet<Vector2Int>(InventoryGrid.Grid.AllCellsWhere(slot => !slot.IsLocked && !slot.HasPlacedItem));
            var positions = new InsertPosition[pending.Count];
            _steps = 0;
            if (!Arrange(pending, 0, free, positions))
            {
                positions = new InsertPosition[pending.Count];
                for (var i = 0; i < pending.Count; i++)
                {
                    positions[i] = FindFit(pending[i].ItemData, free);
                    if (positions[i] != null)
                    {
                        free.ExceptWith(pending[i].ItemData.GetGridPositionList(positions[i].position, positions[i].dir));
                    }
                }
            }

            for (var i = 0; i < pending.Count; i++)
            {
                if (positions[i] == null)
                {
                    Debug.Log($"No space to insert {pending[i].ItemData.ItemID}!");
                    continue;
                }

                InventoryGrid.PlaceItem(pending[i], positions[i].position, positions[i].dir, true);
            }
        }

        // Depth first: the item at index takes each spot that fits in turn, then the rest are
        // arranged in what is left. Cells taken are given back when a branch fails.
        private bool Arrange(List<InstancedItem> items, int index, HashSet<Vector2Int> free, InsertPosition[] positions)
        {
            if (index == items.Count)
            {
                return true;
            }

            var itemData = items[index].ItemData;
            foreach (var cell in free.OrderBy(c => c.y).ThenBy(c => c.x).ToList())
            {
                foreach (var dir in dirs)
                {
                    if (++_steps > MaxArrangeSteps)
                    {
                        return false;
                    }

                    var cells = itemData.GetGridPositionList(cell, dir);
                    if (!cells.All(free.Contains))
                    {
                        continue;
                    }

                    free.ExceptWith(cells);
                    positions[index] = new InsertPosition {position = cell, dir = dir};
                    if (Arrange(items, index + 1, free, positions))
                    {
                        return true;
                    }

                    free.UnionWith(cells);
                    positions[index] = null;
                }
            }

            return false;
        }

        private InsertPosition FindFit(InventoryItemData itemData, HashSet<Vector2Int> free)
        {
            foreach (var cell in free.OrderBy(c => c.y).ThenBy(c => c.x))
            {
                foreach (var dir in dirs)
                {
                    if (itemData.GetGridPositionList(cell, dir).All(free.Contains))
                    {
                        return new InsertPosition {position = cell, dir = dir};
                    }
                }
            }

            return null;
        }
    }
}
