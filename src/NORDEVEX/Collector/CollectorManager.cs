/*
 * Builds the condition graph once in Awake from the manifests and then loads saved progress onto
 * it. Build must come first, because Load matches saved entries to the ConditionData objects Build
 * created. Events go from ProcessEvent to the handler for their type, which returns met
 * conditions; Complete marks them, counts met children into their combined parent, pays rewards,
 * and a save follows. Start-of-run and next-floor game events reset session counters, and the same
 * condition data answers the unlock queries for items, characters and features.
 */
using System;
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;

namespace NORDEVEX.Collector
{
    /// <summary>
    /// Keeps one ConditionData per entry of the ConditionManifest (plus one for each prerequisite
    /// that is no entry's condition), advances them from collector events, unlocks their rewards
    /// and reports completed achievements. Progress is saved with ES3 under saveKeyConditions.
    /// An item, character or feature that no entry rewards counts as unlocked.
    /// </summary>
    [AutoContainerRegister]
    [DefaultExecutionOrder(-101)]
    public class CollectorManager : MonoBehaviour, IUnlockStatusProvider, MMEventListener<MMGameEvent>
    {
        /// <summary>
        /// The ES3 key all progress is stored under; renaming it leaves earlier saves unread.
        /// </summary>
        private const string saveKeyConditions = "conditions";

        [SerializeField] private ConditionManifest conditionManifest;
        [SerializeField] private CharacterDataManifest characterDataManifest;

        public static CollectorManager Instance { get; private set; }

        /// <summary>
        /// Raised only for an earned completion of a condition that has no parent.
        /// </summary>
        public event Action<ConditionData> OnShowCompletedAchievement;

        private readonly List<ConditionData> _conditions = new List<ConditionData>();
        /// <summary>
        /// Maps each child of a combined condition to its parent; conditions without a parent are
        /// not keys.
        /// </summary>
        private readonly Dictionary<ConditionData, ConditionData> _parents = new Dictionary<ConditionData, ConditionData>();
        /// <summary>
        /// One handler per event type, created the first time AddHandlers meets that type.
        /// </summary>
        private readonly Dictionary<CollectorEventType, CollectorEventHandler> _handlers = new Dictionary<CollectorEventType, CollectorEventHandler>();
        /// <summary>
        /// Filled with TryAdd, so when two entries reward the same asset, the first entry's
        /// condition decides.
        /// </summary>
        private readonly Dictionary<UnlockableScriptableObject, ConditionData> _managedUnlockDict = new Dictionary<UnlockableScriptableObject, ConditionData>();

        // Set by DevUnlockAll: everything reads as unlocked until the game restarts; nothing is saved.
        private bool _devUnlockAll;

        /// <summary>
        /// The condition that unlocks each reward.
        /// </summary>
        public Dictionary<UnlockableScriptableObject, ConditionData> ManagedunlockDict => _managedUnlockDict;

        /// <summary>
        /// Builds a new list on every access.
        /// </summary>
        public List<CharacterData> UnlockedCharacters => characterDataManifest.list.FindAll(IsCharacterUnlocked);

        /// <summary>
        /// Only top-level data: the children of combined conditions are not in _conditions.
        /// </summary>
        public List<IConditionData> LockedConditions => _conditions.FindAll(x => !x.isUnlocked).ConvertAll<IConditionData>(x => x);

        private void Awake()
        {
            // Set first, so a later instance replaces an earlier one as Instance.
            Instance = this;

            if (conditionManifest == null)
            {
                conditionManifest = Resources.Load<ConditionManifest>("Manifests/ConditionManifest");
            }
            if (characterDataManifest == null)
            {
                characterDataManifest = Resources.Load<CharacterDataManifest>("Manifests/CharacterDataManifest");
            }

            // Build must run before Load, which looks up the ConditionData objects created here.
            Build();
            Load();
        }

        /// <summary>
        /// Achievements met while Steam was not running are sent once it is.
        /// </summary>
        private void Start()
        {
            // Start runs once, so when Steam is not initialized by then, this resend does not
            // happen later.
            if (!SteamManager.Initialized)
            {
                return;
            }
            var unsynced = new List<string>();
            foreach (var data in _conditions)
            {
                // Only top-level conditions are sent; children have no achievement of their own.
                if (data.isUnlocked)
                {
                    unsynced.Add(AchievementKey(data.condition));
                }
            }
            if (unsynced.Count > 0)
            {
                SteamAchievement.CompleteAchievements(unsynced, false);
            }
        }

        private void OnEnable()
        {
            this.MMEventStartListening();
        }

        private void OnDisable()
        {
            this.MMEventStopListening();
        }

