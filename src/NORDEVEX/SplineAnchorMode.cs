namespace NORDEVEX
{
    /// <summary>
    /// Chooses how a spline anchor is resolved.
    /// </summary>
    // SplineMeleeWeapon reads PointAtIndex as a node index, PointIndex as a point index and Percent as an evaluated position.
    public enum SplineAnchorMode
    {
        Evaluate,
        Node,
        Point,
        PointAtIndex = Node,
        PointIndex = Point,
        Percent = Evaluate,
    }
}
