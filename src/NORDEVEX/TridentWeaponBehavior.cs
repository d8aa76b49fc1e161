/*
 * Turns a melee hit into a volley of tridents. An attack trigger arms the weapon, and the next
 * proc scatters spawn points in a disk around the hit. A coroutine then creates, for each trident,
 * a visible trident entity and a casting entity that carries the attack and collider, pausing
 * between them. Setup must run first: it reads the trident count, converts both prefabs to
 * entities and builds the collider geometry reused by every casting entity. The pattern chooses
 * between tridents rising in waves and tridents driving down into the ground.
 */
using Unity.Entities;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VContainer;
using Unity.Transforms;
using Unity.Mathematics;

namespace NORDEVEX
{
    public class TridentWeaponBehavior : MeleeWeaponBehavior
    {
        [Header("General")]
        [SerializeField]
        private AudioBundle audioBundle;
        [SerializeField]
        private AudioBundle tridentProcBundle;

        [SerializeField]
        private TridentPattern pattern;
        /// <summary>
        /// Selects the placement math, the wait between tridents and the projectile travel distance
        /// used in the spawn loop.
        /// </summary>
        public enum TridentPattern
        {
            MoveUp,
            MoveDown
        }

        [SerializeField]
        private GameObject tridentPrefab;
        [SerializeField]
        private GameObject castingPrefab;
        [SerializeField]
        private GameObject vfxPortal;

        [SerializeField] private float posYOffset;
        /// <summary>
        /// Divides the trident count to size the spawn disk, so a larger value packs the same
        /// tridents into a smaller disk.
        /// </summary>
        [SerializeField] private float tridentPerOneRadius;
        [SerializeField] private float localScale;
        /// <summary>
        /// Minimum gap between accepted spawn points, multiplied by localScale / defaultScale.
        /// </summary>
        [SerializeField] private float mindictNearby;
        [SerializeField] private Vector2 rotationRandomRange;
        [SerializeField] private bool useSecondDamaged;


        // MoveUp Trident Config
        [Header("MoveUp  Attack Config")]
        [SerializeField] int2 amountPerWave;
        [SerializeField] private InterporlationEases appearEase;
        [SerializeField] private bool randomHeigh;
        [SerializeField] private float tridentHeigh;
        [SerializeField] private float2 heighJitter;
        [Tooltip("trident ground lenght = tridentHeigh - moveDistance")]
        [SerializeField] private float moveDistance;
        [SerializeField] private float uptimeInterval;
        [SerializeField] private float waitToMovedown;
        [SerializeField] private float tweenTime;
        [SerializeField] private float tweenBackTime;
        [SerializeField] private float tridentLifetime;
        [SerializeField] private float castingLifetimeOffset;

        // MoveDown Trident Config
        [Header("MoveDown  Attack Config")]
        [SerializeField] private float pinPosY;
        [SerializeField] private float underGround;
        [SerializeField] private float angle;
        [SerializeField] private float tweendownTime;
        [SerializeField] private float duration;

        // MoveDown Vibration Config
        [Header("Vibration")]
        [SerializeField]
        private bool vibrate;
        [SerializeField]
        private float speed;
        [SerializeField]
        private float vibrateTime;
        [SerializeField]
        private float intensity;
        [SerializeField]
        private Vector2 projectileOnGroundHeightJitter = new Vector2(0f, 0.25f);

        // VFX Spawn Config
        [Header("Vfx Config")]
        [SerializeField]
        private bool configVfx;
        [SerializeField]
        private float defaultScale = 2f;
        [SerializeField] private float splashTime = 2.5f;
        [SerializeField] private float startSize;



        /// <summary>
        /// Set in Setup and used both as the number of points sought and as the number of tridents
        /// spawned per proc, so zero yields no tridents.
        /// </summary>
        private int tridentAmount = 0;
        /// <summary>
        /// Armed by each attack trigger and cleared by the first proc after it, so one attack
        /// produces at most one volley.
        /// </summary>
        private bool canActive = false;


