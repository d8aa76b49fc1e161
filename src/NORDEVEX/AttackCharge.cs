using UnityEngine;
using Unity.Mathematics;
using NodeCanvas.Framework;

namespace NORDEVEX
{
    /// <summary>
    /// Swaps the boss's ability for a charge ability while the task runs and always puts the
    /// original back in OnStop.
    /// </summary>
    public class AttackCharge: ActionTask
    {
        //Setter Ability Bind gameobject
        public BBParameter<UnitAbilityActivationType> activationType;
        public BBParameter<UnitAbilityActivationCondition> activationCondition;
        public BBParameter<UnitAbilityType> abilityType;
        public BBParameter<float> cooldownTime;
        public BBParameter<int> withinRadius;
        public BBParameter<AbilityActionID> actionID;
        //Setter Ability Animation data
        public BBParameter<AnimStateID> sourceAnimStateID;
        public BBParameter<AnimStateID> targetAnimStateID;
        public BBParameter<AnimStateID> additionalTargetAnimStateID;
        //Setter Ability Animation data more
        public BBParameter<int> targetTrackId;
        public BBParameter<bool> smoothWrapAnimation;
        public BBParameter<float> targetFrame;
        public BBParameter<bool> useSeekFrame;
        //Setter Ability Data for this Skill
        private float abilityDuration;
        private float4 abilityParameter;
        //get Boss conponent and data
        private BossLevel10Data bossData;
        private BossControllerBase bossController;
        private Unity.Entities.EntityManager entityManager;
        //store a origin Ability compenent of Boss
        private AbilityComponent abilityComponentOrigin;
        //create a Ability for this skill
        private AbilityComponent attackChargeAbilityComponent;

        /// <summary>
        /// Cap in seconds applied separately to the wait before the charge starts and to the time after
        /// the charge starts, so the task cannot run forever.
        /// </summary>
        private float maxTimeBehaviour = 5f; // chống leak behaviour khi tính toạn quá nhanh

        //Kiểm tra trạng thái của ability
        private bool setAbility = false;
        private float timeCountAfterExecute = 0;
        private bool startCountAfterStartCharge = false;
        private float timeCountAfterStartCharge = 0;
        protected override string OnInit()
        {
            bossController = agent.GetComponent<BossControllerBase>();
            // Only logs; the next line still dereferences bossController and will throw if it is
            // missing.
            if (!bossController)
            {
                Debug.Log($"Attack Charge : bossController Null");
            }
            entityManager = bossController.EntityManager;
            // The ability here is read once at init and restored on every stop, so changes made to
            // it after init are overwritten.
            abilityComponentOrigin = entityManager.GetComponentData<AbilityComponent>(bossController.BossEntity);
            GetBossData();
            return base.OnInit();
        }

        void GetBossData()
        {
            //Get Boss Data
            bossData = (BossLevel10Data)bossController.BossDataSO;
            abilityDuration = bossData.durationCharge;
            // abilityDuration and the charge ability are built once at init, so edits to the boss
            // data after init do not reach this task.
            abilityParameter = new float4(bossData.speedWhileCharge, 0f, bossData.angleRangeCanAttack, bossData.hitDistanceWhileCharge);
            attackChargeAbilityComponent = CreateAttackChargeAbility();
        }

        protected override void OnExecute()
        {
            if (!bossController.IsReady)
            {
                // Ending with success lets the tree move on when the boss is not ready, instead of
                // stalling the task.
                EndAction(true);
                return;
            }
            //Set Check Start Charge và thời gian là 0
            startCountAfterStartCharge = false;
            timeCountAfterExecute = 0;
            timeCountAfterStartCharge = 0;
            
            setAbility = false;
            //set Ability Data for Boss
            entityManager.SetComponentData(bossController.BossEntity, attackChargeAbilityComponent);
            setAbility = true;
        }

