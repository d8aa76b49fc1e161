using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    /// <summary>
    /// A weapon's secondary stat: its id and its value per tier.
    /// </summary>
    [Serializable]
    public class KeyedTieredValue
    {
        public ItemStatID key;
        public List<TieredValue> values;
    }
}