        BoxColliderDynamic _boxColliderDynamic;
        Entity tridentEntity;
        Entity castingEntity;

        [Inject] private IEntityPropProvider _entityPropProvider;
        [Inject] protected ISoundPlayer _soundPlayer;

        private ILevelLayoutProvider _levelLayoutProvider;

        public override void Setup(ItemPlayerBase weaponPlayer)
        {
            base.Setup(weaponPlayer);
            _levelLayoutProvider = CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>();

            float redirectValue;
            // The stat lookup reports success as a bool and the count falls back to 0 when it
            // fails. A found value is truncated, so 3.7 gives 3 tridents.
            tridentAmount = (int)(InventoryItemData.GetKeyedTieredValue(weapon.WeaponData.secondaryStats, weapon.InstancedItem.Rarity, ItemStatID.PROJECTILE_REDIRECT, out redirectValue) ? redirectValue : 0f);

            tridentEntity = _entityPropProvider.ConvertEntity(tridentPrefab);
            castingEntity = _entityPropProvider.ConvertEntity(castingPrefab);


            EntityManager em = World.DefaultGameObjectInjectionWorld.EntityManager;

            // The geometry is read once from the converted casting entity and then resized on each
            // spawned casting entity.
            _boxColliderDynamic = new BoxColliderDynamic();
            _boxColliderDynamic.GetDefaultBoxGeometry
                (
                    em,
                    castingEntity,
                    1
                );
        }

        public override void Shutdown()
        {
            base.Shutdown();
        }

        public override void AttackTrigger(AttackTrigger trigger, AttackTriggerData triggerData)
        {
            base.AttackTrigger(trigger, triggerData);
            canActive = true;
        }

        public override void ProcOnHit(ProcPoint procPoint)
        {
            if (!canActive)
                return;

            canActive = false;
            // The hit point is flattened to posYOffset, but the sampled points come back with y =
            // 0.
            float3 groundPos = procPoint.position;
            groundPos.y = posYOffset;

            // The points must be generated first, because the coroutine copies the shared list
            // during its first synchronous step.
            GenerateRandomPosition(groundPos);
            StartCoroutine(SpawnExplosion(groundPos));

        }

        /// <summary>
        /// Filled by each proc; every spawn coroutine copies it when it starts, so a later proc
        /// does not change the positions of an earlier one.
        /// </summary>
        List<Vector3> points = new List<Vector3>();
        IEnumerator SpawnExplosion(Vector3 position)
        {
            List<Vector3> points = new List<Vector3>(this.points);
            EntityManager em = World.DefaultGameObjectInjectionWorld.EntityManager;


            int randomTrident = 0;
            Vector3 direction = -Vector3.up;
            Quaternion rot = Quaternion.identity;
            Vector3 spawnPosition = position;
            spawnPosition.y = posYOffset;

            randomTrident = GetRandomTridentSpawn();

            // The volley sound plays even when no point was accepted, since the empty check comes
            // after it.
            if (audioBundle != null)
            {
                _soundPlayer.PlayThrottledSFXSound(audioBundle);
            }

            if (points.Count == 0)
            {
                yield break;
            }

            for (int i = 0; i < tridentAmount; i++)
            {
                // MoveDown spreads duration evenly over the volley: duration 2 with 4 tridents
                // waits 0.5 s after each one. MoveUp starts from uptimeInterval, which MoveUpSetup
                // may set to 0.
                var time = pattern == TridentPattern.MoveUp ? uptimeInterval : (duration / tridentAmount);

                // Fewer points than tridents can be accepted, so the extra tridents reuse the last
                // point. With 2 points and 4 tridents the indices are 0, 1, 1, 1.
                int id = i > points.Count - 1 ? points.Count - 1 : (i);
                Vector3 defPos = points[id];
                if (pattern == TridentPattern.MoveUp)
                {
                    MoveUpSetup(defPos, ref randomTrident, ref time, ref rot, ref spawnPosition);
                }
                else
                {
                    MoveDownSetUp(direction, defPos, ref spawnPosition, ref rot);
                }

                ProjectileComponent projectileComponent = CreateProjectileComp(spawnPosition, rot);

                var trident = em.Instantiate(tridentEntity);
                em.SetComponentData(trident, new Translation() { Value = spawnPosition });
                em.SetComponentData(trident, new NonUniformScale { Value = new float3(1, 1, 1) * localScale });
                em.SetComponentData(trident, new Rotation { Value = rot });
                em.SetComponentData(trident, CreateLifeComp(tridentLifetime));
                em.SetComponentData(trident, projectileComponent);



                // The casting entity lives for the tween plus an offset, while the visible trident
                // lives for tridentLifetime.
                float totalCastingTime = tweenTime + castingLifetimeOffset;
                var castingEnt = em.Instantiate(castingEntity);
                em.SetComponentData(castingEnt, new Translation { Value = spawnPosition });
                em.SetComponentData(castingEnt, new Rotation { Value = rot });
                em.SetComponentData(castingEnt, CreateLifeComp(totalCastingTime));
                em.SetComponentData(castingEnt, projectileComponent);

                AttackComponent atk = CreateAttackComponent();
                em.SetComponentData(castingEnt, atk);

                _boxColliderDynamic.UpdateColliderEntity(em, castingEnt, localScale);

                _soundPlayer.PlayThrottledSFXSound(tridentProcBundle);
                yield return new WaitForSeconds(time);
            }
        }

