/*
 * Fills a panel with the description of one difficulty level. UpdateData copies the data's nine
 * enemy, boss and gain modifiers into a DifficultyCustomData dictionary, clears the panel and
 * writes the translated title in the difficulty's color. It then adds one line per applicable
 * item: completion reward, an enemy-strength summary or per-modifier lines, new elites, new
 * enemies and the final boss. DifficultyCustomData decides which modifiers count as harder and how
 * each value is signed and colored.
 */
using System.Collections.Generic;
using NORDEVEX;
using NORDEVEX.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static NORDEVEX.UI.UIDifficultyInfoPanel.DifficultyCustomData;

namespace NORDEVEX.UI
{
public class UIDifficultyInfoPanel : UICharacterInfoPanel
{
    [Header("Enemies Modifier")]
    [SerializeField] private GameObject contentEnemiesModifier;

    [SerializeField] private bool showDetailParameter = false;
    
    public void UpdateData(DifficultyModifierData data)
    {
        // Built before the null check; AddDifficultyModifier ignores null and leaves the
        // dictionary empty.
        DifficultyCustomData difficultyCustomData = new DifficultyCustomData();
        
        difficultyCustomData.AddDifficultyModifier(data);
        
        // Cleared before the null check so old lines never remain, even when the panel is hidden.
        contentTransform.ClearChildren();
        
        if (data == null)
        {
            Hide(false);
            return;
        }

        string difficultyName = TranslationUtil.GetTermTranslationSafe($"UI_Difficulty_Data_{data.difficultyID}_Name");
        textTitle.text = difficultyName;
        textTitle.color = data.color;

        
        // Only values above zero count as modifiers here. Data whose nine values are all zero or
        // negative, with neither flag set, gets the single no-modifiers line.
        if (!data.NewElitesAppearModifier && !data.NewEnemiesAppearModifier && !difficultyCustomData.IsHaveModifier())
        {
            string noModifierText = TranslationUtil.GetTermTranslationSafe($"UI_Difficulty_Data_NoModifiers");
            
            AddLine(noModifierText);

            gameObject.SetActive(true);
            return;
        }
        
        if (!data.completionReward.IsNull())
        {
            string hexColor = "#" + RGUtility.ColorToHex(styleManifest.colorPanelTextStatValue);
            string completionRewardInText = TranslationUtil.GetTermTranslationSafe($"UI_Difficulty_Data_CompletionReward", "Run Completion Reward: {0}");
            
            // The reward icon text is wrapped in a TextMeshPro color tag and put in place of the
            // {0} placeholder.
            completionRewardInText = completionRewardInText.Replace("{0}", $"<color={hexColor}>{data.completionReward.ToIcon()}</color>");
            AddLine(completionRewardInText);
        }
        
        if (showDetailParameter)
        {
            
            // Per-modifier lines go straight into the panel, unless enemies are stronger. In that
            // case they go under a summary line inside a new contentEnemiesModifier instance.
            Transform parentOfStats = contentTransform;
            
            if (difficultyCustomData.IsEnemiesStronger())
            {
                var enemiesModifier = $"UI_Difficulty_Data_EnemiesStronger";
                AddLine(TranslationUtil.GetTermTranslationSafe(enemiesModifier));
                parentOfStats = Instantiate(contentEnemiesModifier, contentTransform).transform;
            }
            
            foreach (var (modifier, value) in difficultyCustomData._modifierDict)
            {
                // Zero values are skipped; negative ones are still listed.
                if (value == 0)
                {
                    continue;
                }
                
                string modifierString = TranslationUtil.GetTermTranslationSafe($"UI_Difficulty_Data_{modifier}");
                
                bool isPositive = DifficultyCustomData.isPositive(modifier, value, out string formatNumber);
                
                string suffix = GetSuffix(modifier);

                // Example: EnemyDamage 0.25 gives "+25%" and is marked not positive. GoldGain -0.1
                // gives "-10%", where the minus comes from the number itself.
                AddPerkLine(modifierString, $"{formatNumber}{Mathf.RoundToInt(value * 100)}{suffix}", isPositive, false, false, true, parentOfStats);
            }
        }
        else
        {
            // Without details, the summary line is added whenever the data has any modifier above
            // zero or either new-enemy flag.
            var enemiesModifier = $"UI_Difficulty_Data_EnemiesStronger";
            AddLine(TranslationUtil.GetTermTranslationSafe(enemiesModifier));
        }

        
        if (data.NewElitesAppearModifier)
        {
            var elitesModifier = $"UI_Difficulty_Data_NewElitesAppear";
            AddLine(TranslationUtil.GetTermTranslationSafe(elitesModifier));
        }


        if (data.NewEnemiesAppearModifier)
        {
            var newEnemiesModifier = $"UI_Difficulty_Data_NewEnemiesAppear";
            AddLine(TranslationUtil.GetTermTranslationSafe(newEnemiesModifier));
        }
        
        
        if (data.isFinalBoss)
        {
            string finalBossText = TranslationUtil.GetTermTranslationSafe("UI_Difficulty_Data_FinalBoss", "Zhor, the Overlord Appears");
            
            AddLine(finalBossText);
        }
        
        gameObject.SetActive(true);
    }