        public void OnMMEvent(MMGameEvent gameEvent)
        {
            // Other game event names are ignored.
            if (gameEvent.EventName == "StartRun")
            {
                ResetSessionConditionData(ResetSessionConditionDataReason.NewRun);
            }
            else if (gameEvent.EventName == "NextFloor")
            {
                ResetSessionConditionData(ResetSessionConditionDataReason.NewFloor);
            }
        }

        #region Build

        private void Build()
        {
            var byCondition = new Dictionary<Condition, ConditionData>();
            var entries = new List<(UnlockableEntry entry, ConditionData data)>();
            foreach (var entry in conditionManifest.list)
            {
                // An entry without a condition is skipped with its reward, so that reward counts
                // as unlocked.
                if (entry.condition == null) continue;
                var data = new ConditionData
                {
                    condition = entry.condition,
                    unlockItem = entry.unlockReward,
                    rewardMaterial1 = entry.rewardMaterial1,
                    rewardMaterial2 = entry.rewardMaterial2
                };
                _conditions.Add(data);
                entries.Add((entry, data));
                // TryAdd: when two entries share a condition, prerequisites resolve to the first
                // entry's data, though each entry keeps its own ConditionData.
                byCondition.TryAdd(entry.condition, data);
                if (entry.unlockReward != null)
                {
                    _managedUnlockDict.TryAdd(entry.unlockReward, data);
                }
            }

            // Conditions that no entry holds get data without a reward, so they can still be
            // tracked and met as prerequisites.
            foreach (var condition in conditionManifest.GetAllCondition())
            {
                if (condition != null && !byCondition.ContainsKey(condition))
                {
                    var data = new ConditionData { condition = condition };
                    _conditions.Add(data);
                    byCondition.Add(condition, data);
                }
            }

            // A separate pass, because a prerequisite may belong to an entry later in the
            // manifest.
            foreach (var (entry, data) in entries)
            {
                if (entry.prerequisites != null && entry.prerequisites.Length > 0)
                {
                    var prerequisites = new List<ConditionData>();
                    foreach (var prerequisite in entry.prerequisites)
                    {
                        // The indexer throws for a condition with no data, so every prerequisite
                        // must have been registered by the passes above.
                        if (prerequisite != null) prerequisites.Add(byCondition[prerequisite]);
                    }
                    data.prerequisiteConditions = prerequisites.ToArray();
                }
            }

            // Runs after prerequisites are set, because AddHandlers copies the parent's
            // prerequisite array into each child.
            foreach (var data in _conditions)
            {
                AddHandlers(data);
            }
        }

        /// <summary>
        /// A combined condition gets a ConditionData per child, sharing its prerequisites; only the
        /// children listen to events.
        /// </summary>
        private void AddHandlers(ConditionData data)
        {
            if (data.condition is CombinedCondition combined)
            {
                var children = new List<ConditionData>();
                // A null children array counts as empty, leaving the parent with no children.
                foreach (var childCondition in combined.childrenConditions ?? new Condition[0])
                {
                    if (childCondition == null) continue;
                    var child = new ConditionData { condition = childCondition, prerequisiteConditions = data.prerequisiteConditions };
                    children.Add(child);
                    _parents.Add(child, data);
                    // Nested combined conditions recurse, so only leaf conditions are registered
                    // with handlers.
                    AddHandlers(child);
                }
                data.childrenConditionData = children.ToArray();
                return;
            }

            // A condition using several event types is registered with each of their handlers.
            foreach (var eventType in data.condition.UsedEventTypes)
            {
                if (!_handlers.TryGetValue(eventType, out var handler))
                {
                    handler = new CollectorEventHandler(eventType);
                    _handlers.Add(eventType, handler);
                }
                handler.Add(data);
            }
        }

        /// <summary>
        /// Every ConditionData, each followed by its children.
        /// </summary>
        private IEnumerable<ConditionData> AllConditionData()
        {
            var stack = new Stack<ConditionData>();
            // Pushed in reverse so they pop in list order; [A with children B and C, then D]
            // yields A, B, C, D.
            for (var i = _conditions.Count - 1; i >= 0; --i) stack.Push(_conditions[i]);
            while (stack.Count > 0)
            {
                var data = stack.Pop();
                yield return data;
                if (data.childrenConditionData == null) continue;
                for (var i = data.childrenConditionData.Length - 1; i >= 0; --i) stack.Push(data.childrenConditionData[i]);
            }
        }

        #endregion

        #region Events

