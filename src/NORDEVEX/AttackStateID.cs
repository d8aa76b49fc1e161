namespace NORDEVEX
{
    /// <summary>
    /// Attack animation states, cast to AnimStateID. Kept in their own range (200+) so they never
    /// collide with the AnimStateID values.
    /// </summary>
    public enum AttackStateID : short
    {
        AtkJumpLand = 200,
    }
}