    private void AddLine(string text)
    {
        var newDescriptionText = Instantiate(descriptionLinePrefab, contentTransform);
        // A null translation is written as an empty string.
        newDescriptionText.GetComponentInChildren<TextMeshProUGUI>().text = text ?? "";
    }
    
    public class DifficultyCustomData
    {
        public void AddDifficultyModifier(DifficultyModifierData modifierData)
        {
            if (modifierData == null)
            {
                return;
            }
            
            AddModifer(Modifier.EnemyDamage, modifierData.enemyDamageModifier);
            AddModifer(Modifier.EnemyHealth, modifierData.enemyHealthModifier);
            AddModifer(Modifier.EnemySpeed, modifierData.enemySpeedModifier);
            AddModifer(Modifier.EnemyAmount, modifierData.enemyAmountModifier);
            
            AddModifer(Modifier.BossDamage, modifierData.bossDamageModifier);
            AddModifer(Modifier.BossHealth, modifierData.bossHealthModifier);
            AddModifer(Modifier.BossSpeed, modifierData.bossSpeedModifier);
            
            AddModifer(Modifier.GoldGain, modifierData.goldGainModifier);
            AddModifer(Modifier.ExperienceGain, modifierData.experienceGainModifier);
        }

        /// <summary>
        /// Uses indexer assignment, so a repeated modifier overwrites the earlier value.
        /// </summary>
        void AddModifer(Modifier modifier, float value)
        {
            _modifierDict[modifier] = value;
        }

        public Dictionary<Modifier, float> _modifierDict = new Dictionary<Modifier, float>();

        /// <summary>
        /// True if any enemy or boss modifier is above zero. Gold and experience gain are left out,
        /// consistent with isPositive treating a rise in them as good for the player.
        /// </summary>
        public bool IsEnemiesStronger()
        {
            foreach (var (modifier, value) in _modifierDict)
            {
                if (value > 0 && modifier != Modifier.GoldGain && modifier != Modifier.ExperienceGain)
                {
                    return true;            
                }
            }

            return false;
        }
        
        public bool IsHaveModifier()
        {
            foreach (var (modifier, value) in _modifierDict)
            {
                if (value > 0)
                {
                    return true;            
                }
            }

            return false;
        }

        /// <summary>
        /// Returns whether the value helps the player and sets the sign prefix. For gold and
        /// experience gain a rise helps, and zero gets no plus sign. For every other modifier a
        /// fall helps, and zero gets "+". Negative numbers carry their own minus, so their prefix
        /// is empty.
        /// </summary>
        public static bool isPositive(Modifier modifier, float value, out string formatNumber)
        {
            if (modifier == Modifier.GoldGain || modifier == Modifier.ExperienceGain)
            {
                formatNumber = value > 0 ? "+" : "";
                return value > 0;
			}
            
            formatNumber = value < 0 ? "" : "+";
            return value < 0;
        }
            
        public static string GetSuffix(Modifier modifier)
        {
            // Every modifier is shown as a percentage; the caller multiplies the value by 100 and
            // rounds it first.
            return "%";
        }
    }
}
}
