/*
 * Scales a power-up value by the number of kills the stat provider reports for one status effect,
 * and builds its tooltip text. When useValueTable is set and the table has rows, OnEnable turns
 * those rows into contiguous kill ranges in _tableDataSelector, and Resolve walks them through
 * FindMatchingKillValue. Otherwise Resolve uses a plain linear ratio. The ranges are built only in
 * OnEnable and cleared in OnDisable, so table edits apply only after the asset is enabled again.
 * GetDescription fills a translated template only when counting across all weapon types; otherwise
 * it returns the raw description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX.UI;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/DynamicKillCountWithStatus")]
    public class DynamicKillCountWithStatus : DynamicPowerUpResolver
    {
        /// <summary>
        /// Status effect whose kill count is read from the stat provider and whose translated term
        /// names it in the tooltip.
        /// </summary>
        public StatusEffectID              statusEffectID;
        /// <summary>
        /// Divisor of the linear formula in Resolve, and the number shown in the tooltip when no
        /// table is used.
        /// </summary>
        public int                         numberKill;
        /// <summary>
        /// Only ByCategory is tested for; any other setting selects the all-weapons tooltip.
        /// </summary>
        public CountByWeaponType           countByWeaponType;
        public List<ItemTag>               categories;
        public bool                        useValueTable;
        /// <summary>
        /// Rows of minimum kill count and numberEnemy; they may be authored in any order for
        /// Resolve, because OnEnable sorts a copy.
        /// </summary>
        public List<KillCountTableValueData> tableData;
        /// <summary>
        /// Built ranges, index-aligned with the sorted copy of tableData; null until OnEnable
        /// builds them with a non-empty table.
        /// </summary>
        private List<KillDataSelector>            _tableDataSelector;

        /// <summary>
        /// Fallback text, returned when the tooltip style or stat provider is missing or when
        /// counting by category.
        /// </summary>
        public string description;

        #region    ///<Properties>

        /// <summary>
        /// Builds kill ranges from the table sorted by minNumberKill; each range ends one below the
        /// next minimum and the last is open up to int.MaxValue.
        /// </summary>
        private void OnEnable()
        {
            // With an empty table no selector list is built, and Resolve falls back to the linear
            // formula.
            if (useValueTable && tableData.Count > 0)
            {
                _tableDataSelector = new List<KillDataSelector>();
                // Sorting a copy leaves the serialized tableData order as authored.
                List<KillCountTableValueData> copy = tableData.OrderBy(x => x.minNumberKill).ToList();
                // A single row covers everything from its minimum upward, so no next row is needed
                // to close its range.
                if (copy.Count < 2)
                {
                    _tableDataSelector.Add(new KillDataSelector()
                    {
                        min   = copy[0].minNumberKill,
                        max   = int.MaxValue,
                        value = copy[0].numberEnemy
                    });
                    return;
                }

                // Example: rows with minimums 0, 10 and 25 give the ranges 0–9, 10–24 and
                // 25–int.MaxValue, each carrying its row's numberEnemy.
                for (int i = 0; i < copy.Count; i++)
                {
                    if (i == copy.Count - 1)
                    {
                        _tableDataSelector.Add(new KillDataSelector()
                        {
                            min   = copy[i].minNumberKill,
                            max   = int.MaxValue,
                            value = copy[i].numberEnemy
                        });
                    }
                    else
                    {
                        _tableDataSelector.Add(new KillDataSelector()
                        {
                            min   = copy[i].minNumberKill,
                            max   = copy[i + 1].minNumberKill - 1,
                            value = copy[i].numberEnemy
                        });
                    }
                }
            }
        }

        private void OnDisable()
        {
            // Null-conditional because the list exists only when OnEnable built a table.
            _tableDataSelector?.Clear();
        }

        private bool isCountByCategory => countByWeaponType == CountByWeaponType.ByCategory;
        #endregion ///</Properties>

        /// <summary>
        /// Without a table the bonus scales linearly: value per numberKill kills, for example value
        /// 1, numberKill 5, 12 kills gives 2.4.
        /// </summary>
        public override float Resolve (ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            // This local shadows the numberKill field, which is reached below through this.
            int numberKill = statProvider.GetCurrentNumberKill(statusEffectID);
            if (useValueTable && tableData.Count > 0)
            {
                return FindMatchingKillValue(numberKill);
            }

            return value * numberKill / this.numberKill;
        }
        /// <summary>
        /// Walks the ranges, consuming kills; a full range pays width / range value steps and the
        /// partial range pays the remainder.
        /// </summary>
        private float FindMatchingKillValue(int numberKill)
        {
            // Example with value 1, ranges 0–9 paying per 5 and 10–24 paying per 3, and 12 kills:
            // the first width is 9, which gives 1.8 and leaves 3. The second width is 15, so the
            // remaining 3 give 1, for a total of 2.8.
            float result = 0;
            int temp = numberKill;
            for(int i = 0; i < _tableDataSelector.Count; i++)
            {
                // Stops once every kill is consumed; zero kills give 0.
                if (temp == 0)
                    break;
                // Compares against the range's width, so kills used by earlier ranges
                // are subtracted from later ones.
                int width = _tableDataSelector[i].max - (i == 0 ? 0 : _tableDataSelector[i - 1].max);
                int tempCheck = temp - width;
                if (tempCheck >= 0)
                {
                    result += value * width / _tableDataSelector[i].value;
                }
                else
                {
                    result += value * temp / _tableDataSelector[i].value;
                }
                // Clamps to zero so the next iteration breaks out.
                temp = tempCheck < 0 ? 0 : tempCheck;
            }
            return result;
        }
        
        /// <summary>
        /// Returns the selector value of the last table row whose minimum is reached; indexes match
        /// because both lists follow table order only when tableData is already sorted.
        /// </summary>
        private float FindMatchingKillData(int numberKill)
        {
            // Result keeps being overwritten, so the last row whose minimum is reached wins; temp
            // itself is never reduced.
            float result = 0;
            int temp = numberKill;
            for(int i = 0; i < tableData.Count; i++)
            {
                if (temp == 0)
                    break;
                var data = temp - tableData[i].minNumberKill;
                if (data >= 0)
                {
                    result = _tableDataSelector[i].value;
                }
            }
            return result;
        }

        public override string GetDescription (PowerUpStatID powerUpStatID)
        {
            // Loaded on every call; without the manifest, the raw description is returned.
            var tooltipStyle = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipStyle == null)
                return description;
            // Taken from the shared container, not from Resolve's parameters.
            var statProvider        = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();

            if (statProvider == null)
                return description;

            // Set before the category check, so it is true even when the raw description is
            // returned.
            isTranslate = true;
            StatDisplayMode        displayMode = Powerup.GetDisplayMode(powerupStatID);
            string                 powerupKey             = I2TermsUtility.GetPowerup(powerupStatID.ToString());
            string statusKey = I2TermsUtility.GetStatusEffect(this.statusEffectID);
            string                 translatedStatusEffect = TranslationUtil.GetTermTranslationSafe(powerupKey);
            // Zero and negative values both use the negative colour.
            Color                  stat                   = value > 0 ? tooltipStyle.colorTextStatBonus : tooltipStyle.colorPanelTextStatValueNegative;
            // Multiplied stats are shown as percentages, for example 0.15 shows as +15.
            string                 abilityName            = $"<color=#{stat.ColorToHex()}>{(value > 0 ? "+" : "")}{(displayMode == StatDisplayMode.Multiplied ? value * 100f : value)}</color> {translatedStatusEffect}";
            if (!isCountByCategory)
            {
                string generalDescription = TranslationUtil.GetTermTranslationSafe("DynamicKillCountWithStatus_AllWeapon");
                int currentKill = statProvider.GetCurrentNumberKill(this.statusEffectID);
                // {0} receives the table value of the reached row, or numberKill without a table.
                // The kill count is raised to at least 1 so the zero-kill break in
                // FindMatchingKillData cannot return 0 at the start. {1} receives the status name
                // and {2} the coloured bonus.
                return generalDescription
                       .Replace("{0}", $"<color=#{tooltipStyle.colorTextStatValue.ColorToHex()}>{(useValueTable && tableData.Count > 0 ? FindMatchingKillData(Mathf.Max(currentKill, 1)) : numberKill)}</color>")
                       .Replace("{1}", TranslationUtil.GetTermTranslationSafe(statusKey))
                       .Replace("{2}", abilityName);
            }
            return description;
        }
    }
}
