/*
 * Speeds up a tracked DOTween attack sequence while the tracked entity carries a Burn status
 * effect. SetTrackingSequence stores the sequence and its duration and registers
 * CallbackHandleAttackSpeed with the TaskMasterSystem. SetTrackingEntity supplies the entity the
 * callback inspects. When Burn is found, the callback computes the cooldown with the
 * AttackSpeedRating bonus and sets the sequence time scale. It also records that scale so
 * CustomActionTimerScale returns it. Every path through the callback ends in ResetBehavior, which
 * clears the entity, the sequence and the duration.
 */
using System;
using DG.Tweening;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    public class FlamingClawBehavior : MeleeWeaponBehavior
    {
        [SerializeField] private bool debug;

        /// <summary>
        /// float.MaxValue marks "no duration set"; ResetBehavior restores it.
        /// </summary>
        private float timingDuration = float.MaxValue;


        Entity trackingEntity;
        EntityManager entityManager;
        private Sequence trackingSequence;
        private TaskMasterSystem taskMasterSystem;

        private bool enableTimeScaleActionTimer;
        private float timingScalceSequence;


        public override void Setup(ItemPlayerBase weaponPlayer)
        {
            base.Setup(weaponPlayer);
            taskMasterSystem = World.DefaultGameObjectInjectionWorld
                .GetExistingSystem<TaskMasterSystem>();
            entityManager = World.DefaultGameObjectInjectionWorld
                .EntityManager;
        }

        public override void SetTrackingEntity(Entity trackingEntity)
        {
            this.trackingEntity = trackingEntity;
        }

        public override void SetTrackingSequence(Sequence trackingSequence, float timingDuration)
        {
            this.trackingSequence = trackingSequence;
            this.timingDuration = timingDuration;
            taskMasterSystem.AddUpdateCallback(this.CallbackHandleAttackSpeed);
        }

        public override float CustomActionTimerScale()
        {
            if (enableTimeScaleActionTimer)
            {
                return timingScalceSequence;
            }

            return base.CustomActionTimerScale();
        }


        private void CallbackHandleAttackSpeed()
        {
            // A missing entity or a missing status buffer turns off the timer scaling.
            if (trackingEntity == Entity.Null ||
                !entityManager.HasComponent<StatusEffectComponent>(trackingEntity))
            {
                enableTimeScaleActionTimer = false;
                ResetBehavior();
                return;
            }


            DynamicBuffer<StatusEffectComponent> statusEffectComponents =
                entityManager.GetBuffer<StatusEffectComponent>(trackingEntity);

            if (statusEffectComponents.Length == 0)
            {
                enableTimeScaleActionTimer = false;
                ResetBehavior();
                return;
            }

            bool isBurnState = false;

            // The loop stops at the first Burn. A non-enemy effect met before any Burn aborts the
            // whole check.
            for (int i = 0; i < statusEffectComponents.Length; i++)
            {
                var statusEffect = statusEffectComponents[i];

                if (!statusEffect.isEnemy)
                {
                    enableTimeScaleActionTimer = false;
                    ResetBehavior();
                    return;
                }

                if (statusEffect.statusID == StatusEffectID.Burn)
                {
                    isBurnState = true;
                    break;
                }
            }


            if (!isBurnState)
            {
                enableTimeScaleActionTimer = false;
                ResetBehavior();
                return;
            }

            ItemRarity insRarity = weapon.InstancedItem.Rarity;

            var instancedItem = weapon.InstancedItem;

            if (InventoryItemData.GetKeyedTieredValue(weapon.WeaponData.secondaryStats,
                insRarity, ItemStatID.AttackSpeedRating, out float coolDownBonus))
            {
                // Rounds away from zero, so 2.5 becomes 3.
                instancedItem.AttackSpeedBonus = (int) Math.Round(coolDownBonus, 0, MidpointRounding.AwayFromZero);
            }
            else
            {
                instancedItem.AttackSpeedBonus = 0;
            }

            float cooldow = weapon.WeaponStatProvider.GetWeaponAttackSpeed(weapon.WeaponData,
                insRarity, instancedItem);

            // The bonus is cleared right after the query, so it only affects this cooldown.
            instancedItem.AttackSpeedBonus = 0;
            // Example: timingDuration 1.2 and cooldown 0.8 give a time scale of 1.5. If the
            // cooldown is at least timingDuration, the scale stays 1.
            float timeScale = timingDuration <= cooldow ? 1f : timingDuration / cooldow;

            trackingSequence.timeScale = timeScale;
            timingScalceSequence = timeScale;
            enableTimeScaleActionTimer = true;

            if (debug)
            {
                // The second query runs after the bonus was cleared, so the log shows the cooldown
                // without it.
                Debug.Log("Modified cooldown: " + cooldow.ToString("F2") +
                          "-Original cooldown: " + weapon.WeaponStatProvider.GetWeaponAttackSpeed(
                              weapon.WeaponData,
                              insRarity, instancedItem).ToString("F2") + "-Timing duration: " +
                          this.timingDuration.ToString("F2") + "-Sequence time scale: " +
                          trackingSequence.timeScale.ToString("F2"));
            }

            ResetBehavior();
        }

        private void ResetBehavior()
        {
            trackingSequence = null;
            trackingEntity = Entity.Null;
            timingDuration = float.MaxValue;
        }
    }
}