        /// <summary>
        /// Refills the shared list by rejection sampling. Each candidate from the disk must lie
        /// inside the level layout and keep the scaled gap from every accepted point. The counter
        /// is decremented before it is checked, so at most 49 candidates are drawn. The list can
        /// therefore end up shorter than tridentAmount, or empty.
        /// </summary>
        private void GenerateRandomPosition(Vector3 position)
        {
            points.Clear();

            int maxAttempts = 50; 

            while (points.Count < tridentAmount)
            {
                maxAttempts--;
                if (maxAttempts <= 0)
                    break;

                Vector3 candidatePoint = RandomPointOnCircle(position);

                var tmp = candidatePoint;
                tmp.y = 0;
                if (!_levelLayoutProvider.IsWithinLevelLayout(tmp))
                    continue;

                bool isWithinRange = true;
                foreach (Vector3 existingPoint in points)
                {
                    if (Vector3.Distance(existingPoint, candidatePoint) < mindictNearby * (localScale / defaultScale))
                    {
                        isWithinRange = false;
                        break;
                    }
                }
                if (isWithinRange)
                {
                    points.Add(candidatePoint);
                }
            }
        }

        private Vector3 RandomPointOnCircle(Vector3 position)
        {
            float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2);
            // The square root spreads points evenly over the disk's area instead of bunching them
            // at the centre. The maximum radius is tridentAmount / tridentPerOneRadius times the
            // scale factor. For example, 6 tridents at 3 per radius with equal scales give a
            // radius of up to 2.
            float radius = Mathf.Sqrt(UnityEngine.Random.Range(0f, 1f)) * (tridentAmount / tridentPerOneRadius * (localScale / defaultScale));
            float x = position.x + radius * Mathf.Cos(angle);
            float z = position.z + radius * Mathf.Sin(angle);
            return new Vector3(x, 0, z);
        }

