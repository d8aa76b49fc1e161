/*
 * Makes the boss perform one melee swing toward the hero's side by temporarily replacing the boss
 * entity's AbilityComponent. OnInit caches the controller, the entity manager and the boss's
 * original AbilityComponent. OnExecute picks left or right from the hero's position, builds a new
 * component from the blackboard values and writes it to the entity. OnUpdate ends the task once
 * the ECS side reports an activation, and OnStop writes the cached original back whether the task
 * finished or was interrupted.
 */
using UnityEngine;
using Unity.Mathematics;
using NodeCanvas.Framework;
using VContainer;

namespace NORDEVEX
{
    public class AttackMelee: ActionTask
    {
        //Setter Ability Bind gameobject
        public BBParameter<UnitAbilityActivationType> activationType;
        public BBParameter<UnitAbilityActivationCondition> activationCondition;
        public BBParameter<UnitAbilityType> abilityType;
        public BBParameter<float> cooldownTime;
        public BBParameter<float> withinRadius;
        
        //Spawn về animation
        public BBParameter<AbilitySpawnID> spawnAttackLeftID;
        public BBParameter<AbilitySpawnID> spawnAttackRightID;
        /// <summary>
        /// Starts as the left spawn ID from OnInit and is then set by CalculateSideAttack, so it
        /// keeps the last chosen side between runs.
        /// </summary>
        private AbilitySpawnID spawnID;
        //Setter Ability Animation data
        public BBParameter<AnimStateID> sourceAnimStateID;
        public BBParameter<AnimStateID> targetAnimStateID;
        //Setter Ability Animation data more
        public BBParameter<int> targetTrackId;
        public BBParameter<bool> smoothWrapAnimation;
        public BBParameter<float> targetFrameAttackLeft;
        public BBParameter<float> targetFrameAttackRight;
        private float targetFrame;
        //get Boss conponent and data
        private BossControllerBase bossController;
        private Unity.Entities.EntityManager entityManager;
        //store a origin Ability compenent of Boss
        private AbilityComponent abilityComponentOrigin;
        //create a Ability for this skill
        private AbilityComponent attackMeleeAbilityComponent;
        //calcúlate Side attack
        private ICharacterStatProvider characterStatProvider;
        private SideAttack sideAttack;
        protected override string OnInit()
        {
            bossController = agent.GetComponent<BossControllerBase>();
            if (!bossController)
            {
                Debug.Log($"Attack Melee : bossController Null");
            }

            characterStatProvider =
                CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            entityManager = bossController.EntityManager;
            // Captured once here; OnStop writes this copy back, so any changes the ECS makes to
            // the component while the task runs are discarded.
            abilityComponentOrigin = entityManager.GetComponentData<AbilityComponent>(bossController.BossEntity);
            
            spawnID = spawnAttackLeftID.value; //set for spawn
            return base.OnInit();
        }

        protected override void OnExecute()
        {
            if (!bossController.IsReady)
            {
                // Ends with success at once, and no attack component is written in that case.
                EndAction(true);
                return;
            }

            // The side must be chosen before building, because the builder reads the spawnID,
            // targetFrame and targetAnimStateID that CalculateSideAttack sets.
            CalculateSideAttack();
            attackMeleeAbilityComponent = CreateAttackMeleeAbility();
            entityManager.SetComponentData(bossController.BossEntity, attackMeleeAbilityComponent);
        }
        protected override void OnUpdate()
        {
            if (!bossController.IsReady)
            {
                EndAction(true);
                return;
            }
         
            //Lấy ability compoent
            var getAbility = entityManager.GetComponentData<AbilityComponent>(bossController.BossEntity);

            //nếu ability count lớn hơn 0 thì end
            if (getAbility.activationCount > 0)
            {
                // The built component leaves activationCount at its default, so a positive value
                // means the ECS side has fired the ability at least once since OnExecute.
                EndAction();
            }
        }

        /// <summary>
        /// Restores the component cached in OnInit; the Exists check skips the write when the boss
        /// entity no longer exists, since SetComponentData on a missing entity throws.
        /// </summary>
        protected override void OnStop()
        {
            //trở ability về init
            if (entityManager.Exists(bossController.BossEntity))
                entityManager.SetComponentData(bossController.BossEntity, abilityComponentOrigin);
        }

        void CalculateSideAttack()
        {
            var _direcDefaultVec = (characterStatProvider.HeroPosition - bossController.BossPosition).normalized;
            // The angle is measured from the boss's forward to the hero direction about world up;
            // in Unity's left-handed frame, forward (0,0,1) and direction (-1,0,0) give -90, which
            // means the hero is on the left.
            var _angleSigned = Vector3.SignedAngle(bossController.BossRotation * Vector3.forward, _direcDefaultVec, Vector3.up);
            // An angle of exactly 0, with the hero straight ahead, matches neither branch and
            // leaves the side, state, spawn ID and frame from the previous call.
            if (_angleSigned < 0)
            {
                sideAttack = SideAttack.Left;
                // This writes the blackboard parameter itself, so the chosen state persists into
                // later runs and into anything else that reads that variable.
                targetAnimStateID.value = AnimStateID.AttackRangedLeft;
                spawnID = spawnAttackLeftID.value;
                targetFrame = targetFrameAttackLeft.value;
                
            }
            else if (_angleSigned > 0)
            {
                sideAttack = SideAttack.Right;
                targetAnimStateID.value = AnimStateID.AttackRangedRight;
                spawnID = spawnAttackRightID.value;
                targetFrame = targetFrameAttackRight.value;
            }
        }

        /// <summary>
        /// Builds a fresh component on each execution from the current blackboard values and the
        /// side-dependent fields; fields not listed keep their default values.
        /// </summary>
        AbilityComponent CreateAttackMeleeAbility()
        {
            return new AbilityComponent()
            {
                //Setter Ability Bind gameobject
                activationType = activationType.value,
                activationCondition = activationCondition.value,
                abilityType = abilityType.value,
                cooldownTime = cooldownTime.value,
                withinRadius = withinRadius.value,
                spawnID = spawnID,
                //Setter Ability Animation data
                sourceAnimStateID = sourceAnimStateID.value,
                targetAnimStateID = targetAnimStateID.value,
                //Setter Ability Animation data more
                targetTrackId = targetTrackId.value,
                smoothWrapAnimation = smoothWrapAnimation.value,
                targetFrame = targetFrame
            };
        }
    }
}
