using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// One tag in the set-bonus panel: its name, how many held items count for it, and its set
    /// bonuses, the one in effect highlighted. Line n is the bonus while n items are counted.
    /// </summary>
    public class UITagBouns : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI textTagName;
        [SerializeField] private TextMeshProUGUI textBonuses;
        [SerializeField] private Color colorActive = Color.white;
        [SerializeField] private Color colorInactive = Color.gray;

        /// <summary>
        /// ratio scales every bonus value, as TagBonusProvider.ApplyBonus does.
        /// </summary>
        public void SetupTag(string tagId, int count, List<Powerup> setBonuses, float ratio)
        {
            textTagName.text = $"{TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemTag(tagId), tagId)} ({count})";

            // The bonus in effect: the last one when more items are counted than there are bonuses.
            int activeIndex = Mathf.Min(count, setBonuses.Count) - 1;
            var builder = new StringBuilder();
            for (int i = 0; i < setBonuses.Count; i++)
            {
                var bonus = setBonuses[i];
                if (bonus == null) continue;

                var value = bonus.value * ratio;
                var statName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(bonus.powerupStatID.ToString()), bonus.powerupStatID.ToString());
                var color = RGUtility.ColorToHex(i == activeIndex ? colorActive : colorInactive);
                if (builder.Length > 0) builder.Append('\n');
                builder.Append($"<color=#{color}>({i + 1}) {(value > 0 ? "+" : "")}{System.Math.Round(value, 2)}{Powerup.GetSuffix(bonus.powerupStatID)} {statName}</color>");
            }

            textBonuses.text = builder.ToString();
        }
    }
}
