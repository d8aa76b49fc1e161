namespace NORDEVEX
{
    /// <summary>
    /// Standard animation states, cast to AnimStateID: values are AnimStateID values.
    /// </summary>
    public enum StandardStateID : short
    {
        None = AnimStateID.None,
        Idle = AnimStateID.Idle,
        Move = AnimStateID.Walk,
        Charge = AnimStateID.AttackCharge,
    }
}
