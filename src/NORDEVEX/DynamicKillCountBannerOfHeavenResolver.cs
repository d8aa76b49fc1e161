/*
 * Grants stacking random stat bonuses to an item as it gathers kills, and builds the matching
 * tooltip text. ResolveRuntimeBonus keeps its progress only in the item's runtimeBonusPowerup
 * dictionary. It works out how many rewards were already given from the sum of that dictionary,
 * then grants one more for each further full block of killCount kills. Each reward adds flatDamage
 * to the item and the inherited value to one of four randomly chosen stats, listed for the tooltip
 * in the same order as the random mapping.
 */
using System.Collections.Generic;
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/DynamicKillCountBannerOfHeavenResolver")]
    public class DynamicKillCountBannerOfHeavenResolver : DynamicPowerUpResolver
    {
        public bool                log         = true;
        /// <summary>
        /// Kills needed per reward, read as this.killCount in ResolveRuntimeBonus, where a local of
        /// the same name holds the item's own KillCount.
        /// </summary>
        public int                 killCount   = 10;
        public float               flatDamage  = 5f;
        [Multiline] public string  description;

        #region    ///<Properties>

        public override bool                    ModifyCharacterStat => true;
        /// <summary>
        /// Maps the random roll of 1 to 4 onto a stat; 4, or any other number, falls to
        /// SkillCooldown.
        /// </summary>
        private PowerUpStatID RandomIndexToPowerUpStatID(int index) =>
            index switch
            {
                1 => PowerUpStatID.Health,
                2 => PowerUpStatID.BlockAmount,
                3 => PowerUpStatID.LightAttackSpeed,
                _ => PowerUpStatID.SkillCooldown,
            };
        #endregion ///</Properties>

        public override System.Collections.Generic.Dictionary<PowerUpStatID, float> ResolveRuntimeBonus (ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            if (affectedInstancedItem == null)
                return null;
            int killCount = affectedInstancedItem.KillCount;
            if (killCount == 0)
                return null;
            // Created on the item the first time it is needed, so grants persist between calls and
            // feed the total below.
            affectedInstancedItem.runtimeBonusPowerup ??= new Dictionary<PowerUpStatID, float>(4);
            float totalValue = 0;
            foreach ((PowerUpStatID statID, float value) in affectedInstancedItem.runtimeBonusPowerup)
            {
                totalValue += value;
            }
            // Every grant adds value to the dictionary, so total / value is the number of grants
            // so far, and times killCount gives the kills already spent; the remaining kills are
            // divided by killCount, truncating. Example: killCount 10, value 2, 25 kills, total 2:
            // 25 - 10 = 15, and 15 / 10 = 1 new grant.
            int           numberTime      = (killCount - Mathf.RoundToInt(totalValue * this.killCount / this.value)) / this.killCount;
            for (int i = 1; i <= numberTime; i++)
            {
                affectedInstancedItem.DamageBonus  += flatDamage;
                // The int overload excludes the upper bound, so this yields 1 to 4.
                int randomIndex = UnityEngine.Random.Range(1, 5);
                PowerUpStatID temp        = RandomIndexToPowerUpStatID(randomIndex);
                if (affectedInstancedItem.runtimeBonusPowerup.ContainsKey(temp))
                {
                    float selectedValue   = affectedInstancedItem.runtimeBonusPowerup[temp];
                    selectedValue                                 += this.value;
                    affectedInstancedItem.runtimeBonusPowerup[temp] =  selectedValue;
                }
                else
                {
                    affectedInstancedItem.runtimeBonusPowerup.Add(temp, this.value);
                }

                // Attack speed is also added, rounded, to the item's AttackSpeedBonus.
                if (temp == PowerUpStatID.LightAttackSpeed)
                {
                    affectedInstancedItem.AttackSpeedBonus += Mathf.RoundToInt(this.value);
                }
                if (log)
                    Debug.Log("PowerUpStatID: " + temp + " - Current value: " + affectedInstancedItem.runtimeBonusPowerup[temp]);
            }
            // Returns the item's own dictionary rather than a copy, so callers also see later
            // grants.
            return affectedInstancedItem.runtimeBonusPowerup;
        }

        /// <summary>
        /// Built fresh on each read; its order matches RandomIndexToPowerUpStatID, with rolls 1 to
        /// 4 at positions 0 to 3.
        /// </summary>
        public List<PowerUpStatID> listPowerUpStatID
        {
            get
            {
                List<PowerUpStatID> list = new List<PowerUpStatID>();
                list.Add(PowerUpStatID.Health);
                list.Add(PowerUpStatID.BlockAmount);
                list.Add(PowerUpStatID.LightAttackSpeed);
                list.Add(PowerUpStatID.SkillCooldown);
                return list;
            }
        }

        /// <summary>
        /// Contributes no direct value; the effect comes through ResolveRuntimeBonus.
        /// </summary>
        public override float Resolve (ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
            => 0;

        public override string GetDescription (PowerUpStatID powerUpStatID = PowerUpStatID.Default)
        {
            isTranslate = true;
            UITooltipStyleManifest tooltipStyle = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipStyle == null)
                return "";
            Color  bonusColor = tooltipStyle.colorTextStatBonus;
            string temp0 = TranslationUtil.GetTermTranslationSafe("DynamicPowerUpResolver_BannerOfHeaven");
            string colorText = bonusColor.ColorToHex();
            // Placeholders {0} to {2} take this asset's settings, not any item's progress; {3} to
            // {6} take the four stat names.
            return temp0.Replace("{0}", string.Format("<color=#{0}>{1}</color>", colorText, killCount))
                        .Replace("{1}", string.Format("<color=#{0}>{1}</color>", colorText, flatDamage))
                        .Replace("{2}", string.Format("<color=#{0}>{1}</color>", colorText, value))
                        .Replace("{3}", Traslation(0, tooltipStyle, colorText) ?? "")
                        .Replace("{4}", Traslation(1, tooltipStyle, colorText) ?? "")
                        .Replace("{5}", Traslation(2, tooltipStyle, colorText) ?? "")
                        .Replace("{6}", Traslation(3, tooltipStyle, colorText) ?? "");
        }

        private string Traslation(int index, UITooltipStyleManifest tooltipStyle, string colorString)
        {
            PowerUpStatID indexPowerup = listPowerUpStatID[index];
            string        temp         = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(indexPowerup.ToString()));

            temp = $"<color=#{colorString}>{temp}</color>";
            return temp;
        }
    }
}
