/*
 * Caps the healing factor for normal health restoration at a fixed value and describes the cap as
 * a percentage in the negative color.
 */
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/Stage/RecoveryEffectReducedToRoutine")]
	public class RecoveryEffectReducedToRoutine : ItemBehaviorRoutine
	{
		public float value;

		public override float ResolveHealingEffect(InstancedItem sourceItem, HealthRestorationSource restorationSource, float currentHealingFactor, ref float healingFactorMaxClamp)
		{
			if (restorationSource == HealthRestorationSource.Normal)
			{
				// Several routines lower the shared clamp to the smallest cap; other restoration
				// sources keep their clamp, and the factor itself is returned unchanged.
				healingFactorMaxClamp = Mathf.Min(healingFactorMaxClamp, value);
			}
			return currentHealingFactor;
		}

		public override string Description()
		{
			UITooltipStyleManifest tooltipManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
			if (tooltipManifest == null) return "";
			Color color = tooltipManifest.colorPanelTextStatValueNegative;
			// A cap of 0.5 is shown as "50%".
			var iInfo = TranslationUtil.GetTermTranslationSafe("BEHAVIOR_RecoveryEffect_ReducedTo").Replace("{0}", $"<color=#{RGUtility.ColorToHex(color)}>{value * 100f}%</color>");
			isTranslate = true;
			return iInfo;
		}
	}
}
