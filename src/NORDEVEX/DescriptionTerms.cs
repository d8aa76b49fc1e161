/*
 * Description terms; None (0) is the default.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public enum DescriptionTerms
    {
        None,
        Supercrit,
        HolyShield,
        Cold,
    }
}
