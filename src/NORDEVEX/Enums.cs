/*
 * Declares the option sets that attack, aiming, bounce, targeting, shot, trigger and trail
 * settings choose from. Every member is given an explicit integer, so each stored value keeps its
 * meaning even if members are moved.
 */
namespace NORDEVEX
{
    public enum AimingMode
    {
        Default = 0,
        PreferFarthest = 1,
        PreferFarthestApprox = 2,
        PreferNearest = 3,
    }

    /// <summary>
    /// Values run from 0 to 38 with no gaps, so a new entry added as 39 leaves every existing
    /// number unchanged.
    /// </summary>
    public enum AttackBehaviorID
    {
        Test = 0,
        SpawnProjectile = 1,
        AttackTrigger = 2,
        PostProcessAttackComponent = 3,
        PostProcessProjectileComponent = 4,
        ProcOnHit = 5,
        ProcOnCrit = 6,
        CanActivate = 7,
        CustomCooldown = 8,
        CustomRotation = 9,
        UpdateLiveAimTarget = 10,
        SetTrackingEntity = 11,
        SetTrackingSequence = 12,
        CustomActionTimerScale = 13,
        NotRotateOnAction = 14,
        CustomAnchoringSpeedSimulation = 15,
        CustomProjectileEntity = 16,
        HandlePositionAttack = 17,
        CustomAttackTrans = 18,
        UpdateWeaponTransOnCurve = 19,
        CustomTimingDurationByAttackCount = 20,
        UseAttackCompFromBehavior = 21,
        CustomBlender = 22,
        CustomDefaultScale = 23,
        CustomWeaponRange = 24,
        PlayCustomAttackSound = 25,
        CustomWeaponAppear = 26,
        CustomFocusNearestPlayerChance = 27,
        CustomMinRangeWeapon = 28,
        CustomProjectileScale = 29,
        PreShutdown = 30,
        CustomTurnOffAttackEntity = 31,
        CustomOffsetRotation = 32,
        OnUpdateThrustAttack = 33,
        GetCustomRenderer = 34,
        OnStartAnticipate = 35,
        OnStartBlendback = 36,
        CustomOffsetTrailRotation = 37,
        CustomOrderUpdateWeaponOnCurve = 38,
    }

    public enum AttackPattern
    {
        Thrust = 0,
        Slash = 1,
        ThrustSlashAlternative = 2,
        FinalBossThrustFollowDirection = 3,
        FinalBossGyrateAttack = 4,
        FinalBossChargeWithWeapon = 5,
        Punch = 6,
        FinalBossThrustFollowDirection_2_Start = 7,
        FinalBossThrustFollowDirection_2_End = 8,
        SlashThenThrust = 9
    }

    public enum AttackState
    {
        Anticipate = 0,
        Attack = 1,
        Finish = 2,
        Start = 3,
        Appear = 4
    }

    public enum BouncePolicy
    {
        /// <summary>
        /// None is 0, so a new or unset BouncePolicy field holds None.
        /// </summary>
        None = 0,
        Number = 1,
        Chance = 2,
        ChanceToChainBounces = 3,
        GuaranteedIntrinsicPlusChance = 4,
    }

    public enum FocusMode 
    {
        None = 0,
        NearestLastTarget = 1,
    }

    public enum GetTargetPolicyMode
    {
        Default = 0,
        RandomPick = 1,
    }

    public enum RangedAttackPattern
    {
        Shot = 0,
        Thrown = 1,
        BurstShot = 2,
        /// <summary>
        /// Burst is another name for BurstShot, and both equal 2. They compare equal, a stored 2
        /// reads back as either, and the language does not fix which name ToString gives for that
        /// value.
        /// </summary>
        Burst = BurstShot
    }

    public enum ScatterShotBonusMode
    {
        Double = 0,
        BonusProjectiles = 1,
    }

    public enum ShotsPerAttackBonusMode
    {
        Addition = 0,
        Chance = 1,
    }

    public enum SlashMirrorMode
    {
        None = 0,
        Alternative = 1,
        Random = 2,
    }

    public enum StringControlType
    {
        None = 0,
        Animator = 1,
    }

    public enum TriggerPattern
    {
        /// <summary>
        /// Every_N_Hit is the zero value, so an unset TriggerPattern field holds it.
        /// </summary>
        Every_N_Hit = 0,
        Chance = 1,
        Cyclical = 2,
        Chronological = 3
    }

    public enum TrailPattern {
        Default = 0,
        Slash = 1,
        Thrust = 2,
        DownwardSlash = 3,
        Whirlwind = 4,
        /// <summary>
        /// None is 5, not 0, so an unset TrailPattern field holds Default rather than None.
        /// </summary>
        None = 5
    }

    public enum TrailUpdateMode {
        /// <summary>
        /// None is 0, so an unset TrailUpdateMode field holds None.
        /// </summary>
        None = 0,
        AttackAnimationCurve = 1,
        AttackAnimationTween = 2
    }
}
