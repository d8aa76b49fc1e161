namespace NORDEVEX
{
    /// <summary>
    /// Chooses how a spline anchor is resolved.
    /// </summary>
    public enum SplineAnchorMode
    {
        Evaluate,
        Node,
        Point,
    }
}
