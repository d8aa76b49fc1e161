using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// One boss skill, instantiated from SkillData.prefab under its caster. Execute starts it when
    /// it is idle and off cooldown; Complete (normal end) and Stop (interrupt) end it, kill the
    /// tweens and coroutines it started safely and start the cooldown; Shutdown ends it for good.
    /// Tiered values are read for the caster's tier (the difficulty).
    /// </summary>
    public abstract class Skill : MonoBehaviour
    {
        protected SkillData _data;
        protected ICaster _caster;
        protected int _tier;
        protected URandom _uRandom;

        private IGameStateProvider _gameStateProvider;
        private readonly List<Tween> _safeTweens = new List<Tween>();
        private readonly List<Coroutine> _safeCoroutines = new List<Coroutine>();
        private bool _initialized;
        private bool _isExecuting;
        private bool _isShutdown;
        private bool _isPaused;
        private float _cooldownEndTime;

        public ISoundPlayer SoundPlayer { get; private set; }
        public SkillObjectSpawner SSOSpawner { get; private set; }

        public float DamageScaling => GetCurrentTieredValue(_data.damageScaling, 0f);
        public float Cooldown => GetCurrentTieredValue(_data.cooldown, 0f);
        public float WanderingAfterComplete => GetCurrentTieredValue(_data.wanderingAfterComplete, 0f);
        public Vector2 CastRange => GetCurrentTieredValue(_data.castRange, Vector2.zero);

        private void Awake()
        {
            SoundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            SSOSpawner = SkillObjectSpawner.Create(this);
            _uRandom = URandom.CreateSeeded();
        }

        private void Update()
        {
            if (_isShutdown) return;
            var isPaused = _gameStateProvider.IsPausedGame;
            if (isPaused != _isPaused)
            {
                _isPaused = isPaused;
                OnPause(isPaused);
            }
            OnUpdate(_isExecuting);
        }

        private void OnDestroy()
        {
            KillSafeTweens();
        }

        #region Setup

        public void SetData(SkillData data)
        {
            _data = data;
        }

        /// <summary>
        /// Fills the [CasterProvider] fields from the caster, then runs OnInit once.
        /// </summary>
        public void SetCaster(ICaster caster)
        {
            _caster = caster;
            this.InjectCasterProviderFrom(caster);
            if (_initialized) return;
            _initialized = true;
            OnInit();
        }

        public void SetTier(int tier)
        {
            _tier = tier;
        }

        public ICaster GetCaster()
        {
            return _caster;
        }

        #endregion

        #region Control

        public bool CanExecute()
        {
            return !_isShutdown && !_isExecuting && Time.time >= _cooldownEndTime;
        }

        public bool IsExecuting()
        {
            return _isExecuting;
        }

        public bool Execute()
        {
            if (!CanExecute()) return false;
            _isExecuting = true;
            OnExecute();
            return true;
        }

        /// <summary>
        /// Interrupts the skill; does nothing when it is not running.
        /// </summary>
        public void Stop()
        {
            if (!_isExecuting) return;
            End(true);
        }

        public void RemoveCooldown()
        {
            _cooldownEndTime = 0f;
        }

        /// <summary>
        /// Interrupts a running cast, cleans every spawned object and keeps the skill from running
        /// again.
        /// </summary>
        public void Shutdown()
        {
            if (_isShutdown) return;
            if (_isExecuting) End(true);
            _isShutdown = true;
            KillSafeTweens();
            StopSafeCoroutines();
            OnShutdown();
            SSOSpawner.CleanAll(true);
        }

        /// <summary>
        /// Normal end of the cast, called by the skill itself.
        /// </summary>
        protected void Complete()
        {
            if (!_isExecuting) return;
            End(false);
        }

        private void End(bool isInterrupt)
        {
            _isExecuting = false;
            KillSafeTweens();
            StopSafeCoroutines();
            OnStop(isInterrupt);
            _cooldownEndTime = Time.time + Cooldown;
        }

        #endregion

        #region Safe tweens and coroutines

        /// <summary>
        /// The tween is killed when the skill stops, completes or shuts down.
        /// </summary>
        public T KillOnStop<T>(T tween) where T : Tween
        {
            _safeTweens.RemoveAll(t => t == null || !t.IsActive());
            _safeTweens.Add(tween);
            return tween;
        }

        public Sequence CreateSafeSequence()
        {
            return KillOnStop(DOTween.Sequence());
        }

        /// <summary>
        /// The coroutine runs on this skill and is stopped when the skill stops.
        /// </summary>
        public Coroutine StartSafeCoroutine(IEnumerator routine)
        {
            var coroutine = StartCoroutine(routine);
            _safeCoroutines.Add(coroutine);
            return coroutine;
        }

        /// <summary>
        /// Runs the routines side by side as safe coroutines; ends when every one of them has ended.
        /// </summary>
        public IEnumerator ParallelCoroutine(params IEnumerator[] routines)
        {
            var running = routines.Length;
            foreach (var routine in routines) StartSafeCoroutine(Track(routine));
            while (running > 0) yield return null;

            IEnumerator Track(IEnumerator routine)
            {
                yield return routine;
                running--;
            }
        }

        private void KillSafeTweens()
        {
            foreach (var tween in _safeTweens)
            {
                if (tween != null && tween.IsActive()) tween.Kill();
            }
            _safeTweens.Clear();
        }

        private void StopSafeCoroutines()
        {
            foreach (var coroutine in _safeCoroutines)
            {
                if (coroutine != null) StopCoroutine(coroutine);
            }
            _safeCoroutines.Clear();
        }

        #endregion

        #region Tiered values

        public T GetCurrentTieredValue<T>(List<DValue<T>> values, T defaultValue = default)
        {
            return GetTieredValue(values, _tier, defaultValue);
        }

        /// <summary>
        /// The value of the entry for the tier; without one, the entry of the highest tier below
        /// it; without that either (or with no list), defaultValue.
        /// </summary>
        public static T GetTieredValue<T>(List<DValue<T>> values, int tier, T defaultValue = default)
        {
            if (values == null) return defaultValue;
            var found = false;
            var bestTier = 0;
            var result = defaultValue;
            foreach (var dValue in values)
            {
                var valueTier = dValue.tier;
                if (valueTier > tier || (found && valueTier <= bestTier)) continue;
                found = true;
                bestTier = valueTier;
                result = dValue.value;
            }
            return result;
        }

        #endregion

        #region Virtual Method

        protected virtual void OnInit()
        {
        }

        protected virtual void OnExecute()
        {
        }

        protected virtual void OnUpdate(bool isExecuting)
        {
        }

        protected virtual void OnStop(bool isInterrupt)
        {
        }

        protected virtual void OnPause(bool isPause)
        {
        }

        protected virtual void OnShutdown()
        {
        }

        #endregion
    }
}
