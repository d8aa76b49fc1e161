using DG.Tweening;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Dashes the caster so that the target ends up inside a cast range: its own, or the one of
    /// the skill the tree wants to use next (AimTargetForCastRange). The dash plays the dash
    /// animation toward its direction, shows the trails and holds the caster's own movement.
    /// </summary>
    public class FBS_Dash : Skill
    {
        public float dashDuration = 0.4f;
        public float maxDashDistance = 10f;
        public Ease dashEase = Ease.OutQuad;

        [CasterProvider] private ITransformProvider _transformProvider;
        [CasterProvider] private ITargetProvider _targetProvider;
        [CasterProvider] private IMovementProvider _movementProvider;
        [CasterProvider(isRequireLatest:false)] private IAnimationProvider _animationProvider;
        [CasterProvider(isRequireLatest:false)] private ITrailsProvider _trailsProvider;

        private ILevelLayoutProvider _levelLayoutProvider;
        private Vector2 _aimCastRange;
        private bool _hasAim;

        /// <summary>
        /// The next dash ends within castRange (x min, y max distance) of the target.
        /// </summary>
        public void AimTargetForCastRange(Vector2 castRange)
        {
            _aimCastRange = castRange;
            _hasAim = true;
        }

        protected override void OnInit()
        {
            _levelLayoutProvider = CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>();
        }

        protected override void OnExecute()
        {
            var start = _transformProvider.Position;
            var destination = GetDestination(start);
            var move = (destination - start).ToPinnedY();
            if (move.sqrMagnitude < 0.0001f)
            {
                Complete();
                return;
            }

            // The animation takes the direction in the caster's own frame.
            var localDirection = Quaternion.Inverse(_transformProvider.Rotation) * move.normalized;
            _animationProvider?.PlayDash(localDirection.x, localDirection.z);
            _trailsProvider?.SetActiveTrails(true);
            _movementProvider.SetCharge(true);

            KillOnStop(DOVirtual.Float(0f, 1f, dashDuration, t =>
                {
                    _transformProvider.Position = Vector3.Lerp(start, destination, t);
                })
                .SetEase(dashEase)
                .OnComplete(Complete));
        }

        protected override void OnStop(bool isInterrupt)
        {
            _hasAim = false;
            _animationProvider?.StopDash();
            _trailsProvider?.SetActiveTrails(false);
            _movementProvider.SetCharge(false);
        }

        /// <summary>
        /// The point on the line to the target at the middle of the cast range, at most
        /// maxDashDistance away and inside the level. Already in range, the caster stays.
        /// </summary>
        private Vector3 GetDestination(Vector3 start)
        {
            var range = _hasAim ? _aimCastRange : CastRange;
            var target = _targetProvider.GetTargetPosition();
            var toTarget = (target - start).ToPinnedY();
            var distance = toTarget.magnitude;
            if (distance >= range.x && distance <= range.y) return start;

            var direction = distance > 0.0001f ? toTarget / distance : _transformProvider.Rotation * Vector3.forward;
            var desired = (range.x + range.y) * 0.5f;
            var moveDistance = Mathf.Clamp(distance - desired, -maxDashDistance, maxDashDistance);
            var destination = start + direction * moveDistance;
            destination.y = start.y;
            return _levelLayoutProvider.ClampPosition(destination);
        }
    }
}
