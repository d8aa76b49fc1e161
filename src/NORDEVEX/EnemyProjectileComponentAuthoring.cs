/*
 * Converts an authored enemy projectile into an entity carrying an EnemyProjectileComponent with
 * its motion, homing, curve, damage, bounds and lifetime settings. Conversion first calls
 * DeclareReferencedPrefabs, which registers the hostEntity GameObject so it is converted too. It
 * then calls Convert, which copies each plain field one to one into a zeroed struct and turns the
 * hostEntity reference into an Entity with GetPrimaryEntity. Fields such as isCollided,
 * homingInitialized and hitTimer are set here as starting values and are copied like the rest.
 */
using System;
using System.Collections.Generic;
using Unity.Entities;
using Unity.Entities.Hybrid.Internal;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Implementing IDeclareReferencedPrefabs alongside IConvertGameObjectToEntity lets the script
    /// pull the host GameObject into conversion before Convert needs its entity.
    /// </summary>
    [DisallowMultipleComponent]
    public class EnemyProjectileComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity, IDeclareReferencedPrefabs
    {
        /// <summary>
        /// Each string names the matching field in EnemyProjectileComponent, so the path and the
        /// component field must be renamed together.
        /// </summary>
        [RegisterBinding(typeof(EnemyProjectileComponent), "id")]
        public int id;

        [RegisterBinding(typeof(EnemyProjectileComponent), "discard")]
        public bool discard;

        [RegisterBinding(typeof(EnemyProjectileComponent), "delay")]
        public float delay;

        [RegisterBinding(typeof(EnemyProjectileComponent), "destroy")]
        public bool destroy;

        [RegisterBinding(typeof(EnemyProjectileComponent), "oneShot")]
        public bool oneShot;

        /// <summary>
        /// Vectors are bound one element at a time: a direction of (0, 0, 1) is exposed as
        /// direction.x = 0, direction.y = 0 and direction.z = 1.
        /// </summary>
        [RegisterBinding(typeof(EnemyProjectileComponent), "direction.x", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "direction.y", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "direction.z", true)]
        public float3 direction;

        [RegisterBinding(typeof(EnemyProjectileComponent), "speed")]
        public float speed;

        [RegisterBinding(typeof(EnemyProjectileComponent), "radius")]
        public float radius;

        [RegisterBinding(typeof(EnemyProjectileComponent), "damage")]
        public float damage;

        [RegisterBinding(typeof(EnemyProjectileComponent), "destroyOnHit")]
        public bool destroyOnHit;

        [RegisterBinding(typeof(EnemyProjectileComponent), "notCleanByDist")]
        public bool notCleanByDist;

        [RegisterBinding(typeof(EnemyProjectileComponent), "checkHeight")]
        public bool checkHeight;

        [RegisterBinding(typeof(EnemyProjectileComponent), "height")]
        public float height;

        [RegisterBinding(typeof(EnemyProjectileComponent), "birthPropID")]
        public EntityPropID birthPropID;

        [RegisterBinding(typeof(EnemyProjectileComponent), "birthPropIDWhenHitGround")]
        public EntityPropID birthPropIDWhenHitGround;

        [RegisterBinding(typeof(EnemyProjectileComponent), "birthPropDamage")]
        public float birthPropDamage;

        [RegisterBinding(typeof(EnemyProjectileComponent), "debuffID")]
        public DebuffID debuffID;

        [RegisterBinding(typeof(EnemyProjectileComponent), "homing")]
        public bool homing;

        [RegisterBinding(typeof(EnemyProjectileComponent), "delayHoming")]
        public float delayHoming;

        [RegisterBinding(typeof(EnemyProjectileComponent), "homingInitialized")]
        public bool homingInitialized;

        [RegisterBinding(typeof(EnemyProjectileComponent), "homingDistance")]
        public float homingDistance;

        [RegisterBinding(typeof(EnemyProjectileComponent), "homingSourcePosition.x", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "homingSourcePosition.y", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "homingSourcePosition.z", true)]
        public float3 homingSourcePosition;

        /// <summary>
        /// The float2 homingStrength gets two element bindings and the float4 homingParameter gets
        /// four, x through w. Each element is its own binding path on the component.
        /// </summary>
        [RegisterBinding(typeof(EnemyProjectileComponent), "homingStrength.x", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "homingStrength.y", true)]
        public float2 homingStrength;

        [RegisterBinding(typeof(EnemyProjectileComponent), "isPredictHeroMove")]
        public bool isPredictHeroMove;

        [RegisterBinding(typeof(EnemyProjectileComponent), "homingParameter.x", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "homingParameter.y", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "homingParameter.z", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "homingParameter.w", true)]
        public float4 homingParameter;

        /// <summary>
        /// The bezier flag, startPosition, p2, p3 and targetPosition are separate authored fields
        /// copied independently. Nothing here derives one point from another.
        /// </summary>
        [RegisterBinding(typeof(EnemyProjectileComponent), "bezier")]
        public bool bezier;

        [RegisterBinding(typeof(EnemyProjectileComponent), "t")]
        public float t;

        [RegisterBinding(typeof(EnemyProjectileComponent), "startPosition.x", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "startPosition.y", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "startPosition.z", true)]
        public float3 startPosition;

        [RegisterBinding(typeof(EnemyProjectileComponent), "p2.x", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "p2.y", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "p2.z", true)]
        public float3 p2;

        [RegisterBinding(typeof(EnemyProjectileComponent), "p3.x", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "p3.y", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "p3.z", true)]
        public float3 p3;

        [RegisterBinding(typeof(EnemyProjectileComponent), "targetPosition.x", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "targetPosition.y", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "targetPosition.z", true)]
        public float3 targetPosition;

        [RegisterBinding(typeof(EnemyProjectileComponent), "damageShape")]
        public DamageShape damageShape;

        [RegisterBinding(typeof(EnemyProjectileComponent), "isCollided")]
        public bool isCollided;

        [RegisterBinding(typeof(EnemyProjectileComponent), "controlRotate")]
        public bool controlRotate;

        [RegisterBinding(typeof(EnemyProjectileComponent), "RadiusOverTime")]
        public bool RadiusOverTime;

        [RegisterBinding(typeof(EnemyProjectileComponent), "radiusParameter.x", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "radiusParameter.y", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "radiusParameter.z", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "radiusParameter.w", true)]
        public float4 radiusParameter;

        [RegisterBinding(typeof(EnemyProjectileComponent), "clampProjectileInBound")]
        public bool clampProjectileInBound;

        [RegisterBinding(typeof(EnemyProjectileComponent), "discardOnHitBound")]
        public bool discardOnHitBound;

        [RegisterBinding(typeof(EnemyProjectileComponent), "isStopOnTargetPosition")]
        public bool isStopOnTargetPosition;

        [RegisterBinding(typeof(EnemyProjectileComponent), "totalFlyTime")]
        public float totalFlyTime;

        [RegisterBinding(typeof(EnemyProjectileComponent), "isSyncWithHost")]
        public bool isSyncWithHost;

        /// <summary>
        /// hostEntity has no RegisterBinding because it is a GameObject reference rather than a
        /// value. The component stores an Entity instead, which Convert resolves.
        /// </summary>
        public GameObject hostEntity;

        [RegisterBinding(typeof(EnemyProjectileComponent), "hitTimer")]
        public float hitTimer;

        [RegisterBinding(typeof(EnemyProjectileComponent), "followCurve")]
        public bool followCurve;

        [RegisterBinding(typeof(EnemyProjectileComponent), "damageAngle")]
        public float damageAngle;

        /// <summary>
        /// Runs after DeclareReferencedPrefabs during conversion. No value is clamped or
        /// cross-checked, so a zero speed, a negative radius or a delayHoming larger than
        /// totalFlyTime reaches the component unchanged.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            // Starting from default means any component field left unassigned below stays zero. A
            // field added to EnemyProjectileComponent needs an authoring field, its binding and an
            // assignment here.
            var data = default(EnemyProjectileComponent);
            data.id = this.id;
            data.discard = this.discard;
            data.delay = this.delay;
            data.destroy = this.destroy;
            data.oneShot = this.oneShot;
            data.direction = this.direction;
            data.speed = this.speed;
            data.radius = this.radius;
            data.damage = this.damage;
            data.destroyOnHit = this.destroyOnHit;
            data.notCleanByDist = this.notCleanByDist;
            data.checkHeight = this.checkHeight;
            data.height = this.height;
            data.birthPropID = this.birthPropID;
            data.birthPropIDWhenHitGround = this.birthPropIDWhenHitGround;
            data.birthPropDamage = this.birthPropDamage;
            data.debuffID = this.debuffID;
            data.homing = this.homing;
            data.delayHoming = this.delayHoming;
            data.homingInitialized = this.homingInitialized;
            data.homingDistance = this.homingDistance;
            data.homingSourcePosition = this.homingSourcePosition;
            data.homingStrength = this.homingStrength;
            data.isPredictHeroMove = this.isPredictHeroMove;
            data.homingParameter = this.homingParameter;
            data.bezier = this.bezier;
            data.t = this.t;
            data.startPosition = this.startPosition;
            data.p2 = this.p2;
            data.p3 = this.p3;
            data.targetPosition = this.targetPosition;
            data.damageShape = this.damageShape;
            data.isCollided = this.isCollided;
            data.controlRotate = this.controlRotate;
            data.RadiusOverTime = this.RadiusOverTime;
            data.radiusParameter = this.radiusParameter;
            data.clampProjectileInBound = this.clampProjectileInBound;
            data.discardOnHitBound = this.discardOnHitBound;
            data.isStopOnTargetPosition = this.isStopOnTargetPosition;
            data.totalFlyTime = this.totalFlyTime;
            data.isSyncWithHost = this.isSyncWithHost;
            // GetPrimaryEntity maps the host GameObject to the entity produced for it in this
            // conversion. That GameObject can be resolved because DeclareReferencedPrefabs added
            // it to the set being converted.
            data.hostEntity = conversionSystem.GetPrimaryEntity(this.hostEntity);
            data.hitTimer = this.hitTimer;
            data.followCurve = this.followCurve;
            data.damageAngle = this.damageAngle;

            // The component is added once, after all fields, including the resolved host entity,
            // are set.
            dstManager.AddComponentData(entity, data);
        }

        /// <summary>
        /// Receives the shared list of referenced prefabs for this conversion. The helper adds
        /// hostEntity to it so the host is converted alongside this object.
        /// </summary>
        public void DeclareReferencedPrefabs(List<GameObject> referencedPrefabs)
        {
            GeneratedAuthoringComponentImplementation.AddReferencedPrefab(referencedPrefabs, this.hostEntity);
        }
    }
}
