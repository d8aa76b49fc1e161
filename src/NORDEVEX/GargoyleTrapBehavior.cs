/*
 * Runs a fire trap as a frame-driven state machine. A collider staying in the trigger after the
 * cooldown starts the attack animation and an optional indicator entity, and arms a prepare timer.
 * When that timer runs out, a pooled fire VFX and optional muzzle are spawned, and the fire grows
 * over additionalDuration.x. Once it is full size a casting is requested from the trap manager.
 * After actionTime the FadeParticleSystem children fade out over additionalDuration.y, the pooled
 * objects are released, the cooldown restarts and the animator goes back to Idle. All timings come
 * from the TrapData looked up by trapID.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;
namespace NORDEVEX
{
    [Serializable]
    public sealed class GargoyleSetUp
    {
        public GameObject fireVFX;
        public float scaleTimer; 
        public GameObject muzzle;
        public GargoyleSetUp(float scaleDuration, GameObject fireVFX, GameObject muzzle)
        {
            this.fireVFX = fireVFX;
            scaleTimer = scaleDuration;
            this.muzzle = muzzle;
        }
    }
    public class GargoyleTrapBehavior : MonoBehaviour
    {
         
        [SerializeField] private TrapID trapID;
        [SerializeField] private GameObject firePrefab;
        [SerializeField] private Transform attackTransform;
        [SerializeField] private float prepareAttackDuration;  
        [Header("Indicator Config")]
        [SerializeField] private bool hasIndicator;
        [SerializeField] private GameObject attackIndicatorPrefab;
        [SerializeField] private Transform indicatorTransform;
        [Header("Muzzle")]
        [SerializeField] private bool hasMuzzle;
        [SerializeField] private GameObject muzzlePrefab; 

        private EntityManager _entityManager;
        private TrapData _data;
        private ITrapManager _trapManager;
        private IEntityPropProvider _entityPropProvider;

        /// <summary>
        /// Counts down every frame. A new attack can only be armed once it is at or below zero, and
        /// it is reset to the cooldown when an attack ends.
        /// </summary>
        private float timer;
        private float actionTimer;
        /// <summary>
        /// While this is above zero, Update does nothing but count it down. Reaching zero sets
        /// readyToAttack.
        /// </summary>
        private float prepareTimer;
        /// <summary>
        /// Set to additionalDuration.y when an attack is armed, and counted down only after
        /// actionTimer expires. It drives the fade percentage.
        /// </summary>
        private float waitToEndVFXTimer;
        private bool canTrigger;
        private bool hasActive; 
        private bool readyToAttack;

        private float _attackAnimationDuration;
        private float _backToIdleAnimationDuration;
        private float _startFireVFXScale;
        /// <summary>
        /// Ensures SpawnCasting runs once per attack. It is cleared when an attack is armed.
        /// </summary>
        private bool isSpawnCastingEntity;
        private Entity _indicatorEntity;
        private GargoyleSetUp handleVFX;
        private Animator _animator;

        private static readonly int Idle = Animator.StringToHash("Idle");
        private static readonly int Attack = Animator.StringToHash("Attack");
        private static readonly int AttackSpeed = Animator.StringToHash("AttackSpeed");
        private static readonly int BackToIdleSpeed = Animator.StringToHash("BackToIdleSpeed");

        private float timeAttackAnimationPrepare
        {
            //0.2 Time of attack clip
            get { return prepareAttackDuration - 0.2f; }
        }
        private void Start()
        {
            _animator = transform.GetComponent<Animator>(); 
            Init();
        }

        private void Init()
        {
            _entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            _trapManager = CoreLifetimeScope.SharedContainer.Resolve<ITrapManager>();
            _entityPropProvider = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>();
            _data = _trapManager.GetTrapData(trapID);
            if (_animator)
            {
                var clipInfos = _animator.runtimeAnimatorController.animationClips;
                foreach (var clip in clipInfos)
                {
                    // Clip lengths are matched by the names "Attack" and "BackToIdle". If a clip
                    // is missing, its duration stays zero.
                    if (clip.name == "Attack")
                    {
                        _attackAnimationDuration = clip.length;
                    } else if (clip.name == "BackToIdle")
                    {
                        _backToIdleAnimationDuration = clip.length;
                    }
                }
            }

            if (attackIndicatorPrefab != null)
            {
                _indicatorEntity = _entityPropProvider.ConvertEntity(attackIndicatorPrefab);
            }
            // The full fire scale is the damage area divided by the default scale, for example 6 /
            // 2 = 3.
            _startFireVFXScale = _data.areaOfEnemyDamage / _data.defaultScale;
            isSpawnCastingEntity = false;
        }

        private void OnDestroy()
        {
            RemoveObject();
        }

        private void Update()
        {
            var dt = Time.deltaTime;
            //Cooldown
            timer -= dt;
            if (prepareTimer > 0)
            {
                prepareTimer -= dt;
                if (prepareTimer <= 0f)
                {
                    readyToAttack = true;
                } 
                // Returning here holds off the rest of the update for the whole prepare period.
                // The VFX spawns on the frame after the timer runs out.
                return;
            }

            if (readyToAttack)
            {
                readyToAttack = false;
                hasActive = true;
                actionTimer = _data.actionTime;
                SpawnVFX();
            }
            if (timer <= 0)
            { 
                if (!hasActive)
                {
                    // This only re-arms the trap. OnTriggerStay starts the next attack.
                    canTrigger = true;
                }
                else
                {
                    actionTimer -= dt;
                    if (actionTimer <= 0 && hasActive)
                    {  
                        // The fade countdown starts only once the action time has passed.
                        waitToEndVFXTimer -= dt;
                        if (waitToEndVFXTimer <= 0f)
                        {
                            timer = _data.cooldown;
                            hasActive = false;
                            //back to Idle
                            SetBackToIdleSpeed();
                            SetIdle();
                        } 
                    }
                    // Called with the values already updated this frame. On the frame the fade
                    // reaches zero, the VFX is released here just as the cooldown restarts above.
                    HandleVFXLifetime(dt, actionTimer, waitToEndVFXTimer);
                }
            } 
        }


        /// <summary>
        /// OnTriggerStay runs on every physics step while a collider stays inside. canTrigger
        /// limits it to one attack per cooldown cycle.
        /// </summary>
        private void OnTriggerStay(Collider other)
        {
            if (canTrigger)
            { 
                SpawnAttackIndicator();                
                SetAttackSpeed();
                SetAttack();
                prepareTimer = prepareAttackDuration;
                canTrigger = false;
                waitToEndVFXTimer = _data.additionalDuration.y;
                isSpawnCastingEntity = false;
            }
        }

        private void SpawnVFX()
        {
            var spawnPos = attackTransform.position;
            // The fire is pitched by angle.x around its local X axis, relative to the trap's
            // rotation.
            var spawnRot = transform.rotation * Quaternion.Euler(_data.angle.x, 0, 0);
            var obj = PoolManager.GetPool(firePrefab).RetrieveObject(spawnPos, spawnRot, null);
            // The fire starts at zero scale, and HandleVFXLifetime grows it from there.
            obj.transform.localScale = Vector3.zero;
            var muzzle = SpawnMuzzle(spawnPos, spawnRot);
            handleVFX = new GargoyleSetUp(_data.additionalDuration.x, obj, muzzle); 
            _trapManager.ControllableSound(_data.soundID, true, trapID);
        }

        private void SetIdle()
        {
            if (_animator != null)
            {
                _animator.SetTrigger(Idle);
            }
        }

        private void SetAttack()
        {
            if (_animator != null)
            {
                _animator.SetTrigger(Attack);
            }
        }

        private void SetAttackSpeed()
        {
            if (timeAttackAnimationPrepare != 0)
            {
                // Example: with a 1.0s attack clip and a prepareAttackDuration of 0.7, the prepare
                // time is 0.5 and the speed is 2, so the clip fits the prepare window.
                var speed = _attackAnimationDuration / this.timeAttackAnimationPrepare;
                if (_animator)
                {
                    // With no "Attack" clip the speed would be zero and freeze the clip, so 1 is
                    // used instead.
                    speed = (speed != 0) ? speed : 1;
                    _animator.SetFloat(AttackSpeed, speed);
                }
            }
        }

        private void SetBackToIdleSpeed()
        {
            // The speed is changed only when the cooldown is shorter than the clip. For example, a
            // 1.5s clip with a 0.5s cooldown gives a speed of 3. Otherwise the parameter keeps its
            // last value.
            if (_data.cooldown < _backToIdleAnimationDuration && _data.cooldown != 0)
            {
                var speed = _backToIdleAnimationDuration / _data.cooldown;
                if (_animator)
                {
                    _animator.SetFloat(BackToIdleSpeed, speed); 
                }
            }
        }
        private void HandleVFXLifetime(float deltaTime, float timer, float fadeTimer)
        { 
            if (handleVFX != null)
            {
                if (timer > 0)
                {
                    handleVFX.scaleTimer -= deltaTime;
                    // Example: with additionalDuration.x at 0.5 and 0.2s gone, scaleTimer is 0.3,
                    // percent is 0.6 and the fire is at 0.4 of its full scale.
                    var percent = math.clamp(handleVFX.scaleTimer / _data.additionalDuration.x, 0f, 1f);
                    var reversePercent = 1f - percent;
                    ScaleVFX(handleVFX.fireVFX, reversePercent * _startFireVFXScale);
                    if (percent <= 0f  && !isSpawnCastingEntity)
                    {
                        SpawnCasting();
                        isSpawnCastingEntity = true;
                    }
                }
                else
                {   
                    // The fade fraction runs from 1 down to 0 as the fade timer empties. For
                    // example, 0.5 left of 2 gives 0.25.
                    FadeVfx(handleVFX.fireVFX, fadeTimer / _data.additionalDuration.y, out bool done);
                    if (done)
                    {
                        _trapManager.StopSound(trapID);
                        if (handleVFX.fireVFX != null)
                        {
                            PoolManager.Release(handleVFX.fireVFX);
                            // Puts the cached emission and gradient back on the released object's
                            // FadeParticleSystem children. Without this, the next use of the
                            // pooled instance would start faded.
                            ResetFireVFX(handleVFX.fireVFX);
                        }

                        if(handleVFX.muzzle != null){
                            PoolManager.Release(handleVFX.muzzle);
                        }
                        handleVFX = null;
                    } 
                }
            } 
        }
        private void ScaleVFX(GameObject vfx, float scale)
        {
            if (vfx != null)
            {
                vfx.transform.localScale = Vector3.one * scale;
            }
        }
        private void SpawnAttackIndicator()
        {
            if (hasIndicator)
            {
                var spawnPos = indicatorTransform.position;
                // Each attack instantiates a new copy of the converted indicator entity and places
                // it at indicatorTransform, with the trap's rotation.
                var indicatorEntity = _entityManager.Instantiate(_indicatorEntity);
                _entityManager.SetComponentData(indicatorEntity, new Translation { Value = spawnPos });
                _entityManager.SetComponentData(indicatorEntity, new Rotation { Value = transform.rotation });
            }
        }
        private void FadeVfx(GameObject vfx, float percent, out bool done)
        {
            if (vfx == null)
            {
                done = false;
                return;
            }

            // The countdown can overshoot below zero, so the fraction is clamped at zero. Done is
            // reported only when it reaches zero. For a null vfx, done is false.
            if (percent < 0f)
            {
                percent = 0f;
            }
            var fadeParticles = vfx.transform.GetComponentsInChildren<FadeParticleSystem>();
            foreach (var fadeParticle in fadeParticles)
            {
                fadeParticle.FadeParticle(percent);
            }

            if (percent <= 0f)
            {
                done = true;
                return;
            }
            done = false;
        }

        private void RemoveObject()
        {
            if (handleVFX != null)
            {
                if (handleVFX.fireVFX != null)
                {
                    PoolManager.Release(handleVFX.fireVFX);
                    ResetFireVFX(handleVFX.fireVFX);
                }
                if(handleVFX.muzzle != null){
                    PoolManager.Release(handleVFX.muzzle);
                }

            }
            handleVFX = null;
            canTrigger = false;
            hasActive = false;
            // Resetting the fade timer and the flags leaves no attack half-finished. Because
            // canTrigger is cleared, the trap can arm again only after Update sees the cooldown
            // expired.
            waitToEndVFXTimer = _data.additionalDuration.y;
            readyToAttack = false;
        }

        private void ResetFireVFX(GameObject vfx)
        {
            var vfxs = vfx.GetComponentsInChildren<FadeParticleSystem>();
            foreach (var obj in vfxs)
            {
                obj.ResetFireVFX();
            }
        }
        private GameObject SpawnMuzzle(Vector3 position, Quaternion rot){
            GameObject muzzle = null;
            if(hasMuzzle && muzzlePrefab != null){
                // A muzzle is spawned only when hasMuzzle is set and a prefab is assigned.
                // Otherwise null is stored and later skipped on release.
                muzzle = PoolManager.GetPool(muzzlePrefab).RetrieveObject(position, rot, null);
            }
            return muzzle;
        }
        private void SpawnCasting()
        {
            var spawnPos = attackTransform.position;
            var spawnRot = transform.rotation;
            _trapManager.SpawnGargoyleCasting(spawnPos, spawnRot);
        } 
    }
}
