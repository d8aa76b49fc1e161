/*
 * Serializable vertical FOV value tied to one ResolutionMode.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct FixCamData
    {
        public ResolutionMode mode;
        public float          verticalFOV;
    }
}
