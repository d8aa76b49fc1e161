namespace NORDEVEX
{
    /// <summary>
    /// Spring attack animation states, cast to AnimStateID. Kept in their own range (100+) so they
    /// never collide with the AnimStateID values.
    /// </summary>
    public enum SpecialAttackStateID : short
    {
        AtkSpringReady = 100,
        AtkSpringJump = 101,
        AtkSpringJumpBack = 102,
    }
}
