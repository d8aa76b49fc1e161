/*
 * Defines an item as a ScriptableObject: fields for its grid shape, shop model, price and tier
 * settings, tags, effects, consumable routines and tooltip texts. The instance methods turn the
 * width, height and optional mask into the cells the item covers for each of the four rotations.
 * Rotation always follows the same order: direction, angle, pivot offset and grid size. The static
 * lookups all go through FindTiered. It takes the entry for the exact rarity first and otherwise
 * the nearest lower tier. Each wrapper then decides what to return when no tier fits: a default
 * number, a fresh default object, null or false.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// An item's asset: its shape in the bag, tags, price per tier, adjacency rules, power-ups and
    /// routines, and the texts of its tooltip. Weapons add InventoryWeaponData.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Item")]
    public class InventoryItemData : UnlockableScriptableObject
    {
        public ItemID ItemID;
        public string itemName;
        public Sprite sprite;

        [Header("Shape")]
        public int width = 1;
        public int height = 1;
        public bool hasMask;
        /// <summary>
        /// The mask only counts when hasMask is set and mask is assigned; otherwise
        /// GetGridPositionList covers the full width by height rectangle.
        /// </summary>
        public ScriptableMask mask;
        public GameObject gridPrefab;
        public GameObject mountedPrefab;
        public bool useGridPrefab;
        public bool useRenderProfile;
        public ItemRenderProfile RenderProfile;

        [Header("Shop model")]
        public Vector3 offsetPosition;
        public Vector3 offsetRotation;
        public Vector3 scale = Vector3.one;
        public Vector3 lightOffsetPosition;
        public Vector3 lightOffsetRotation;
        public bool useEmission;

        [Header("Shop")]
        public List<TieredValue> prices = new List<TieredValue>();
        public float inflationRate;
        public ItemTierSetting tierSetting;
        public bool isUnique;
        public bool isUpgradeable;
        public int numberCombine = 2;
        public GameSoundID upgradeSFX;

        [Header("Tags")]
        public List<ItemTag> tags = new List<ItemTag>();
        public List<ItemTag> metaTags = new List<ItemTag>();

        [Header("Effects")]
        public CombinationData combinationData;
        public List<DynamicPowerUpResolver> nativeResolvers = new List<DynamicPowerUpResolver>();
        public List<Powerup> powerups = new List<Powerup>();
        public List<DynamicPowerup> dynamicPowerups = new List<DynamicPowerup>();
        public List<ItemPowerUp> contextItemPowerups = new List<ItemPowerUp>();
        public List<ItemBehaviorRoutine> behaviourRoutines = new List<ItemBehaviorRoutine>();

        [Header("Consumable")]
        public bool isConsumable;
        public List<ParameterizedRoutine> routines = new List<ParameterizedRoutine>();
        public bool customConsumeDissolve;
        public bool changeStateOnEndAnimation;
        public InventoryState inventoryStateOnEndAnimation;

        [Header("Description")]
        public bool hasDescription;
        public string description;
        public bool hasDescriptionInGame;
        public string descriptionInGame;
        public List<InforDescriptionInGame> descriptionInGames = new List<InforDescriptionInGame>();
        public bool hasTermsDescription;
        public List<DescriptionTerms> descriptionTermsList = new List<DescriptionTerms>();
        public bool hasStatInGame;
        public List<PowerUpStatID> statInGames = new List<PowerUpStatID>();
        // The native resolvers' own descriptions are left out of the tooltip.
        public bool isNativeResolversDes;

        public bool HasTag(ItemTag tag)
        {
            // Only the gameplay tags are searched; metaTags are never consulted here.
            return tags.Contains(tag);
        }

        // The term keys of the item's tags ("Item_Tag_" + id), which the tooltip translates.
        public List<string> ListKeyTag()
        {
            var keys = new List<string>();
            foreach (var tag in tags)
            {
                // Null entries are skipped, so the key list can be shorter than tags.
                if (tag != null) keys.Add(I2TermsUtility.GetItemTag(tag.Id));
            }

            return keys;
        }

        /// <summary>
        /// True only when the data, its rules list and at least one rule all exist.
        /// </summary>
        public bool HasCombinationRules => combinationData != null && combinationData.rules != null && combinationData.rules.Count > 0;

        // Rotation turns the item a quarter clockwise each step: Down, Left, Up, Right.
        public static Dir GetNextDir(Dir dir)
        {
            switch (dir)
            {
                // Any value outside the four named cases is handled like Down.
                default:
                case Dir.Down: return Dir.Left;
                case Dir.Left: return Dir.Up;
                case Dir.Up: return Dir.Right;
                case Dir.Right: return Dir.Down;
            }
        }

        public int GetRotationAngle(Dir dir)
        {
            switch (dir)
            {
                default:
                // Each step of GetNextDir adds 90 degrees, so the angle always matches the
                // direction the rotation cycle has reached.
                case Dir.Down: return 0;
                case Dir.Left: return 90;
                case Dir.Up: return 180;
                case Dir.Right: return 270;
            }
        }

        // Where the rotated model's pivot lands, in cells, so the rotated item keeps its origin cell.
        public Vector2Int GetRotationOffset(Dir dir)
        {
            switch (dir)
            {
                default:
                case Dir.Down: return new Vector2Int(0, 0);
                // For a 3 wide, 2 high item: Left gives (0,3), Up gives (3,2), Right gives (2,0).
                case Dir.Left: return new Vector2Int(0, width);
                case Dir.Up: return new Vector2Int(width, height);
                case Dir.Right: return new Vector2Int(height, 0);
            }
        }

        public Vector2Int GetGridSize(Dir dir)
        {
            // Left and Right swap the two sides, so a 3 by 2 item takes a 2 by 3 box.
            return dir == Dir.Left || dir == Dir.Right ? new Vector2Int(height, width) : new Vector2Int(width, height);
        }

        // The cells the item covers with its origin at offset, turned to dir (mask cells only when it has one).
        public List<Vector2Int> GetGridPositionList(Vector2Int offset, Dir dir)
        {
            var gridPositionList = new List<Vector2Int>();
            // Walks the unrotated bounding box in item-local cells before each cell is turned.
            for (var x = 0; x < width; x++)
            {
                for (var y = 0; y < height; y++)
                {
                    // A masked item adds only the cells its mask contains, so the list can hold
                    // fewer than width times height entries.
                    if (hasMask && mask != null && !mask.ContainsCell(x, y)) continue;
                    Vector2Int cell;
                    switch (dir)
                    {
                        default:
                        case Dir.Down: cell = new Vector2Int(x, y); break;
                        // Each case keeps cells inside the GetGridSize(dir) box. For width 3,
                        // height 2 turned Left, local (0,0) lands on (0,2) and local (2,1) on
                        // (1,0).
                        case Dir.Left: cell = new Vector2Int(y, width - 1 - x); break;
                        case Dir.Up: cell = new Vector2Int(width - 1 - x, height - 1 - y); break;
                        // Turned Right, the same item maps local (0,0) to (1,0) and local (2,1) to
                        // (0,2).
                        case Dir.Right: cell = new Vector2Int(height - 1 - y, x); break;
                    }

                    gridPositionList.Add(offset + cell);
                }
            }

            return gridPositionList;
        }

        /// <summary>
        /// The entry of the rarity, else the nearest lower tier that has one, else defaultValue.
        /// </summary>
        public static float GetTieredValue(List<TieredValue> values, ItemRarity rarity, float defaultValue = 0f)
        {
            // With entries only for tiers 0 and 2, asking for tier 3 returns tier 2's value.
            // Asking for tier 1 returns tier 0's value.
            var value = FindTiered(values, rarity, x => x.tier);
            return value != null ? value.value : defaultValue;
        }

        public static TieredDamage GetTieredDamage(List<TieredDamage> values, ItemRarity rarity, float defaultValue = 0f)
        {
            // The fallback is a new object each call and is never added to the list: Common tier,
            // the default as base damage, strength scale 1.
            return FindTiered(values, rarity, x => x.tier) ?? new TieredDamage
            {
                tier = ItemRarity.Common,
                baseDamage = defaultValue,
                strengthScale = 1f
            };
        }

        public static TieredBlockValue GetTieredBlock(List<TieredBlockValue> values, ItemRarity rarity, float defaultValue)
        {
            // As with damage, a missing tier gives a fresh Common entry with the default value and
            // no scaling stat.
            return FindTiered(values, rarity, x => x.tier) ?? new TieredBlockValue
            {
                tier = ItemRarity.Common,
                value = defaultValue,
                scaleID = PowerUpStatID.None
            };
        }

        // Null when no tier fits.
        public static TieredPerKillCountValue GetTieredPerKillCountValue(List<TieredPerKillCountValue> values, ItemRarity rarity)
        {
            return FindTiered(values, rarity, x => x.tier);
        }

        // False (and value 0) when the stat is not among the keyed values.
        public static bool GetKeyedTieredValue(List<KeyedTieredValue> values, ItemRarity rarity, ItemStatID key, out float value)
        {
            value = 0f;
            // A null list gives no keyed entry, and so returns false.
            var keyed = values?.Find(x => x.key == key);
            // The tier is checked first, so a missing tier returns false rather than a silent 0.
            if (keyed == null || FindTiered(keyed.values, rarity, x => x.tier) == null) return false;
            value = GetTieredValue(keyed.values, rarity, 0f);
            return true;
        }

        // Value number index of the effect; the out value is its duration when getDuration is set, else its modifier.
        public static float GetCustomDesValue(List<CustomDesData> datas, int index, CustomDesType type, out float extra, bool getDuration = false)
        {
            extra = 0f;
            if (datas == null) return 0f;
            // Only the first entry of the requested type is used.
            var i = datas.FindIndex(x => x.type == type);
            if (i < 0) return 0f;
            var data = datas[i];
            extra = getDuration ? data.duration : data.modifier;
            // The out value is set as soon as the type is found, even when the index is out of
            // range or values is null and 0 is returned.
            return data.values != null && index >= 0 && index < data.values.Count ? data.values[index] : 0f;
        }

        static T FindTiered<T>(List<T> values, ItemRarity rarity, System.Func<T, ItemRarity> tierOf) where T : class
        {
            // A null or empty list means no tier fits.
            if (values == null || values.Count == 0) return null;
            // On duplicate tiers the first entry in list order wins.
            var exact = values.Find(x => tierOf(x) == rarity);
            if (exact != null) return exact;
            // Counts down from the tier just below the requested one to 0. Higher tiers are never
            // taken, so a list holding only tiers above the requested one yields null.
            for (var i = (int)rarity - 1; i >= 0; i--)
            {
                var candidate = values.Find(x => (int)tierOf(x) == i);
                if (candidate != null) return candidate;
            }

            return null;
        }
    }
}
