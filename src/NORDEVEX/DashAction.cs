/*
 * Runs the hero's dash as a character action. Activate spends a ready charge and fixes a flat
 * direction, then Update moves the transform each frame by the share of dashDistance covered since
 * the last frame, until progress reaches 1. Charges are a list of remaining cooldown seconds that
 * every public query first resizes to the count derived from the stat. Update ticks every charge
 * down each frame, whether or not a dash is running. Start, each movement step with its progress,
 * and the end are raised as events.
 */
using System;
using System.Collections.Generic;
using NORDEVEX.FSM;
using UnityEngine;
using VContainer;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
    /// <summary>
    /// The hero's dash: a quick move of dashDistance along the hero's facing over dashDuration.
    /// The hero has baseDashCount charges plus the Dash stat; each charge used recovers on its own
    /// after baseCooldown plus the DashCooldown stat (seconds).
    /// </summary>
    public class DashAction : CharacterAction, IMovementUpdate
    {
        [SerializeField] private int baseDashCount = 1;
        [SerializeField] private float baseCooldown = 2f;
        [SerializeField] private float minCooldown = 0.2f;
        [SerializeField] private float dashDistance = 5f;
        [SerializeField] private float dashDuration = 0.2f;

        [Inject] private ICharacterActor _characterActor;
        [Inject] private ICharacterStatProvider _statProvider;
        [Inject] private IHeroMovementProvider _movementProvider;
        [Inject] private ILevelLayoutProvider _levelLayoutProvider;

        // Seconds left before each charge is ready again; 0 is ready.
        private readonly List<float> _chargeCooldowns = new List<float>();
        private bool _isDashing;
        private float _dashTime;
        private Vector3 _dashDirection;

        public event Action OnMovement;
        public event Action OnStart;
        public event Action<float> OnMovingWithProgress;
        public event Action OnEnd;

        public Transform MovementTransform => _characterActor?.CharacterTransform;

        public int TotalPossibleDash
        {
            get
            {
                var stat = _statProvider?.CharacterStat;
                // The floor of the Dash stat is added and the total never drops below one:
                // baseDashCount 1 with dash 1.7 gives 2, and with dash -3 it gives 1.
                return Mathf.Max(1, baseDashCount + (stat != null ? Mathf.FloorToInt(stat.dash) : 0));
            }
        }

        public float Cooldown
        {
            get
            {
                var stat = _statProvider?.CharacterStat;
                // The stat adds to the base, so a negative stat shortens the cooldown down to
                // minCooldown: 2 + (-2.5) gives 0.2.
                return Mathf.Max(minCooldown, baseCooldown + (stat != null ? stat.dashCooldown : 0f));
            }
        }

        /// <summary>
        /// Per charge, from 0 just used to 1 ready.
        /// </summary>
        public List<float> CooldownRecoverProgress
        {
            get
            {
                SyncChargeCount();
                var cooldown = Cooldown;
                var progresses = new List<float>(_chargeCooldowns.Count);
                foreach (var remaining in _chargeCooldowns)
                {
                    // Remaining time over cooldown, inverted: 0.5 s left of a 2 s cooldown gives
                    // 0.75. The clamp keeps a charge that was set under a longer earlier cooldown
                    // from going below 0.
                    progresses.Add(Mathf.Clamp01(1f - remaining / cooldown));
                }

                return progresses;
            }
        }

        public override void Setup()
        {
            _isDashing = false;
            Reload();
        }

        public override bool IsActivable()
        {
            return MovementTransform != null && _movementProvider != null && !_movementProvider.IsHeroDead &&
                   !_movementProvider.IsMovementLocked && !_movementProvider.IsActionLocked;
        }

        public override bool IsCompleted() => !_isDashing;

        public override bool IsInCooldown()
        {
            SyncChargeCount();
            // A ready charge is exactly 0, the value that Update's Mathf.Max, Reload and the
            // refunds write.
            return !_chargeCooldowns.Contains(0f);
        }

        public override void Activate()
        {
            SyncChargeCount();
            // The lowest-index ready charge is spent; with none ready, the call does nothing and
            // raises no event.
            var charge = _chargeCooldowns.IndexOf(0f);
            if (charge < 0)
            {
                return;
            }

            _chargeCooldowns[charge] = Cooldown;
            // The direction is fixed at the start and its vertical part removed, so turning
            // mid-dash does not bend the path and a tilted facing still moves along the ground.
            _dashDirection = MovementTransform.forward;
            _dashDirection.y = 0f;
            _dashDirection.Normalize();
            _dashTime = 0f;
            _isDashing = true;
            OnStart?.Invoke();
        }

        public override bool RefundCooldown(RefundActionType refundActionType)
        {
            SyncChargeCount();
            var inCooldown = new List<int>();
            for (var i = 0; i < _chargeCooldowns.Count; i++)
            {
                // Only charges still cooling are candidates; returning false when all are ready
                // tells the caller that nothing was refunded.
                if (_chargeCooldowns[i] > 0f) inCooldown.Add(i);
            }

            if (inCooldown.Count == 0)
            {
                return false;
            }

            switch (refundActionType)
            {
                case RefundActionType.RandomInCooldown:
                    _chargeCooldowns[inCooldown[Random.Range(0, inCooldown.Count)]] = 0f;
                    break;
                case RefundActionType.FirstInCooldown:
                    _chargeCooldowns[inCooldown[0]] = 0f;
                    break;
                default:
                    // Any other refund type clears every cooling charge.
                    foreach (var i in inCooldown) _chargeCooldowns[i] = 0f;
                    break;
            }

            return true;
        }

        public override void Reload()
        {
            SyncChargeCount();
            for (var i = 0; i < _chargeCooldowns.Count; i++)
            {
                _chargeCooldowns[i] = 0f;
            }
        }

        public override void Shutdown()
        {
            if (_isDashing)
            {
                _isDashing = false;
                // OnEnd fires only if a dash was running, so a second Shutdown call raises
                // nothing.
                OnEnd?.Invoke();
            }
        }

        /// <summary>
        /// With a dashDuration of 0, progress is 1 at once, so the whole distance is covered in the
        /// first Update.
        /// </summary>
        private float Progress => dashDuration > 0f ? Mathf.Clamp01(_dashTime / dashDuration) : 1f;

        // New charges (a higher Dash stat) come ready; lost ones are dropped from the end.
        private void SyncChargeCount()
        {
            var total = TotalPossibleDash;
            while (_chargeCooldowns.Count < total) _chargeCooldowns.Add(0f);
            if (_chargeCooldowns.Count > total) _chargeCooldowns.RemoveRange(total, _chargeCooldowns.Count - total);
        }

        private void Update()
        {
            var deltaTime = Time.deltaTime;
            // Cooldowns use scaled deltaTime, so a timeScale of 0 also stops recovery.
            for (var i = 0; i < _chargeCooldowns.Count; i++)
            {
                _chargeCooldowns[i] = Mathf.Max(0f, _chargeCooldowns[i] - deltaTime);
            }

            if (!_isDashing)
            {
                return;
            }

            var target = MovementTransform;
            if (target == null || _movementProvider == null || _movementProvider.IsHeroDead)
            {
                Shutdown();
                return;
            }

            var previous = Progress;
            _dashTime += deltaTime;
            var progress = Progress;
            // Each step is the change in progress times distance. With 0.2 s and 5 units, a 0.05 s
            // frame adds 0.25 progress, which is 1.25 units. The steps sum to dashDistance unless
            // clamped.
            var position = target.position + _dashDirection * (dashDistance * (progress - previous));
            // On a floor the dash stops at the level layout's bound, as walking does; the hub has none.
            if (_levelLayoutProvider != null && TAGameManager.Instance.CurrentMasterGameState == MasterGameState.MainGame)
            {
                position = _levelLayoutProvider.ClampPosition(position);
            }

            target.position = position;

            OnMovement?.Invoke();
            OnMovingWithProgress?.Invoke(progress);

            // Progress is clamped at 1, so the last frame never overshoots. That frame ends the
            // dash and raises OnEnd.
            if (progress >= 1f)
            {
                _isDashing = false;
                OnEnd?.Invoke();
            }
        }
    }
}