        public void ProcessEvent(CollectorEvent collectorEvent)
        {
            // Events that no condition listens to are dropped before any work.
            if (!_handlers.TryGetValue(collectorEvent.eventType, out var handler))
            {
                return;
            }

            var completed = new List<ConditionData>();
            handler.Handle(collectorEvent, completed);
            foreach (var data in completed)
            {
                Complete(data, true);
            }
            if (completed.Count > 0)
            {
                // Saved only when something completed; progress-only changes stay dirty until a
                // later save.
                Save();
            }
        }

        public bool HasUncompletedCondition(CollectorEventType eventType)
        {
            // False when no condition listens to the type or all of its listeners are met or
            // disabled.
            return _handlers.TryGetValue(eventType, out var handler) && handler.HasUncompleted();
        }

        /// <summary>
        /// A met child counts toward its parent, which completes with its last child. earned gives
        /// the rewards, the popup and the Steam achievement.
        /// </summary>
        private void Complete(ConditionData data, bool earned)
        {
            // Guards against completing twice, e.g. a parent reached both through its last child
            // and directly in UnlockAll.
            if (data.isUnlocked)
            {
                return;
            }
            data.isUnlocked = true;
            // Forced to the maximum even when the condition was met by a session counter.
            data.progress = data.condition.MaxProgress;
            data.isDirty = true;
            Debug.Log($"Condition completed {data.condition.name} ({data.HandlerName})");

            if (_parents.TryGetValue(data, out var parent))
            {
                // The parent's progress is its count of met children, e.g. 2 of 3 gives 2; it
                // completes once that reaches its maximum.
                CountChildren(parent);
                if (parent.progress >= parent.condition.MaxProgress)
                {
                    Complete(parent, earned);
                }
                // A child never pays rewards, shows a popup or sends an achievement itself; only a
                // parentless condition does.
                return;
            }

            if (!earned)
            {
                return;
            }
            // Both material rewards go in one call when either is positive.
            if (data.rewardMaterial1 > 0 || data.rewardMaterial2 > 0)
            {
                DataManager.Instance.AddMaterial(data.rewardMaterial1, data.rewardMaterial2);
            }
            OnShowCompletedAchievement?.Invoke(data);
            if (SteamManager.Initialized)
            {
                SteamAchievement.CompleteAchievement(AchievementKey(data.condition));
            }
        }

        private static void CountChildren(ConditionData parent)
        {
            var count = 0;
            foreach (var child in parent.childrenConditionData)
            {
                if (child.isUnlocked) count++;
            }
            parent.progress = count;
            parent.isDirty = true;
        }

        private static string AchievementKey(Condition condition)
        {
            return condition.isOverrideKeyAchievement ? condition.overrideKeyAchievement : condition.i2Key;
        }

        /// <summary>
        /// Single-floor progress restarts on every floor and single-run progress on every run. A
        /// child met in an earlier floor or run no longer counts while its parent is locked.
        /// </summary>
        public void ResetSessionConditionData(ResetSessionConditionDataReason reason)
        {
            foreach (var data in AllConditionData())
            {
                var parameters = data.condition.parameters;
                // Single-floor conditions reset on both reasons; single-run conditions only reset
                // on NewRun.
                if (!parameters.requireCompleteInSingleFloor
                    && !(parameters.requireCompleteInSingleRun && reason == ResetSessionConditionDataReason.NewRun))
                {
                    continue;
                }
                data.sessionProgress = 0;
                // A met child is locked again only while its parent is still locked; a met parent
                // keeps its children met.
                if (data.isUnlocked && _parents.TryGetValue(data, out var parent) && !parent.isUnlocked)
                {
                    data.isUnlocked = false;
                    data.isDirty = true;
                    CountChildren(parent);
                }
            }
        }

        #endregion

        #region IUnlockStatusProvider

        /// <summary>
        /// isReward is true when a met condition unlocked the item. Other items are unlocked unless
        /// the armory still locks them.
        /// </summary>
        public bool IsItemUnlocked(UnlockableScriptableObject item, out bool isReward)
        {
            if (_managedUnlockDict.TryGetValue(item, out var data))
            {
                // In dev mode isReward is also true, so the item reads as a rewarded unlock.
                isReward = _devUnlockAll || data.isUnlocked;
                return isReward;
            }
            isReward = false;
            // An unmanaged item that is not inventory data is always unlocked.
            return _devUnlockAll || !(item is InventoryItemData itemData) || DataManager.Instance.IsItemUnlocked(itemData.ItemID);
        }

        public bool IsCharacterUnlocked(CharacterData characterData)
        {
            return _devUnlockAll || !_managedUnlockDict.TryGetValue(characterData, out var data) || data.isUnlocked;
        }

