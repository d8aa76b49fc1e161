/*
 * Adapts StandardMeleeWeapon for bosses: Init does the setup that a player weapon gets elsewhere,
 * and it runs once whether a manager calls it or Start does. Attack maps an AttackPattern to
 * slash, thrust or punch. A slash can be aimed by rotation through an overridden direction hook.
 * The weapon never activates on its own and builds no attack component.
 */
using DG.Tweening;
using System;
using Unity.Burst;
using Unity.Entities;
using Unity.Jobs;
using UnityEngine;

namespace NORDEVEX
{
    public class BossMeleeWeapon : StandardMeleeWeapon
    {
        private bool _initialized;

        protected override bool IsSetAttackComponent => false;

        /// <summary>
        /// Guarded so that the mounting manager can call it before Start without Start repeating
        /// it.
        /// </summary>
        public void Init()
        {
            if (_initialized) return;
            _initialized = true;

            _blobAssetStore = new BlobAssetStore();
            entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            AnchoredPosition = initAnchoredPosition;

            CreateWeaponInstance();

            // Attach attackBehavior
            if (attackBehavior == null)
            {
                // The behavior is taken from this GameObject only when no other source has
                // assigned one.
                if (TryGetComponent<MeleeWeaponBehavior>(out var behavior))
                {
                    attackBehavior = behavior;
                }
            }

            if (attackBehavior != null)
                attackBehavior.Setup(this);

            // Random mirror mode picks the starting side by coin flip: below 0.5 gives true.
            if (mirrorMode == SlashMirrorMode.Random)
                _currentMirrorState = UnityEngine.Random.Range(0f, 1f) < 0.5f;
        }

        public bool Attack(Vector3 attackPos, AttackPattern pattern)
        {
            // Returns false without attacking when ShouldPlay rejects it, so callers can tell
            // whether the attack ran.
            if (!ShouldPlay())
                return false;

            if (pattern == AttackPattern.Slash)
            {
                base.SlashAttack(attackPos);
            }
            else if (pattern == AttackPattern.Thrust)
            {
                ThrustAttack(attackPos, protoAttackRange);
            }
            else if (pattern == AttackPattern.Punch)
            {
                PunchAttack(attackPos, protoAttackRange);
            }
            else if (pattern == AttackPattern.SlashThenThrust)
            {
                // Alternates by attackCount parity: on even counts it thrusts and on odd counts it
                // slashes.
                if (attackCount % 2 == 0)
                    ThrustAttack(attackPos, protoAttackRange);
                else
                    SlashAttack(attackPos);
            }

            return true;
        }

        /// <summary>
        /// Read by CustomSlashDirection; until the two-argument SlashAttack runs it stays
        /// Vector3.zero.
        /// </summary>
        private Vector3 _slashDirection;

        public void SlashAttack(Vector3 position, Quaternion rotation)
        {
            _slashDirection = rotation * Vector3.forward;
            SlashAttack(position);
        }
        
        /// <summary>
        /// The incoming direction is ignored, so every slash follows the last direction set by the
        /// rotation overload.
        /// </summary>
        protected override Vector3 CustomSlashDirection(Vector3 direction)
        {
            return _slashDirection;
        }

        /// <summary>
        /// Stops the trails and entities, ends the action, then kills and clears the running
        /// sequence.
        /// </summary>
        public void StopSlash()
        {
            StopTrails();
            TurnOffEntities(true, true);
            EndAction();
            _sequence?.Kill();
            _sequence = null;
        }

        public void TurnOffCastingEntity()
        {
            entityManager.SetEnabled(_attackEntity, false);
        }

        #region Unity

        protected override void Start()
        {
            Init();
        }

        protected override void TurnOnCastingEntity()
        {
            base.TurnOnCastingEntity();
            _attackTransform.gameObject.SetActive(true);
        }

        protected override void Update()
        {
            OnUpdate();
        }

        #endregion

        public override bool Activate() => false;

        public override AttackComponent CreateAttackComponent()
        {
            return default;
        }
    }
}
