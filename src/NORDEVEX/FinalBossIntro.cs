/*
 * Plays the final boss entrance. It picks a spot near the map centre that the chest spawner
 * accepts and faces it toward the target. It then places the visual transform high above that
 * spot, marks the landing point with an indicator and tweens the transform down. The boss is
 * charged, invulnerable and untargetable from DoIntro until the tween completes. Completion clears
 * these flags and raises onIntroDone.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using VContainer;

namespace NORDEVEX
{
    public class FinalBossIntro : MonoBehaviour
    {
        [SerializeField]
        private GameObject indicatorBossPrefab;

        [SerializeField]
        private ActionAnimConfigCombine animation;

        [SerializeField]
        private float indicatorOffsetY;

        [SerializeField]
        private float bossStartSpawnPositionY = 15f;

        [SerializeField]
        private float bossFlyDownDuration = 2f;

        /// <summary>
        /// The provider fields are filled from the caster through the CasterProvider attribute, not
        /// in this class.
        /// </summary>
        [CasterProvider(true)]
        private ITransformProvider _transformProvider;

        [CasterProvider(true)]
        private ITargetProvider _targetProvider;

        [CasterProvider(true)]
        private IDamageProvider _damageProvider;

        [CasterProvider(true)]
        private IMovementProvider _movementProvider;

        [CasterProvider(true)]
        private IAnimationProvider _animationProvider;

        private ILevelLayoutProvider _levelLayoutProvider;
        private IChestSpawner _chestSpawner;

        /// <summary>
        /// The visual transform that flies down; SetTarget must be called before DoIntro.
        /// </summary>
        private Transform _target;
        private GameObject _indicatorBossObj;
        private float _damageOrigin;
        private float _speedOrigin;

        private bool _isDoingIntro;
        private Tween _tween;

        public bool IsDoingIntro => _isDoingIntro;

        public Action onIntroStart;
        public Action onIntroDone;

        private void Awake()
        {
            _levelLayoutProvider = CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>();
            _chestSpawner = CoreLifetimeScope.SharedContainer.Resolve<IChestSpawner>();
        }

        public void SetTarget(Transform target)
        {
            _target = target;
        }

        public void DoIntro()
        {
            // A second call during the intro is ignored.
            if (_isDoingIntro) return;
            _isDoingIntro = true;

            _movementProvider.SetCharge(true);
            _movementProvider.SetInvulnerable(true);
            _movementProvider.SetUntargetable(true);

            var bossPosition = CalculateBossPosition();
            var bossRotation = Quaternion.LookRotation(
                Vector3.Normalize(_targetProvider.GetTargetPosition().ToPinnedY() - bossPosition.ToPinnedY()));

            // The logical position stays on the ground, while only the visual _target starts high
            // above it.
            _transformProvider.Position = bossPosition;
            _transformProvider.Rotation = bossRotation;

            bossPosition.y = bossStartSpawnPositionY;

            _target.position = bossPosition;
            _target.rotation = bossRotation;

            _indicatorBossObj = Instantiate(indicatorBossPrefab, transform);
            // The indicator keeps the ground X/Z and uses indicatorOffsetY for its height.
            _indicatorBossObj.transform.position = new Vector3(bossPosition.x, indicatorOffsetY, bossPosition.z);

            _animationProvider.PlayAnim(animation);

            onIntroStart?.Invoke();
            // The tween is kept so that Shutdown can kill it.
            _tween = DoFlyDown().OnComplete(() =>
            {
                _movementProvider.SetCharge(false);
                _movementProvider.SetInvulnerable(false);
                _movementProvider.SetUntargetable(false);
                _isDoingIntro = false;
                onIntroDone?.Invoke();
            });
        }

        public void Shutdown()
        {
            Destroy(_indicatorBossObj);
            _tween?.Kill();
        }

        private Tween DoFlyDown()
        {
            // Moves from the spawn height to y = 0 over bossFlyDownDuration: 15 to 0 in 2 seconds
            // by default.
            return _target.DOMoveY(0f, bossFlyDownDuration);
        }

        private Vector3 CalculateBossPosition()
        {
            var mapRect = _levelLayoutProvider.GetLevelLayoutRect();
            // (x*2 + z)/2 equals x + z/2, so with x, y as the corner and z, w as the size, this is
            // the centre. For example, the rect (-10, -20, 40, 60) gives (10, 0, 10).
            var position = new Vector3((mapRect.x * 2 + mapRect.z) / 2, 0, (mapRect.y * 2 + mapRect.w) / 2);

            var dodgePass = 0;
            while (true)
            {
                // It tests a 2-unit radius. When blocked, it steps 2 units away from the blocking
                // point and tries again. It stops after 100 passes even if the spot is still
                // blocked.
                if (_chestSpawner.CanSpawn(position, 2f, out var notSpawnPosition))
                    break;
                if (dodgePass >= 100)
                    break;
                var direction = Vector3.Normalize(position - notSpawnPosition);
                position += direction * 2f;
                dodgePass++;
            }

            return position;
        }
    }
}