        /// <summary>
        /// Places a MoveDown trident above its point. Forward points straight down with a random X
        /// and Z tilt, and the spawn sits pinPosY back along that axis plus a height jitter. With
        /// no tilt, pinPosY 5 and the default jitter, a point at y 0 spawns between y 5 and 5.25.
        /// </summary>
        void MoveDownSetUp(Vector3 dir, Vector3 position, ref Vector3 spawnPos, ref Quaternion rot)
        {
            Vector3 defPos = position;
            defPos.y = posYOffset;

            // The portal appears only when configVfx is set, delayed by waitToMovedown, at the
            // point raised to posYOffset.
            if (configVfx)
            {
                StartCoroutine(SpawnPortalVfx(defPos));
            }

            var randomRotX = UnityEngine.Random.Range(rotationRandomRange.x, rotationRandomRange.y);
            var randomRotZ = UnityEngine.Random.Range(rotationRandomRange.x, rotationRandomRange.y);
            rot = Quaternion.LookRotation(Vector3.down) * Quaternion.Euler(randomRotX, 0, randomRotZ);
            spawnPos = position - rot * Vector3.forward * pinPosY + new Vector3
                (0, UnityEngine.Random.Range(projectileOnGroundHeightJitter.x, projectileOnGroundHeightJitter.y), 0);
        }

        /// <summary>
        /// Places a MoveUp trident and groups tridents into waves through the count shared with the
        /// loop. When the count is used up, a new wave size is drawn, the wave sound plays and the
        /// wait stays at uptimeInterval; otherwise the wait becomes 0. Starting from count 3,
        /// tridents 0 to 2 spawn without a pause, and trident 3 opens a new wave and is followed by
        /// the pause.
        /// </summary>
        void MoveUpSetup(Vector3 position, ref int count, ref float time, ref Quaternion rot, ref Vector3 spawnPosition)
        {
            // This possibly jittered height sets only the spawn offset. The projectile target uses
            // the fixed tridentHeigh.
            float tridentHeight = randomHeigh ? UnityEngine.Random.Range(tridentHeigh + heighJitter.x, tridentHeigh + heighJitter.y) : tridentHeigh;

            // First Time
            if (count <= 0)
            {
                count = GetRandomTridentSpawn();
                if (audioBundle != null)
                {
                    _soundPlayer.PlayThrottledSFXSound(audioBundle);
                }
            }
            else  // Subsequent
            {
                time = 0;
            }
            count--;

            Vector3 defPos = position;


            // Pooled portal, handed back after tridentLifetime.
            GameObject vfx = PoolManager.GetPool(vfxPortal).RetrieveObject(defPos, Quaternion.identity, null);
            DelayedPoolManager.Instance.AddToPoolLater(vfx, tridentLifetime);

            ConfigVfx(vfx);

            var randomRotX = UnityEngine.Random.Range(rotationRandomRange.x, rotationRandomRange.y);
            var randomRotZ = UnityEngine.Random.Range(rotationRandomRange.x, rotationRandomRange.y);

            // LookRotation(Vector3.up) turns forward upward, so the spawn lies tridentHeight along
            // the tilted upward axis from the point.
            rot = Quaternion.LookRotation(Vector3.up) * Quaternion.Euler(randomRotX, 0, randomRotZ);
            spawnPosition = defPos + rot * Vector3.forward * tridentHeight;
        }

        IEnumerator SpawnPortalVfx(Vector3 position)
        {
            yield return new WaitForSeconds(waitToMovedown);
            GameObject vfx = PoolManager.GetPool(vfxPortal).RetrieveObject(position, Quaternion.identity, null);
            DelayedPoolManager.Instance.AddToPoolLater(vfx, tridentLifetime);

            ConfigVfx(vfx);
        }

