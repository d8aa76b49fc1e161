/*
 * Keeps a Feast debuff domain around the hero: an ECS entity cloned from the base's casting entity
 * carries a DebuffDomainComponent whose radius grows with Vitality, and the VisualEffect is
 * resized to match. CustomInitialize creates the entity and caches the effect.
 * UpdateParticlesAndCasting shows the effect once the stage is ready and, while it shows,
 * recomputes the radius and rewrites the component and effect size. Shutdown destroys the entity,
 * hides the effect and kills any radius tween.
 */
using DG.Tweening;
using Unity.Entities;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class FeastAreaOfEffectPlayer : ShieldAreaOfEffectPlayer
    {
        [Header("Feast data")]
        [SerializeField] private float radius = 3.8f;
        /// <summary>
        /// Upper bound for the computed radius.
        /// </summary>
        [SerializeField] private float radiusCap = 40f;
        [SerializeField] private float vfxScale = 1.2f;
        [SerializeField] private DomainExpansionTechnique domainExpansionTechnique;
        [SerializeField] private DebuffDomainEffectType configAvailableEffects;
        /// <summary>
        /// LinearOverTime durations: the first growth uses firstExpansionDuration, every later
        /// change laterExpansionDuration.
        /// </summary>
        [SerializeField] private float firstExpansionDuration = 2.5f;
        [SerializeField] private float laterExpansionDuration = 0.5f;
        
        [Inject] private IStageController _stageController;

        private Entity _domainEntity;
        private VisualEffect _vfxEffectController;

        /// <summary>
        /// Both radii start at 0; _oldCachedRadius holds the last target, not the current value, so
        /// an unchanged target never restarts the tween.
        /// </summary>
        private float _currentRadius;
        private float _oldCachedRadius;
        private Tween _radiusExpandTween;
        private bool _expandedOnce = false;

        protected override void CustomInitialize()
        {
            var entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            _domainEntity = entityManager.Instantiate(_castingEntity);
            if (_vfxInstance != null)
            {
                _vfxEffectController = _vfxInstance.GetComponent<VisualEffect>();
            }
        }

        private void UpdateDomainRadius()
        {
            switch (domainExpansionTechnique)
            {
                case DomainExpansionTechnique.Immediate:
                    // Radius is radius + Vitality * bonusScalePerRange clamped to [0, radiusCap],
                    // e.g. Vitality 10 and a bonus of 0.5 give 8.8, while Vitality 100 gives 53.8,
                    // capped to 40.
                    _currentRadius = Mathf.Clamp(
                        radius + _characterStatProvider.Vitality * bonusScalePerRange, 0, radiusCap);
                    _oldCachedRadius = _currentRadius;
                    _expandedOnce = true;
                    break;
                case DomainExpansionTechnique.LinearOverTime:
                    var radiusToLerp = Mathf.Clamp(
                        radius + _characterStatProvider.Vitality * bonusScalePerRange, 0, radiusCap);
                    
                    // Kill(false) stops the old tween where it is without firing its OnComplete,
                    // so the new tween continues from the current radius instead of jumping.
                    if (Mathf.Abs(_oldCachedRadius - radiusToLerp) > Mathf.Epsilon)
                    {
                        if (_radiusExpandTween != null)
                        {
                            _radiusExpandTween.Kill(false);
                        }
                        // The first tween runs from 0 to the target over 2.5 s by default; later
                        // ones take 0.5 s.
                        _radiusExpandTween = DOTween.To(
                                () => _currentRadius, 
                                (value) => _currentRadius = value, 
                                radiusToLerp, 
                                _expandedOnce ? laterExpansionDuration : firstExpansionDuration)
                            .SetEase(Ease.Linear)
                            .OnComplete(() =>
                            {
                                // A null reference marks that no tween is running.
                                _radiusExpandTween = null;
                            });
                        _oldCachedRadius = radiusToLerp;
                        _expandedOnce = true;
                    }
                    break;
            }
        }

        protected override void UpdateParticlesAndCasting()
        {
            if (!_vfxEffectController.Showing && _stageController.IsReady)
            {
                _vfxEffectController.Show();
            }

            if (_vfxEffectController.Showing)
            {
                UpdateDomainRadius();

                if (_domainEntity != Entity.Null)
                {
                    World.DefaultGameObjectInjectionWorld.EntityManager.SetComponentData(_domainEntity, GetDebuffDomain(_currentRadius));
                }

                if (_vfxEffectController != null)
                {
                    // Effect size is diameter times vfxScale, e.g. radius 8.8 gives 8.8 * 1.2 * 2
                    // = 21.12 on X and Y; Z is kept.
                    _vfxEffectController.Size = new Vector3(
                        _currentRadius * vfxScale * 2f, 
                        _currentRadius * vfxScale * 2f,
                        _vfxEffectController.Size.z);
                }
            }
        }

        public override void Shutdown()
        {
            base.Shutdown();
            World.DefaultGameObjectInjectionWorld.EntityManager.DestroyEntity(_domainEntity);
            // Entity.Null makes UpdateParticlesAndCasting skip writing to the destroyed entity.
            _domainEntity = Entity.Null;
            _vfxEffectController.Hide();
            _vfxEffectController = null;
            if (_radiusExpandTween != null)
            {
                _radiusExpandTween.Kill(false);
                _radiusExpandTween = null;
            }
        }

        private DebuffDomainComponent GetDebuffDomain(float radiusFinal)
        {
            // The center follows the hero's TargetPosition3 each update; damageTakenModMax scales
            // with Vitality, e.g. Vitality 10 and a ratio of 0.02 give 0.2.
            var domainComponent = new DebuffDomainComponent
            {
                position = _heroPositionProvider.TargetPosition3,
                radius = radiusFinal,
                speedModMin = _characterStatProvider.FeastStatusLowestSpeedValue,
                damageTakenModMax = _characterStatProvider.Vitality * _characterStatProvider.FeastStatusDamageTakenRatio,
                debuffID = StatusEffectID.Feast,
                availableEffects = configAvailableEffects,
                domainID = DebuffDomainID.FeastDomain,
            };
            return domainComponent;
        }

        private enum DomainExpansionTechnique
        {
            Immediate,
            LinearOverTime
        }

        /// <summary>
        /// Reports success with no checks.
        /// </summary>
        public override bool Activate()
        {
            return true;
        }
    }
}