        public bool IsFeatureUnlocked(FeatureID feature)
        {
            // Linear scan; the first FeatureData with the id decides, and a feature with no entry
            // is unlocked.
            foreach (var pair in _managedUnlockDict)
            {
                if (pair.Key is FeatureData featureData && featureData.featureID == feature)
                {
                    return _devUnlockAll || pair.Value.isUnlocked;
                }
            }
            return true;
        }

        public bool CheckPrerequisiteUnlockCondition(IConditionData cond)
        {
            // A condition of any other IConditionData type always passes.
            return !(cond is ConditionData data) || CollectorEventHandler.PrerequisitesMet(data);
        }

        public Type GetTypeOfDataUnlock(UnlockableScriptableObject item)
        {
            switch (item)
            {
                case CharacterData _: return typeof(CharacterData);
                case InventoryItemData _: return typeof(InventoryItemData);
                case FeatureData _: return typeof(FeatureData);
                // A null item gives null.
                default: return item != null ? item.GetType() : null;
            }
        }

        public T GetDataUnlockItem<T>(UnlockableScriptableObject item) where T : UnlockableScriptableObject
        {
            // The as-cast gives null when the item is not of type T.
            return item as T;
        }

        #endregion

        #region Dev and reset

        /// <summary>
        /// Meets every condition and saves; with giveRewards each also pays its rewards, shows its
        /// popup and completes its Steam achievement.
        /// </summary>
        public void UnlockAll(bool giveRewards)
        {
            foreach (var data in _conditions)
            {
                // Children are completed first, so the last child completes the parent with the
                // same giveRewards flag, and the direct call below then returns early.
                if (data.childrenConditionData != null)
                {
                    foreach (var child in data.childrenConditionData)
                    {
                        Complete(child, giveRewards);
                    }
                }
                Complete(data, giveRewards);
            }
            Save();
        }

        public void LockAll()
        {
            foreach (var data in AllConditionData())
            {
                // Only the flag is cleared; progress stays, unlike ResetData, which clears
                // progress and keeps the flag.
                data.isUnlocked = false;
                data.isDirty = true;
            }
            Save();
        }

        public void ResetData()
        {
            foreach (var data in AllConditionData())
            {
                data.progress = 0;
                data.sessionProgress = 0;
                data.isDirty = true;
            }
            Save();
        }

        /// <summary>
        /// Unlocks every item, character and feature for this session only.
        /// </summary>
        public void DevUnlockAll()
        {
            _devUnlockAll = true;
            Debug.Log("CollectorManager: everything unlocked for this session");
        }

        #endregion

        #region Save/Load

        public void SaveIfDirty()
        {
            // Any single dirty condition triggers a save of all of them.
            foreach (var data in AllConditionData())
            {
                if (data.isDirty)
                {
                    Save();
                    return;
                }
            }
        }

        /// <summary>
        /// A child is saved with its parent's name, as the same condition may be a child of several.
        /// </summary>
        private void Save()
        {
            var saved = new List<SerializedCondition>();
            foreach (var data in AllConditionData())
            {
                var serialized = data.Serialize();
                if (_parents.TryGetValue(data, out var parent))
                {
                    serialized.parentConditionName = parent.condition.name;
                }
                saved.Add(serialized);
                // Every condition is written, so all dirty flags can be cleared.
                data.isDirty = false;
            }
            ES3.Save(saveKeyConditions, saved);
        }

        private void Load()
        {
            List<SerializedCondition> saved;
            try
            {
                // ES3 returns the given empty list when the key has not been saved; a failing load
                // is logged and also falls back to an empty list.
                saved = ES3.Load(saveKeyConditions, new List<SerializedCondition>());
            }
            catch (Exception e)
            {
                saved = new List<SerializedCondition>();
                Debug.LogError("CollectorManager Load exception " + e);
            }

            var byKey = new Dictionary<string, SerializedCondition>();
            foreach (var serialized in saved)
            {
                // The key is "parent/name", e.g. "Combo/Kill10" for a child and "/Kill10" for a
                // top-level condition, since a null parent name concatenates as empty; duplicate
                // keys keep the first entry.
                byKey.TryAdd(serialized.parentConditionName + "/" + serialized.conditionName, serialized);
            }
            foreach (var data in AllConditionData())
            {
                var parentName = _parents.TryGetValue(data, out var parent) ? parent.condition.name : "";
                // Only progress and the unlocked flag are restored; session counters start at 0,
                // and a condition with no saved entry keeps its defaults.
                if (byKey.TryGetValue(parentName + "/" + data.condition.name, out var serialized))
                {
                    data.progress = serialized.progress;
                    data.isUnlocked = serialized.unlocked;
                }
            }
        }

        #endregion
    }
}