        /// <summary>
        /// Builds a manual melee hit that always passes through, using the weapon's current stats.
        /// Damage comes from the secondary damage stat when useSecondDamaged is set. The base
        /// post-processing runs last, after every field has been set.
        /// </summary>
        AttackComponent CreateAttackComponent()
        {
            IWeaponStatProvider stats = weapon.WeaponStatProvider;
            InventoryWeaponData data = weapon.WeaponData;
            var ii = weapon.InstancedItem;

            AttackComponent atk = new AttackComponent
            {
                weapon = data.ItemID,
                itemInstanceID = ii.InstanceID,
                impactType = ImpactType.MELEE,
                alwayPassthrough = true,
                passthroughCount = 0,
                manually = true

            };

            var damage = useSecondDamaged ? stats.GetWeaponSecondDamage(data, ii.Rarity, ii) : stats.GetWeaponDamage(data, ii.Rarity, ii);
            atk.damage = damage;
            atk.force = stats.GetWeaponKnockback(data, ii.Rarity);
            atk.forceOrigin = weapon.Origin;
            atk.critChance = stats.GetWeaponCritChance(data, ii.Rarity, ii);
            atk.critModifier = stats.GetWeaponCritModifier(data, ii.Rarity, ii);
            atk.multihit = false;
            PostprocessBehaviorAttackComponent(ref atk);
            return atk;
        }

        /// <summary>
        /// Fills the projectile data shared by both entities. The travel distance along forward is
        /// tridentHeigh plus the scaled moveDistance for MoveUp, and pinPosY plus the scaled
        /// underGround for MoveDown. With pinPosY 5, underGround 1 and factor 1, the target lies 6
        /// units down the axis from the spawn, about 1 unit below the point.
        /// </summary>
        ProjectileComponent CreateProjectileComp(Vector3 spawnPosition, Quaternion direction)
        {
            var scaleFactor = localScale / defaultScale;
            var groundPos = pinPosY + underGround * scaleFactor;
            var endPos = tridentHeigh + moveDistance * scaleFactor;
            var posToGround = pattern == TridentPattern.MoveUp ? endPos : groundPos;

            ProjectileComponent projectileComponent = new ProjectileComponent
            {
                direction = direction * Vector3.forward,
                projectileOrbitType = ProjectileOrbitType.TRIDENT,
                startPosition = spawnPosition,
                p2 = new float3(waitToMovedown, tweenBackTime, 0),
                tweenTime = tweenTime,
                appearEase = appearEase,
                targetPosition = spawnPosition + direction * Vector3.forward * posToGround
            };

            if (pattern == TridentPattern.MoveDown)
            {
                // MoveDown puts the down tween time and the travel distance in p2, locks the
                // projectile to ground level and copies the vibration settings, with vibrateTime
                // and intensity in p3.
                projectileComponent.p2 = new float3(waitToMovedown, tweendownTime, posToGround);
                projectileComponent.lockAtGroundLevelHandle = true;
                
                projectileComponent.vibrate = vibrate;
                projectileComponent.p3 = new float3(0, vibrateTime, intensity);
                projectileComponent.speed = speed;
            }
            return projectileComponent;
        }

        /// <summary>
        /// Lifetime and totalLifetime start equal, with keepAlive off.
        /// </summary>
        LifeTimeComponent CreateLifeComp(float time)
        {
            bool keepAlive = false;
            LifeTimeComponent lifetimeComponent = new LifeTimeComponent
            {
                lifetime = time,
                totalLifetime = time,
                keepAlive = keepAlive
            };
            return lifetimeComponent;
        }

        /// <summary>
        /// Does nothing unless configVfx is set. Both variables wrap the same main module, whose
        /// setters write to the particle system. The start size scales by the factor: startSize 1
        /// with localScale 4 and defaultScale 2 gives 2.
        /// </summary>
        void ConfigVfx(GameObject vfx)
        {
            if (!configVfx)
                return;

            var main = vfx.GetComponent<ParticleSystem>().main;
            var subVfx = vfx.GetComponent<ParticleSystem>().main;
            subVfx.startSize = startSize * (localScale / defaultScale);

            if (pattern == TridentPattern.MoveDown)
            {
                main.startLifetime = splashTime * 1f;
            }
        }

        int GetRandomTridentSpawn()
        {
            // Integer Random.Range excludes its upper bound, so the +1 makes amountPerWave.y
            // reachable. For example, (2, 4) yields 2, 3 or 4.
            return UnityEngine.Random.Range(amountPerWave.x, amountPerWave.y + 1);
        }

    }


}