        protected override void OnUpdate()
        {
            //Tính thời gian từ khi khởi tạo behaviour
            timeCountAfterExecute += Time.deltaTime;
            
            //Nếu quá thời gian behaviuor và ko có behaviour đếm thời gian charge thì end
            if (timeCountAfterExecute >= maxTimeBehaviour && !startCountAfterStartCharge)
            {
                EndAction();
                return;
            }
            
            if (!bossController.IsReady)
            {
                return;
            }
            
            var bossAbilityCompo = entityManager.GetComponentData<AbilityComponent>(bossController.BossEntity);
            var bossAnimatorCompo = entityManager.GetComponentData<AnimatorComponent>(bossController.BossEntity);
            //Nếu đã bắt đầu đếm thời gian sau khi start charge
            if (startCountAfterStartCharge)
            {
                timeCountAfterStartCharge += Time.deltaTime;
                if (timeCountAfterStartCharge >= maxTimeBehaviour)
                {
                    EndAction();
                    return;
                }
            }
            if (setAbility)
            {   //Nếu state cuối là prepare chage và có next là idle và action count >0 thì end (Trường hợp ko chạm tường)
                // Prepare going straight back to Idle after at least one activation means the
                // charge finished without going into the start, loop and end states.
                if (bossAnimatorCompo.currentState ==  AnimStateID.AttackChargePrepare && bossAnimatorCompo.nextState == AnimStateID.Idle && bossAbilityCompo.activationCount > 0)
                {
                    EndAction();
                }
                
                // The second timer starts at the first frame in any charge state and does not
                // reset when the state changes.
                if (bossAnimatorCompo.currentState == AnimStateID.AttackChargeStart || 
                    bossAnimatorCompo.currentState == AnimStateID.AttackChargeLoop || 
                    bossAnimatorCompo.currentState == AnimStateID.AttackChargeEnd) 
                {
                    if (!startCountAfterStartCharge)
                    {
                        startCountAfterStartCharge = true;
                    }
                }
            }
        }

        protected override void OnStop()
        {
            // The entity may already be destroyed when the tree stops, so nothing is written back
            // in that case.
            if (!entityManager.Exists(bossController.BossEntity))
            {
                return;
            }
            //trả knock force về 0 và chuyển sang state kết thúc charge nếu không còn ở prepare charge
            var unitMoveCompo = entityManager.GetComponentData<UnitMoveComponent>(bossController.BossEntity);
            // Clears the charge push so the boss does not keep sliding after the task ends.
            unitMoveCompo.knockbackForce = 0;
            entityManager.SetComponentData(bossController.BossEntity, unitMoveCompo);

            var bossAnimatorCompo = entityManager.GetComponentData<AnimatorComponent>(bossController.BossEntity);
            // Forcing the end state from prepare would play a charge end for a charge that never
            // began, so it is skipped.
            if (bossAnimatorCompo.currentState != AnimStateID.AttackChargePrepare)
            {
               bossAnimatorCompo.triggerState = AnimStateID.AttackChargeEnd;
               bossAnimatorCompo.isTriggering = true;
               entityManager.SetComponentData(bossController.BossEntity, bossAnimatorCompo);
            }
            //trả ability component về ban đầu
            entityManager.SetComponentData(bossController.BossEntity, abilityComponentOrigin);
        }

         AbilityComponent CreateAttackChargeAbility()
        {
            return new AbilityComponent()
            {
                        
                //Setter Ability Bind gameobject
                activationType = activationType.value,
                activationCondition = activationCondition.value,
                abilityType = abilityType.value,
                cooldownTime = cooldownTime.value,
                withinRadius = withinRadius.value,
                actionID = actionID.value,
                //Setter Ability Animation data
                sourceAnimStateID = sourceAnimStateID.value,
                targetAnimStateID = targetAnimStateID.value,
                additionalTargetAnimStateID = additionalTargetAnimStateID.value,
                //Setter Ability Animation data more
                targetTrackId = targetTrackId.value,
                smoothWrapAnimation = smoothWrapAnimation.value,
                targetFrame = targetFrame.value,
                useSeekFrame = useSeekFrame.value,
                abilityDuration = abilityDuration,
                abilityParameter = abilityParameter
            };
        }
    }
}
