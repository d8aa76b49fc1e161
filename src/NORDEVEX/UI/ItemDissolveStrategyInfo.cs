/*
 * Serializable mapping from an ItemID to a dissolve strategy.
 */
using System;

namespace NORDEVEX.UI
{
    [System.Serializable]
    public struct ItemDissolveStrategyInfo
    {
        public ItemID itemID;
        public ItemDissolveStrategy dissolveStrategy;
    }
}
