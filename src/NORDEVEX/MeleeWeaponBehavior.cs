/*
 * Base class for melee weapon behaviors: Setup stores the weapon, and the virtual hooks supply
 * defaults that a subclass overrides to change attack scaling, range, trail, blending, timing and
 * proc handling. PostprocessBehaviorAttackComponent copies lifesteal, item-on-hit chance, extra
 * proc data, kill tracking and super-crit values from the weapon into an attack component, so
 * Setup must run before it.
 */
using DG.Tweening;
using MoreMountains.Feedbacks;
using System;
using UnityEngine;

namespace NORDEVEX
{
    public class MeleeWeaponBehavior : AttackBehavior
    {
        protected ItemPlayerBase weapon;

        public virtual void Setup(ItemPlayerBase weaponPlayer)
        {
            weapon = weaponPlayer;
        }


        public virtual void OnBeginAttack()
        {

        }


        public virtual void Shutdown() { }

        public override void PostprocessBehaviorAttackComponent(ref AttackComponent attackComponent)
        {
            attackComponent.lifesteal = weapon.GetLifeSteal();
            attackComponent.extraLifeStealOnKill = weapon.GetExtraLifeStealEnemiesDead();
            attackComponent.chanceGiveItemOnHit = weapon.GetChanceGiveItemOnHit();
            attackComponent.procData2 = weapon.GetAdditionProcData();
            attackComponent.killTrack = weapon.KillTrack;

            attackComponent.superCritChance = weapon.WeaponStatProvider.GetWeaponSuperCritChance(weapon.WeaponData, weapon.InstancedItem.Rarity, weapon.InstancedItem);
            attackComponent.superCritModifier = weapon.WeaponStatProvider.GetWeaponSuperCritModifier(weapon.WeaponData, weapon.InstancedItem.Rarity, weapon.InstancedItem);
        }

        /// <summary>
        /// The default returns Vector3.zero, not the given position.
        /// </summary>
        public virtual Vector3 HandlePositionAttack(Vector3 position)
        {
            return Vector3.zero;
        }

        /// <summary>
        /// Defaults to false; HalberdBehavior returns true.
        /// </summary>
        public virtual bool UseProcBehavior()
        {
            return false;
        }

        public virtual void UpdateWeaponTransOnCurve(float x, Quaternion slashRot, ref WeaponTrailInfo trailInfo)
        {

        }
        /// <summary>
        /// The default replaces the passed sequence with a new empty DOTween sequence and ignores
        /// the other arguments.
        /// </summary>
        public virtual void CustomAttackTrans(ref Sequence sequence, Transform attackTrans, Quaternion slashRot, Action<float> UpdateAnimationCurve, WeaponTrailInfo trailInfo)
        {
            sequence = DOTween.Sequence();
        }

        public virtual float CustomTimingDurationByAttackCount(float timingDuration)
        {
            return timingDuration;
        }

        public virtual void CustomBlender(ItemTransformBlend blender)
        {

        }

        public virtual void CustomDefaultScale(Vector3 defaultScale)
        {

        }


        public virtual float CustomWeaponRange(float originalRange)
        {
            return originalRange;
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public virtual bool UseAttackCompFromBehavior()
        {
            return false;
        }


        public virtual void Test()
        {

        }

        public virtual void OnUpdateThrustAttack()
        {
        }
        public virtual Renderer GetCustomRenderer() => null;
        public virtual void OnStartAnticipate(float duration, float sequenceTimeScale)
        {
        }
        public virtual void OnStartBlendback(float duration, float sequenceTimeScale)
        {
        }
        /// <summary>
        /// The default ignores both arguments and returns the identity rotation.
        /// </summary>
        public virtual Quaternion CustomOffsetTrailRotation(Quaternion rotTrail, Func<Quaternion> modify)
        {
            return Quaternion.identity;
        }

        public virtual void CustomOrderUpdateWeaponOnCurve(Action attackTrigger, Action trailAnimation, Action weaponUpdateCurve)
        {
        }
    }
}
