/*
 * Appends scaling percentages with TextMeshPro sprite tags to a description and shows the result
 * in txtMainDescription. A strengthScale of 0.45, for example, appends "45%<sprite
 * name=ICON_MeleePower> ". Damage uses three fixed icons plus an optional list of extra stats, and
 * block uses one stat looked up in scaleInfos.
 */
using NORDEVEX;
using NORDEVEX.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UIScalingDescription : MonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI txtMainDescription;

        /// <summary>
        /// Maps a PowerUpStatID to a sprite name; stat IDs with no entry are skipped silently.
        /// </summary>
        [SerializeField]
        List<ScaleIDInfo> scaleInfos;
        public void SetText(string text)
        {
            txtMainDescription.text = text;
        }

        public void SetScalingInfo(TieredDamage dmgInfo,string text)
        {
            // Fixed order of melee, projectile, then magic; zero or negative scales are left out.
            FormatSection("ICON_MeleePower", dmgInfo.strengthScale, ref text);
            FormatSection("ICON_ProjectilePower", dmgInfo.dexterityScale, ref text);
            FormatSection("ICON_MagicPower", dmgInfo.magicScale, ref text);

            if (dmgInfo.HasAdditionalScale && dmgInfo.additionalScaleList.Count>0)
            {
                foreach (var item in dmgInfo.additionalScaleList)
                {
                    FormatAdditionalSection(item.additionalScaleID, item.additionalScale,ref text);
                }
            }


            SetText(text);
        }

        public void SetScalingInfo(TieredBlockValue blockInfo, string text)
        {
            // NOT_ASSIGNED means the block value has no scaling, so only the plain text is shown.
            if (blockInfo.scaleID != NORDEVEX.PowerUpStatID.NOT_ASSIGNED)
            {
                FormatAdditionalSection(blockInfo.scaleID, blockInfo.scale, ref text);
            }

            SetText(text);
        }


        private void FormatAdditionalSection(PowerUpStatID additionalScaleID, float scaleValue, ref string text)
        {
            int scaleInfoIndex = scaleInfos.FindIndex(x => x.scaleID == additionalScaleID);
            if (scaleInfoIndex != -1)
            {
                // "F0" rounds to a whole percent, so 0.333 gives "33". Unlike FormatSection there
                // is no positive check, so a scale of 0 still appends "0%".
                text += (scaleValue * 100).ToString("F0") + "%<sprite name=" + scaleInfos[scaleInfoIndex].iconID + "> ";
            }
        }

        private void FormatSection(string iconID, float scaleValue,ref string text)
        {
            if (scaleValue > 0)
            {
                text += (scaleValue * 100).ToString("F0") + "%<sprite name=" + iconID + "> ";
            }
        }

        [System.Serializable]
        public class ScaleIDInfo
        {
            public PowerUpStatID scaleID;
            public string iconID;
        }
    }
}
