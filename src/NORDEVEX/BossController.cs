/*
 * Runs a boss as a MonoBehaviour whose position, rotation, health and damage live in a
 * BossSyncData object that Start binds to the boss ECS entity. The spawner must supply the entity,
 * the spawner and optionally the enemy data through the Set methods before Start runs. Start then
 * hooks victory, sets up the health bar, loads one Skill per BossData entry for the current
 * difficulty tier and starts the behaviour tree if the data asks for it. Each frame Update runs
 * manual skill input, then hands the death check to the task master system. ShutDown tears
 * everything down once, and it is reached from death, a missing entity, victory or an area-change
 * event.
 */
using System;
using System.Collections.Generic;
using NORDEVEX.FSM;
using DG.Tweening;
using MoreMountains.Tools;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public abstract class BossController : MonoBehaviour,
        MMEventListener<MMGameEvent>,
        ICaster, ITransformProvider, ITargetProvider, IDamageProvider, IHealthProvider
    {
        /// <summary>
        /// Every stat property below reads Value from bsd and writes through MonoSet, so callers
        /// never touch the entity directly.
        /// </summary>
        public Vector3 Position
        {
            get => bsd.entityPosition.Value;
            set => bsd.entityPosition.MonoSet(value);
        }

        public Quaternion Rotation
        {
            get => bsd.entityRotation.Value;
            set => bsd.entityRotation.MonoSet(value);
        }

        public float Health
        {
            get => bsd.health.Value;
            set => bsd.health.MonoSet(value);
        }

        public float MaxHealth
        {
            get => bsd.maxHealth.Value;
            set => bsd.maxHealth.MonoSet(value);
        }

        public float Damage
        {
            get => bsd.damage.Value;
            set => bsd.damage.MonoSet(value);
        }

        public float DamageProjectile
        {
            get => bsd.damageProjectile.Value;
            set => bsd.damageProjectile.MonoSet(value);
        }

        public float DamageMod
        {
            get => bsd.damageMod.Value;
            set => bsd.damageMod.MonoSet(value);
        }

        /// <summary>
        /// Target queries come from the hero position provider; rotation has no target and is
        /// always identity.
        /// </summary>
        public Vector3 GetTargetPosition()
        {
            return _heroPosition.GetTargetPosition();
        }

        public Quaternion GetTargetRotation()
        {
            return Quaternion.identity;
        }

        public Vector3 GetTargetDirection()
        {
            return _heroPosition.GetTargetForward();
        }

        /// <summary>
        /// canForceDestroy is public and is not read anywhere in this class.
        /// </summary>
        public int SkillCount => skills.Count;
        public bool canForceDestroy = false;

        [SerializeField]
        protected BossData _bossData;

        /// <summary>
        /// Shared sync container for every stat property; Start binds it to _bossEntity and
        /// ShutDown unbinds it.
        /// </summary>
        protected readonly BossSyncData bsd = new();

        /// <summary>
        /// Filled by LoadSkill in BossData order, so index i matches the i-th entry of the
        /// blackboard "Skill Chances" list.
        /// </summary>
        protected readonly List<Skill> skills = new();

        /// <summary>
        /// _isDead makes OnDead fire once; _isShutingDown makes ShutDown run once and stops Update
        /// afterwards.
        /// </summary>
        protected bool _isDead;
        protected bool _isShutingDown;
        protected StateID _currentStateID;

        protected IGameStateProvider _gameStateProvider;
        protected IUnlockStatusProvider _unlockStatusProvider;
        protected TaskMasterSystem _taskMasterSystem;
        protected IHeroPositionProvider _heroPosition;
        protected ISoundPlayer _soundPlayer;

        protected HealthBar _healthBar;

        protected BehaviourTreeOwner _behaviourTreeOwner;
        protected Blackboard _blackboard;


        protected AutoSpawnManager _spawnerManager;

        protected Entity _bossEntity;
        protected EnemyData _enemyData;

        private EntityManager _entityManager;

        protected EntityManager EntityManager => _entityManager;

        /// <summary>
        /// The id is clamped into range: with 3 skills, -5 gives skill 0 and 10 gives skill 2. With
        /// no skills the clamp yields 0 and the list access throws.
        /// </summary>
        public Skill GetSkill(int id)
        {
            return skills[math.clamp(id, 0, skills.Count - 1)];
        }

        /// <summary>
        /// Subclasses override this to expose extra providers by type; the base class has none and
        /// returns null.
        /// </summary>
        public virtual object GetExternalProvider(Type providerType)
        {
            return null;
        }

        #region Unity Lifecycle

        void OnEnable()
        {
            this.MMEventStartListening();
        }

        void OnDisable()
        {
            this.MMEventStopListening();
        }

        /// <summary>
        /// Services are resolved here so they exist before subclass OnAwake and before Start.
        /// </summary>
        private void Awake()
        {
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _unlockStatusProvider = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
            _taskMasterSystem = World.DefaultGameObjectInjectionWorld.GetExistingSystem<TaskMasterSystem>();
            _heroPosition = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();

            _healthBar = GetComponent<HealthBar>();

            _behaviourTreeOwner = GetComponent<BehaviourTreeOwner>();
            _blackboard = GetComponent<Blackboard>();

            OnAwake();
        }

        void Start()
        {
            // The EntityManager must be cached before binding, because UpdateAfterSync and
            // ShutDown use it.
            _entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            SyncDataSystem.BossBindings.Bind(_bossEntity, bsd);

            // _spawnerManager is set only through SetSpawner, so that call must come before Start
            // or this line throws.
            _spawnerManager.eventVictory += HandleOnVictory;

            bsd.keepAlive.MonoSet(true);

            SetupHealthBar();

            OnStart();

            // The difficulty enum is cast to an int tier, which both skill loading and the chance
            // list use.
            var difficultyTier = (int)_gameStateProvider.CurrentDifficultyModifier.difficultyID;

            LoadSkill(_bossData.GetSkillDataList(), difficultyTier);
            _behaviourTreeOwner.behaviour = _bossData.controlTree;
            // With isControlByTree false the tree is assigned but not started, and
            // UpdateBeforeSync handles skills from the keyboard instead.
            if (_bossData.isControlByTree)
                _behaviourTreeOwner.StartBehaviour();

            // The chance list comes from the same BossData entries as the skills, so chances line
            // up with skills by index.
            _blackboard.SetVariableValue("Skill Chances", _bossData.GetSkillChanceList(difficultyTier));
        }

        protected virtual void UpdateBeforeSync()
        {
            // In the manual mode key 1 runs skill 0, key 2 runs skill 1, and so on. Key 0 is
            // checked on every pass of the loop, so pressing it stops every skill.
            if (!_bossData.isControlByTree)
            {
                for (var i = 0; i < skills.Count; i++)
                {
                    if (Input.GetKeyDown(KeyCode.Alpha1 + i))
                        skills[i].Execute();
                    if (Input.GetKeyDown(KeyCode.Alpha0))
                        skills[i].Stop();
                }
            }
        }

        protected virtual void UpdateAfterSync()
        {
            CheckDead();
            // Shuts down when death was seen or when the entity has been destroyed by some other
            // path.
            if (_isDead || !_entityManager.Exists(_bossEntity)) ShutDown();
        }

        void Update()
        {
            if (_isShutingDown) return;
            UpdateBeforeSync();
            // The death and shutdown checks run only when _taskMasterSystem invokes this callback,
            // not inside Update itself.
            _taskMasterSystem.AddUpdateCallback(UpdateAfterSync);
        }

        #endregion

        private void CheckDead()
        {
            // The die flag comes from the synced data; the _isDead guard keeps OnDead to one call
            // even though the flag stays set.
            if (bsd.die.Value && !_isDead)
            {
                _isDead = true;
                OnDead();
            }
        }

        protected void ShutDown()
        {
            // The guard makes repeated calls harmless, since death, victory and area events can
            // all arrive.
            if (_isShutingDown) return;
            _isShutingDown = true;
            // The tree and skills stop first, then the subclass hook runs while the entity still
            // exists.
            _behaviourTreeOwner.StopBehaviour(true);
            foreach (var skill in skills)
                skill.Shutdown();
            OnShutdown();
            _spawnerManager.eventVictory -= HandleOnVictory;
            // The unbind comes before DestroyEntity, so the binding is removed while the entity is
            // still alive.
            SyncDataSystem.BossBindings.Unbind(_bossEntity);
            if (_healthBar != null)
                _healthBar.DestroyBar();
            _entityManager.DestroyEntity(_bossEntity);
        }

        private void HandleOnVictory()
        {
            // A dead boss is left to UpdateAfterSync, which already shuts it down.
            if (!_isDead) ShutDown();
        }


        #region Public Method

        public void SetEnemyData(EnemyData data)
        {
            _enemyData = data;
        }

        public void SetEntity(Entity entity)
        {
            _bossEntity = entity;
        }

        public void SetSpawner(AutoSpawnManager spawner)
        {
            _spawnerManager = spawner;
        }

        private void SetupHealthBar()
        {
            // Bosses without a HealthBar component skip this step.
            if (_healthBar == null)
                return;

            _healthBar.SetProgressBar(_spawnerManager.CreateHealthBar());
            // Passes this controller to the bar so it can fill its provider fields, such as
            // position and health.
            _healthBar.InjectCasterProviderFrom(this);
        }

        #endregion

        #region Private Method

        private void LoadSkill(List<SkillData> dataList, int tier)
        {
            // The list is cleared so that a repeat call does not add duplicates.
            skills.Clear();
            foreach (var data in dataList)
            {
                // Each skill prefab is created as a child of the boss and gets its data, caster
                // and tier before it is added.
                var skill = Instantiate(data.prefab, transform);
                skill.name = data.name;
                skill.SetData(data);
                skill.SetCaster(this);
                skill.SetTier(tier);
                skills.Add(skill);
            }
        }

        #endregion

        #region Virtual Method

        protected virtual void OnAwake()
        {
        }


        protected virtual void OnStart()
        {
        }


        protected virtual void OnShutdown()
        {
        }


        protected virtual void OnDead()
        {
        }

        #endregion


        public void OnMMEvent(MMGameEvent eventType)
        {
            switch (eventType.EventName)
            {
                // Leaving the area or moving to the next floor shuts the boss down and destroys
                // its GameObject; all other events are ignored.
                case "ExitArea":
                case "NextFloor":
                    ShutDown();
                    Destroy(gameObject);
                    break;
            }
        }
    }
}
