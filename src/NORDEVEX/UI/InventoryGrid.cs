/*
 * Keeps a two-dimensional grid of slots together with a list of the items placed on it, and
 * answers questions about those items: counts, tags, rarities, hit tests and whether a footprint
 * fits. The list `_placedItems` and the slot references in `_grid` describe the same items.
 * RemoveItem, LockGrid and UnlockGrid keep the two in step, and Grow and Deserialize rebuild the
 * grid and then refresh or re-place items. GetItemPowerUps works out bonuses by building a BitGrid
 * mask around an item for each combination rule, testing other items' footprints against it, and
 * then running the dynamic resolvers in a fixed order. Many virtual members return null, false or
 * nothing here, so placement, slot creation, highlighting and screen conversion come from
 * overrides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    public class InventoryGrid : MonoBehaviour, IInitialization, IItemCollection
    {
        [SerializeField]
        public InventoryGrowMode growMode;
        [SerializeField]
        protected InventoryGridType inventoryType;

        [SerializeField]
        protected GridPlacedItem placedItemPrefab;
        [SerializeField]
        protected Transform backgroundContainerTransform;

        /// <summary>
        /// Size of one cell in local units; ConvertLocalPosition, LocalPositionForCell and
        /// GetRelativePosition all scale by it.
        /// </summary>
        [SerializeField]
        protected float cellSize = 100f;

        /// <summary>
        /// Grow and Deserialize keep this and gridHeight equal to the current `_grid` size;
        /// DetermineGrowVector and the BitGrid in GetItemPowerUps read them as the grid size.
        /// </summary>
        [SerializeField]
        protected int gridWidth;
        [SerializeField]
        protected int gridHeight;

        /// <summary>
        /// Offset subtracted from a local position before dividing by cellSize in
        /// ConvertLocalPosition.
        /// </summary>
        private Vector3 _gridOriginPosition = Vector3.zero;

        /// <summary>
        /// Resolved from CoreLifetimeScope.SharedContainer inside ReInitialize, together with the
        /// other three providers below.
        /// </summary>
        private IShopItem3DProvider _shopItem3DProvider;
        private IInventoryTemporary _inventoryTemporary;
        private IWeaponStatProvider _weaponStatProvider;
        private ICharacterStatProvider _characterStatProvider;

        /// <summary>
        /// Guard that makes Initialization run once; ReInitialize clears it so Initialization can
        /// run again.
        /// </summary>
        protected bool _initialized;
        /// <summary>
        /// One GridSlot per cell. A slot's PlacedItem reference is what marks the cell as occupied
        /// for IsItemPlaceable, FindFirstFreeMatchingOrigin and AllPlacedItems.
        /// </summary>
        protected Grid<GridSlot> _grid;
        /// <summary>
        /// Every item owned by this grid, in placement order. After UnlockGrid an item can stay in
        /// this list while its slots read as empty.
        /// </summary>
        protected List<GridPlacedItem> _placedItems = new List<GridPlacedItem>();
        
        public int GridWidth
        {
            get { return gridWidth; }
        }
        public int GridHeight
        {
            get { return gridHeight; }
        }

        public event Action OnGridUpdated;
        public event Action OnItemAnimationStart;
        public event Action<PlacedItem> OnItemAnimationEnd;

        /// <summary>
        /// RemoveItem, ReInitialize and Deserialize call methods on this, so an override has to
        /// return an instance.
        /// </summary>
        public virtual IInventoryHighlighter InventoryHighlighter { get; }
        public virtual IPlacementGhosting PlacementGhosting { get; }

        public Grid<GridSlot> Grid => _grid;
        public float CellSize   => cellSize;

        public virtual RectTransform ItemContainer { get; }
        public virtual Transform ItemContainerTransform { get; }
        public virtual Transform UIContainerTransform { get; }

        public virtual Camera ViewCamera { get; }
        public virtual Camera CanvasCamera { get; }

        public List<GridPlacedItem> PlacedItems => _placedItems;
        [SerializeField]
        protected bool enableExpansionBehavior;
        [SerializeField]
        protected InventoryExpansionBehavior expansionBehavior;

        public InventoryGridType InventoryType => inventoryType;

        /// <summary>
        /// Counts weapon items but leaves out those flagged as shield items.
        /// </summary>
        public int WeaponCount
        {
            get { return _placedItems.Count((placedItem) => placedItem.ItemData is InventoryWeaponData inventoryWeaponData && !inventoryWeaponData.isShieldItem); }
        }
        private GridPlacedItem[] WeaponItems
        {
            get { return _placedItems.Where((placedItem) => placedItem.ItemData is InventoryWeaponData inventoryWeaponData && !inventoryWeaponData.isShieldItem).ToArray(); }
        }

        /// <summary>
        /// Uses the first weapon's tags and meta tags as candidates and keeps each one that every
        /// weapon also has, tags first and then meta tags. For example, weapons tagged {A,B} and
        /// {B,C} give [B]. Shield items are left out because WeaponItems leaves them out.
        /// </summary>
        public List<ItemTag> CommonWeaponTagsAndMetaTags
        {
            get
            {
                List<ItemTag> commonTags = new List<ItemTag>();
                var weaponItems = WeaponItems;
                
                // With no weapons there is nothing to intersect, so an empty list comes back.
                if(weaponItems.Length == 0)
                    return commonTags;

                var itemCheck = weaponItems[0];
                foreach (var itemTag in itemCheck.ItemData.tags)
                {
                    if (weaponItems.All(placedItem => placedItem.ItemData.HasTag(itemTag)))
                        commonTags.Add(itemTag);
                }
                foreach (var itemMetaTag in itemCheck.ItemData.metaTags)
                {
                    if (weaponItems.All(placedItem => placedItem.ItemData.metaTags.Contains(itemMetaTag)))
                        commonTags.Add(itemMetaTag);
                }

                return commonTags;
            }
        }
        public int GetNumberOfItemsWithId(ItemID itemID)
        {
            return _placedItems.Count((placedItem) => placedItem.ItemData.ItemID == itemID);
        }

        /// <summary>
        /// A null requiredRarity matches any rarity; otherwise the rarity must match exactly before
        /// the tag is checked. Unlike WeaponCount, this counts shield items too, because any
        /// InventoryWeaponData passes the type check.
        /// </summary>
        public int GetWeaponsCountOfTag(ItemTag targetTag, ItemRarity? requiredRarity = null)
        {
            return _placedItems.Count((placedItem) =>
            {
                if (requiredRarity != null)
                {
                    if (placedItem.InstancedItem.Rarity != requiredRarity)
                        return false;
                }
                return placedItem.ItemData is InventoryWeaponData && placedItem.ItemData.tags.Any((itemTag) => itemTag == targetTag);
            });
        }
        /// <summary>
        /// Same filter as GetWeaponsCountOfTag, but it searches metaTags instead of tags.
        /// </summary>
        public int GetWeaponsCountOfMetaTag(ItemTag targetTag, ItemRarity? requiredRarity = null)
        {
            return _placedItems.Count((placedItem) =>
            {
                if (requiredRarity != null)
                {
                    if (placedItem.InstancedItem.Rarity != requiredRarity)
                        return false;
                }
                return placedItem.ItemData is InventoryWeaponData && placedItem.ItemData.metaTags.Any((itemMetaTag) => itemMetaTag == targetTag);
            });
        }
        /// <summary>
        /// Takes the rarity of the first weapon in list order as the reference and succeeds only if
        /// every other weapon shares it; non-weapon items are ignored. Returns false, leaving
        /// baseRarity at default, when no weapon is placed. For example, two weapons of rarity R
        /// plus a non-weapon give true with R.
        /// </summary>
        public bool AllWeaponsOfRarity(out ItemRarity baseRarity)
        {
            baseRarity = default;
            var expectedAllWeaponItem = _placedItems.Find((placedItem) => placedItem.ItemData is InventoryWeaponData);
            if(expectedAllWeaponItem == null)
                return false;
            
            var expectedAllRarity = expectedAllWeaponItem.InstancedItem.Rarity;
            // An item passes if it is not a weapon, or if it is a weapon with the reference
            // rarity.
            if (_placedItems.All(placedItem => (placedItem.ItemData is InventoryWeaponData && placedItem.InstancedItem.Rarity == expectedAllRarity)  || 
                                               !(placedItem.ItemData is InventoryWeaponData)))
            {
                baseRarity = expectedAllRarity;
                return true;
            }
            return false;
        }

        public Vector2Int GetSizeInventory()
        {
            return new Vector2Int(gridWidth, gridHeight);
        }

        /// <summary>
        /// Returns false and a zero point here; an override is needed for screen hit tests to work.
        /// </summary>
        public virtual bool RaycastScreenPointToWorldPoint(Vector3 screenPt, out Vector3 hitPos)
        {
            hitPos = Vector3.zero;
            
            return false;
        }
        public virtual bool ConvertScreenPointToGridPosition(Vector3 screenPt, out Vector2Int gridPosition)
        {
            // (-1,-1) lies outside any grid, so a caller that ignores the return value still fails
            // IsValidGridPosition.
            gridPosition = new Vector2Int(-1, -1);

            return false;
        }
        /// <summary>
        /// Goes through FirstItemAtPosition, so an item that is being dragged does not count as
        /// present at its cells.
        /// </summary>
        public bool HasPlacedItemAtScreenPosition(Vector2 screenPosition)
        {
            if (ConvertScreenPointToGridPosition(screenPosition, out var gridPosition))
            {
                return FirstItemAtPosition(gridPosition) != null;
            }
            
            return false;
        }

        /// <summary>
        /// Repeated calls do nothing until `_initialized` is cleared, as ReInitialize does.
        /// </summary>
        public virtual void Initialization()
        {
            if (_initialized)
                return;

            _initialized = true;
        }

        protected virtual void Awake()
        {
            Initialization();
        }
        
        protected virtual void Start()
        {
        }

        protected virtual void OnCellUnlocked(Vector2Int gridPosition)
        {
            
        }

        public virtual void SetPromptStatus(bool isPrompt)
        {
            
        }

        public void SetInteractability(bool enable)
        {
            _placedItems.ForEach(x => x.SetInteractability(enable));
        }

        /// <summary>
        /// Ignores positions outside the grid and cells that are already unlocked, so
        /// OnCellUnlocked fires only when a cell actually changes state.
        /// </summary>
        public void UnlockCell(Vector2Int gridPosition)
        {
            if (_grid.Contains(gridPosition))
            {
                if (_grid[gridPosition].IsLocked)
                {
                    _grid[gridPosition].IsLocked = false;
                    OnCellUnlocked(gridPosition);
                }
            }
        }

        /// <summary>
        /// The callback runs on every path, so callers can always chain work after it. With
        /// expansion behaviour enabled, Expand takes over the callback and so decides when it runs.
        /// Otherwise it runs right after OnCellUnlocked. Positions outside the grid and cells that
        /// are already unlocked invoke it at once.
        /// </summary>
        public virtual void UnlockCell(Vector2Int gridPosition, Action onCellUnlockCallback)
        {
            if (_grid.Contains(gridPosition) && _grid[gridPosition].IsLocked)
            {
                _grid[gridPosition].IsLocked = false;

                if (enableExpansionBehavior)
                {
                    OnCellUnlocked(gridPosition);
                    expansionBehavior.Expand(onCellUnlockCallback);
                }
                else
                {
                    OnCellUnlocked(gridPosition);
                    onCellUnlockCallback.Invoke();    
                }
            }
            else
            {
                onCellUnlockCallback.Invoke();
            }
        }
        public void ClearGrid()
        {
            // AllPlacedItems is a lazy iterator over the slots, and RemoveItem clears those slots,
            // so the items are copied into a list before any removal.
            var placedItems = new List<GridPlacedItem>(AllPlacedItems());
            foreach (var placedItem in placedItems)
            {
                RemoveItem(placedItem);
            }
        }

        /// <summary>
        /// The list holds offsets from an origin. Origins are tried in AllCells order, and the
        /// first one where every offset cell exists and holds no item is returned, or null if none
        /// fits. Only bounds and occupancy are tested; IsItemPlaceable also rejects locked cells.
        /// </summary>
        public Vector2Int? FindFirstFreeMatchingOrigin(List<Vector2Int> gridPositionList)
        {
            foreach (Vector2Int gridOriginPos in _grid.AllCells())
            {
                if (gridPositionList.TrueForAll(p => IsValidGridPosition(gridOriginPos + p) && !_grid[gridOriginPos + p].HasPlacedItem))
                {
                    return gridOriginPos;
                }
            }

            return null;
        }

        public IEnumerable<GridPlacedItem> AllPlacedItems()
        {
            // An item covering several cells is referenced by each of its slots, so the set makes
            // sure it is yielded only once.
            var hs = new HashSet<GridPlacedItem>();

            foreach (Vector2Int cell in _grid.AllCells())
            {
                if (_grid[cell].HasPlacedItem && !hs.Contains(_grid[cell].PlacedItem))
                {
                    hs.Add(_grid[cell].PlacedItem);
                    
                    yield return _grid[cell].PlacedItem;
                }
            }
        }

        public IEnumerable<InstancedItem> AllInstancedItems()
        {
            foreach (var placedItem in _placedItems)
            {
                yield return placedItem.InstancedItem;
            }
        }
        
        /// <summary>
        /// Membership test over `_placedItems`, comparing InstancedItem instances through
        /// Enumerable.Contains.
        /// </summary>
        public bool ContainsItem(InstancedItem instancedItem)
        {
            return AllInstancedItems().Contains(instancedItem);
        }

        public bool ContainsItemData(InventoryItemData itemData)
        {
            return AllInstancedItems().Any(instancedItem => instancedItem.ItemData == itemData);
        }
        
        public bool IsValidGridPosition(Vector2Int gridPosition)
        {
            return _grid.Contains(gridPosition);
        }

        /// <summary>
        /// FloorToInt rather than truncation keeps negative positions out of the grid. With
        /// cellSize 100, x = 250 gives column 2 and x = -10 gives -1, which IsValidGridPosition
        /// then rejects.
        /// </summary>
        public Vector2Int ConvertLocalPosition(Vector3 position)
        {
            var x = Mathf.FloorToInt((position.x - _gridOriginPosition.x) / cellSize);
            var y = Mathf.FloorToInt((position.y - _gridOriginPosition.y) / cellSize);

            return new Vector2Int(x, y);
        }
        
        /// <summary>
        /// Lays cells out on the XZ plane, grid y becoming z: cell (2,3) with cellSize 100 gives
        /// (200, 0, 300). GetRelativePosition uses the XY plane instead.
        /// </summary>
        public Vector3 LocalPositionForCell(Vector2Int gridPosition)
        {
            return new Vector3(gridPosition.x * cellSize, 0, gridPosition.y * cellSize);
        }
        /// <summary>
        /// Cell (2,3) with cellSize 100 gives (200, 300, 0).
        /// </summary>
        public Vector3 GetRelativePosition(int x, int y)
        {
            return new Vector3(x, y) * cellSize;
        }
        
        
        /// <summary>
        /// Builds the item's footprint for the given origin and direction and rejects it on the
        /// first cell that is outside the grid, locked or occupied. Contains is checked first so
        /// the slot indexer is only reached for cells inside the grid.
        /// </summary>
        public bool IsItemPlaceable(InventoryItemData itemData, Vector2Int placeObjectOrigin, Dir dir)
        {
            var gridPositionList = itemData.GetGridPositionList(placeObjectOrigin, dir);

            foreach (var gridPosition in gridPositionList)
            {
                //Not valid if outside grid
                if (!_grid.Contains(gridPosition))
                {
                    return false;
                }

                if (_grid[gridPosition].IsLocked)
                {
                    return false;
                }
                
                if (_grid[gridPosition].HasPlacedItem)
                {
                    //Already a placed object in the grid position
                    return false;
                }
            }
            
            return true;
        }

        public virtual InsertPosition FindInsertPosition(InventoryItemData itemData)
        {
            return null;
        }

        public virtual PlacedItem PlaceItemWithResult(InstancedItem item, Vector2Int placeObjectOrigin, Dir dir, bool emit, bool reportItemCountUpdated = true)
        {
            return null;
        }

        /// <summary>
        /// Relies on the returned item's conversion to bool, so a null result from
        /// PlaceItemWithResult, which is what the base returns, reports failure.
        /// </summary>
        public virtual bool PlaceItem(InstancedItem item, Vector2Int placeObjectOrigin, Dir dir, bool emit, bool reportItemCountUpdated = true)
        {
            if (PlaceItemWithResult(item, placeObjectOrigin, dir, emit, reportItemCountUpdated))
            {
                return true;
            }

            return false;
        }

        public virtual GridPlacedItem InstantiateGridPlacedItem()
        {
            return null;
        }

        public virtual void RefreshPlacedItem(GridPlacedItem item)
        {
            
        }
        
        /// <summary>
        /// Refreshes every placed item wrapping this instance, not just the first one.
        /// </summary>
        public void RefreshInstancedItem(InstancedItem instancedItem)
        {
            foreach (var placedItem in _placedItems)
            {
                if (placedItem.InstancedItem == instancedItem)
                {
                    RefreshPlacedItem(placedItem);
                }
            }
        }
        
        /// <summary>
        /// Scans the item list rather than the slots, and skips items being dragged so they do not
        /// block their former cells. The first match in list order wins.
        /// </summary>
        public GridPlacedItem FirstItemAtPosition(Vector2Int gridPosition)
        {
            foreach (var placedItem in _placedItems)
            {
                if(placedItem.IsDrag == true)
                    continue;
                
                if(placedItem.GetGridPositionList().Contains(gridPosition))
                    return placedItem;
            }
            
            return null;
        }
        
        /// <summary>
        /// Returns the first item in list order whose IsDrag flag is set, or null.
        /// </summary>
        public GridPlacedItem GetItemDragging(Vector2Int gridPosition)
        {
            foreach (var placedItem in _placedItems)
            {
                if(placedItem.IsDrag == true)
                    return placedItem;
            }
            
            return null;
        }

        /// <summary>
        /// The origin must lie inside the grid. Then either list membership or any footprint slot
        /// that references the item is enough. An item with an origin outside the grid reports
        /// false even when it is in the list.
        /// </summary>
        public bool ContainsItem(GridPlacedItem placedItem)
        {
            if (IsValidGridPosition(placedItem.GridOrigin))
            {
                if (_placedItems.Contains(placedItem))
                {
                    return true;
                }
                
                if (placedItem.GetGridPositionList().Any(aPos => _grid.Contains(aPos) && _grid[aPos].PlacedItem == placedItem))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only GridPlacedItem instances are removed; any other PlacedItem is ignored.
        /// </summary>
        public void RemoveItem(PlacedItem placedItem)
        {
            if (placedItem is GridPlacedItem gridPlacedItem)
            {
                RemoveItem(gridPlacedItem);
            }
        }
        
        /// <summary>
        /// HandleItemRemoved runs before DestroySelf so an override still sees the item intact. The
        /// footprint slots are then cleared and the item leaves the list. EmitGridUpdated fires
        /// even when the item was not contained.
        /// </summary>
        public virtual void RemoveItem(GridPlacedItem placedItem)
        {
            if (ContainsItem(placedItem))
            {
                HandleItemRemoved(placedItem);

                placedItem.DestroySelf();
                foreach (var gridPosition in placedItem.GetGridPositionList())
                {
                    _grid[gridPosition].ClearPlacedItem();
                }
                _placedItems.Remove(placedItem);

                InventoryHighlighter.Unhighlight();
            }
            EmitGridUpdated();
        }

        public void LockPlace(PlacedItem item)
        {
            if (item is GridPlacedItem gridPlacedItem)
            {
                LockGrid(gridPlacedItem);
            }
        }
        
        public void UnlockPlace(PlacedItem item)
        {
            if (item is GridPlacedItem gridPlacedItem)
            {
                UnlockGrid(gridPlacedItem);
            }
        }

        /// <summary>
        /// Clears the item's slots but keeps it in `_placedItems`, so its cells read as free to
        /// IsItemPlaceable and it drops out of AllPlacedItems. LockGrid writes it back.
        /// </summary>
        public void UnlockGrid(GridPlacedItem placedItem)
        {
            if (ContainsItem(placedItem))
            {
                foreach (var gridPosition in placedItem.GetGridPositionList())
                {
                    _grid[gridPosition].ClearPlacedItem();
                }
            }
        }
        /// <summary>
        /// Writes the item into every cell of its current footprint, overwriting any reference
        /// already there; nothing checks for another occupant.
        /// </summary>
        public void LockGrid(GridPlacedItem placedItem)
        {
            if (ContainsItem(placedItem))
            {
                foreach (var gridPosition in placedItem.GetGridPositionList())
                {
                    _grid[gridPosition].PlacedItem = placedItem;
                }
            }
        }
        
        public void EmitGridItemPlaced(GridPlacedItem placedItem, int x, int y)
        {
        }

        public virtual void ScaleInventoryGrid(float value)
        {
        }

        public void EmitGridUpdated()
        {
            OnGridUpdated?.Invoke();
        }

        public Grid<GridSlot> GetGrid()
        {
            return Grid;
        }

        /// <summary>
        /// Finds locked cells that touch at least one unlocked cell through the
        /// RGUtility.Directions4 offsets, and counts those unlocked neighbours for each. For
        /// example, a locked cell with unlocked cells on two of those sides is reported with
        /// adjacentUnlockedCells = 2. The result follows HashSet enumeration order, which .NET does
        /// not specify.
        /// </summary>
        public List<GridPositionInfo> AllExpandablesCells()
        {
            var lockedZonesPosition = new HashSet<Vector2Int>();
            var checkers = RGUtility.Directions4;
            var checkersList = new List<Vector2Int>(checkers);
            
            foreach (var gridPosition in _grid.AllCells())
            {
                if (_grid[gridPosition].IsLocked == true)
                {
                    // Contains is checked before the indexer so cells on the edge do not read
                    // outside the grid.
                    if (checkers.Any(d => _grid.Contains(gridPosition + d) == true && _grid[gridPosition + d].IsLocked == false))
                    {
                        lockedZonesPosition.Add(gridPosition);
                    }
                }
            }

            var allExpandables = new List<GridPositionInfo>();
            foreach (var gridPosition in lockedZonesPosition)
            {
                var unlockedCells = checkersList.FindAll(d => _grid.Contains(gridPosition + d) == true && _grid[gridPosition + d].IsLocked == false);
                
                allExpandables.Add(new GridPositionInfo()
                {
                    position = gridPosition,
                    adjacentUnlockedCells = unlockedCells.Count
                });
            }

            return allExpandables;
        }
        
        public virtual Bounds CalculateBounds()
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        /// <summary>
        /// Checks edges in a fixed order (left, right, bottom, top) and returns the first edge that
        /// has an unlocked cell, or zero if none does. For example, on a 5-wide grid with an
        /// unlocked cell at X = 4 but none at X = 0, the result is (1,0).
        /// </summary>
        public Vector2Int DetermineGrowVector()
        {
            if (_grid
                .AllCellsWhere(cell => cell.IsLocked == false && cell.X == 0)
                .Any()) return new Vector2Int(-1, 0);
            if (_grid
                .AllCellsWhere(cell => cell.IsLocked == false && cell.X >= gridWidth - 1)
                .Any()) return new Vector2Int(1, 0);
            if (_grid
                .AllCellsWhere(cell => cell.IsLocked == false && cell.Y == 0)
                .Any()) return new Vector2Int(0, -1);
            if (_grid.AllCellsWhere(cell => cell.IsLocked == false && cell.Y >= gridHeight - 1)
                .Any()) return new Vector2Int(0, 1);
            return Vector2Int.zero;
        }

        /// <summary>
        /// Same edge tests as DetermineGrowVector, in the same order, but collects every edge that
        /// matches instead of stopping at the first.
        /// </summary>
        public List<Vector2Int> DetermineGrowVectors()
        {
            var vectors = new List<Vector2Int>();
            if (_grid.AllCellsWhere(cell => cell.IsLocked == false && cell.X == 0).Any())
            {
                vectors.Add(new Vector2Int(-1, 0));
            }

            if (_grid.AllCellsWhere(cell => cell.IsLocked == false && cell.X >= gridWidth - 1).Any())
            {
                vectors.Add(new Vector2Int(1, 0));
            }

            if (_grid.AllCellsWhere(cell => cell.IsLocked == false && cell.Y == 0).Any())
            {
                vectors.Add(new Vector2Int(0, -1));
            }

            if (_grid.AllCellsWhere(cell => cell.IsLocked == false && cell.Y >= gridHeight - 1).Any())
            {
                vectors.Add(new Vector2Int(0, 1));
            }

            return vectors;
        }

        /**
     * Resize the grid with the specified growVector.
     * For each element smaller than 0, the new Grid will be extended by dimension equal to the
     * absolute value of the respective growVector element.
     */
        public void Grow(Vector2Int growVector)
        {
            // Growing toward negative x or y shifts the old cells up by the grown amount so the
            // new row or column sits at index 0. For example, (-1,0) on a 4x3 grid gives 5x3 with
            // offsetX 1, so old cell (0,0) lands at (1,0). Positive components add cells on the
            // far edge with no offset.
            var newWidth = gridWidth + Mathf.Abs(growVector.x);
            var newHeight = gridHeight + Mathf.Abs(growVector.y);
            var offsetX = growVector.x < 0 ? Mathf.Abs(growVector.x) : 0;
            var offsetY = growVector.y < 0 ? Mathf.Abs(growVector.y) : 0;

            var newGrid = new Grid<GridSlot>(newWidth, newHeight);
            newGrid.Copy(_grid, offsetX, offsetY);

            // Add missing slots
            foreach (var slot in newGrid.AllCellsWhere(x => x == null).ToList())
            {
                // Cells that received no copied slot get fresh ones from InitializeSlot. The query
                // was turned into a list first, so the grid is not written while it is being
                // enumerated.
                newGrid[slot] = InitializeSlot(newGrid, slot.x, slot.y);
            }

            // Update all slot states
            foreach (var cell in newGrid.AllCells())
            {
                // Runs only after every slot exists, because each slot receives the whole new grid
                // and may read its neighbours.
                newGrid[cell].UpdateGridData(newGrid, cell.x, cell.y, true);
            }

            // Update the grid
            _grid = newGrid;
            // Width and height are updated together with `_grid`, because later mask building and
            // edge tests read these fields.
            gridWidth = newWidth;
            gridHeight = newHeight;

            // Update the placed items grid origins
            _placedItems.ForEach(item => { item.GridOrigin += new Vector2Int(offsetX, offsetY); });
            // GridOrigin is shifted by the same offset the slots were copied with, so each item's
            // footprint still covers the slots that reference it; RefreshPlacedItem then updates
            // how each item is shown.
            _placedItems.ForEach(RefreshPlacedItem);
        }

        /// <summary>
        /// Grow and Deserialize call methods on the slot this returns, so an override must create a
        /// slot for these coordinates.
        /// </summary>
        protected virtual GridSlot InitializeSlot(Grid<GridSlot> grid, int x, int y)
        {
            return null;
        }

        protected virtual void Update()
        {
            
        }

        /// <summary>
        /// Fills bitGrid with the cells one rule affects around an item, after clearing it. The
        /// flags combine: diagonal and adjacent mark neighbours of every footprint cell, column
        /// marks whole columns across the footprint's x span, and row marks whole rows across its y
        /// span. For example, a footprint spanning x 1..2 on a 4-high grid with column set marks
        /// the eight cells (1..2, 0..3). Each write is bounds-checked against bitGrid.
        /// </summary>
        public void GetAffectingGrid(GridPlacedItem item, GridMatchingMask mask, BitGrid bitGrid)
        {
            bitGrid.Reset();
            
            if (mask.any == true)
            {
                // "any" marks the whole grid and skips the other flags.
                bitGrid.SetAll(true);
                return;
            }
            
            var itemGridPositions = item.GetGridPositionListFast();
            // An empty footprint leaves the mask all false.
            if (itemGridPositions.Count == 0)
            {
                return;
            }
            
            if (mask.diagonal == true)
            {
                foreach (var gridPosition in itemGridPositions)
                {
                    foreach (var dir in RGUtility.Directions4Diagonal)
                    {
                        var aPos = gridPosition + dir;
                        if(bitGrid.Contains(aPos) == false)
                            continue;

                        bitGrid[aPos] = true;
                    }
                }
            }
            if (mask.adjacent == true)
            {
                foreach (var gridPosition in itemGridPositions)
                {
                    foreach (var dir in RGUtility.Directions4)
                    {
                        var aPos = gridPosition + dir;
                        if(bitGrid.Contains(aPos) == false)
                            continue;

                        bitGrid[aPos] = true;
                    }
                }
            }

            if (mask.column == true)
            {
                var columnStart = itemGridPositions.Min(p => p.x);
                var columnEnd = itemGridPositions.Max(p => p.x);

                for (var col = columnStart; col <= columnEnd; col++)
                {
                    for (var row = 0; row < _grid.Height; row++)
                    {
                        var gridPosition = new Vector2Int(col, row);
                        if(bitGrid.Contains(gridPosition) == false)
                            continue;
                        
                        bitGrid[gridPosition] = true;
                    }
                }
            }
            if (mask.row == true)
            {
                var rowStart = itemGridPositions.Min(p => p.y);
                var rowEnd = itemGridPositions.Max(p => p.y);

                for (var row = rowStart; row <= rowEnd; row++)
                {
                    for (var col = 0; col < _grid.Width; col++)
                    {
                        var gridPosition = new Vector2Int(col, row);
                        if(bitGrid.Contains(gridPosition) == false)
                            continue;
                        
                        bitGrid[gridPosition] = true;
                    }
                }
            }
        }

        /// <summary>
        /// True as soon as one footprint cell of the other item is set in the mask; cells outside
        /// the mask's bounds are skipped.
        /// </summary>
        public bool IsMaskContain(BitGrid bitGrid, GridPlacedItem otherItem)
        {
            foreach (var gridPosition in otherItem.GetGridPositionListFast())
            {
                if (bitGrid.Contains(gridPosition))
                {
                    if (bitGrid[gridPosition])
                    {
                        return true;    
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds one rule's rewards to the three lists. The rule's index in the owning item's rule
        /// list selects its tiered bonus entry. Only bonuses whose tier equals the rule owner's
        /// rarity and whose stat id is non-zero are used. Item-level power-ups and resolvers are
        /// added only when modifyWeapons is set, while plain power-ups are always added. If no
        /// tiered entry matches the index, nothing at all is added.
        /// </summary>
        private void AddItemPowerUps(InstancedItem ruleItem, InstancedItem sourceItem, InstancedItem affectedItem, CombinationRule rule, 
            ref List<ItemPowerUp> itemPowerUps, ref List<Powerup> powerUps, ref List<DynamicPowerUpResolverBase> powerUpResolvers)
        {
            var ruleIndex = ruleItem.ItemData.combinationData.rules.IndexOf(rule);
            if (rule.useTieredAdjacentBonus)
            {
                var tieredAdjacentBonusList = ruleItem.ItemData.combinationData.adjacentBonuses.Find(list => list.ruleIndex == ruleIndex);
                if (tieredAdjacentBonusList != null)
                {
                    if (rule.modifyWeapons)
                    {
                        // For example, bonuses [{tier R, itemPowerUp S, value 5}, {another tier}]
                        // with the owner at rarity R add a single ItemPowerUp S = 5.
                        itemPowerUps.AddRange(tieredAdjacentBonusList.bonuses.Where(x => x.tier == ruleItem.Rarity && x.itemPowerUp != 0)
                            .Select(x => new ItemPowerUp() { itemStatID = x.itemPowerUp, value = x.value }));

                        // Each resolver records the item that triggered it and the item it applies
                        // to, for later stages.
                        powerUpResolvers.AddRange(rule.itemDynamicPowerUps.Select(x => new DynamicPowerUpResolverBase() { sourceInstancedItem = sourceItem, dynamicPowerUpResolver = x, affectedInstancedItem = affectedItem }));
                    }
                    
                    powerUps.AddRange(tieredAdjacentBonusList.bonuses.Where(x => x.tier == ruleItem.Rarity && x.powerUp != 0)
                        .Select(x => new Powerup() { powerupStatID = x.powerUp, value = x.value }));
                }
            }
            else
            {
                if (rule.modifyWeapons == true)
                {
                    itemPowerUps.AddRange(rule.itemPowerUps);
                    powerUpResolvers.AddRange(rule.itemDynamicPowerUps.Select(x => new DynamicPowerUpResolverBase() { sourceInstancedItem = sourceItem, dynamicPowerUpResolver = x, affectedInstancedItem = affectedItem }));
                }
                
                powerUps.AddRange(rule.powerUps);
            }
        }

        /// <summary>
        /// Finds the placed item that holds instancedItem, either directly or as one of its
        /// components, then builds the result in stages. Its own self-combination rules come first,
        /// then other items' external rules aimed at it, then resolver negation and the item's
        /// native resolvers. Dynamic tags, tiered damage and set bonus follow, then secondary
        /// damage, then stat converters and injectors, and finally the merge. Later stages read
        /// what earlier ones added, so the order matters.
        /// </summary>
        public void GetItemPowerUps(InstancedItem instancedItem, out List<ItemPowerUp> outItemPowerUps, out List<DynamicPowerUpResolverBase> outDynamicPowerups, out List<Powerup> outPowerUps)
        {
            var gridPlacedItem = _placedItems.Find(x =>
            {
                if (x.InstancedItem.Components != null)
                {
                    for (var i = 0; i < x.InstancedItem.Components.Count; i++)
                    {
                        var component = x.InstancedItem.Components[i];    
                        if (component == instancedItem)
                        {
                            // A component match counts as finding this placed item; otherwise the
                            // placed item's own instance is compared.
                            return component == instancedItem;
                        }
                    }
                }
                
                return x.InstancedItem == instancedItem;
            });
            // When the item is not on this grid, empty lists come back and none of instancedItem's
            // dynamic state is touched.
            if (gridPlacedItem == null)
            {
                outItemPowerUps = new List<ItemPowerUp>();
                outPowerUps = new List<Powerup>();
                outDynamicPowerups = new List<DynamicPowerUpResolverBase>();
                return;
            }

            var itemPowerUps = new List<ItemPowerUp>();
            var powerUps = new List<Powerup>();
            var powerUpResolvers = new List<DynamicPowerUpResolverBase>();
            // One mask is reused for every rule; GetAffectingGrid resets it on each call. It is
            // sized from gridWidth and gridHeight, so those must match `_grid`.
            var maskGrid = new BitGrid(gridWidth, gridHeight);
            
            // Rules come from the placed item's data even when instancedItem is a component, and
            // the rewards are applied to instancedItem.
            foreach (var rule in gridPlacedItem.ItemData.combinationData.rules)
            {
                if (rule.effectType == CombinationEffectType.OnSelfCombination)
                {
                    GetAffectingGrid(gridPlacedItem, rule.mask, maskGrid);
                    
                    // A negated rule pays out only when no other item inside the mask matches.
                    // matchItem is still null when it pays out, so the resolvers it creates have
                    // no source item.
                    if (rule.negate)
                    {
                        var negateSucceed = true;
                        InstancedItem matchItem = null;
                        
                        foreach (var otherPlaceItem in _placedItems)
                        {
                            if(otherPlaceItem == gridPlacedItem)
                                continue;

                            if (rule.Match(otherPlaceItem.InstancedItem) && IsMaskContain(maskGrid, otherPlaceItem))
                            {
                                matchItem = otherPlaceItem.InstancedItem;
                                negateSucceed = false;
                                break;
                            }
                        }

                        if (negateSucceed == true)
                        {
                            AddItemPowerUps(gridPlacedItem.InstancedItem, matchItem, instancedItem, rule, ref itemPowerUps, ref powerUps, ref powerUpResolvers);
                        }
                    }
                    else
                    {
                        // Each matching item inside the mask adds the rule's rewards once, so two
                        // matching neighbours add them twice before MergePowerUps combines them.
                        foreach (var otherPlaceItem in _placedItems)
                        {
                            if(otherPlaceItem == gridPlacedItem)
                                continue;
                            
                            if (IsMaskContain(maskGrid, otherPlaceItem))
                            {
                                if (rule.Match(otherPlaceItem.InstancedItem))
                                {
                                    AddItemPowerUps(gridPlacedItem.InstancedItem, otherPlaceItem.InstancedItem, instancedItem, rule, ref itemPowerUps, ref powerUps, ref powerUpResolvers);
                                }
                            }
                        }    
                    }
                }
            }

            // External rules live on other items. One counts when it matches instancedItem and the
            // other item's mask covers this item's footprint; the other item is both the rule
            // owner and the source.
            foreach (var otherPlaceItem in _placedItems)
            {
                if(otherPlaceItem == gridPlacedItem)
                    continue;

                if (otherPlaceItem.ItemData.HasCombinationRules)
                {
                    foreach (var rule in otherPlaceItem.ItemData.combinationData.rules)
                    {
                        if (rule.effectType == CombinationEffectType.OnExternalCombination && rule.Match(instancedItem))
                        {
                            GetAffectingGrid(otherPlaceItem, rule.mask, maskGrid);
                            
                            if (IsMaskContain(maskGrid, gridPlacedItem))
                            {
                                AddItemPowerUps(otherPlaceItem.InstancedItem, otherPlaceItem.InstancedItem, instancedItem, rule, ref itemPowerUps, ref powerUps, ref powerUpResolvers);
                            }
                        }
                    }
                }
            }

            // If any match-rule resolver finds a matching item in its own mask and has
            // negateAllOtherResolvers set, every resolver collected so far is dropped, including
            // itself.
            var powerUpResolversNegated = false;
            foreach (var powerUpResolverInfo in powerUpResolvers)
            {
                if (powerUpResolverInfo.dynamicPowerUpResolver is MatchRuleResolver matchRuleResolver)
                {
                    GetAffectingGrid(gridPlacedItem, matchRuleResolver.matchRule.mask, maskGrid);

                    foreach (var otherPlaceItem in _placedItems)
                    {
                        if (otherPlaceItem == gridPlacedItem)
                            continue;

                        if (IsMaskContain(maskGrid, otherPlaceItem) == true)
                        {
                            if (matchRuleResolver.matchRule.Match(otherPlaceItem.InstancedItem))
                            {
                                if (matchRuleResolver.negateAllOtherResolvers == true)
                                    powerUpResolversNegated = true;
                            }
                        }
                    }    
                }
            }

            if (powerUpResolversNegated)
            {
                powerUpResolvers.Clear();
            }
            
            // Native resolvers are appended after the negation step, so it cannot remove them.
            if (instancedItem.ItemData.nativeResolvers != null)
            {
                foreach (var powerUpResolver in instancedItem.ItemData.nativeResolvers)
                {
                    powerUpResolvers.Add(new DynamicPowerUpResolverBase() { affectedInstancedItem = instancedItem, sourceInstancedItem = null, dynamicPowerUpResolver = powerUpResolver }); 
                }
            }

            // Dynamic tags and tiered damage are cleared before they are resolved again, so
            // repeated calls do not pile up entries.
            if (instancedItem.DynamicTags.Count > 0)
            {
                instancedItem.DynamicTags.Clear();
            }

            if (instancedItem.DynamicTieredDamage.Count > 0)
            {
                instancedItem.DynamicTieredDamage.Clear();
            }

            // Set-bonus resolvers are summed, keeping only positive values. For example, results
            // of 1 at 0.5 and 2 at 0.25 give numberIncreaseBonus 3 and bonusEffectiveness 0.75.
            var increaseValue = 0;
            var increaseEffectiveness = 0f;
            foreach (var powerUpResolver in powerUpResolvers)
            {
                if (powerUpResolver.dynamicPowerUpResolver is DynamicAddTagResolver dynamicAddTagResolver)
                {
                    var itemTag = dynamicAddTagResolver.ResolveDynamicTag();
                    instancedItem.AddDynamicTag(itemTag);
                }
                else if (powerUpResolver.dynamicPowerUpResolver is DynamicAddSetBonusResolver dynamicAddSetBonusResolver)
                {
                    float effectiveness;
                    var value = dynamicAddSetBonusResolver.ResolveDynamicAddSetBonus(out effectiveness, out var incrementBonusCombined);
                    if (value > 0)
                    {
                        increaseValue += value;
                        increaseEffectiveness += effectiveness;
                    }
                }
                else if (powerUpResolver.dynamicPowerUpResolver is DynamicAddTieredDamageResolver dynamicAddTieredDamageResolver)
                {
                    var resolvedTieredDamage = dynamicAddTieredDamageResolver.ResolverTieredDamage(powerUpResolver.affectedInstancedItem, powerUpResolver.sourceInstancedItem);
                    instancedItem.AddDynamicTieredDamage(resolvedTieredDamage);
                }
            }

            // Overwritten on every call, with zeros when no set-bonus resolver contributed.
            instancedItem.IncreaseSetBonusData = new IncreaseSetBonusData()
            {
                numberIncreaseBonus = increaseValue,
                bonusEffectiveness = increaseEffectiveness
            };
            // Reset before the secondary-damage check so data from a previous call does not remain
            // when no tag qualifies.
            instancedItem.DynamicSecondaryDamageData = new DynamicSecondaryDamageData()
            {
                itemTag = null,
                impactType = ImpactType.None,
                dynamicPowerUpResolver = null
            };
            // Each tag with secondary damage adds an item power-up equal to its resolver's value
            // times the item's max damage scale. When several tags qualify,
            // DynamicSecondaryDamageData ends up holding the last one.
            if (TagHaveSecondDamage(instancedItem, out var itemTags))
            {
                var scale = instancedItem.GetMaxDamageScale();
                foreach (var itemTag in itemTags)
                {
                    itemPowerUps.Add(new ItemPowerUp()
                    {
                        itemStatID = itemTag.dynamicSecondaryDamageData.dynamicPowerUpResolver.itemStatID, 
                        value = itemTag.dynamicSecondaryDamageData.dynamicPowerUpResolver.Resolve(instancedItem, null) * scale
                    });
                    instancedItem.DynamicSecondaryDamageData = itemTag.dynamicSecondaryDamageData;
                    instancedItem.DynamicSecondaryDamageData.itemTag = itemTag;
                }
            }
            
            // This second pass runs after secondary damage, so converters also see the power-ups
            // that stage added.
            foreach (var powerUpResolver in powerUpResolvers)
            {
                var dynamicResolver = powerUpResolver.dynamicPowerUpResolver;
                if (dynamicResolver is DynamicItemStatConverter dynamicItemStatConverter)
                {
                    if (dynamicItemStatConverter.secondaryValue != 0)
                    {
                        float percentIncrease = 0;

                        instancedItem.GetIntrinsicStat(dynamicItemStatConverter.secondaryStatID, out var baseValueOfResource);
                        percentIncrease += baseValueOfResource;
                        var extraPowerUps = itemPowerUps.FindAll(powerUp => powerUp.itemStatID == dynamicItemStatConverter.secondaryStatID);
                        if (extraPowerUps.Count > 0)
                        {
                            foreach (var extraPU in extraPowerUps)
                            {
                                percentIncrease += extraPU.value;
                            }
                        }
                        // (intrinsic value of the secondary stat + its collected power-ups) /
                        // secondaryValue × value. For example, intrinsic 20 plus power-ups 10 with
                        // secondaryValue 10 and value 2 gives 6. A zero secondaryValue skips the
                        // converter before this division.
                        var finalValue = (percentIncrease / dynamicItemStatConverter.secondaryValue) * dynamicItemStatConverter.value;
                        itemPowerUps.Add(new ItemPowerUp()
                        {
                            itemStatID = dynamicItemStatConverter.itemStatID,
                            value = finalValue
                        });
                    }
                }
                else if (dynamicResolver is DynamicItemPowerUpInjector dynamicItemPowerUpInjector)
                {
                    // Injectors add a grid-wide Powerup through GetInjectValue unless
                    // addItemPowerUp is set, in which case they add an item power-up through
                    // Resolve.
                    if (dynamicItemPowerUpInjector.addItemPowerUp == false)
                    {
                        var value = dynamicItemPowerUpInjector.GetInjectValue(instancedItem, null);
                        powerUps.Add(new Powerup() { powerupStatID = dynamicItemPowerUpInjector.powerupStatID, value = value });
                    }
                    else
                    {
                        var value = dynamicItemPowerUpInjector.Resolve(instancedItem, null);
                        itemPowerUps.Add(new ItemPowerUp() { itemStatID = dynamicItemPowerUpInjector.itemStatID, value = value });
                    }
                }
            }

            // Both power-up lists go through MergePowerUps before they are returned; the resolvers
            // are returned as they stand after negation, with native resolvers added.
            outPowerUps = powerUps.MergePowerUps();
            outItemPowerUps = itemPowerUps.MergePowerUps();
            outDynamicPowerups = powerUpResolvers;
        }

        /// <summary>
        /// Gathers each distinct tag of the item that has dynamic secondary damage, and returns
        /// whether there was at least one.
        /// </summary>
        public bool TagHaveSecondDamage(InstancedItem instancedItem, out List<ItemTag> itemTag)
        {
            itemTag = new List<ItemTag>();

            foreach (var tag in instancedItem.ListTag())
            {
                if(tag.haveDynamicSecondaryDamage == false)
                    continue;

                if(itemTag.Contains(tag))
                    continue;
                
                itemTag.Add(tag);
            }

            return (itemTag.Count > 0);
        }

        /// <summary>
        /// Distinct effectEveryFloor values across the item's rules, None excluded, in the order
        /// they first appear.
        /// </summary>
        public void GetEffectEveryFloor(InstancedItem instancedItem, out List<EffectEveryFloorType> effectEveryFloorTypes)
        {
            effectEveryFloorTypes = new List<EffectEveryFloorType>();

            foreach (var combinationRule in instancedItem.ItemData.combinationData.rules)
            {
                if(effectEveryFloorTypes.Contains(combinationRule.effectEveryFloor) == true)
                    continue;

                if(combinationRule.effectEveryFloor == EffectEveryFloorType.None)
                    continue;
                
                effectEveryFloorTypes.Add(combinationRule.effectEveryFloor);
            }
        }
        
        /// <summary>
        /// Destroys and forgets every item, resets the highlighter, disposes every slot and drops
        /// the grid. It then clears `_initialized` so Initialization runs again; the base
        /// Initialization does not create `_grid`, so an override has to rebuild it. Afterwards the
        /// services are resolved and their positions reset.
        /// </summary>
        public void ReInitialize()
        {
            foreach (var placedItem in _placedItems)
            {
                placedItem.DestroySelf();
            }
            _placedItems.Clear();
            InventoryHighlighter.UnlockHighlight();
            InventoryHighlighter.Unhighlight();
            
            foreach (var gridPosition in _grid.AllCells())
            {
                _grid[gridPosition].Dispose();
            }
            _grid = null;
            _initialized = false;
            
            Initialization();
            
            // `??=` resolves each service once and reuses it on later calls, while the weapon stat
            // provider below is resolved again every time.
            _shopItem3DProvider ??= CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
            _shopItem3DProvider.ResetPosition(true);
            _inventoryTemporary ??= CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
            _inventoryTemporary.ResetTransformPosition();

            _weaponStatProvider = CoreLifetimeScope.SharedContainer.Resolve<IWeaponStatProvider>();
            _characterStatProvider ??= CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
        }
        
        /// <summary>
        /// Saves the grid size, the list of unlocked cells (every cell not in it counts as locked)
        /// and each placed item's own serialized form.
        /// </summary>
        public SerializableInventoryData Serialize()
        {
            return new SerializableInventoryData()
            {
                gridWidth = gridWidth,
                gridHeight = gridHeight,
                unlockedCells = _grid.AllCellsWhere(x => x.IsLocked == false).ToList(),
                items = _placedItems.ConvertAll(x => x.Serialize()),
            };
        }

        /// <summary>
        /// Tears down items and slots the way ReInitialize does, then builds a grid of the saved
        /// size in which a cell is locked unless it appears in unlockedCells. Items are then placed
        /// again, and grid-updated fires once at the end.
        /// </summary>
        public void Deserialize(SerializableInventoryData invData)
        {
            foreach (var placedItem in _placedItems)
            {
                placedItem.DestroySelf();
            }
                        
            _placedItems.Clear();
            InventoryHighlighter.UnlockHighlight();
            InventoryHighlighter.Unhighlight();

            foreach (var gridPosition in _grid.AllCells())
            {
                _grid[gridPosition].Dispose();
            }

            var newGrid = new Grid<GridSlot>(invData.gridWidth, invData.gridHeight);
            foreach (var cell in newGrid.AllCells())
            {
                newGrid[cell] = InitializeSlot(newGrid, cell.x, cell.y);
                // unlockedCells is a List, so each cell is found by a linear search over the saved
                // unlocked cells.
                newGrid[cell].IsLocked = !invData.unlockedCells.Contains(cell);
            }

            // Update all slot states
            foreach (var cell in newGrid.AllCells())
            {
                // Runs after every slot exists, because each slot receives the whole new grid.
                newGrid[cell].UpdateGridData(newGrid, cell.x, cell.y, true);
            }

            // Update the grid
            _grid = newGrid;
            gridWidth = invData.gridWidth;
            gridHeight = invData.gridHeight;
            
            if (enableExpansionBehavior)
            {
                // Lets the expansion behaviour match the restored size and locks before any item
                // is placed.
                expansionBehavior.UpdateLayout();
            }

            // The manifest is loaded once per call, before the item loop, and maps saved item IDs
            // back to item data.
            var manifest = Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest");
            foreach (var placedItem in invData.items)
            {
                var sawItem = manifest.GetItem(placedItem.itemID);
                // Saved items whose ID the manifest cannot resolve are skipped.
                if (sawItem != null)
                {
                    // Only the item data, tier, origin and direction are restored; the instance is
                    // created fresh.
                    var instancedItem = new InstancedItem(sawItem, placedItem.tier);
                    // The result of PlaceItem is not checked, so an item that no longer fits is
                    // not added to the grid.
                    PlaceItem(instancedItem, placedItem.origin, placedItem.direction, false, true);
                }
            }

            EmitGridUpdated();
        }

        public virtual bool IsPlayerInventory()
        {
            return false;
        }
        
        void TestSerialize()
        {
            var thing = Serialize();

            // Logs the serialized inventory as JSON through Unity's JsonUtility.
            Debug.Log(JsonUtility.ToJson(thing));
        }

        /// <summary>
        /// Returns null here, so callers have to handle a missing tween.
        /// </summary>
        public virtual Tween UpdateColorGrid(GridPlacedItem placedItem, float duration, Ease ease, Color color, Color colorInner)
        {
            
            return null;
        }

        public virtual void UpdateColorFreeGrid(GridPlacedItem placedItem)
        {
        }

        protected void HandleOnItemAnimationStart()
        {
            OnItemAnimationStart?.Invoke();
        }

        protected void HandleOnItemAnimationEnd(PlacedItem placedItem)
        {
            OnItemAnimationEnd?.Invoke(placedItem);
        }

        protected virtual void HandleItemRemoved(GridPlacedItem item)
        {
            
        }

        /// <summary>
        /// Accepts any size in this class.
        /// </summary>
        public bool IsInsertable(Vector2 itemSize)
        {
            return true;
        }

        /// <summary>
        /// Public entry point that raises OnItemAnimationStart.
        /// </summary>
        public void StartAnimation()
        {
            HandleOnItemAnimationStart();
        }

        /// <summary>
        /// Public entry point that raises OnItemAnimationEnd with the item that finished animating.
        /// </summary>
        public void EndAnimation(PlacedItem placedItem)
        {
            HandleOnItemAnimationEnd(placedItem);
        }
    }
}
