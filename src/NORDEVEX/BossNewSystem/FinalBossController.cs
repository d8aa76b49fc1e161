/*
 * Builds and runs the final boss's visible model on top of the shared boss logic in
 * BossController. OnStart spawns the model and then wires the dash trails, mounted weapons,
 * optional intro and optional laugh to it. Each UpdateAfterSync copies the synced position,
 * rotation and flash value from bsd onto the model and ticks the behaviour tree. The intro's start
 * and done events switch both of those off and back on. The class also serves the behaviour tree
 * as the movement and trails provider and hands out the animation and weapon objects on request.
 */
using System.Collections.Generic;
using TrailsFX;
using Unity.Mathematics;
using UnityEngine;
using VContainer;

namespace NORDEVEX.BossNewSystem
{
    /// <summary>
    /// Every setup step reads _model, so nothing here works before OnStart has run SetupBossModel.
    /// </summary>
    public class FinalBossController : BossController, IMovementProvider, ITrailsProvider
    {
        public GameObject   modelPrefab;
        public AudioBundle  deadSFX;

        private GameObject              _model;
        private Material                _bossMaterial;
        private readonly List<TrailEffect>     _trailEffects = new List<TrailEffect>();
        private FinalBossMountingWeapon _mountingWeapon;
        private FinalBossAnimation      _animation;
        private FinalBossIntro          _intro;
        private FinalBossLaugh          _bossLaugh;

        /// <summary>
        /// Both flags start true, so a boss without a FinalBossIntro component fights and follows
        /// its synced transform from the first frame.
        /// </summary>
        private bool    _isFighting         = true;
        private bool    _updateTransform    = true;
        
        private static readonly int FlashID = Shader.PropertyToID("_Flash");

        protected override void OnAwake() {
            // _intro and _bossLaugh may be absent and are null-checked later, while
            // _mountingWeapon is used without a check.
            _mountingWeapon = GetComponent<FinalBossMountingWeapon>();
            _intro = GetComponent<FinalBossIntro>();
            _bossLaugh = GetComponent<FinalBossLaugh>();
        }

        protected override void OnStart()
        {
            // SetupBossModel must come first because every later step reads components from the
            // model it creates.
            SetupBossModel();
            SetupDashAction();
            SetupMountingWeapon();
            SetupIntro();
            SetupBossLaugh();
        }
        
        protected override void UpdateAfterSync()
        {
            // The base update runs first so the values copied below are the ones synced this
            // frame.
            base.UpdateAfterSync();
            if (_updateTransform)
            {
                UpdateBossPosition();
                UpdateBossRotation();

                UpdateBossFlash();
            }
            
            // The tree is ticked only when no intro is playing and the boss data marks this boss
            // as tree-driven.
            if (_isFighting && _bossData.isControlByTree)
            {
                _behaviourTreeOwner.Tick();
            }
        }

        protected override void OnDead()
        {
            // The reported value is the difficulty ID plus one, so difficulty ID 0 is sent as 1.
            _unlockStatusProvider.ProcessEvent(new NORDEVEX.Collector.CollectorEvent()
            {
                eventType = NORDEVEX.Collector.CollectorEventType.DestroyFinalBoss,
                value = (int)(_gameStateProvider.CurrentDifficultyModifier.difficultyID+1)
            });
            
            if (_bossData.endLevelWhenDie)
            {
                MoreMountains.Tools.MMGameEvent.Trigger("FinalBossDie");
            }
            
            _soundPlayer.PlayThrottledSFXSound(deadSFX);
        }

        protected override void OnShutdown()
        {
            // The boss is dropped to ground height and its flash is cleared. Both are pushed to
            // the model directly, because _updateTransform may be false at this point.
            float3 groundPosition = bsd.entityPosition.Value;
            groundPosition.y = 0;
            bsd.entityPosition.MonoSet(groundPosition);
            bsd.flashValue.MonoSet(0);
            UpdateBossFlash();
            UpdateBossPosition();
            
            if (_intro != null) {
                _intro.Shutdown();
            }
            _mountingWeapon.Shutdown();
            
            _animation.SetDead();
        }
        
