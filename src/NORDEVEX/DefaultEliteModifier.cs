using System;

namespace NORDEVEX
{
    /// <summary>
    /// The modifiers every elite starts with.
    /// </summary>
    [Serializable]
    public struct DefaultEliteModifier
    {
        public float damageModifier;
        public float speedModifier;
        public float healthModifier;
        public float attackChangeModifier;
    }
}
