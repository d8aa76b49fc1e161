/*
 * Decor placement options; None (0) is the default.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public enum DecorPlaceOption
    {
        None,
        CanNotDuplicate,
        CanDuplicate,
        Exclusive,
    }
}
