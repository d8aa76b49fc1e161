/*
 * Base MonoBehaviour for attack customization; every virtual hook is either empty or returns a
 * fixed value, so a subclass overrides only what it changes. On Awake it uses reflection to record
 * which AttackBehaviorID values the concrete subclass declares a method for, and IsBehaviorDefined
 * answers from that list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DG.Tweening;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    public class AttackBehavior : MonoBehaviour
    {
        /// <summary>
        /// Filled on Awake; before then IsBehaviorDefined returns false for every ID.
        /// </summary>
        protected List<AttackBehaviorID> _definedBehaviors = new List<AttackBehaviorID>();

        /// <summary>
        /// Subclasses overriding Awake must call base, or the list stays empty.
        /// </summary>
        protected virtual void Awake()
        {
            ScanBehaviors();
        }

        public bool IsBehaviorDefined(AttackBehaviorID behaviorID)
        {
            return _definedBehaviors.Contains(behaviorID);
        }

        private void ScanBehaviors()
        {
            if (_definedBehaviors == null)
            {
                _definedBehaviors = new List<AttackBehaviorID>();
            }

            // Clearing lets a repeated scan rebuild the list without duplicates.
            _definedBehaviors.Clear();

            // Enum.GetValues returns a typed AttackBehaviorID array, so the cast succeeds; the
            // else branch only logs and leaves the list empty.
            if (Enum.GetValues(typeof(AttackBehaviorID)) is AttackBehaviorID[] enumValues)
                foreach (var behaviorID in enumValues)
                {
                    // A method counts when its name equals the enum value's name and it is an
                    // instance method declared on the runtime type itself, public or not;
                    // DeclaredOnly skips methods inherited from intermediate classes, and static
                    // methods never match.
                    if (GetType().GetMethod(behaviorID.ToString(),
                        BindingFlags.NonPublic | BindingFlags.Instance
                                               | BindingFlags.DeclaredOnly
                                               | BindingFlags.Public) != null)
                    {
                        _definedBehaviors.Add(behaviorID);
                    }
                }
            else
            {
                Debug.LogError("Casting Error.");
            }
        }

        public virtual void AttackTrigger(AttackTrigger trigger, AttackTriggerData triggerData)
        {
            
        }

        public virtual void PostProcessAttackComponent(ref AttackComponent attackComponent)
        {
            
        }

        public virtual void PostprocessBehaviorAttackComponent(ref AttackComponent attackComponent)
        {
            
        }

        public virtual void PostProcessProjectileComponent(ref ProjectileComponent projectileComponent)
        {
            
        }

        public virtual void ProcOnCrit(ProcPoint procPoint)
        {
            
        }
        
        public virtual void ProcOnHit(ProcPoint procPoint)
        {
            
        }

        public virtual bool CanActivate()
        {
            return true;
        }

        /// <summary>
        /// Zero by default.
        /// </summary>
        public virtual float CustomCooldown()
        {
            return 0f;
        }

        public virtual void CustomRotation(Transform weaponTransform, Quaternion rot)
        {

        }

        public virtual bool UpdateLiveAimTarget()
        {
            return true;
        }

        public virtual bool FreeUpdateAnchorOnAction()
        {
            return true;
        }

        /// <summary>
        /// Returns 12 by default regardless of magnitudeToAnchor.
        /// </summary>
        public virtual float CustomAnchoringSpeedSimulation(float magnitudeToAnchor)
        {
            return 12;
        }

        public virtual void SetTrackingEntity(Entity trackingEntity)
        {

        }

        public virtual void SetTrackingSequence(Sequence trackingSequence, float timingDuration)
        {

        }

        /// <summary>
        /// Neutral scale of 1 by default.
        /// </summary>
        public virtual float CustomActionTimerScale()
        {
            return 1f;
        }

        public virtual void PlayCustomAttackSound(ISoundPlayer soundPlayer)
        {
            
        }

        /// <summary>
        /// Entity.Null by default, whatever procBonus and atkID are.
        /// </summary>
        public virtual Entity CustomProjectileEntity(bool procBonus, int atkID)
        {
            return Entity.Null;
        }

        public virtual void CustomWeaponAppear(Sequence sequence, float duration)
        {
            
        }

        public virtual float CustomMinRangeWeapon()
        {
            return 0f;
        }

        public virtual float CustomFocusNearestPlayerChance()
        {
            return 0f;
        }

        public virtual void PreShutdown()
        {
            
        }

        public virtual void CustomTurnOffAttackEntity(ref EntityManager entityManager, Entity attackEntity)
        {
            
        }

        /// <summary>
        /// Identity by default, ignoring originalZEuler.
        /// </summary>
        public virtual Quaternion CustomOffsetRotation(float originalZEuler)
        {
            return Quaternion.identity;
        }
    }
}
