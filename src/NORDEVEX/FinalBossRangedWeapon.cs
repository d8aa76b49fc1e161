/*
 * Fires a boss weapon at a world position by pattern: Shot builds a DOTween sequence here, while
 * Thrown and Burst go to inherited methods. For a shot the weapon is aimed horizontally with
 * random jitter, scaled and made active, then the sequence plays an optional appear tween, spawns
 * projectiles in a callback, waits, plays an optional disappear tween and finishes in a final
 * callback. BeginAction hides the mounted copy through the mounting manager and EndAction shows it
 * again, so MountingManager must be set before any attack. The per-frame Update does nothing, so
 * the sequence callbacks drive the whole attack.
 */
using System;
using UnityEngine;
using System.Linq;
using DG.Tweening;
using Random = System.Random;
using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Ranged boss weapon that fires at a given position. Damage and both managers are injected
    /// through write-only setters before use.
    /// </summary>
    public class FinalBossRangedWeapon : StandardRangedWeapon
    {
        /// <summary>
        /// Set only through the write-only properties below. Both BeginAction and EndAction call
        /// this manager without a null check.
        /// </summary>
        private MountingManager _mountingManager;
        private FinalBossAnchoringManager _anchoringManager;

        private float _damage;

        public MountingManager MountingManager
        {
            set => _mountingManager = value;
        }

        public FinalBossAnchoringManager AnchoringManager
        {
            set => _anchoringManager = value;
        }

        public float Damage
        {
            set => _damage = value;
        }

        /// <summary>
        /// Read-only view of the inherited attackPattern field. SetAttack takes its own pattern
        /// argument and does not read this.
        /// </summary>
        public RangedAttackPattern AttackPattern => attackPattern;

        /// <summary>
        /// Unknown patterns do nothing.
        /// </summary>
        public void SetAttack(Vector3 position, RangedAttackPattern attackPattern)
        {
            // Shot and Burst pass Entity.Null, so they carry no target entity and aim by position
            // alone.
            switch (attackPattern)
            {
                case RangedAttackPattern.Shot:
                    AttackShot(position, Entity.Null);
                    break;
                case RangedAttackPattern.Thrown:
                    AttackThrown(position);
                    break;
                case RangedAttackPattern.Burst:
                    AttackShotBurst(position, Entity.Null);
                    break;
                default:
                    return;
            }
        }

        protected override void Start()
        {
            // The weapon instance is created before the behavior and controller are set up, so it
            // already exists when they receive this weapon.
            CreateWeaponInstance();

            // A behavior found on this GameObject is used only when none was assigned.
            if(rangedBehavior == null && TryGetComponent(out RangedWeaponBehavior behavior))
            {
                rangedBehavior = behavior;
            }

            if(rangedBehavior != null)
            {
                rangedBehavior.Setup(this);
            }
            
            if(RangedWeaponController is RangedWeaponControllerBase controller)
            {
                controller.Setup(this);
            }
        }
        
        protected override void CreateWeaponInstance()
        {
            // Instantiated without a parent, so WeaponAttackShot takes its unparented scale branch
            // unless the transform is reparented later.
            weaponTransform = Instantiate(protoPrefab).transform;

            if(enableWeaponEmission)
            {
                var weaponRenderer = weaponTransform.GetComponentInChildren<MeshRenderer>();
                if(weaponRenderer)
                {
                    // Reading material gives this renderer its own material instance, so the
                    // change doesn't touch the shared asset. It is passed to DestroyLater because
                    // Unity does not free such instances along with the object.
                    var mat = weaponRenderer.material;
                    ConfigureMaterial(mat);
                    DestroyLater(mat);
                }
            }

            // The weapon stays hidden until an attack activates it.
            SetWeaponActive(false);
        }

        /// <summary>
        /// Left empty on purpose, so nothing runs per frame from the base class.
        /// </summary>
        protected override void Update()
        {
            
        }

        protected override void BeginAction()
        {
            _isInAction = true;
            _attackState = AttackState.Appear;
            
            // The mounted copy is dissolved away while the standalone weapon acts, and shown again
            // in EndAction.
            _mountingManager.HideItem(_instancedItem);
        }

        protected override void EndAction()
        {
            // Only the in-action flag is cleared. _attackState keeps whatever the last BeginState
            // set.
            _isInAction = false;
            
            _mountingManager.ShowItem(_instancedItem);
        }

        protected override void WeaponAttackShot(Vector3 targetPosition, Entity targetEntity)
        {
            // Used only to find the aim direction. The projectiles spawn from GetSpawnPosition,
            // which is read later inside the attack callback.
            var spawnPos = weaponTransform.position;

            // The target is flattened to a fixed attack height, and the direction ignores height,
            // so the weapon always aims horizontally.
            targetPosition.y = attackYPosition;
            _targetAttackPosition = targetPosition;
            
            var attackDirection = Vector3.Normalize((targetPosition - spawnPos).ToPinnedY());
            // Each axis is drawn from minus to plus its jitter value, in degrees. For example, a
            // jitter of (5, 0, 0) tilts the pitch by up to 5 degrees either way and leaves yaw and
            // roll unchanged. The jitter is applied after LookRotation, so it acts in the weapon's
            // own frame.
            var rotateX = UnityEngine.Random.Range(-weaponShotType.jitterWeaponRotateRandomAxis.x,
                weaponShotType.jitterWeaponRotateRandomAxis.x);
            var rotateY = UnityEngine.Random.Range(-weaponShotType.jitterWeaponRotateRandomAxis.y,
                weaponShotType.jitterWeaponRotateRandomAxis.y);
            var rotateZ = UnityEngine.Random.Range(-weaponShotType.jitterWeaponRotateRandomAxis.z,
                weaponShotType.jitterWeaponRotateRandomAxis.z);
            var rotateTiltness = Quaternion.Euler(rotateX, rotateY, rotateZ);
            var worldRotation = Quaternion.LookRotation(attackDirection) *
                                rotateTiltness * weaponShotType.weaponOffsetRotate;

            var go = weaponTransform.gameObject;
            weaponTransform.rotation = worldRotation;
            if (weaponTransform.parent == null)
            {
                weaponTransform.localScale = Vector3.one * weaponShotType.weaponScale;
            }
            else
            {
                // Divides out the parent's uniform scale, read from the x axis only, so the world
                // size matches weaponScale.
                weaponTransform.localScale =
                    Vector3.one / weaponTransform.parent.lossyScale.x * weaponShotType.weaponScale;
            }

            // The controller is optional, and every use of it below checks it first.
            RangedWeaponControllerBase rangedController = go.GetComponent<RangedWeaponControllerBase>();
            if(kickBackAmount > 0.0f)
            {
                _kickbackDirection = -attackDirection;
            }

            if(attachToPlayer)
            {
                // An anchor is requested only once per attack and is released in the final
                // callback.
                if (!_anchorHandle.HasValue && RequirePersistentAnchorForAttack())
                {
                    _anchorHandle = _anchoringManager.GetPersistentAnchor(this);
                    UpdatePosition();
                }
                
                _kickbackTimer = weaponShotType.weaponAppearSpeed;
            }

            if(rangedController)
            {
                rangedController.ResetState();
            }

            // Runs before the sequence is built, so the mounted copy is already hiding and the
            // state is Appear while the appear tween plays.
            BeginAction();

            // When an unholster is required, the weapon is not activated here, and the final
            // callback keeps it active and holds on to the anchor.
            if(!IsUnHolsterRequired())
            {
                SetWeaponActive(true);
            }

            // Awaker anim
            sequence = DOTween.Sequence();

            Tween appear = null, disappear = null;
            if(rangedController != null && rangedController.HasAppearOverride)
            {
                appear = rangedController.CreateAppearTween(weaponShotType.weaponAppearSpeed,
                    weaponShotType.weaponAppearEase, targetPosition);
            }
            if(rangedController != null && rangedController.HasDisappearOverride)
            {
                disappear = rangedController.CreateDisappearTween(weaponShotType.weaponDisappearSpeed,
                    weaponShotType.weaponDisappearEase);
            }

            // Appear
            if(appear != null)
            {
                sequence.Append(appear);
            }

            // Attack
            int shots = GetShotsPerAttack(out var projectileIndexOffset);
            sequence.AppendCallback(() =>
            {
                BeginState(AttackState.Attack);
                UpdateFollow(true);
                PlayAttackSFX();
		
                // Read when the callback fires, after any appear tween has moved the weapon.
                Vector3 spawnPos = GetSpawnPosition();
                for(int i = 0; i < shots; ++i)
                {
                    // Each projectile gets its own index out of the total and the flattened target
                    // position.
                    SpawnProjectile(Entity.Null, spawnPos, targetPosition, i, shots);
                }

                if(rangedController)
                {
                    rangedController.SetAttackState();
                }
            });
            // An empty tween joined to the attack callback, so the sequence waits
            // weaponAppearDuration before disappearing.
            sequence.Join(DOTween.To(() => 0f, x => x = 0f, 1f, weaponShotType.weaponAppearDuration));

            // Exhaustion
            if(disappear != null)
            {
                sequence.Append(disappear);
            }

            // This final callback runs after the disappear tween, or right after the timing tween
            // when there is none.
            sequence.AppendCallback(() =>
            {
                // Cleared first, so the sequence counts as finished before EndAction runs.
                sequence = null;

                if(!IsUnHolsterRequired())
                {
                    if(_anchorHandle.HasValue)
                    {
                        _anchorProvider.ReleasePersistentAnchor(_anchorHandle.Value);
                    }
                    _anchorHandle = null;
                    SetWeaponActive(false);
                }

                // Runs whether or not the unholster branch ran, so the mounted copy is always
                // shown again once the sequence ends.
                EndAction();
            });
        }

        public void ResetWeaponFallDown()
        {
        }
    }
}
