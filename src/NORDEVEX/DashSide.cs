namespace NORDEVEX
{
    /// <summary>
    /// Direction of a boss dash relative to its facing; FinalBossAnimation maps it to the dash
    /// blend value 0..3.
    /// </summary>
    public enum DashSide
    {
        Front,
        Back,
        Left,
        Right
    }
}
