using System;

namespace NORDEVEX
{
    /// <summary>
    /// Major is 0, so an unset option counts towards satisfaction.
    /// </summary>
    [Serializable]
    public enum DecorPlaceOptionType
    {
        Major, // Counts towards satisfaction.
        Minor, // Visual only.
    }
}
