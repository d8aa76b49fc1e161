/*
 * Adds a fixed amount to the healing factor passed through ResolveHealingEffect and describes it
 * as a coloured signed percentage.
 */
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/Stage/HealingEffectRoutine")]
	public class HealingEffectRoutine : ItemBehaviorRoutine
	{
		public float healingEffect;

		public override float ResolveHealingEffect(InstancedItem sourceItem, HealthRestorationSource restorationSource, float currentHealingFactor, ref float healingFactorMaxClamp)
		{
			// Adds to whatever factor earlier steps produced, leaving the max clamp untouched.
			return currentHealingFactor + healingEffect;
		}

		public override string Description()
		{
			UITooltipStyleManifest tooltipManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
			if (tooltipManifest == null) return "";
			Color color = healingEffect > 0f ? tooltipManifest.colorTextStatBonus : tooltipManifest.colorPanelTextStatValueNegative;
			// The value is shown as a percentage: 0.2 becomes "+20%", and values of 0 or below get
			// no sign and the negative color.
			var iInfo = TranslationUtil.GetTermTranslationSafe("BEHAVIOR_HealingEffect_AllMethods").Replace("{0}", $"<color=#{RGUtility.ColorToHex(color)}>{(healingEffect > 0f ? "+" : "")}{healingEffect * 100f}%</color>");
			isTranslate = true;
			return iInfo;
		}
	}
}