        private void SetupBossModel()
        {
            // The model is parented to this object, and the material is cloned so that setting
            // _Flash changes only this boss's renderer and not the shared asset.
            _model = Instantiate(modelPrefab, transform);
            var skinnedMeshRenderer = _model.GetComponentInChildren<SkinnedMeshRenderer>();
            _bossMaterial = Instantiate(skinnedMeshRenderer.sharedMaterial);
            skinnedMeshRenderer.material = _bossMaterial;

            var animator = _model.GetComponent<Animator>();
            // The Animator must be on the model's root object, since GetComponent does not search
            // its children.
            _animation = new FinalBossAnimation(animator);
        }

        private void SetupDashAction()
        {
            var dashProvider = _model.GetComponent<DashProvider>();
            if (dashProvider)
            {
                // Trails exist only if the model has a DashProvider, and all collected trails
                // start inactive until SetActiveTrails turns them on.
                _trailEffects.AddRange(dashProvider.TrailsEffects);
            }
            _trailEffects.ForEach(x => x.active = false);
        }
        
        private void SetupMountingWeapon() {
            _mountingWeapon.SetManager(_model.GetComponent<FinalBossMountingManager>(),
                                       _model.GetComponent<FinalBossAnchoringManager>());
        }

        private void SetupIntro() {
            if (_intro == null) {
                return;
            }
            _intro.SetTarget(_model.transform);
            _intro.InjectCasterProviderFrom(this);
            // Both handlers are attached before DoIntro, so they are already in place if the intro
            // raises its start event at once. During the intro the health bar is hidden, the tree
            // is paused and the model stops following the synced transform.
            _intro.onIntroStart += () => {
                                        if (_healthBar != null) _healthBar.SetActiveFalse();
                                        _isFighting         = false;
                                        _updateTransform    = false;
                                    };
            _intro.onIntroDone += () => {
                                        if (_healthBar != null) _healthBar.SetActiveTrue();
                                        _isFighting         = true;
                                        _updateTransform    = true;
                                    };
            _intro.DoIntro();
        }

        private void SetupBossLaugh() {
            if (_bossLaugh == null) {
                return;
            }
            _bossLaugh.InjectCasterProviderFrom(this);
        }

        private void UpdateBossPosition()
        {
            _model.transform.position = Position;
        }

        private void UpdateBossRotation()
        {
            _model.transform.rotation = Rotation;
        }

        private void UpdateBossFlash()
        {
            _bossMaterial.SetFloat(FlashID, bsd.flashValue.Value);
        }

        /// <summary>
        /// Only IAnimationProvider and IWeaponManagerProvider are answered, and any other type gets
        /// null.
        /// </summary>
        public override object GetExternalProvider(System.Type providerType)
        {
            if (providerType == typeof(IAnimationProvider))
            {
                return _animation;
            }
            if (providerType == typeof(IWeaponManagerProvider))
            {
                return _mountingWeapon;
            }
            return null;
        }
       

        #region IMovementProvider

        public float GetSeekSpeed()
        {
            return bsd.seekTargetSpeed.Value;
        }
        public void SetSeekSpeed(float speed)
        {
            bsd.seekTargetSpeed.MonoSet(speed);
        }
        public void RemoveKnockBackForce()
        {
            bsd.knockBackForce.MonoSet(0);
        }
        public void SetCharge(bool stopMove)
        {

           // One flag sets both charging and chargeSystem to the same value.
           bsd.charging.MonoSet(stopMove);
           bsd.chargeSystem.MonoSet(stopMove);
        }

        #endregion

        #region IDamageBoss

        public void SetInvulnerable(bool status) {
            bsd.invulnerable.MonoSet(status);
        }
        public void SetUntargetable(bool status) {
            bsd.untargetable.MonoSet(status);
        }
        #endregion
        /// <summary>
        /// The value is applied to every trail gathered in SetupDashAction, and this does nothing
        /// if the model had no DashProvider.
        /// </summary>
        public void SetActiveTrails(bool value)
        {
            _trailEffects.ForEach(x => x.active = value);
        }
    }
}
