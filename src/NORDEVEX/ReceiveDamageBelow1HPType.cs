/*
 * Serializable enum; None (0) is the default and ConvertTitaniteToLife is the only alternative.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public enum ReceiveDamageBelow1HPType
    {
        None,
        ConvertTitaniteToLife,
    }
}
