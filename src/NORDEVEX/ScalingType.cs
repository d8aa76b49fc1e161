/*
 * Stat scaling kinds: None (0), then strength, magic and dexterity.
 */
namespace NORDEVEX
{
    public enum ScalingType
    {
        None,
        StrengthScale,
        MagicScale,
        DexterityScale,
    }
}
