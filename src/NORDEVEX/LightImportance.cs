/*
 * Numbers importance from NotImportant at 0 to Mandatory at 4, so numeric comparison follows the
 * listed order.
 */
using System;
namespace NORDEVEX
{
    [Serializable]
    public enum LightImportance
    {
        NotImportant,
        Low,
        Normal,
        High,
        Mandatory,
    }

}
