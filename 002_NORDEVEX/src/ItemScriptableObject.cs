using UnityEngine;
using Unity.Mathematics;
using UnityEngine.Serialization;

namespace NORDEVEX
{
    /// <summary>
    /// Tier1 is 0 and is also the default for new fields.
    /// </summary>
    public enum ItemRarity
    {
        Tier1, Tier2, Tier3, Tier4, Tier5
    }

    // NOTE: Do not assign values to the elements, after save-load sequence values
    // of these store wrongs
    public enum LevelPassive
    {
        Level0,
        Level1,
        Level2,
        Level3,
        Level4,
        Level5
    }
}
