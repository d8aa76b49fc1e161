/*
 * Int-backed spline shape ids with spaced values 0, 1, 2, 10, 20 and 30.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public enum SplineShapeID : int
    {
        None = 0,
        CrescentBlade = 1,
        Sword1 = 2,
        Axe1 = 10,
        Greatsword1 = 20,
        Scythe1 = 30,
    }
}
