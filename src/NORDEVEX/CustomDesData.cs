using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    /// <summary>
    /// Numbers a weapon's description shows for an effect of its own (fire, ice ...): values,
    /// plus a modifier and a duration.
    /// </summary>
    [Serializable]
    public struct CustomDesData
    {
        public CustomDesType type;
        public List<float> values;
        public float modifier;
        public float duration;
    }
}
