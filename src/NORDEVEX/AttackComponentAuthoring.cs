/*
 * Converts attack settings into one AttackComponent on the entity and turns a GameObject reference
 * into an entity reference. Before Convert runs, DeclareReferencedPrefabs registers the enProc
 * GameObject as a referenced prefab so the conversion system converts it too. Convert then copies
 * every plain field into its member of the same name and replaces enProc with its primary entity
 * through GetPrimaryEntity. Scalar, enum and struct fields each have one RegisterBinding and the
 * float2 fields have one per axis. enProc has none, because the component stores an Entity rather
 * than the GameObject authored here.
 */
using Unity.Entities;
using Unity.Entities.Hybrid.Internal;
using UnityEngine;
using Unity.Mathematics;
using System;

namespace NORDEVEX
{
    /// <summary>
    /// Implements both conversion interfaces. The prefab declaration is what lets GetPrimaryEntity
    /// in Convert find an entity for enProc.
    /// </summary>
    [DisallowMultipleComponent]
    public class AttackComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity, IDeclareReferencedPrefabs
    {
        /// <summary>
        /// useDamageRange sits beside both damage and damageRange. Convert copies all three
        /// whatever the flag's value, so both forms of damage are always present on the component.
        /// </summary>
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.useDamageRange))]
        public bool useDamageRange;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.damage))]
        public float damage;
        /// <summary>
        /// damageRange is a float2 bound as two entries, one each for .x and .y. Convert does not
        /// require x to be at most y.
        /// </summary>
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.damageRange) + ".x", true)]
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.damageRange) + ".y", true)]
        public float2 damageRange;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.weapon))]
        public ItemID weapon;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.itemInstanceID))]
        public int itemInstanceID;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.shakeType))]
        public ShakeType shakeType;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.discard))]
        public bool discard;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.force))]
        public float force;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.forceOrigin) + ".x", true)]
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.forceOrigin) + ".y", true)]
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.forceOrigin) + ".z", true)]
        public float3 forceOrigin;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.impactType))]
        public ImpactType impactType;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.alwayPassthrough))]
        public bool alwayPassthrough;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.passthroughCount))]
        public int passthroughCount;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.ratioDamagePassThrough))]
        public float ratioDamagePassThrough;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.numberPassThrough))]
        public int numberPassThrough;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.critChance))]
        public float critChance;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.critModifier))]
        public float critModifier;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.passthroughOnCrit))]
        public bool passthroughOnCrit;
        /// <summary>
        /// critProc is declared short, which holds -32768 to 32767, and it is copied unchanged.
        /// </summary>
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.critProc))]
        public short critProc;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.multihit))]
        public bool multihit;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.isHit))]
        public bool isHit;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.lifesteal))]
        public float lifesteal;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.extraLifeStealOnKill))]
        public float extraLifeStealOnKill;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.id))]
        public int id;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.duration))]
        public float duration;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.isStartDeactive))]
        public bool isStartDeactive;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.hasProc))]
        public bool hasProc;
        /// <summary>
        /// ProcData is bound as one member and copied whole. procData2 further down is handled the
        /// same way and stored separately.
        /// </summary>
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.procData))]
        public ProcData procData;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.damageScaleAtMaxDistance))]
        public float damageScaleAtMaxDistance;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.damageScalingDistance))]
        public float damageScalingDistance;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.manually))]
        public bool manually;
        /// <summary>
        /// delay is a double, unlike the float timings around it, and it keeps its double precision
        /// when copied.
        /// </summary>
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.delay))]
        public double delay;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.hitEnemies))]
        public bool hitEnemies;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.hitBreakables))]
        public bool hitBreakables;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.discardBreakable))]
        public bool discardBreakable;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.stampReset))]
        public bool stampReset;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.noDamageNoHit))]
        public bool noDamageNoHit;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.changeLogicPassthrough))]
        public bool changeLogicPassthrough;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.useDiscardAtk))]
        public bool useDiscardAtk;
        /// <summary>
        /// enProc has no RegisterBinding because the matching member is an Entity. This GameObject
        /// is resolved through the conversion system in Convert, and it is also listed in
        /// DeclareReferencedPrefabs.
        /// </summary>
        public GameObject enProc;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.cleanByDislocating))]
        public bool cleanByDislocating;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.forceCleanDislocating))]
        public bool forceCleanDislocating;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.useAtkShared))]
        public bool useAtkShared;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.cantDoMainProcEventHandler))]
        public bool cantDoMainProcEventHandler;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.forceProcEventHandler))]
        public bool forceProcEventHandler;
        /// <summary>
        /// chanceGiveItemOnHit is a float2 bound per axis and copied as one value.
        /// </summary>
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.chanceGiveItemOnHit) + ".x", true)]
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.chanceGiveItemOnHit) + ".y", true)]
        public float2 chanceGiveItemOnHit;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.killTrack))]
        public bool killTrack;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.procData2))]
        public ProcData procData2;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.changeImpactOnLastHit))]
        public bool changeImpactOnLastHit;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.secondImpact))]
        public ImpactType secondImpact;
        /// <summary>
        /// superCritChance and superCritModifier are stored next to critChance and critModifier.
        /// Convert relates none of these four to each other.
        /// </summary>
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.superCritChance))]
        public float superCritChance;
        [RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.superCritModifier))]
        public float superCritModifier;


        /// <summary>
        /// Every member except enProc is a plain copy; enProc alone needs the conversion system.
        /// Each assignment touches a different member, so reordering them does not change the
        /// result.
        /// </summary>
        public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            AttackComponent dataComp = new AttackComponent();
            dataComp.useDamageRange = useDamageRange;
            dataComp.damage = damage;
            dataComp.damageRange = damageRange;
            dataComp.weapon = weapon;
            dataComp.itemInstanceID = itemInstanceID;
            dataComp.shakeType = shakeType;
            dataComp.discard = discard;
            dataComp.force = force;
            dataComp.forceOrigin = forceOrigin;
            dataComp.impactType = impactType;
            dataComp.alwayPassthrough = alwayPassthrough;
            dataComp.passthroughCount = passthroughCount;
            dataComp.ratioDamagePassThrough = ratioDamagePassThrough;
            dataComp.numberPassThrough = numberPassThrough;
            dataComp.critChance = critChance;
            dataComp.critModifier = critModifier;
            dataComp.passthroughOnCrit = passthroughOnCrit;
            dataComp.critProc = critProc;
            dataComp.multihit = multihit;
            dataComp.isHit = isHit;
            dataComp.lifesteal = lifesteal;
            dataComp.extraLifeStealOnKill = extraLifeStealOnKill;
            dataComp.id = id;
            dataComp.duration = duration;
            dataComp.isStartDeactive = isStartDeactive;
            dataComp.hasProc = hasProc;
            dataComp.procData = procData;
            dataComp.damageScaleAtMaxDistance = damageScaleAtMaxDistance;
            dataComp.damageScalingDistance = damageScalingDistance;
            dataComp.manually = manually;
            dataComp.delay = delay;
            dataComp.hitEnemies = hitEnemies;
            dataComp.hitBreakables = hitBreakables;
            dataComp.discardBreakable = discardBreakable;
            dataComp.stampReset = stampReset;
            dataComp.noDamageNoHit = noDamageNoHit;
            dataComp.changeLogicPassthrough = changeLogicPassthrough;
            dataComp.useDiscardAtk = useDiscardAtk;
            // GetPrimaryEntity returns the entity the conversion system created for enProc. That
            // entity exists because DeclareReferencedPrefabs added enProc to the set of objects
            // being converted.
            dataComp.enProc = __conversionSystem.GetPrimaryEntity(enProc);
            dataComp.cleanByDislocating = cleanByDislocating;
            dataComp.forceCleanDislocating = forceCleanDislocating;
            dataComp.useAtkShared = useAtkShared;
            dataComp.cantDoMainProcEventHandler = cantDoMainProcEventHandler;
            dataComp.forceProcEventHandler = forceProcEventHandler;
            dataComp.chanceGiveItemOnHit = chanceGiveItemOnHit;
            dataComp.killTrack = killTrack;
            dataComp.procData2 = procData2;
            dataComp.changeImpactOnLastHit = changeImpactOnLastHit;
            dataComp.secondImpact = secondImpact;
            dataComp.superCritChance = superCritChance;
            dataComp.superCritModifier = superCritModifier;
            // The component is added once, after every member, including the resolved enProc
            // entity, has been set.
            __dstManager.AddComponentData(__entity, dataComp);
        }

        /// <summary>
        /// Called by the conversion system before Convert to collect the prefabs this GameObject
        /// refers to. Adding enProc here brings it into the conversion, so Convert can resolve it
        /// to an entity.
        /// </summary>
        public void DeclareReferencedPrefabs(System.Collections.Generic.List<GameObject> __referencedPrefabs)
        {
            // AddReferencedPrefab appends enProc to the shared list passed in, and the conversion
            // system then converts that list alongside this GameObject.
            GeneratedAuthoringComponentImplementation.AddReferencedPrefab(__referencedPrefabs, enProc);
        }
    }
}
