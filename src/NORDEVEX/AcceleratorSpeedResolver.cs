/*
 * Turns the hero's acceleration timer into a speed bonus by linear interpolation between two
 * inspector ranges, and describes itself with a single translated term.
 */
using Cinemachine;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/AcceleratorSpeedResolver")]
    public class AcceleratorSpeedResolver : DynamicPowerUpResolver
    {
        public Vector2 accelerationTimeRange;
        public Vector2 speedBonusRange;


        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            // The timer is mapped to 0..1 inside accelerationTimeRange. For example, with range
            // (0,2), bonus range (0,5) and timer 1, t is 0.5 and the result is 2.5. Timers past
            // either end clamp to the matching bonus, and equal range ends give t = 0.
            float t = Mathf.Clamp01(Mathf.InverseLerp(accelerationTimeRange.x, accelerationTimeRange.y,
                moveProvider.AccelerationTimer));
            return Mathf.Lerp(speedBonusRange.x, speedBonusRange.y, t);
        }
        
        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            isTranslate = true;
            return TranslationUtil.GetTermTranslationSafe("AcceleratorSpeedResolver_StraightLine");
        }
    }
}
