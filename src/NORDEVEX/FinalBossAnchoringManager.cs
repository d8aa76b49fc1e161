namespace NORDEVEX
{
    /// <summary>
    /// The final boss's anchors: its weapons float around the boss model as the hero's do around
    /// the hero.
    /// </summary>
    public class FinalBossAnchoringManager : AnchoringManager
    {
    }
}
