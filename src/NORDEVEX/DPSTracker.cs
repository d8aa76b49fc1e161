/*
 * Gathers the player's combat statistics and forwards milestone events to the unlock/collector
 * service. Damage, elapsed gameplay time and experience are per level, and Reset clears them on
 * each level load. Gold, kills and run damage are per run, and ResetRun clears them at run end.
 * Init builds bitmasks from the item manifest's tags, and the damage-by-type and weapon-kill
 * methods classify items with these masks. Update raises eventDPSUpdated at most once per
 * updateInterval, and AddDamage and Reset also raise it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine.Serialization;
using NORDEVEX.Collector;
using NORDEVEX.FSM;
using VContainer;

namespace NORDEVEX
{
    //<summary>
    //DPSTracker tracks the current player DPS. It does not actually take player stats into account, but all damage dealt by players.
    //</summary>
    public class DPSTracker : MonoBehaviour, IStatisticTracker
    {
        [SerializeField] float updateInterval = 0.25f; //Don't tell UI to display more than once per updateInterval.
        [SerializeField] private InventoryItemManifest itemManifest;
        
        private ILevelSpawner _levelSpawner;
        private IGameStateProvider _gameStateProvider;
        private IUnlockStatusProvider _collectorManager;


        //dps
        double elapsedTime; //Total time over last reset (seconds)
        double totalDamage; //Total damage done in this time period

        //exp
        double stageExp;
        double characterExp;
        
        //kill count
        public int GoldEarned => goldEarned;
        private int goldEarned;
        public int KillCount => killCount;
        private int killCount;
        public event Action eventDPSUpdated;
        
        /// <summary>
        /// Elite kill total for the current run, cleared by ResetRun.
        /// </summary>
        private int eliteKillCount;
        public event Action<int> eventEliteKilled;
        
        //for collector
        private Dictionary<int, int> masks = new Dictionary<int, int>();
        /// <summary>
        /// Item ID to a bitmask built from the plain tags' values, filled the same way as masks.
        /// </summary>
        private Dictionary<int, int> tagMasks = new Dictionary<int, int>();
        public float TotalDamageInARun => totalDamageInARun;
        private float totalDamageInARun;
        private float meleeDamage;
        private float rangedDamage;
        
        /// <summary>
        /// These four numbers are bit positions, not masks. The default 3 tests 1 &lt;&lt; 3 = 8.
        /// C# masks an int shift count to five bits, so a position of 32 or more wraps to a lower
        /// bit.
        /// </summary>
        [SerializeField] private int meleeTagMask = 3;//(int)ItemTags.MetaTags.Melee
        [SerializeField] private int rangeTagMask = 1;//(int)ItemTags.MetaTags.Range
        [SerializeField] private int throwingTagMask = 17;//(int)ItemTags.Tags.Throwing
        [SerializeField] private int projectileTagMask = 16;//(int)ItemTags.Tags.Projectile
        
        private void Awake()
        {
            _levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _collectorManager = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
            _levelSpawner.eventLoadLevel += Reset; //Reset data when entering a new level.
            _gameStateProvider.OnRunEnd += ResetRun; 
            // Must run after the services are resolved, and needs itemManifest assigned, because
            // the mask tables are empty until it runs.
            Init();
        }

        public void AddDamage(float dmg) {
            totalDamage += dmg;
            totalDamageInARun += dmg;
            eventDPSUpdated?.Invoke();
        }

        private void OnDestroy()
        {
            masks.Clear();
            tagMasks.Clear();
        }

        void Reset() {
            elapsedTime = 0;
            totalDamage = 0;
            stageExp = 0;
            characterExp = 0;
            eventDPSUpdated?.Invoke();
        }
        
        void ResetRun() {
            goldEarned = 0;
            killCount = 0;
            eliteKillCount = 0;
            totalDamageInARun = 0;
            meleeDamage = 0;
            rangedDamage = 0;
        }

        private float _updateTimer;
        private void Update()
        {
            // Time is counted only in the Gameplay state, so time spent in other states does not
            // lower DamagePerSec.
            if ( GameStateMachine.Instance.IsState(StateID.Gameplay))
            {
                elapsedTime += Time.deltaTime;
                
                _updateTimer -= Time.deltaTime;
                // The timer starts at 0, so the first gameplay frame fires at once. After that it
                // fires roughly every updateInterval seconds.
                if(_updateTimer < 0)
                {
                    _updateTimer = updateInterval;
                    eventDPSUpdated?.Invoke();
                }
            }
        }

        //DPS represents the damage dealt per second in the recent time span.
        public float DamagePerSec {
            get {
                if (elapsedTime > 0)
                    return (float)(totalDamage / elapsedTime);
                return 0;
            }
        }

        // ExpRatio represents expected duration to gain exp required to level-up character / target duration to complete level.
        // Exception: ExpRatio equals 0 means unknown gain exp ratio.
        public float ExpGainRatio {
            get {
                if (stageExp > 0)
                    return (float)(characterExp / stageExp);
                return 0;
            }
        }

        //
        // Message Handlers
        //
        public void AddEnemySpawn(EnemyID enemyID, int exp) {
            stageExp += exp;
        }

        public void AddRawCharacterExperience(float exp) {
            characterExp += exp;
        }

        public void AddKillCount(int c, bool killWhileStationary) {
            killCount += c;

            _collectorManager.ProcessEvent(new CollectorEvent{eventType = CollectorEventType.KillEnemy, value = c});
            // A kill made while stationary is reported under both kill events with the same count.
            if(killWhileStationary) _collectorManager.ProcessEvent(new CollectorEvent{eventType = CollectorEventType.KillWhileStationary, value = c});
            
        }

        public void AddEliteKillCount(int c) {
            eliteKillCount += c;

            _collectorManager.ProcessEvent(new CollectorEvent{eventType = CollectorEventType.KillElite, value = c});
            
            eventEliteKilled?.Invoke(c);
        }
        
        public void AddKillCountWithStatusEffect(int c) {
            
            _collectorManager.ProcessEvent(new CollectorEvent{eventType = CollectorEventType.KillWithStatusEffect, value = c});
        }
        
        /// <summary>
        /// Sends the same event as AddKillCountWithStatusEffect, but drops zero and negative
        /// counts.
        /// </summary>
        public void AddKillWithStatusEffectCount(int c)
        {
            if (c <= 0) return;
            _collectorManager.ProcessEvent(new CollectorEvent
            {
                eventType =CollectorEventType.KillWithStatusEffect,
                value = c
            });
        }
        
        public void AddStatusInflictCount(int c)
        {
            _collectorManager.ProcessEvent(new CollectorEvent
            {
                eventType = CollectorEventType.StatusInflict,
                value = c
            });
        }
        
        public void AddSuccubusKillCount(int c) {
            
            _collectorManager.ProcessEvent(new CollectorEvent{eventType = CollectorEventType.KillSuccubus, value = c});
        }


        public void AddGoldEarned(int gold) {
            goldEarned += gold;
            
            _collectorManager.ProcessEvent(new CollectorEvent{eventType = CollectorEventType.EarnGold, value = gold});
        }
        
        private void Init()
        {
            //重置 metaTags or tags `(int)ItemTags.MetaTags.Melee` 相关的Mask
            var items = itemManifest.AllItems();
            int mask; 
            foreach(var item in items)
            {
                mask = 0;
                var metaTags = item.metaTags;
                var tags = item.tags;
                
                if(metaTags != null && metaTags.Count >= 1){
                    foreach (var tag in metaTags)
                    {
                        // Each tag sets its own bit. Tags with the same value collapse into one
                        // bit.
                        mask |= (1 << tag.maskValue);
                    }
                    masks[(int)item.ItemID] = mask;
                }

                mask = 0;
                if(tags != null && tags.Count >= 1){
                    foreach (var tag in tags)
                    {
                        mask |= (1 << tag.value);
                    }
                    tagMasks[(int)item.ItemID] = mask;
                }
            }
        }
        
        
        public bool IsMeleeWeapon(ItemID weaponID)
        {
            // Items without meta tags have no entry and count as not melee.
            return masks.ContainsKey((int)weaponID) && (masks[(int)weaponID] & (1 << meleeTagMask)) != 0;
        }
        
        /// <summary>
        /// Shadows the meleeDamage and rangedDamage fields with locals, so each call reports only
        /// the damage in the map it is given.
        /// </summary>
        public void UpdateDamageByType(NativeParallelHashMap<int, float> damageMap) //根据itemId聚合damage数据，用于统计伤害类型
        {
            float meleeDamage = 0;
            float rangeDamage = 0;
            foreach (var kvp in damageMap)
            {
                var entityWeaponID = kvp.Key;
                if (masks.ContainsKey(entityWeaponID))
                {
                    var mask = masks[entityWeaponID];
                    bool isMelee =( mask & (1 << meleeTagMask)) != 0;
                    bool isRange = (mask & (1 << rangeTagMask)) != 0;

                    // An item tagged both melee and ranged adds its damage to both totals. Items
                    // with no meta-tag entry are skipped.
                    if (isMelee)
                    {
                        meleeDamage += kvp.Value;
                    }
                    if(isRange)
                    {
                        rangeDamage += kvp.Value;
                    }
                }
            }

            if (meleeDamage > 0)
            {
                _collectorManager.ProcessEvent(new CollectorEvent
                {
                    eventType = CollectorEventType.MeleeDamage,
                    value = (int)meleeDamage
                });
            }

            if (rangeDamage > 0)
            {
                _collectorManager.ProcessEvent(new CollectorEvent
                {
                    eventType = CollectorEventType.RangeDamage,
                    value = (int)rangeDamage
                });
            }
            
        }

        public void UpdateWeaponKillCount(List<Tuple<ItemID, int>> killByItemIDList)
        {
            bool findProjectile = _collectorManager.HasUncompletedCondition(CollectorEventType.KillEnemyWithProjectile);
            bool findNormal = _collectorManager.HasUncompletedCondition(CollectorEventType.KillEnemyWithLongRangedNonProjectileWeapon);

            // Skips the classification work when neither collector condition is still open.
            if(!findProjectile && !findNormal) return;

            int longRangedNonProjectileMaxKill = 0;
            foreach (var itemWithKill in killByItemIDList)
            {
                int itemID = (int)itemWithKill.Item1;
                // An item needs both a meta-tag entry and a tag entry to be checked. It must be
                // ranged and must not be tagged throwing or projectile.
                if (findNormal && masks.ContainsKey(itemID) && tagMasks.ContainsKey(itemID))
                {
                    var metaMask = masks[itemID];
                    var tagMask = tagMasks[itemID];
                    bool rangedWeapon = (metaMask & (1 << rangeTagMask)) != 0;
                    bool isThrowing = (tagMask & (1 << throwingTagMask)) != 0;
                    bool isProjectile = (tagMask & (1 << projectileTagMask)) != 0;
                    if (rangedWeapon && !isProjectile && !isThrowing)
                    {
                        // Keeps the highest kill count of any one qualifying item rather than a
                        // sum. Items with 4 and 9 kills report 9.
                        longRangedNonProjectileMaxKill = Mathf.Max(longRangedNonProjectileMaxKill, itemWithKill.Item2);
                    }
                }
                // Only Kunai entries count as projectile kills. One event is sent per Kunai entry,
                // carrying that entry's count.
                if (findProjectile && itemID == (int)ItemID.Kunai)
                {
                    _collectorManager.ProcessEvent(new CollectorEvent
                    {
                        eventType = CollectorEventType.KillEnemyWithProjectile,
                        value = itemWithKill.Item2
                    });
                }
            }

            if (findNormal && longRangedNonProjectileMaxKill > 0)
            {
                _collectorManager.ProcessEvent(new CollectorEvent
                {
                    eventType = CollectorEventType.KillEnemyWithLongRangedNonProjectileWeapon,
                    value = longRangedNonProjectileMaxKill
                });
            }
        }
    }
}
