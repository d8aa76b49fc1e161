/*
 * Places an inventory item in a grid and keeps its origin, direction and covered cells. Setup must
 * run first, because it fills the item data, grid, origin and direction that every other member
 * reads. It sets the item's transform in UI or world space and makes sure a GridItemController is
 * present and linked back to it. Cell lists come from the item data's shape and are cached for hit
 * tests. The rest serializes the placement, forwards tooltip and interactability calls to the
 * controller, and builds the tooltip text through the shared VContainer scope.
 */
using System.Collections.Generic;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    /// <summary>
    /// An item standing in an InventoryGrid: its origin cell, its direction and the cells it
    /// covers. The item's grid prefab is made as its child, and the GridItemController on it
    /// handles the mouse.
    /// </summary>
    public class GridPlacedItem : PlacedItem
    {
        /// <summary>
        /// Picks how Setup places the item: RectTransform anchoring in 2D, or a plain local
        /// transform in 3D.
        /// </summary>
        [SerializeField]
        protected ItemMode itemMode = ItemMode.Mode3D;

        protected InventoryGrid _inventoryGrid;
        protected Dir _direction;
        protected GridItemController _itemController;
        /// <summary>
        /// Only stored here; IsDrag lets outside code read and set it.
        /// </summary>
        private bool _isDrag;

        // GetGridPositionListFast keeps its list until the origin or the direction changes.
        private List<Vector2Int> _cachedGridPositions;
        /// <summary>
        /// Origin and direction the cached list was built for; they are compared on each fast
        /// lookup.
        /// </summary>
        private Vector2Int _cachedOrigin;
        private Dir _cachedDirection;

        public InventoryGrid InventoryGrid => _inventoryGrid;
        public Dir Direction => _direction;
        public ItemMode ItemMode => itemMode;
        public GridItemController ItemController => _itemController;
        /// <summary>
        /// Falls back to this object's own transform while there is no controller, for example
        /// before Setup has run.
        /// </summary>
        public Transform OriginTransform => _itemController != null ? _itemController.OriginTransform : transform;

        public bool IsDrag
        {
            get { return _isDrag; }
            set { _isDrag = value; }
        }

        /// <summary>
        /// positionOffset is the item's place in its container: its anchored position in 2D, its
        /// local position in 3D. The item turns by the direction's angle, about z in 2D and
        /// about y in 3D.
        /// </summary>
        public virtual void Setup(InventoryItemData itemData, InstancedItem instancedItem, InventoryGrid inventoryGrid, Vector2Int gridOrigin,
            Vector3 positionOffset, Dir direction)
        {
            _itemData = itemData;
            _instancedItem = instancedItem;
            _inventoryGrid = inventoryGrid;
            _gridOrigin = gridOrigin;
            _direction = direction;
            // Clearing the cache is needed because new item data can cover a different shape with
            // the same origin and direction, which the cache check alone would not notice.
            _cachedGridPositions = null;

            if (itemMode == ItemMode.Mode2D)
            {
                // The 2D angle is negated about z, so the sprite turns the same way the 3D model
                // turns about y.
                GetComponent<RectTransform>().anchoredPosition = positionOffset;
                transform.localRotation = Quaternion.Euler(0f, 0f, -itemData.GetRotationAngle(direction));
            }
            else
            {
                transform.localPosition = positionOffset;
                transform.localRotation = Quaternion.Euler(0f, itemData.GetRotationAngle(direction), 0f);
            }

            // The search includes inactive children, so a controller already under the item is
            // reused and the prefab is not made twice when Setup runs again.
            _itemController = GetComponentInChildren<GridItemController>(true);
            if (_itemController == null && itemData.gridPrefab != null)
            {
                // The grid prefab is only made when no controller exists yet; a prefab without a
                // controller leaves _itemController null, and the null checks below then skip it.
                Instantiate(itemData.gridPrefab, transform);
                _itemController = GetComponentInChildren<GridItemController>(true);
            }

            if (_itemController != null)
            {
                _itemController.PlacedItem = this;
            }
        }

        public List<Vector2Int> GetGridPositionList()
        {
            // Builds a fresh list on each call from the item data's shape, the origin and the
            // direction, so callers may change it freely.
            return _itemData.GetGridPositionList(_gridOrigin, _direction);
        }

        // The returned list is shared; callers must not change it.
        public List<Vector2Int> GetGridPositionListFast()
        {
            // The list is rebuilt when it is missing or when the origin or direction differs from
            // the values it was built with; otherwise the same instance is returned.
            if (_cachedGridPositions == null || _cachedOrigin != _gridOrigin || _cachedDirection != _direction)
            {
                _cachedGridPositions = GetGridPositionList();
                _cachedOrigin = _gridOrigin;
                _cachedDirection = _direction;
            }

            return _cachedGridPositions;
        }

        // True when the screen point falls on one of the item's own cells, not just inside its
        // bounding box.
        public bool HitTestScreenPoint(Vector2 screenPoint)
        {
            // Returns false when there is no grid yet or the point maps to no cell of the grid.
            if (_inventoryGrid == null || !_inventoryGrid.ConvertScreenPointToGridPosition(screenPoint, out var gridPosition))
                return false;

            // Checks the exact covered cells, so for an L-shaped item the empty corner of its box
            // does not count as a hit.
            return GetGridPositionListFast().Contains(gridPosition);
        }

        public void SetInteractability(bool enable)
        {
            if (_itemController != null)
            {
                _itemController.SetInteractability(enable);
            }
        }

        public void DestroySelf()
        {
            Destroy(gameObject);
        }

        public SerializableGridPlacedItem Serialize()
        {
            // Stores the item ID, the instance's rarity as tier, the origin and the direction,
            // which is enough to place the item again through Setup.
            return new SerializableGridPlacedItem()
            {
                itemID = _itemData.ItemID,
                tier = _instancedItem.Rarity,
                origin = _gridOrigin,
                direction = _direction
            };
        }

        // Shows or hides the tooltip through the item controller, with its hover delay.
        public void EmitOnShowTooltip()
        {
            if (_itemController != null)
            {
                _itemController.EventInternalShowTooltip();
            }
        }

        public void EmitOnHideTooltip()
        {
            if (_itemController != null)
            {
                _itemController.EventInternalHideTooltip();
            }
        }

        public void ShowTooltip(bool show)
        {
            // The tooltip manager is resolved on every call, and may return no tooltip for this
            // item data, in which case nothing is shown or hidden.
            var tooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>();
            var tooltip = tooltipManager.ResolveTooltip(_itemData);
            if (tooltip == null)
                return;

            if (show)
                tooltip.ShowTooltip<GridPlacedItem>(BuildTooltip, this);
            else
                tooltip.Hide();
        }

        /// <summary>
        /// Name, tags, the weapon's stats with the bonuses it gets in the grid, power-ups and
        /// descriptions.
        /// </summary>
        protected virtual void BuildTooltip(TooltipBuilder builder)
        {
            // Lines go into the builder in order: the item header, the title and the tag subtitle,
            // then weapon stats, power-ups, dynamic power-ups, resolver lines and descriptions.
            builder.AddItem(_instancedItem, false);
            builder.AddLine(TranslationUtil.GetTermTranslationSafe(_itemData.GetTermItemName(), _itemData.itemName), UILineStyle.Title);
            builder.AddLine(Utilities.TagString(_itemData.ListKeyTag()), UILineStyle.Subtitle);

            if (_itemData is InventoryWeaponData weaponData)
            {
                var weaponStatProvider = CoreLifetimeScope.SharedContainer.Resolve<IWeaponStatProvider>();
                var rarity = _instancedItem.Rarity;
                builder.AddSpacer(16);
                if (!weaponData.isShieldItem)
                {
                    // The tiered base value for this rarity is compared with the provider's final
                    // value, and their difference is shown as the grid bonus; for example a base
                    // of 10 and a final of 13 show a bonus of 3.
                    var damage = InventoryItemData.GetTieredDamage(weaponData.damage, rarity, 0f);
                    var finalDamage = weaponStatProvider.GetWeaponDamage(weaponData, rarity, _instancedItem);
                    builder.AddStatLine(TranslationUtil.GetTermTranslationSafe(ItemStatID.BaseDamage.GetItemStat()), finalDamage,
                        finalDamage - damage.baseDamage, "", damage.baseDamage, true, WeaponStatType.Damage,
                        weaponStatProvider.GetWeaponProjectiles(weaponData, rarity, _instancedItem), 0);
                    builder.AddScalingDescriptionLine(TranslationUtil.GetTermTranslationSafe("Item_Stat_Scaling"), damage);

                    var critChance = InventoryItemData.GetTieredValue(weaponData.critChance, rarity, 0f);
                    var finalCritChance = weaponStatProvider.GetWeaponCritChance(weaponData, rarity, _instancedItem);
                    // Crit chance is a fraction and is scaled to percent; a base of 0.1 and a
                    // final of 0.15 show 15 with a bonus of 5 and a "%" suffix.
                    builder.AddStatLine(TranslationUtil.GetTermTranslationSafe(ItemStatID.CritChance.GetItemStat()), finalCritChance * 100,
                        (finalCritChance - critChance) * 100, "%", critChance * 100, true, WeaponStatType.CritChance, 0, 0);
                }
                else
                {
                    // A shield shows its block value in place of damage and crit chance.
                    var block = InventoryItemData.GetTieredBlock(weaponData.blockValues, rarity, 0f);
                    var finalBlock = weaponStatProvider.GetShieldBlockValue(weaponData, rarity, _instancedItem);
                    builder.AddStatLine(TranslationUtil.GetTermTranslationSafe("Item_Stat_Block_Damage"), finalBlock,
                        finalBlock - block.value, "", block.value, true, WeaponStatType.BlockDamage, 0, 0);
                }

                var attackSpeed = InventoryItemData.GetTieredValue(weaponData.attackSpeed, rarity, 0f);
                // A shield shows a block cooldown, while other weapons show attack speed; both use
                // the "s" suffix and the same bonus-over-base form.
                var finalAttackSpeed = weaponData.isShieldItem
                    ? weaponStatProvider.GetWeaponCooldownShield(weaponData, rarity, _instancedItem)
                    : weaponStatProvider.GetWeaponAttackSpeed(weaponData, rarity, _instancedItem);
                builder.AddStatLine(TranslationUtil.GetTermTranslationSafe(weaponData.isShieldItem ? "Item_Stat_Cooldown_Block" : ItemStatID.BaseAttackSpeed.GetItemStat()),
                    finalAttackSpeed, finalAttackSpeed - attackSpeed, "s", attackSpeed, true, WeaponStatType.AttackSpeed, 0, 0);
            }

            builder.AddSpacer(16);
            foreach (var powerup in _itemData.powerups)
            {
                // The power-up ID's name is the fallback text when no translation exists.
                var powerupName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(powerup.powerupStatID.ToString()),
                    powerup.powerupStatID.ToString());
                builder.AddFormattedStatLine(powerupName, powerup, Powerup.GetDisplayMode(powerup.powerupStatID), UILineStyle.Default);
            }

            if (_itemData.dynamicPowerups != null)
            {
                foreach (var dynamicPowerUp in _itemData.dynamicPowerups)
                {
                    builder.AddLine(TranslationUtil.GetTermTranslationItemDynamicPowerUp(dynamicPowerUp), UILineStyle.Default);
                }
            }

            // Resolver lines are skipped when isNativeResolversDes is set, and also when the list
            // is null.
            if (_itemData.nativeResolvers != null && !_itemData.isNativeResolversDes)
            {
                foreach (var nativeResolver in _itemData.nativeResolvers)
                {
                    builder.AddLine(nativeResolver.GetDescription(), UILineStyle.Default);
                }
            }

            if (_itemData.hasDescription)
            {
                // As the shop's tooltip: the item's own description when it has one or no behaviour tells it,
                // then what each behaviour routine does.
                if (TranslationUtil.HasI2Key(I2TermsUtility.GetItemDescription(_itemData.ItemID)) || _itemData.behaviourRoutines.Count == 0)
                    builder.AddLine(TranslationUtil.GetTermDescription(_itemData, _instancedItem), UILineStyle.Description);
                foreach (var behaviourRoutine in _itemData.behaviourRoutines)
                {
                    builder.AddLine(TranslationUtil.GetTermDescription(behaviourRoutine), UILineStyle.Description);
                    // A routine's in-game text is only added when it is non-empty, so a routine
                    // without one adds just its translated description.
                    if (!string.IsNullOrEmpty(behaviourRoutine.DescriptionInGame()))
                        builder.AddLine(behaviourRoutine.DescriptionInGame(), UILineStyle.Description);
                }
            }
        }
    }
}
