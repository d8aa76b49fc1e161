/*
 * Debuff area data: an id, position and radius, which effects are on, the maximum damage-taken
 * modifier, the minimum speed modifier with its function, and a status effect id.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    public struct DebuffDomainComponent : IComponentData
    {
        public DebuffDomainID           domainID;
        public float3                   position;

        public DebuffDomainEffectType   availableEffects;

        public float                    radius;

        public float                    damageTakenModMax;
        public float                    speedModMin;
        public DebuffDomainFunction     speedModFunction;

        public StatusEffectID           debuffID;
    }

    /// <summary>
    /// Bit flags that combine with |; for example, SpeedMod | StatusEffect is 5. All is 7, the
    /// union of all three bits, and Status is a second name for StatusEffect (4).
    /// </summary>
    [System.Flags]
    public enum DebuffDomainEffectType : uint
    {
        None            =   0u,
        SpeedMod        =   1u,
        DamageTakenMod  =   2u,
        StatusEffect    =   4u,
        All             =   7u,
        Status = StatusEffect,
    }

    /// <summary>
    /// Interpolate is 0, so a zero-initialised component holds Interpolate.
    /// </summary>
    public enum DebuffDomainFunction : uint
    {
        Interpolate     =   0u,
        Constant        =   1u,
    }
}
