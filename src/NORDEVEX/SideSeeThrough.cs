/*
 * Two flags marking whether the left and down sides can be seen through.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct SideSeeThrough
    {
        public bool seeThroughLeft;
        public bool seeThroughDown;
    }
}
