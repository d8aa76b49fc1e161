using UnityEngine;
using Unity.Mathematics;
using UnityEngine.Serialization;

namespace NORDEVEX
{
    /// <summary>
    /// Tier1 is 0 and is also the default for new fields.
    /// </summary>
    // Tiers compare and index by value: Common, Junk and Cursed are Tier1 (the lowest, tier steps are added to Common), Epic is Tier4 (the combine cap), TIER_4 is Tier4.
    public enum ItemRarity
    {
        Tier1, Tier2, Tier3, Tier4, Tier5,
        Common = Tier1,
        Junk = Tier1,
        Cursed = Tier1,
        TIER_4 = Tier4,
        Epic = Tier4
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
