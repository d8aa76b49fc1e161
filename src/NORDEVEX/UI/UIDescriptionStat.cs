/*
 * Builds and shows a tooltip that describes one character stat. Show fills in the localized name
 * and description, moves the panel vertically, then activates the object, and Hide deactivates it.
 * BuildContent takes a key suffix and a display value from GetTypeKeyStat, translates both terms,
 * and fills the description's placeholders with values that SetColorValue wraps in color tags.
 * Recovery, dodgeChance and armor each use their own formula for those values. Tag colors come
 * from a style manifest that is loaded from Resources on first use and then cached.
 */
using System;
using TMPro;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIDescriptionStat : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI statName;
        [SerializeField] TextMeshProUGUI statDescription;
        [SerializeField] RectTransform rectTransform;
        [SerializeField] float offsetPosY;
        [SerializeField]CharacterStatScalingConfig statScalingConfig;

        private UITooltipStyleManifest _tooltipStyleManifest;

        /// <summary>
        /// Loads lazily; if the load returns null, the next access tries again.
        /// </summary>
        private UITooltipStyleManifest TooltipStyleManifest
        {
            get
            {
                if (_tooltipStyleManifest == null)
                {
                    _tooltipStyleManifest =
                        Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
                }

                return _tooltipStyleManifest;
            }
        }

        private void BuildContent(StatValue statValue)
        {
            string base_key = I2TermsUtility.GetCharacterStat(statValue._ID);
            // The out value from GetTypeKeyStat is used only by the final fallback branch below.
            string key = $"Character_{statValue._ID}_Stat_Description" + GetTypeKeyStat(statValue, out int value);
            var strNameTerm = TranslationUtil.GetTermTranslationSafe(base_key);
            var strDescTerm = TranslationUtil.GetTermTranslationSafe(key);

            // Placeholders are filled only when the description contains "{0}"; otherwise the
            // translated text is shown unchanged.
            if (strDescTerm.Contains("{0}"))
            {
                if (statValue._ID == "recovery")
                {
                    var val = Convert.ToSingle(statValue.Value);
                    // Regen is value times regenIncrease divided by 60, rounded to two decimals,
                    // and negative values show as 0. For example, 30 with regenIncrease 2 gives
                    // 30*2/60 = 1, shown as 1.
                    var regenValue = val >= 0 ? Mathf.Round(val * statScalingConfig.regenIncrease / 60 *100f) / 100f : 0f;
                    var shieldValue = val * statScalingConfig.shieldPowerupScale;
                    strDescTerm = strDescTerm.Replace("{0}", SetColorValue(regenValue))
                        .Replace("{1}",SetColorValue(shieldValue));
                }
                else if (statValue._ID == "dodgeChance")
                {
                    var provider = NORDEVEX.CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
                    var dodgeValue = Convert.ToInt32(statValue.Value);
                    // MaxDodgeChance is read as a fraction: 0.6 becomes a cap of 60, so a dodge of
                    // 75 shows 60 and a negative dodge shows 0. The optional "{1}" gets the cap
                    // without a color tag.
                    var maxDodgeValue = Mathf.RoundToInt(provider.MaxDodgeChance * 100);
                    var dodgeValueClamp = Math.Clamp(dodgeValue, 0, maxDodgeValue);
                    
                    strDescTerm = strDescTerm.Replace("{0}", 
                        SetColorValue(dodgeValueClamp));

                    if (strDescTerm.Contains("{1}"))
                    {
                        strDescTerm = strDescTerm.Replace("{1}", maxDodgeValue.ToString());
                    }
                }
                else if (statValue._ID == "armor")
                {
                    int valueArmor = Math.Abs(Convert.ToInt32(statValue.Value));
                    float reduceValue = Math.Abs(statScalingConfig.GetArmorValueMapping(valueArmor));
                    // Armor's sign is dropped. If armor/100 is below the mapped fraction, the raw
                    // armor is shown; otherwise the mapping is shown as a percentage. Armor 10
                    // with mapping 0.15 shows 10, and armor 20 with mapping 0.15 shows 15.
                    float armorValue = valueArmor / 100f < reduceValue ? valueArmor : Mathf.Round(reduceValue * 100f);
                    strDescTerm = strDescTerm.Replace("{0}", 
                        SetColorValue(armorValue));
                }
                else
                {
                    strDescTerm = strDescTerm.Replace("{0}", 
                        SetColorValue(value));
                }
            }
            
            statName.text = strNameTerm;
            statDescription.text = strDescTerm;
        }

        private void SetPosition(float posY)
        {
            // Only y changes: it is posY shifted down by offsetPosY, and x is kept.
            rectTransform.anchoredPosition =
                new Vector2(rectTransform.anchoredPosition.x, posY - offsetPosY);
        }

        public void Show(StatValue statValue, float posY)
        {
            // Text is set before the object is activated, so the panel appears with its final
            // content.
            BuildContent(statValue);
            SetPosition(posY);
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// With HasOneDescription there is no suffix and negatives become 0. Otherwise zero and
        /// above get "_Positive" and below zero gets "_Negative", and the signed value is kept.
        /// </summary>
        private string GetTypeKeyStat(StatValue statValue, out int value)
        {
            var sign = "";
            value = 0;
            var intValue = statValue.ObjectToInt(statValue.Value);

            if (statValue.HasOneDescription)
            {
                if (intValue > 0)
                {
                    value = intValue;
                }
                else
                {
                    value = 0;
                }

                return sign;
            }
            
            sign = intValue >=0 ? "_Positive" : "_Negative";
            value = intValue;
            return sign;
        }

        public string FormatString(object objVal)
        {
            // Floats are rounded to the nearest int, while other types go through Convert.ToInt32.
            if (objVal is float)
            {
                var floatVal = (float)objVal;
                var intVal = Mathf.RoundToInt(floatVal);
                return SetColorValue(intVal);
            }

            return SetColorValue(Convert.ToInt32(objVal));
        }

        /// <summary>
        /// Return the absolute value wrapped in a color tag chosen by its sign
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string SetColorValue(float value)
        {
            string colorHex = "";
            // Zero gets a third, neutral color, separate from the positive and negative ones.
            if (value < 0)
            {
                colorHex = "#" + RGUtility.ColorToHex(TooltipStyleManifest.colorPanelTextStatValueNegative);
            }
            else if (value > 0)
            {
                colorHex = "#" + RGUtility.ColorToHex(TooltipStyleManifest.colorPanelTextStatValue);
            }
            else
            {
                colorHex = "#" + RGUtility.ColorToHex(TooltipStyleManifest.colorTextStatValue);
            }

            // Mathf.Abs removes the minus sign, so the color is the only sign cue left in the
            // text.
            return $"<color={colorHex}>{Mathf.Abs(value)}</color>";
        }
    }
}
