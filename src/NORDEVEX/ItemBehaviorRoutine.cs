/*
 * Defines the hooks that an item's passive behaviour can override: level and run lifecycle,
 * per-frame updates, combat reactions, dash progress, a healing-factor filter and description
 * text. The base class is a ScriptableObject whose hooks are all empty, so an item asset reacts
 * only to the events its subclass overrides. Most hooks receive the stat provider, the actor and
 * the item instance they apply to. The instance is passed in on each call and is not stored on the
 * asset.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Base for an item's passive behaviour. CharacterManager calls these hooks for every item in
    /// the inventory; each does nothing unless a subclass overrides it.
    /// </summary>
    public abstract class ItemBehaviorRoutine : ScriptableObject
    {
        /// <summary>
        /// Hidden from the Inspector; nothing in this class reads it.
        /// </summary>
        [HideInInspector] public bool isTranslate;

        // Subclasses that need OnUpdate / OnUpdateVictory every frame report true here.
        public virtual bool IsContinuousUpdating => false;
        public virtual bool IsContinuousUpdatingInVictory => false;

        public virtual void OnLevelStart(InstancedItem sourceItem) { }
        public virtual void OnLevelEnd(InstancedItem sourceItem) { }
        public virtual void OnRunEnd(InstancedItem sourceItem) { }
        public virtual void OnInventoryManagementEnter(InstancedItem instancedItem) { }

        public virtual void OnUpdate(ICharacterStatProvider statProvider, ICharacterActor characterActor, InstancedItem instancedItem) { }
        public virtual void OnUpdateVictory(ICharacterStatProvider statProvider) { }

        public virtual void OnDodge(ICharacterStatProvider statProvider, ICharacterActor characterActor, InstancedItem instancedItem) { }
        public virtual void OnEliteKilled(ICharacterStatProvider statProvider, ICharacterActor characterActor, InstancedItem instancedItem, int eliteKillCount) { }
        public virtual void OnEnemiesKilled(ICharacterStatProvider statProvider, ICharacterActor characterActor, InstancedItem instancedItem, int critKillCount) { }
        public virtual void OnBlockDamage(ICharacterStatProvider statProvider, IWeaponStatProvider weaponStatProvider, ICharacterActor characterActor, InstancedItem instancedItem) { }
        public virtual void OnReceiveDamage(ICharacterStatProvider statProvider, ICharacterActor characterActor, InstancedItem instancedItem) { }
        /// <summary>
        /// This hook receives a callback and returns nothing. The default never invokes onRevived,
        /// so an item that does not override this hook revives no one.
        /// </summary>
        public virtual void OnReceiveDamageBelow1HP(ICharacterActor characterActor, ICharacterStatProvider statProvider, Action onRevived) { }
        public virtual void OnDomainEnemyCountUpdated(ICharacterStatProvider statProvider, DebuffDomainID domainID, int enemyCount) { }

        /// <summary>
        /// No InstancedItem is passed here, so a subclass that scales with stacks must use
        /// itemStackCount.
        /// </summary>
        public virtual void OnDashing(ICharacterStatProvider statProvider, float dashProgress, int itemStackCount) { }
        public virtual void OnDashEnd(ICharacterStatProvider statProvider) { }

        // Returns the healing factor after this item; the default leaves it unchanged.
        public virtual float ResolveHealingEffect(InstancedItem sourceItem, HealthRestorationSource restorationSource, float currentHealingFactor, ref float healingFactorMaxClamp)
        {
            // The default leaves healingFactorMaxClamp as it was passed. Through the ref
            // parameter, an override can change the cap as well as the returned factor.
            return currentHealingFactor;
        }

        /// <summary>
        /// Both description methods return an empty string unless overridden. DescriptionInGame is
        /// a separate hook, so the in-game text can differ from Description.
        /// </summary>
        public virtual string Description()
        {
            return "";
        }

        public virtual string DescriptionInGame()
        {
            return "";
        }
    }
}
