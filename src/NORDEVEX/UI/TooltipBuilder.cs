using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// Collects the lines of an item tooltip for an ITooltip to lay out, with the item they
    /// describe and the context-menu buttons it offers. Values are coloured with the style
    /// manifest and weapon stats formatted with the weapon stat format manifest.
    /// </summary>
    public class TooltipBuilder
    {
        public enum ContextButton
        {
            Sell,
            Upgrade
        }

        private readonly UITooltipStyleManifest _styleManifest;
        private readonly WeaponStatFormatManifest _weaponStatFormatManifest;
        private readonly List<UILine> _lines = new List<UILine>();
        private readonly List<ContextButton> _listButtons = new List<ContextButton>();
        private InstancedItem _instancedItem;

        public TooltipBuilder(UITooltipStyleManifest styleManifest, WeaponStatFormatManifest weaponStatFormatManifest)
        {
            _styleManifest = styleManifest;
            _weaponStatFormatManifest = weaponStatFormatManifest;
        }

        public UITooltipStyleManifest StyleManifest => _styleManifest;
        public List<UILine> Lines => _lines;
        public List<ContextButton> ListButtons => _listButtons;
        public InstancedItem InstancedItem => _instancedItem;
        public InventoryItemData ItemData => _instancedItem?.ItemData;

        /// <summary>
        /// An item still in the shop offers no buttons. An owned item can be sold, and upgraded
        /// unless it is unique and not upgradeable.
        /// </summary>
        public void AddItem(InstancedItem instancedItem, bool isShopItem)
        {
            _instancedItem = instancedItem;
            _listButtons.Clear();
            if (isShopItem)
                return;

            _listButtons.Add(ContextButton.Sell);
            if (!instancedItem.ItemData.isUnique || instancedItem.ItemData.isUpgradeable)
            {
                _listButtons.Add(ContextButton.Upgrade);
            }
        }

        public void AddLine(string text, UILineStyle lineStyle)
        {
            _lines.Add(new UILine() { left = text, lineStyle = lineStyle });
        }

        public void AddLine(string text, float value, UILineStyle lineStyle)
        {
            var valueText = Colored(FormatNumber(value), _styleManifest.colorTextStatValue);
            _lines.Add(new UILine() { left = text + " " + valueText, right = valueText, lineStyle = lineStyle });
        }

        public void AddSpacer(float height)
        {
            _lines.Add(new UILine() { lineStyle = UILineStyle.Spacer, padding = new RectOffset() { top = Mathf.RoundToInt(height) } });
        }

        /// <summary>
        /// "header value" with the value formatted for its weapon stat type, times the number of
        /// projectiles when there are several, then the change from the base value in bonus or
        /// negative colour when showDelta is set and the change is not zero.
        /// </summary>
        public void AddStatLine(string header, float value, float delta, string suffix, float baseValue, bool showDelta,
            WeaponStatType statType, float projectiles, float accuracy)
        {
            var valueText = Colored(FormatWeaponStat(value, statType) + suffix, _styleManifest.colorTextStatValue);
            if (projectiles > 1)
            {
                valueText += Colored(" x" + FormatNumber(projectiles), _styleManifest.colorTextStatValue);
            }

            if (showDelta && Mathf.Abs(delta) >= 0.01f)
            {
                var deltaColor = delta > 0 ? _styleManifest.colorTextStatBonus : _styleManifest.colorPanelTextStatValueNegative;
                valueText += " " + Colored("(" + (delta > 0 ? "+" : "") + FormatWeaponStat(delta, statType) + suffix + ")", deltaColor);
            }

            _lines.Add(new UILine() { left = header + " " + valueText, right = valueText, lineStyle = UILineStyle.Default });
        }

        /// <summary>
        /// A line whose right side is the tiered damage as JSON; UIItemInfo reads it back to show
        /// the scaling of each stat.
        /// </summary>
        public void AddScalingDescriptionLine(string header, TieredDamage tieredDamage)
        {
            _lines.Add(new UILine() { left = header, right = JsonUtility.ToJson(tieredDamage), lineStyle = UILineStyle.ScalingDescription });
        }

        /// <summary>
        /// "+value text" for a power-up, coloured by its sign: for example "+5% Strength".
        /// </summary>
        public void AddFormattedStatLine(string text, Powerup powerup, StatDisplayMode displayMode, UILineStyle lineStyle)
        {
            var color = powerup.value >= 0 ? _styleManifest.colorTextStatBonus : _styleManifest.colorPanelTextStatValueNegative;
            var valueText = Colored((powerup.value > 0 ? "+" : "") + FormatByDisplayMode(powerup.value, displayMode), color);
            _lines.Add(new UILine() { left = valueText + " " + text, right = valueText, lineStyle = lineStyle });
        }

        /// <summary>
        /// Adds a line for a tiered weapon stat: the base value at the item's rarity, and as the
        /// final value the base plus the item power-ups on statID (given, or else the weapon's
        /// power-ups from the stat provider). Nothing is added when both are zero.
        /// </summary>
        public static void AppendDetailedStatLine(string header, StatDisplayMode displayMode, TooltipBuilder builder, List<TieredValue> tieredValues,
            InstancedItem instancedItem, List<ItemPowerUp> statPowerUps, ItemStatID statID, bool showDelta, IWeaponStatProvider weaponStatProvider,
            WeaponStatType statType)
        {
            var baseValue = InventoryItemData.GetTieredValue(tieredValues, instancedItem.Rarity, 0f);
            if (statPowerUps == null && weaponStatProvider != null)
            {
                weaponStatProvider.GetWeaponPowerUps(instancedItem, out statPowerUps, out _);
            }

            var finalValue = baseValue + SumPowerUps(statPowerUps, statID);
            if (baseValue == 0 && finalValue == 0)
                return;

            builder.AddDisplayModeLine(header, finalValue, finalValue - baseValue, showDelta, displayMode);
        }

        // The same for a weapon's secondary stats: the tiered values are those keyed statID.
        public static void AppendDetailedStatLine(string header, StatDisplayMode displayMode, TooltipBuilder builder, List<KeyedTieredValue> keyedValues,
            InstancedItem instancedItem, List<ItemPowerUp> statPowerUps, ItemStatID statID, bool showDelta, IWeaponStatProvider weaponStatProvider,
            WeaponStatType statType)
        {
            AppendDetailedStatLine(header, displayMode, builder, keyedValues?.Find(x => x.key == statID)?.values, instancedItem, statPowerUps,
                statID, showDelta, weaponStatProvider, statType);
        }

        /// <summary>
        /// Adds a line for an item stat that has no tiers: the item's own value plus the given
        /// power-ups on statID, named by the stat's term. Nothing is added when it is zero.
        /// </summary>
        public static void AppendStatLine(TooltipBuilder builder, InstancedItem instancedItem, List<ItemPowerUp> statPowerUps, ItemStatID statID,
            bool showDelta, WeaponStatType statType)
        {
            instancedItem.GetIntrinsicStat(statID, out var intrinsicValue);
            var bonus = SumPowerUps(statPowerUps, statID);
            var value = intrinsicValue + bonus;
            if (value == 0)
                return;

            var header = TranslationUtil.GetTermTranslationSafe(statID.GetItemStat(), statID.ToString());
            builder.AddStatLine(header, value, bonus, "", intrinsicValue, showDelta, statType, 0, 0);
        }

        private void AddDisplayModeLine(string header, float value, float delta, bool showDelta, StatDisplayMode displayMode)
        {
            var valueText = Colored(FormatByDisplayMode(value, displayMode), _styleManifest.colorTextStatValue);
            if (showDelta && Mathf.Abs(delta) >= 0.01f)
            {
                var deltaColor = delta > 0 ? _styleManifest.colorTextStatBonus : _styleManifest.colorPanelTextStatValueNegative;
                valueText += " " + Colored("(" + (delta > 0 ? "+" : "") + FormatByDisplayMode(delta, displayMode) + ")", deltaColor);
            }

            _lines.Add(new UILine() { left = header + " " + valueText, right = valueText, lineStyle = UILineStyle.Default });
        }

        private static float SumPowerUps(List<ItemPowerUp> powerUps, ItemStatID statID)
        {
            var sum = 0f;
            if (powerUps == null)
                return sum;

            foreach (var powerUp in powerUps)
            {
                if (powerUp.itemStatID == statID)
                {
                    sum += powerUp.value;
                }
            }

            return sum;
        }

        // A stat type without a format in the manifest prints the plain number.
        private string FormatWeaponStat(float value, WeaponStatType statType)
        {
            if (_weaponStatFormatManifest != null)
            {
                var format = _weaponStatFormatManifest.GetWeaponStatFormat(statType);
                if (!string.IsNullOrEmpty(format.typeFormat))
                {
                    return format.GetStringValueWeaponStat(value);
                }
            }

            return FormatNumber(value);
        }

        private static string FormatByDisplayMode(float value, StatDisplayMode displayMode)
        {
            switch (displayMode)
            {
                case StatDisplayMode.Chance:
                    // Chances are fractions shown times 100, as UIShopItem3D shows them: 0.05 is 5%.
                    return FormatNumber(value * 100) + "%";
                case StatDisplayMode.Percentage:
                    return Mathf.RoundToInt(value) + "%";
                case StatDisplayMode.Time:
                    return value.ToString("0.#") + "s";
                case StatDisplayMode.Range:
                    return Mathf.RoundToInt(value).ToString();
                default:
                    return FormatNumber(value);
            }
        }

        // Up to two decimals: 2 gives "2", 0.125 gives "0.13".
        private static string FormatNumber(float value)
        {
            return value.ToString("0.##");
        }

        private static string Colored(string text, Color color)
        {
            return $"<color=#{RGUtility.ColorToHex(color)}>{text}</color>";
        }
    }
}
