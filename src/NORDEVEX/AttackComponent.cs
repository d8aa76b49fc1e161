/*
 * Carries one attack's hit settings as an ECS component: flat damage or a float2 range, the weapon
 * and item instance it came from, shake, force and impact, pass-through counts and damage ratio,
 * crit and super-crit chances with modifiers, lifesteal, two proc records, distance scaling, and
 * flags for hitting enemies or breakables. The struct holds only data; what each value does is
 * decided by the systems that read it. As an unmanaged IComponentData, every field is a value type
 * or an Entity handle. This lets the whole struct be stored in chunks and copied into jobs.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// Attack settings read by hit resolution. AttackComponentAuthoring lets this be set
    /// on a prefab in the editor.
    /// </summary>
    public struct AttackComponent : IComponentData
    {
        public bool                         useDamageRange;
        public float                        damage;
        public float2                       damageRange;
        public ItemID                       weapon;
        public int                          itemInstanceID;
        public ShakeType                    shakeType;
        public bool                         discard;
        public float                        force;
        public float3                       forceOrigin;
        public ImpactType                   impactType;
        public bool                         alwayPassthrough;
        public int                          passthroughCount;
        public float                        ratioDamagePassThrough;
        public int                          numberPassThrough;
        public float                        critChance;
        public float                        critModifier;
        public bool                         passthroughOnCrit;
        /// <summary>
        /// Declared as short, so it holds -32768 to 32767, a narrower range than the int counters
        /// around it.
        /// </summary>
        public short                        critProc;
        public bool                         multihit; // Es : a Spring Projectile can hit an enemy twice
        public bool                         isHit; // Use in projectile flow
        public float                        lifesteal;
        public float                        extraLifeStealOnKill;
        public int                          id;
        public float                        duration;
        public bool                         isStartDeactive;
        public bool                         hasProc;
        public ProcData                     procData;
        public float                        damageScaleAtMaxDistance;
        public float                        damageScalingDistance;
        public bool                         manually;
        /// <summary>
        /// The only double in the struct. It keeps more precision than the float duration above,
        /// but mixing it with float math needs an explicit cast back to float.
        /// </summary>
        public double                       delay;
        public bool                         hitEnemies;
        public bool                         hitBreakables;
        public bool                         discardBreakable;
        public bool                         stampReset;
        public bool                         noDamageNoHit;
        public bool                         changeLogicPassthrough;
        public bool                         useDiscardAtk;
        /// <summary>
        /// An Entity handle. In a zero-initialised component it is Entity.Null, and the entity it
        /// names can be destroyed while this copy still refers to it.
        /// </summary>
        public Entity                       enProc;
        public bool                         cleanByDislocating;
        public bool                         forceCleanDislocating;
        public bool                         useAtkShared;
        public bool                         cantDoMainProcEventHandler;
        public bool                         forceProcEventHandler;
        public float2                       chanceGiveItemOnHit; // Item, Chance
        public bool                         killTrack;
        /// <summary>
        /// A second ProcData stored apart from procData; unlike procData, it has no has-flag next
        /// to it in this struct.
        /// </summary>
        public ProcData                     procData2;
        public bool                         changeImpactOnLastHit;
        public ImpactType                   secondImpact;
        /// <summary>
        /// superCritChance and superCritModifier form a second chance-and-modifier pair, laid out
        /// like critChance and critModifier.
        /// </summary>
        public float                        superCritChance;
        public float                        superCritModifier;
    }
}
