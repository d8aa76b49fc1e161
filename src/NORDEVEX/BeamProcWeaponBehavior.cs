/*
 * Turns a melee hit proc into a burst of lightning projectiles that fly out toward nearby enemies.
 * ProcOnHit finds targets around the hit point, spawns an impact, and for a random subset of them
 * instantiates an ECS attack entity plus a pooled VFX object, both tracked in one list. Update
 * then moves each VFX along a noisy straight path and copies its position into the entity's
 * Translation. Entries leave the list when the attack's passthroughCount reaches zero, when their
 * lifetime ends, or on Shutdown. Setup must run first, because it converts the casting prefab and
 * caches the EntityManager and TaskMasterSystem.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class BeamProcWeaponBehavior : MeleeWeaponBehavior
    {
        [SerializeField] private AudioBundle procAudioBundle;
        [SerializeField] private ImpactType impactType;
        [SerializeField] private ImpactType projectImpactType = ImpactType.ProjectileHitImpact_01;
        [SerializeField] private ShakeType projectileShakeType;
        [SerializeField] private GameObject projectilePrefab;
        [SerializeField] private float speedLightningAmpitude = 5;
        [SerializeField] private float lifeTimeLightning = 2;
        [SerializeField] private float amplitudeNoise = 3;
        [SerializeField] private GameObject castingEntityPrefab;
        [SerializeField] private float radiusFindAround = 8;
        [SerializeField] private int countFindingEnemies = 5;
        [SerializeField] private AnimationCurve speedLightning;
        [SerializeField] private Vector2 noiseMuliplier;
        [SerializeField] private AnimationCurve amplitudeCurve;
        [SerializeField] private float distanceProjectile = 0.5f;
        [SerializeField] private int passthroughCount = 2;
        [SerializeField] private float pinYPositionEntity;

        /// <summary>
        /// Every live projectile, each pairing a pooled VFX object with its attack entity; Update,
        /// IsDestroyed and Shutdown edit this list while iterating it.
        /// </summary>
        [SerializeField]
        private List<LightningMotionData> _lightningMotionDatas = new List<LightningMotionData>();
        [Inject] private IEntityPropProvider _entityPropProvider;
        [Inject] private IProximityProvider _proximityProvider;
        [Inject] private IImpactSpawner _impactSpawner;
        [Inject] protected ISoundPlayer _soundPlayer;

        private EntityManager entityManager;
        private Entity attackEntity;

        private TaskMasterSystem taskMasterSystem;


        public override void Setup( ItemPlayerBase weaponPlayer )
        {
            base.Setup( weaponPlayer );
            // The prefab is converted once here, and each projectile in ProcOnHit is an
            // Instantiate copy of this entity.
            attackEntity = _entityPropProvider.ConvertEntity( castingEntityPrefab );
            entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            taskMasterSystem = World.DefaultGameObjectInjectionWorld.GetExistingSystem<TaskMasterSystem>();
        }

        public override void ProcOnHit( ProcPoint procPoint )
        {
            // Results are disposed at the end of ProcOnHit, whether or not any target was found.
            var targetsAroundSelectedTarget =
                _proximityProvider.NearestTargetsAroundLocation( procPoint.position, 0f, radiusFindAround,
                    countFindingEnemies );

            _impactSpawner.SpawnImpacts(
                new ImpactPoint { impactType = impactType, location = procPoint.position } );

            if ( targetsAroundSelectedTarget.Length > 0 )
            {
                // The projectile count is the tiered secondary stat keyed
                // SecondaryPassthroughCount, truncated to int; if the stat is missing it is 0, and
                // RandomTake then picks no targets.
                var numberProjectiles =
                    ( int )( InventoryItemData.GetKeyedTieredValue( weapon.WeaponData.secondaryStats,
                                 weapon.InstancedItem.Rarity, ItemStatID.SecondaryPassthroughCount,
                                 out float val )
                        ? val
                        : ( float )0 );

                // Never asks for more targets than were found, e.g. 3 targets and a count of 5
                // gives 3 projectiles.
                var randomTargetList = targetsAroundSelectedTarget.RandomTake(
                    math.min( targetsAroundSelectedTarget.Length, numberProjectiles ),
                    URandom.CreateSeeded() );

                for ( int i = 0; i < randomTargetList.Count; i++ )
                {
                    var entity = entityManager.Instantiate( attackEntity );
                    var ws = weapon.WeaponStatProvider;
                    var id = weapon.WeaponData;
                    var ii = weapon.InstancedItem;
                    // normalizesafe yields a zero vector when target and hit point coincide, so
                    // that projectile gets no forward motion.
                    var direction = math.normalizesafe( ( randomTargetList[i].position -
                                                          procPoint.position ).toPinnedY() );
                    var projectionInitialPos = procPoint.position + direction * distanceProjectile;
                    var cachedPos = projectionInitialPos;
                    // The entity's height is forced to pinYPositionEntity, while the VFX starts
                    // from the toPinnedY position.
                    cachedPos.y = pinYPositionEntity;
                    entityManager.SetComponentData( entity,
                        new Translation { Value = cachedPos } );

                    // hasProc is set to false here, but PostProcessStatusProcData below sets it to
                    // true and fills procData.
                    var at = new AttackComponent
                    {
                        weapon = id.ItemID,
                        itemInstanceID = ii.InstanceID,
                        shakeType = projectileShakeType,
                        impactType = projectImpactType,
                        alwayPassthrough = false,
                        passthroughCount = passthroughCount,
                        manually = true,
                        damage = ws.GetWeaponSecondDamage( id, ii.Rarity, ii ),
                        force = 0,
                        forceOrigin = cachedPos.toPinnedY(),
                        critChance = ws.GetWeaponCritChance( id, ii.Rarity, ii ),
                        critModifier = ws.GetWeaponCritModifier( id, ii.Rarity, ii ),
                        multihit = false,
                        hasProc = false,
                        changeLogicPassthrough = true,
                        enProc = procPoint.enProc,
                        useDiscardAtk = true
                    };


                    PostProcessStatusProcData( ref at );
                    PostprocessBehaviorAttackComponent( ref at );

                    entityManager.SetComponentData( entity, at );


                    // timerLifeTime starts at 0; Update adds delta time until it passes
                    // lifeTimeLightning.
                    var lightningMotionData = new LightningMotionData(
                        PoolManager.GetPool( projectilePrefab ).RetrieveObject(
                            projectionInitialPos.toPinnedY(), Quaternion.identity ),
                        entity, projectionInitialPos.toPinnedY(), direction, 0, lifeTimeLightning );

                    
                    _lightningMotionDatas.Add( lightningMotionData );
                }


                // Plays once per proc, not once per projectile, and only when at least one target
                // was found.
                _soundPlayer.PlayThrottledSFXSound( procAudioBundle );
            }

            targetsAroundSelectedTarget.Dispose();
        }

        void Update()
        {
            float dt = Time.deltaTime;
            for ( int i = 0; i < _lightningMotionDatas.Count; i++ )
            {
                // LightningMotionData is a class, so this writes the new time into the stored
                // entry.
                var timer = _lightningMotionDatas[i].timerLifeTime +=
                    dt;

                //panich zone just some logs to check if beam is correct
                if ( entityManager.HasComponent<AttackComponent>( _lightningMotionDatas[i].entity ) )
                {
                    var atk = entityManager.GetComponentData<AttackComponent>( _lightningMotionDatas[i].entity );
                    if ( atk.passthroughCount < 0 )
                        Debug.Log( "passthroghCount beam:  " + atk.passthroughCount );
                }


                // When the entry is removed, i is decremented so the loop's i++ lands on the
                // element that moved into this slot.
                if ( IsDestroyed( timer, _lightningMotionDatas[i], ref i ) )
                    continue;


                // lastPos is the VFX position from before this frame, so the rotation below faces
                // the direction of travel; LookRotationSafe covers a zero-length step.
                var worldPos = CalculateProjectilePosition( timer, i, out var lastPos );

                _lightningMotionDatas[i].vfx.transform.position = worldPos;
                _lightningMotionDatas[i].vfx.transform.rotation =
                    quaternion.LookRotationSafe( worldPos - lastPos, math.up() );


                SyncVFXAndEntity( _lightningMotionDatas[i], worldPos );
            }
        }


        /// <summary>
        /// Removes the entry and returns true when the attack has no passthroughs left or its
        /// lifetime is over; the first check reads AttackComponent before the timer check.
        /// </summary>
        bool IsDestroyed( float timer, LightningMotionData lightningMotionData, ref int index )
        {
            if ( entityManager.GetComponentData<AttackComponent>( lightningMotionData.entity ).passthroughCount <= 0 )
            {
                HandleDestroyEntityAndObjVFX( lightningMotionData, ref index );
                return true;
            }

            if ( timer > lightningMotionData.lifeTime )
            {
                HandleDestroyEntityAndObjVFX( lightningMotionData, ref index );
                return true;
            }

            return false;
        }


        /// <summary>
        /// Only the entity's height is pinned; the VFX keeps the unpinned y of livePos.
        /// </summary>
        void SyncVFXAndEntity( LightningMotionData lightningMotionData, Vector3 livePos )
        {
            livePos.y = pinYPositionEntity;
            entityManager.SetComponentData( lightningMotionData.entity,
                new Translation { Value = livePos } );
        }

        /// <summary>
        /// The VFX goes back to the pool at once, but the entity is destroyed later in a
        /// TaskMasterSystem callback, which skips it if the entity no longer exists by then.
        /// </summary>
        void HandleDestroyEntityAndObjVFX( LightningMotionData lightningMotionData, ref int index )
        {
            PoolManager.Release( lightningMotionData.vfx );
            taskMasterSystem.AddUpdateCallback( () =>
            {
                if ( entityManager.Exists( lightningMotionData.entity ) )
                    entityManager.DestroyEntity( lightningMotionData.entity );
            } ); 

            _lightningMotionDatas.RemoveAt( index );
            // Callers loop with i++, so this decrement keeps the next visit on the shifted
            // element.
            index--;
        }

        public override void Shutdown()
        {
            // Each call removes index 0 and sets i to -1, so i++ keeps returning to 0 until the
            // list is empty.
            for ( int i = 0; i < _lightningMotionDatas.Count; i++ )
                HandleDestroyEntityAndObjVFX( _lightningMotionDatas[i], ref i );
            _lightningMotionDatas.Clear();
        }

        Vector3 CalculateProjectilePosition( float timer, int i, out Vector3 lastPos )
        {
            // Example: timer 1 with lifeTime 2 gives 0.5, the point where both curves are sampled.
            var normalizedLifeTime = ( timer / ( _lightningMotionDatas[i].lifeTime ) );
            float amplitudeMultiplier = amplitudeCurve.Evaluate( normalizedLifeTime );
            // remap from [0,1] to [0,amplitudeNoise] is the curve value times amplitudeNoise, e.g.
            // 0.5 × 3 = 1.5.
            float noiseMultiplier = math.remap( 0, 1, 0, amplitudeNoise, amplitudeMultiplier );
            lastPos = _lightningMotionDatas[i].vfx.transform.position;

            var speedMultiplier = speedLightning.Evaluate( normalizedLifeTime );

            // The offset is elapsed time times the speed curve sample, not an integral of speed.
            // For example, timer 1, curve 1 and speedLightningAmpitude 5 put it 5 units from
            // startPos along direction.
            var straightMotion = ( _lightningMotionDatas[i].startPos +
                                   timer * speedMultiplier * speedLightningAmpitude *
                                   _lightningMotionDatas[i].direction );


            // Rotating direction 90° about the Y axis gives a sideways axis. Gradient noise
            // sampled at noiseMuliplier × timer, scaled by noiseMultiplier, sets a signed offset
            // along it that makes the bolt wander sideways.
            Vector3 sinorsoidaMotion = ( Vector3 )math.mul( quaternion.Euler( 0, math.radians( 90 ), 0 ),
                                           ( float3 )_lightningMotionDatas[i].direction ) *
                                       ( noise.cnoise( noiseMuliplier * timer ) * noiseMultiplier );
            var worldPos = straightMotion + sinorsoidaMotion;
            return worldPos;
        }

        private void PostProcessStatusProcData( ref AttackComponent atk )
        {
            // Every projectile gets a LightningCharge proc, overriding the hasProc = false set
            // when the component was built.
            atk.hasProc = true;
            atk.procData.statusEffectID = StatusEffectID.LightningCharge;
            atk.procData.indicatorParameter = 0;
            // Falls back to a 0.5 chance when the weapon has no tiered SecondaryProcChance for its
            // rarity.
            atk.procData.chance =
                InventoryItemData.GetKeyedTieredValue( weapon.WeaponData.secondaryStats,
                    weapon.InstancedItem.Rarity, ItemStatID.SecondaryProcChance,
                    out float val )
                    ? val
                    : .5f;

            // Falls back to 0.3 when no tiered SecondaryDuration exists.
            atk.procData.duration =
                InventoryItemData.GetKeyedTieredValue( weapon.WeaponData.secondaryStats,
                    weapon.InstancedItem.Rarity, ItemStatID.SecondaryDuration,
                    out float val2 )
                    ? val2
                    : .3f;
        }

        /// <summary>
        /// Per-projectile state kept as a class so edits through the list indexer persist, and
        /// marked Serializable so the list serializes with the behaviour.
        /// </summary>
        [Serializable]
        public class LightningMotionData
        {
            public GameObject vfx;
            public Entity entity;
            public Vector3 startPos;
            public Vector3 direction;
            public float timerLifeTime;
            /// <summary>
            /// Upper bound for timerLifeTime and the divisor used to normalize time for the speed
            /// and amplitude curves.
            /// </summary>
            public float lifeTime;

            public LightningMotionData( GameObject vfx, Entity entity, Vector3 startPos, Vector3 direction,
                float timerLifeTime, float lifeTime )
            {
                this.vfx = vfx;
                this.entity = entity;
                this.startPos = startPos;
                this.direction = direction;
                this.timerLifeTime = timerLifeTime;
                this.lifeTime = lifeTime;
            }
        }
    }
}
