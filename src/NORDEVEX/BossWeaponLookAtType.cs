namespace NORDEVEX
{
    /// <summary>
    /// How FinalBossPointContainer turns each weapon mount point.
    /// </summary>
    public enum BossWeaponLookAtType
    {
        Base,
        PresetCurve,
        TowardSpine,
        AnimationCurve
    }
}
