/*
 * A serializable pair of a float value and a NodeRoutine.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct ParameterizedRoutine
    {
        public float value;

        public NodeRoutine routine;
    }
}
