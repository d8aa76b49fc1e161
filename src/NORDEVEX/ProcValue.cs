using System;

namespace NORDEVEX
{
    /// <summary>
    /// A status-effect proc: its chance, duration and strength.
    /// </summary>
    [Serializable]
    public class ProcValue
    {
        public float chance;
        public float duration;
        public float value;
    }
}
