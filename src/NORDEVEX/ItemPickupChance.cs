/*
 * A serializable holder whose only field is a BreakableEntityType; it stores no chance value.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct ItemPickupChance
    {
        public BreakableEntityType itemPickupType;
    }
}
