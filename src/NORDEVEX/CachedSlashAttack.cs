/*
 * Groups the slash and look-at curves, timing, curve settings, mirror mode and trail pattern
 * stored for one slash attack.
 */
namespace NORDEVEX
{
    [System.Serializable]
    public struct CachedSlashAttack
    {
       public VectorStream3 slashCurveCached;
       public VectorStream3 slashLookAtCurveCached;
       public TimingProfile timingProfileCached;
       public CurveConfiguration curveConfigurationCached;

       public SlashMirrorMode slashMirrorCached;

       public TrailPattern trailPatternCached;
    }
}
