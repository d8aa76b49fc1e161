/*
 * Declares the per-entity ECS data (value structs implementing IComponentData) and the small enums
 * they use, grouped by region: animator state, chakram projectile motion, abilities,
 * after-lifetime commands, after-image emitters, added force and arrow projectiles. None of the
 * types has any methods; they only hold fields, so values such as timers, flags and current states
 * carry from one frame to the next only through these fields. AbilityComponent is used both as a
 * component of its own and as a nested value inside AbilityCollectionInfo and
 * AbilityDynamicItemInfo. Because it is a struct, each of those holders keeps its own separate
 * copy.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using static NORDEVEX.UnitHelper;

namespace NORDEVEX
{
    /// <summary>
    /// For Animator System
    /// </summary>
    /// 
    #region AnimatorComponent

    public struct AnimatorComponent : IComponentData
    {
        public bool discard;
        public bool init;
        public bool isTriggering;

        /// <summary>
        /// triggerState, currentState, nextState and initialState all share the AnimStateID type,
        /// so a state can be assigned from one field to another directly.
        /// </summary>
        public AnimStateID triggerState;
        public AnimStateID currentState;
        public bool seekFrame;
        public AnimStateID nextState;
        
        public bool overrideInitialState;
        public AnimStateID initialState;
    }

    public struct AnimationDataComponent : IComponentData
    {
        /// <summary>
        /// A BlobAssetReference points at read-only blob memory that several entities can share.
        /// The component itself stays small and unmanaged, as IComponentData requires.
        /// </summary>
        public BlobAssetReference<AnimationDataDesc> animationDataRef;
    }
    #endregion

    #region AdvancedProjectileComponent
    /// <summary>
    /// Five mode flags (followCharacter, forwardMove, curveMove, circleMove, endingMove) sit
    /// alongside the positions, speeds and timers that each mode uses.
    /// </summary>
    public struct AdvanceChakramComponent : IComponentData
    {
        public bool followCharacter;
        public bool forwardMove;
        public bool curveMove;
        public bool circleMove;
        public bool endingMove;
        public float3 posStartProjectilingOrigin;
        public float3 posStartProjectiling; // this also becomes character's position;
        public float3 nextPosProjectiling;   // P0
        public float3 lastPosProjectiling;
        public float3 forwardDirection;
        public float speedBeginForwardMove;     // y from (x,y)

        public float speedForwardMove;
        public float virtualDistanceCurve;      // x from (x,y)

        /// <summary>
        /// Each of the three points p0, p1 and p2 has its own matching scaleP0curve, scaleP1curve
        /// or scaleP2curve factor below.
        /// </summary>
        public float3 p0;
        public float3 p1;
        public float3 p2;
        public float scaleP0curve;
        public float scaleP1curve;
        public float scaleP2curve;


        public float angleCurve;
        public float3 posCharacterAtStartCurving;

        public float3 curveDirection;

        public float timerMoveCurve;
        public float durationMoveCurve;
        public float speedCurving;
        public float increaseSpeedCurveFactor;

        public float3 posCharacterAtCircling;
        public float3 posChakramCircling;
        public float angleCircleMove;
        public float totalCircleAngle;
    }
    #endregion

    #region AbilityComponent

    /// <summary>
    /// The enum is stored as a short, and None is 0, which is also the default value of any unset
    /// field of this type.
    /// </summary>
    public enum AbilityCollectionID : short
    {
        None,
        SkeletonNecromancer_SpawnEntity,
        DemonBrute_AbilityCombo,
        Reaper_ELITE_AbilityCombo,
    }

    /// <summary>
    /// Serializable lets Unity serialize this struct together with the AbilityComponent nested
    /// inside it.
    /// </summary>
    [Serializable]
    public struct AbilityCollectionInfo
    {
        public AbilityComponent unitAbilityInfo;
        public bool hasDynamicCollection;
    }

    /// <summary>
    /// A BlobArray is only valid inside a blob asset and must be accessed by ref. The count field
    /// is stored separately from the array's own Length.
    /// </summary>
    public struct AbilityDynamicCollectionInfo
    {
        public int count; 
        public BlobArray<AbilityDynamicItemInfo> dynamicAbilityInfo;
    }

    public struct AbilityDynamicItemInfo
    {
        public float activeChance; // between [0 ~ 99]. if 0, unactive, if 5, 5% chance to activate
        public AbilityComponent ability;
    }

    /// <summary>
    /// Nil is an alias, not a new value: Nil and None both equal 0, which is the default for an
    /// unset actionID.
    /// </summary>
    public enum AbilityActionID : short
    {
        None,
        Respawn,
        Phase,
        PhaseIfOutOfSight,
        HoundCharge,
        Spring,
        Pull,
        SpawnEntityUponDeath,
        SpawnEntityOneTimeByCooldown,
        SpeedUp,
        ChargingProjectileOnDelay,
        AimingFollowPlayer,
        TeleportNearPlayer,
        ErraticMovement,
        JumpAttack,
        SuicideCharge,
        GroundSlamJump,
        RandomizeSpawnEntity,
        RandomizeAttackProjectile,
        Nil = None,
    }

    /// <summary>
    /// GenerateAuthoringComponent generates an authoring MonoBehaviour, so these fields can be
    /// edited in the Inspector and are converted onto the entity. Serializable also allows the
    /// struct to be nested inside AbilityCollectionInfo.
    /// </summary>
    [GenerateAuthoringComponent]
    [Serializable]
    public struct AbilityComponent : IComponentData
    {
        public UnitAbilityActivationType activationType;
        public UnitAbilityActivationCondition activationCondition;
        public UnitAbilityType abilityType;

        //==================== VALUES ===================

        public bool stopAndSpawn;
        public float cooldownTime;
        public float withinRadius;

        public AbilitySpawnID spawnID;
        public AbilitySpawnID additionalSpawnID;

        public AbilityActionID actionID;
        public bool removalOnActivation;
        public bool autoActivateOnDeath;
        public bool isAccelerateOverTime;
        public bool activateWhileAccelerate;
        public bool hasEliteMovement;

        public AnimStateID sourceAnimStateID;
        public AnimStateID targetAnimStateID;
        public AnimStateID additionalTargetAnimStateID;


        public bool useAnimTurnIntoOtherUnit;
        public int targetTrackId;
        public bool smoothWrapAnimation;
        public float targetFrame;
        public bool useSeekFrame;
      

        public float validAfter;
        public float abilityDuration;
        public float additionalAbilityDuration;
        public float4 abilityParameter;

        /// <summary>
        /// Authored settings and these flags share one struct. Copying an AbilityComponent, as the
        /// collection types do, therefore also copies isActivating, activationCount, the combo
        /// flags and timer.
        /// </summary>
        public bool isActivating;
        public int activationCount;

        public bool isOperating;

        public bool hasComboAtk;
        public bool isComboAttacking;
        public bool comboAttacked;

        public float timer;

        public float3 indicatedSpawnPos; // all custom crosshair positions should use this vector
    }

    #endregion

    #region AfterLifetimeCommand
    /// <summary>
    /// The enum is stored as a byte, holding values 0 to 5, and None is the default.
    /// </summary>
    public enum AfterLifetimeCommandType : byte { 
        None,
        SpawnUnit,
        SpawnUnitAndCleanAbility,
        ItemBombExplo,
        ItemBombPulsating,
        ItemBarrelBombExplode
    }

    #endregion

    #region AfterImageEmitterComponent
    public struct AfterImageEmitterComponent : IComponentData
    {
        public float lifetime;
        public float interval;
        public float timer;
        public EntityPropID propID;
        public float3 offset;
        public bool changeScale;
        public float scaleValue;
        public bool useOffsetRotation;
        /// <summary>
        /// The rotation offset is stored as a quaternion, even though the field name mentions
        /// Euler.
        /// </summary>
        public quaternion eulerOffsetRotation;
        public bool useGradient;
        public float4 colorOverride;
    }
    #endregion

    #region AddForceSystem

    /// <summary>
    /// GenerateAuthoringComponent exposes force, forceVector and duration for editing in the
    /// Inspector before conversion.
    /// </summary>
    [GenerateAuthoringComponent]
    public struct AddForceComponent : IComponentData
    {
        public float force;
        public float3 forceVector;
        public float duration;
    }
    #endregion

    #region ArrowProjectile
    public struct ArrowProjectileComponent : IComponentData
    {
        /// <summary>
        /// hasEmitted starts as false, the default value for a newly added component.
        /// </summary>
        public bool hasEmitted;
    }
    #endregion
}
